using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Pathfinding;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Helpers shared by the whole match: entity creation, navmesh and fog-of-war queries, bitmask
/// tests, the ray-cast layer masks, range markers and CSV lines. Several helpers are extension
/// methods, so they are also called in instance form (point.IsPointOnNavmesh(...),
/// obj.IsNullOrDestroyed(), transform.FindDeepChild(...)).
/// </summary>
public static class Utility
{
    #region LAYERS

    /// <summary>
    /// Layer numbers used when the project's layer table does not name the layer. Terrain is the
    /// only layer the selection and range projectors draw on (they ignore ~(1 &lt;&lt; 26)); the
    /// entity and fog layers are the ones PlayerRenderingManagerComponent puts renderers on.
    /// </summary>
    private const int TERRAIN_LAYER = 26;
    private const int LOS_LAYER = 25;
    private const int LASER_LAYER = 24;
    private const int IGNORE_RAYCAST_LAYER = 2;

    private static int LayerOrDefault(string sLayerName, int iDefault)
    {
        int iLayer = LayerMask.NameToLayer(sLayerName);
        return iLayer >= 0 ? iLayer : iDefault;
    }

    /// <summary>
    /// The layer terrain colliders are on.
    /// </summary>
    public static int iTerrainLayer
    {
        get { return LayerOrDefault("Terrain", TERRAIN_LAYER); }
    }

    /// <summary>
    /// The layer entity colliders are on.
    /// </summary>
    public static int iEntityLayer
    {
        get { return LayerOrDefault("Entity", PlayerRenderingManagerComponent.iEntityLayer); }
    }

    /// <summary>
    /// The layer of the colliders that block line of sight (cliffs, walls, tall props).
    /// </summary>
    public static int iLoSLayer
    {
        get { return LayerOrDefault("LineOfSight", LOS_LAYER); }
    }

    /// <summary>
    /// The layer laser reflectors and switches are put on, so lasers hit them.
    /// </summary>
    public static int iLaserLayer
    {
        get { return LayerOrDefault("Laser", LASER_LAYER); }
    }

    /// <summary>
    /// Everything except the fog-of-war planes, the minimap-only objects and "Ignore Raycast":
    /// what a mouse click in the world should hit.
    /// </summary>
    public static int RayCastIgnoreFogOfWar
    {
        get
        {
            return ~((1 << PlayerRenderingManagerComponent.iDynamicFogLayer) |
                     (1 << PlayerRenderingManagerComponent.iStaticFogLayer) |
                     (1 << PlayerRenderingManagerComponent.iMinimapLayer) |
                     (1 << IGNORE_RAYCAST_LAYER));
        }
    }

    public static int RayCastOnlyTerrain
    {
        get { return 1 << iTerrainLayer; }
    }

    public static int RayCastOnlyEntities
    {
        get { return 1 << iEntityLayer; }
    }

    public static int RayCastOnlyLoS
    {
        get { return 1 << iLoSLayer; }
    }

    public static int RayCastOnlyLaser
    {
        get { return 1 << iLaserLayer; }
    }

    #endregion

    #region GENERAL

    /// <summary>
    /// A shared builder for short-lived strings. Callers reset Length to 0 before use and copy the
    /// text out before anything else may use it.
    /// </summary>
    public static StringBuilder sb = new StringBuilder();

    /// <summary>
    /// True for null, and for a Unity object that was destroyed (which still exists as a C# object
    /// but compares equal to null).
    /// </summary>
    public static bool IsNullOrDestroyed(this object obj)
    {
        if (ReferenceEquals(obj, null))
            return true;

        UnityEngine.Object oUnityObject = obj as UnityEngine.Object;
        if (!ReferenceEquals(oUnityObject, null))
            return oUnityObject == null;

        return false;
    }

    /// <summary>
    /// True when the two enum values share at least one bit. The test is symmetric, so the order of
    /// source and mask does not matter; a value of 0 (the *_None values) never matches.
    /// </summary>
    public static bool CompareSourceToBitmask<TEnum>(this TEnum source, TEnum mask) where TEnum : struct, Enum
    {
        return (Convert.ToInt64(source) & Convert.ToInt64(mask)) != 0;
    }

    /// <summary>
    /// True when fValue lies between the two bounds, in whichever order they are given (bounds
    /// included).
    /// </summary>
    public static bool CheckIfValueIsBetween(float fValue, float fBoundA, float fBoundB)
    {
        return fValue >= Mathf.Min(fBoundA, fBoundB) && fValue <= Mathf.Max(fBoundA, fBoundB);
    }

    /// <summary>
    /// Every value of an enum, in the order of their numbers.
    /// </summary>
    public static TEnum[] GetAllEnumValues<TEnum>() where TEnum : struct, Enum
    {
        return (TEnum[])Enum.GetValues(typeof(TEnum));
    }

    /// <summary>
    /// Shuffles the array in place (Fisher-Yates, using UnityEngine.Random so seeded runs repeat).
    /// </summary>
    public static void RandomizeArray<T>(T[] aArray)
    {
        if (aArray == null)
            return;

        for (int i = aArray.Length - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T temp = aArray[i];
            aArray[i] = aArray[j];
            aArray[j] = temp;
        }
    }

    /// <summary>
    /// One line of the entity settings CSV: indent empty cells, then the text (which may itself
    /// hold several comma-separated cells), then empty cells up to iColumns cells in all.
    /// </summary>
    public static string CreateCSVLine(int indent, string text, int iColumns)
    {
        StringBuilder line = new StringBuilder();
        for (int i = 0; i < indent; i++)
        {
            line.Append(',');
        }

        if (text == null)
            text = string.Empty;
        line.Append(text);

        int iCells = indent + 1;
        foreach (char c in text)
        {
            if (c == ',')
                iCells++;
        }

        for (int i = iCells; i < iColumns; i++)
        {
            line.Append(',');
        }

        return line.ToString();
    }

    /// <summary>
    /// Blends two colours along the arc between them rather than the straight line, so a blend of
    /// two saturated colours keeps its brightness instead of passing through a washed-out grey.
    /// Alpha is blended linearly.
    /// </summary>
    public static Color slerpColor(Color from, Color to, float t)
    {
        t = Mathf.Clamp01(t);

        Vector3 vFrom = new Vector3(from.r, from.g, from.b);
        Vector3 vTo = new Vector3(to.r, to.g, to.b);

        float fFromLength = vFrom.magnitude;
        float fToLength = vTo.magnitude;
        float fLength = Mathf.Lerp(fFromLength, fToLength, t);

        Vector3 vResult;
        if (fFromLength < 0.0001f || fToLength < 0.0001f)
        {
            // Black has no direction, so the blend is a plain one.
            vResult = Vector3.Lerp(vFrom, vTo, t);
        }
        else
        {
            Vector3 vFromDir = vFrom / fFromLength;
            Vector3 vToDir = vTo / fToLength;
            float fDot = Mathf.Clamp(Vector3.Dot(vFromDir, vToDir), -1f, 1f);
            float fAngle = Mathf.Acos(fDot);

            Vector3 vDir;
            if (fAngle < 0.0001f)
            {
                vDir = vFromDir;
            }
            else
            {
                float fSin = Mathf.Sin(fAngle);
                vDir = vFromDir * (Mathf.Sin((1f - t) * fAngle) / fSin) + vToDir * (Mathf.Sin(t * fAngle) / fSin);
            }
            vResult = vDir.normalized * fLength;
        }

        return new Color(Mathf.Clamp01(vResult.x), Mathf.Clamp01(vResult.y), Mathf.Clamp01(vResult.z), Mathf.Lerp(from.a, to.a, t));
    }

    #endregion

    #region TRANSFORM AND COMPONENT EXTENSIONS

    /// <summary>
    /// The first descendant (children first, then their children...) with the given name, or null.
    /// </summary>
    public static Transform FindDeepChild(this Transform aParent, string sName)
    {
        foreach (Transform current in DescendantsNearestFirst(aParent))
        {
            if (current.name == sName)
                return current;
        }

        return null;
    }

    /// <summary>
    /// Every descendant with the given name, nearest first.
    /// </summary>
    public static List<Transform> FindDeepChildren(this Transform aParent, string sName)
    {
        List<Transform> result = new List<Transform>();
        foreach (Transform current in DescendantsNearestFirst(aParent))
        {
            if (current.name == sName)
                result.Add(current);
        }

        return result;
    }

    /// <summary>
    /// The descendants of aParent breadth first: its children, then their children... (none for null).
    /// </summary>
    private static IEnumerable<Transform> DescendantsNearestFirst(Transform aParent)
    {
        if (aParent == null)
            yield break;

        Queue<Transform> queue = new Queue<Transform>();
        foreach (Transform child in aParent)
        {
            queue.Enqueue(child);
        }

        while (queue.Count > 0)
        {
            Transform current = queue.Dequeue();
            yield return current;

            foreach (Transform child in current)
            {
                queue.Enqueue(child);
            }
        }
    }

    /// <summary>
    /// Copies the public and serialized fields and the writable public properties of other onto
    /// comp, and returns comp. The Unity object identity (name, hide flags) is left alone.
    /// </summary>
    public static T GetCopyOf<T>(this Component comp, T other) where T : Component
    {
        if (comp == null || other == null)
            return comp as T;

        Type type = comp.GetType();
        if (type != other.GetType() && !other.GetType().IsAssignableFrom(type))
            return null;

        Type copyType = other.GetType();
        BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        // Walk up to (not including) the engine's own base classes.
        for (Type current = copyType; current != null && current != typeof(MonoBehaviour) && current != typeof(Behaviour) &&
             current != typeof(Component) && current != typeof(UnityEngine.Object); current = current.BaseType)
        {
            foreach (FieldInfo field in current.GetFields(flags))
            {
                if (field.IsStatic || field.IsInitOnly || field.IsLiteral)
                    continue;
                if (!field.IsPublic && !Attribute.IsDefined(field, typeof(SerializeField)))
                    continue;

                field.SetValue(comp, field.GetValue(other));
            }

            foreach (PropertyInfo property in current.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                if (!property.CanWrite || !property.CanRead || property.GetIndexParameters().Length > 0 || property.Name == "name")
                    continue;
                if (property.GetSetMethod() == null || property.GetGetMethod() == null)
                    continue;

                try
                {
                    property.SetValue(comp, property.GetValue(other, null), null);
                }
                catch (Exception)
                {
                    // Some properties refuse values outside their owner's state; the copy
                    // keeps its own value for those.
                }
            }
        }

        return comp as T;
    }

    #endregion

    #region ENTITIES

    /// <summary>
    /// Creates an entity from a prefab and runs its ownership init before returning, so callers
    /// can use its components at once. In a Photon room the prefab is instantiated over the
    /// network (every peer gets it); outside a room, or for a prefab without a registered path, it
    /// is created locally.
    /// </summary>
    /// <param name="vPosition">Where the entity is created.</param>
    /// <param name="qRotation">Its rotation.</param>
    /// <param name="oPrefab">The prefab's entity component.</param>
    /// <param name="oOwner">The player who owns it; null for a neutral entity.</param>
    /// <param name="oSpawningSource">The entity that made it (a spawner, a skill user, a trigger's unit).</param>
    /// <param name="bInitServerOnly">Passed on to ServerPostOwnershipInit.</param>
    /// <param name="bSnapToGround">Put the entity on the terrain below (or above) vPosition.</param>
    /// <returns>The new entity, or null when the prefab is missing.</returns>
    public static T CreateEntity<T>(Vector3 vPosition, Quaternion qRotation, T oPrefab, WarpartyPlayer oOwner = null,
        BaseEntity oSpawningSource = null, bool bInitServerOnly = false, bool bSnapToGround = false) where T : BaseEntity
    {
        if (oPrefab == null)
        {
            Debug.LogError("Utility.CreateEntity was given no prefab");
            return null;
        }

        if (bSnapToGround)
        {
            vPosition = SnapToGround(vPosition);
        }

        // Quaternions built from raw components (a random Y with w = 0) are normalised here; a zero
        // quaternion becomes no rotation.
        qRotation = NormalizedRotation(qRotation);

        GameObject oInstance = InstantiateNetworked(oPrefab.gameObject, vPosition, qRotation);
        if (oInstance == null)
            return null;

        T oEntity = oInstance.GetComponent<T>();
        if (oEntity == null)
        {
            Debug.LogError("Utility.CreateEntity: " + oInstance.name + " has no " + typeof(T).Name);
            return null;
        }

        // The prefab it came from, so it can be told apart from entities of other prefabs of the
        // same type (unit replacement researches).
        oEntity.oPrefabSource = oPrefab;
        oEntity.SetOwner(oOwner);
        oEntity.SetOriginalSpawner(oSpawningSource);
        // Registers it with the level and applies the owner's researches.
        oEntity.ServerPostOwnershipInit(bInitServerOnly);

        return oEntity;
    }

    /// <summary>
    /// Instantiates a prefab through Photon when a room is open and the prefab has a registered
    /// resource path, otherwise locally.
    /// </summary>
    private static GameObject InstantiateNetworked(GameObject oPrefab, Vector3 vPosition, Quaternion qRotation)
    {
        string sPath = string.Empty;
        // WarpartyPUNManager.Instance would create a manager when there is none, so its presence is
        // checked first.
        if (PhotonNetwork.InRoom && UnityEngine.Object.FindObjectOfType<WarpartyPUNManager>() != null)
        {
            WarpartyPUNPrefabReferenceManager oReferences = WarpartyPUNManager.PrefabReferenceManager;
            if (oReferences != null)
            {
                sPath = oReferences.GetPathForObject(oPrefab);
            }
        }

        if (!string.IsNullOrEmpty(sPath))
        {
            return PhotonNetwork.Instantiate(sPath, vPosition, qRotation);
        }

        return UnityEngine.Object.Instantiate(oPrefab, vPosition, qRotation);
    }

    private static Quaternion NormalizedRotation(Quaternion q)
    {
        float fLength = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
        if (fLength < 0.0001f)
            return Quaternion.identity;

        return new Quaternion(q.x / fLength, q.y / fLength, q.z / fLength, q.w / fLength);
    }

    /// <summary>
    /// The point on the terrain straight below (or above) vPosition; vPosition itself when there
    /// is no terrain there.
    /// </summary>
    private static Vector3 SnapToGround(Vector3 vPosition)
    {
        RaycastHit hit;
        Ray ray = new Ray(vPosition + Vector3.up * 500f, Vector3.down);
        if (Physics.Raycast(ray, out hit, 1000f, RayCastOnlyTerrain))
        {
            return hit.point;
        }
        return vPosition;
    }

    /// <summary>
    /// True when no entity (other than ownerless world decoration without health) stands within
    /// fRadius of vPosition, measured edge to edge. With bIgnoreUnits only buildings and resources
    /// block, since units walk out of the way.
    /// </summary>
    public static bool HasRoomBetweenEntities(Vector3 vPosition, float fRadius, bool bIgnoreUnits)
    {
        List<BaseEntity> blockers = new List<BaseEntity>();
        return HasRoomBetweenEntities(vPosition, fRadius, ref blockers, bIgnoreUnits);
    }

    /// <summary>
    /// As HasRoomBetweenEntities(Vector3, float, bool), filling blockers with every entity in the
    /// way (units included).
    /// </summary>
    public static bool HasRoomBetweenEntities(Vector3 vPosition, float fRadius, ref List<BaseEntity> blockers)
    {
        return HasRoomBetweenEntities(vPosition, fRadius, ref blockers, false);
    }

    private static bool HasRoomBetweenEntities(Vector3 vPosition, float fRadius, ref List<BaseEntity> blockers, bool bIgnoreUnits)
    {
        if (blockers == null)
            blockers = new List<BaseEntity>();

        if (LevelCollectionManager.Instance == null)
            return true;

        Vector2 vFlat = new Vector2(vPosition.x, vPosition.z);
        foreach (BaseEntity entity in LevelCollectionManager.Instance.aAllEntities)
        {
            if (entity == null || entity.bMarkedForCleanup)
                continue;

            bool bIsUnit = entity.UnitEntityType != UnitEntityType.ET_None;
            if (bIgnoreUnits && bIsUnit)
                continue;

            // Only things with a footprint block: buildings, resources, units.
            if (!bIsUnit && entity.BuildingEntityType == BuildingEntityType.ET_None && !entity.HasBuildingComponent)
                continue;

            // Dead units are about to disappear.
            if (entity.HasAnimatorHandler && entity.AnimatorHandler.IsDead)
                continue;

            Vector2 vOther = new Vector2(entity.transform.position.x, entity.transform.position.z);
            if (Vector2.Distance(vFlat, vOther) < fRadius + entity.Radius)
            {
                blockers.Add(entity);
            }
        }

        return blockers.Count == 0;
    }

    /// <summary>
    /// True when no planned building of the local player (a site chosen but not started yet, with
    /// the spacing kept between buildings) overlaps a circle of fRadius around vPosition.
    /// </summary>
    public static bool HasRoomBetweenBuildingLocationMarkers(Vector3 vPosition, float fRadius)
    {
        if (LevelGameState.Instance == null)
            return true;

        Vector2 vFlat = new Vector2(vPosition.x, vPosition.z);
        foreach (BuildingLocationMarker marker in LevelGameState.Instance.aLocalBuildLocations)
        {
            if (marker == null)
                continue;

            // A marker covers its building's footprint plus the spacing kept between buildings.
            float fMarkerRadius = marker.fRange;
            if (marker.LinkedBuilding != null && marker.LinkedBuilding.BuildingToConstruct != null)
            {
                fMarkerRadius += marker.LinkedBuilding.BuildingToConstruct.oEntity.CalculateRadius();
            }

            Vector2 vOther = new Vector2(marker.transform.position.x, marker.transform.position.z);
            if (Vector2.Distance(vFlat, vOther) < fRadius + fMarkerRadius)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Runs the level action of every threshold that the change from fOld to fNew crosses (see
    /// EThreshHoldType). Percentage thresholds are taken of the source entity's max health when the
    /// source is an entity with health.
    /// </summary>
    public static void CheckThreshHolds(float fOld, float fNew, ITrigger oSource, ref List<ThreshHoldAction> aThreshHoldActions)
    {
        if (aThreshHoldActions == null || aThreshHoldActions.Count == 0 || fOld == fNew)
            return;

        float fMax = 0f;
        BaseEntity oEntity = oSource as BaseEntity;
        if (!oEntity.IsNullOrDestroyed() && oEntity.HasHealthComponent)
        {
            fMax = oEntity.HealthComponent.GetMaxHealth();
        }

        // Copied, since an action may change the list it came from.
        List<ThreshHoldAction> actions = new List<ThreshHoldAction>(aThreshHoldActions);
        foreach (ThreshHoldAction threshHoldAction in actions)
        {
            if (threshHoldAction.oLevelActionOnThreshHold == null)
                continue;

            float fValue = threshHoldAction.iThreshHoldValue;
            if (threshHoldAction.bValueIsPercentage && fMax > 0f)
            {
                fValue = threshHoldAction.iThreshHoldValue / 100f * fMax;
            }

            bool bRisesAcross = fOld < fValue && fNew >= fValue;
            bool bFallsAcross = fOld > fValue && fNew <= fValue;

            bool bFire = false;
            switch (threshHoldAction.threshHoldCrossType)
            {
                case EThreshHoldType.ETHT_OnBoth:
                    bFire = bRisesAcross || bFallsAcross;
                    break;
                case EThreshHoldType.ETHT_OnIncrease:
                    bFire = bRisesAcross;
                    break;
                case EThreshHoldType.ETHT_OnDecrease:
                    bFire = bFallsAcross;
                    break;
            }

            if (bFire)
            {
                threshHoldAction.oLevelActionOnThreshHold.DoAction(oSource, false);
            }
        }
    }

    #endregion

    #region NAVMESH

    /// <summary>
    /// Distance within which a point counts as lying on the walkable graph.
    /// </summary>
    private const float ON_NAVMESH_TOLERANCE = 0.5f;

    /// <summary>
    /// True when vPoint lies on the walkable graph. vNearestPoint is the nearest walkable point
    /// (vPoint itself when no graph is loaded).
    /// </summary>
    public static bool IsPointOnNavmesh(this Vector3 vPoint, out Vector3 vNearestPoint)
    {
        return IsPointOnNavmesh(vPoint, 0f, out vNearestPoint);
    }

    /// <summary>
    /// True when vPoint lies on the walkable graph, or within fRange of it. vNearestPoint is the
    /// nearest walkable point (vPoint itself when no graph is loaded, which counts as walkable).
    /// </summary>
    public static bool IsPointOnNavmesh(this Vector3 vPoint, float fRange, out Vector3 vNearestPoint)
    {
        vNearestPoint = vPoint;

        if (AstarPath.active == null)
            return true;

        vNearestPoint = AstarPath.active.GetNearest(vPoint, NNConstraint.Default).position;

        float fFlatDistance = Vector2.Distance(new Vector2(vPoint.x, vPoint.z), new Vector2(vNearestPoint.x, vNearestPoint.z));
        return fFlatDistance <= Mathf.Max(fRange, ON_NAVMESH_TOLERANCE);
    }

    /// <summary>
    /// The nearest walkable point to vPoint.
    /// </summary>
    public static Vector3 GetNearestValidPosition(Vector3 vPoint)
    {
        Vector3 vNearest;
        IsPointOnNavmesh(vPoint, 0f, out vNearest);
        return vNearest;
    }

    /// <summary>
    /// A random walkable point in the ring between fMinRange and fMaxRange around vCenter. Up to
    /// iTries points are drawn; a point counts when it lies within fSampleRange of the walkable
    /// graph, and is then moved onto it. When none does, the walkable point nearest vCenter.
    /// </summary>
    public static Vector3 GenerateRandomPointOnNavmesh(Vector3 vCenter, float fMinRange, float fMaxRange, int iTries, float fSampleRange)
    {
        if (fMaxRange < fMinRange)
        {
            float fSwap = fMaxRange;
            fMaxRange = fMinRange;
            fMinRange = fSwap;
        }

        for (int i = 0; i < Mathf.Max(1, iTries); i++)
        {
            float fAngle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            float fDistance = UnityEngine.Random.Range(fMinRange, fMaxRange);
            Vector3 vCandidate = vCenter + new Vector3(Mathf.Cos(fAngle) * fDistance, 0f, Mathf.Sin(fAngle) * fDistance);

            Vector3 vOnMesh;
            if (IsPointOnNavmesh(vCandidate, fSampleRange, out vOnMesh))
            {
                return vOnMesh;
            }
        }

        return GetNearestValidPosition(vCenter);
    }

    #endregion

    #region VISIBILITY

    /// <summary>
    /// True when the local player sees the point (or any part of a circle of fRadius around it)
    /// through the fog of war. With no local player, for a spectator without a chosen vision
    /// holder, and with the fog switched off everything is visible; a spectator sees what the
    /// player he follows sees.
    /// </summary>
    public static bool IsPointVisibleForLocalPlayer(this Vector3 vPoint, float fRadius = 0f)
    {
        HumanPlayer oLocal = WarpartyPlayer.Local;
        if (oLocal == null)
            return true;

        if (oLocal.oRenderingManager != null && oLocal.oRenderingManager.oFogOfWarProjector != null &&
            !oLocal.oRenderingManager.oFogOfWarProjector.enabled)
            return true;

        WarpartyPlayer oViewer = oLocal;
        if (oLocal.viewType != HumanPlayer.ViewType.PLAYER)
        {
            oViewer = SpectatorDetails.CurrentVisionHolder;
            if (oViewer == null)
                return true;
        }

        return IsPointVisibleForPlayer(vPoint, fRadius, oViewer);
    }

    /// <summary>
    /// True when an entity of the player's team sees the point (or a circle of fRadius around it):
    /// the point is within the entity's vision range and no line-of-sight blocker stands between
    /// them. A null player sees everything, and so does every player in a full-vision match.
    /// </summary>
    public static bool IsPointVisibleForPlayer(this Vector3 vPoint, float fRadius, WarpartyPlayer oPlayer)
    {
        if (oPlayer == null || LobbySettingsHook.FogOfWar == LobbySettingsHook.FogOfWarType.FOWT_Full_Vision)
            return true;

        if (LevelCollectionManager.Instance == null)
            return true;

        // The player and his team mates see for each other.
        List<WarpartyPlayer> team = new List<WarpartyPlayer>();
        team.Add(oPlayer);
        List<WarpartyPlayer> allPlayers = WarpartyPlayer.All;
        if (allPlayers != null)
        {
            foreach (WarpartyPlayer other in allPlayers)
            {
                if (other != null && other != oPlayer && other.iTeamID == oPlayer.iTeamID)
                    team.Add(other);
            }
        }

        int iLoSMask = RayCastOnlyLoS;
        foreach (WarpartyPlayer member in team)
        {
            foreach (BaseEntity oViewer in LevelCollectionManager.Instance.GetPlayerEntities(member))
            {
                if (CanSeePoint(oViewer, vPoint, fRadius, iLoSMask))
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when the entity's vision reaches the point (or a circle of fRadius around it) and no
    /// line-of-sight blocker stands between them.
    /// </summary>
    private static bool CanSeePoint(BaseEntity oViewer, Vector3 vPoint, float fRadius, int iLoSMask)
    {
        if (oViewer == null || oViewer.bMarkedForCleanup)
            return false;

        // Entities whose vision does not reach past their own edge give no vision (as in
        // GridSystem's team search).
        float fVision = oViewer.ActualVisionRange;
        if (fVision <= oViewer.Radius)
            return false;

        Vector3 vEye = oViewer.transform.position;
        Vector3 vFlatOffset = new Vector3(vPoint.x - vEye.x, 0f, vPoint.z - vEye.z);
        float fDistance = vFlatOffset.magnitude;
        if (fDistance > fVision + fRadius)
            return false;

        // Line of sight, taken at eye height over the ground.
        float fRayLength = Mathf.Max(0f, fDistance - fRadius);
        if (fRayLength > 0.01f)
        {
            Ray ray = new Ray(vEye + Vector3.up, vFlatOffset / fDistance);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, fRayLength, iLoSMask))
                return false;
        }

        return true;
    }

    #endregion

    #region MARKERS

    /// <summary>
    /// Adds a circle projected straight down onto the ground around the parent: a child object
    /// named sName at vOffset above it, holding an orthographic Projector of half-size fSize that
    /// draws oTexture tinted with cColor. Layers in iIgnoreLayers are not drawn on.
    /// </summary>
    public static Projector AttachCircleRangeMarker(float fSize, GameObject oParent, Texture2D oTexture, Color cColor,
        bool bEnabled = true, int iIgnoreLayers = 0, Vector3 vOffset = default(Vector3), string sName = "RangeIndicator")
    {
        return CreateProjector(fSize, oParent, oTexture, cColor, bEnabled, iIgnoreLayers, vOffset, sName);
    }

    /// <summary>
    /// As AttachCircleRangeMarker, for the marker under the mouse while a skill is aimed.
    /// </summary>
    public static Projector AttachSelectionMarker(float fSize, GameObject oParent, Texture2D oTexture, Color cColor,
        bool bEnabled = true, int iIgnoreLayers = 0)
    {
        return CreateProjector(fSize, oParent, oTexture, cColor, bEnabled, iIgnoreLayers, new Vector3(0f, 5f, 0f), "SelectionMarker");
    }

    /// <summary>
    /// A marker that shows the direction a skill is aimed in: a projector in front of the parent,
    /// fSize long. With bCentralize the texture is centred on the parent instead.
    /// </summary>
    public static GameObject AttachDirectionMarker(float fSize, GameObject oParent, Texture2D oTexture, Color cColor,
        bool bEnabled, int iIgnoreLayers, bool bCentralize)
    {
        Vector3 vOffset = new Vector3(0f, 5f, 0f);
        if (!bCentralize)
        {
            vOffset += Vector3.forward * fSize;
        }

        Projector projector = CreateProjector(fSize, oParent, oTexture, cColor, bEnabled, iIgnoreLayers, vOffset, "DirectionMarker");
        projector.aspectRatio = bCentralize ? 1f : 0.5f;
        return projector.gameObject;
    }

    private static Projector CreateProjector(float fSize, GameObject oParent, Texture2D oTexture, Color cColor,
        bool bEnabled, int iIgnoreLayers, Vector3 vOffset, string sName)
    {
        GameObject oMarker = new GameObject(sName);
        if (oParent != null)
        {
            oMarker.transform.SetParent(oParent.transform, false);
        }
        oMarker.transform.localPosition = vOffset;
        // Looking straight down.
        oMarker.transform.rotation = Quaternion.Euler(90f, 0f, 0f);

        Projector projector = oMarker.AddComponent<Projector>();
        projector.orthographic = true;
        projector.orthographicSize = fSize;
        projector.aspectRatio = 1f;
        projector.nearClipPlane = 0.1f;
        projector.farClipPlane = vOffset.y + 20f;
        projector.ignoreLayers = iIgnoreLayers;

        Material material = new Material(Shader.Find("Projector/Light"));
        material.SetTexture("_ShadowTex", oTexture);
        material.SetColor("_Color", cColor);
        projector.material = material;

        projector.enabled = bEnabled;
        return projector;
    }

    #endregion
}
