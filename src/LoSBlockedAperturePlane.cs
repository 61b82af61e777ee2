/*
 * Builds a fan-shaped sight mesh around a target by sphere-casting outward in evenly spaced
 * directions and cutting each ray at its first line-of-sight hit. Each mesh lives on its own
 * FadingAperturePlane object. On the first Update, or when the target moves far enough sideways,
 * the range changes or the target is reassigned, the current plane starts fading out. A new plane
 * is then built at the target's position less the minimap icon height. This object keeps only the
 * reference to the current plane, and old planes remove themselves once faded.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoSBlockedAperturePlane : MonoBehaviour
{
    protected struct Triangle
    {
        public Vector3 v1;
        public Vector3 v2;
        public Vector3 v3;
        public Vector2 UVv1;
        public Vector2 UVv2;
        public Vector2 UVv3;
    }

    public float        fCurrentActualVisionRange;
    public Transform    oFollowTarget;
    public FadingAperturePlane oCurrentMainPlane;
    /// <summary>
    /// Radius of every sphere cast in CreateApertureMesh.
    /// </summary>
    public float fLosRaycastThickness;

    LocalGameSettings WarpartySettings
    {
        get
        {
            return Data.LocalGameSettings;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if( oFollowTarget == null )
        {
            Destroy( gameObject );
            return;
        }

        // No plane exists yet on the first frame, so one is built at once.
        if( oCurrentMainPlane == null )
        {
            transform.position = oFollowTarget.position - new Vector3( 0, WarpartyPlayer.Local.oRenderingManager.iMinimapIconHeight, 0 );
            oCurrentMainPlane = CreateFadingLosPlane( CreateApertureMesh(), transform.position );
        }
        else if( HorizontalDistance( oCurrentMainPlane.transform.position, oFollowTarget.position ) > WarpartySettings.fDistanceMovedToUpdateVisionCutout )
        {
            oCurrentMainPlane.StartFadeout();

            transform.position = oFollowTarget.position - new Vector3( 0, WarpartyPlayer.Local.oRenderingManager.iMinimapIconHeight, 0 );
            oCurrentMainPlane = CreateFadingLosPlane( CreateApertureMesh(), transform.position );
        }
    }

    // The current plane is a separate object: it fades out and removes itself, also when the
    // entity destroys this object directly on cleanup.
    void OnDestroy()
    {
        if( oCurrentMainPlane != null )
        {
            oCurrentMainPlane.StartFadeout();
        }
    }

    /// <summary>
    /// Copies pos2's height into pos1 so only the X and Z difference counts. Example: (0,5,0) and
    /// (3,0,4) give 5.
    /// </summary>
    protected float HorizontalDistance( Vector3 pos1, Vector3 pos2 )
    {
        pos1.y = pos2.y;
        return Vector3.Distance( pos1, pos2 );
    }

    public void SetRange( float fVisionRange )
    {
        // If no target is set, only the new range is stored, and the next plane built picks it up.
        if( fVisionRange != fCurrentActualVisionRange )
        {
            fCurrentActualVisionRange = fVisionRange;

            if( oFollowTarget == null )
            {
                return;
            }

            transform.position = oFollowTarget.position - new Vector3( 0, WarpartyPlayer.Local.oRenderingManager.iMinimapIconHeight, 0 );

            if( oCurrentMainPlane != null )
            {
                oCurrentMainPlane.StartFadeout();
            }

            oCurrentMainPlane = CreateFadingLosPlane( CreateApertureMesh(), transform.position );
        }
    }

    /// <summary>
    /// Each plane gets its own new Material copy, so overlapping planes fade their colours apart
    /// from each other. The layer is copied from this object.
    /// </summary>
    protected FadingAperturePlane CreateFadingLosPlane( Mesh mesh, Vector3 position )
    {
        GameObject planeObject = new GameObject( "FadingLosPlane" );

        planeObject.transform.position   = position;
                
        MeshFilter meshFilter = planeObject.AddComponent<MeshFilter>();
        meshFilter.mesh = mesh;

        MeshRenderer ren = planeObject.AddComponent<MeshRenderer>();
        ren.material = new Material(WarpartySettings.mAperturePlaneMaterial);
        ren.shadowCastingMode   = UnityEngine.Rendering.ShadowCastingMode.Off;
        ren.receiveShadows      = false;
        ren.lightProbeUsage     = UnityEngine.Rendering.LightProbeUsage.Off;
        ren.reflectionProbeUsage= UnityEngine.Rendering.ReflectionProbeUsage.Off;

        FadingAperturePlane plane = planeObject.AddComponent<FadingAperturePlane>();

        planeObject.layer = gameObject.layer;

        return plane;
    }

    /// <summary>
    /// Vertex 0 is the centre. The next vertex is the first ray along the target's forward
    /// direction, then iLoSPrecision more rays, each turned 360/iLoSPrecision degrees about Y, and
    /// the last one returns to the starting direction to close the fan. Example: precision 4 gives
    /// rays forward, right, back, left, forward and triangles (0,1,2), (0,2,3), (0,3,4), (0,4,5).
    /// </summary>
    protected Mesh CreateApertureMesh()
    {
        List<Vector3> verticies = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> tri = new List<int>();

        Vector3 center = Vector3.zero;
        Vector3 startPosition = Vector3.zero;
        Vector3 lastPosition = Vector3.zero;

        Vector3 direction = Vector3.forward;

        RaycastHit hitInfo;

        if( oFollowTarget != null )
        {
            direction = oFollowTarget.forward;
        }

        if( oFollowTarget != null && Physics.SphereCast( new Ray(oFollowTarget.position, direction), fLosRaycastThickness, out hitInfo, fCurrentActualVisionRange, Utility.RayCastOnlyLoS ) )
        {
            // Hit points are stored relative to the target, matching the plane's X and Z.
            startPosition = hitInfo.point - oFollowTarget.position;

            // A hit is pushed fLosColliderPenetration further along the ray only when the result
            // stays inside the range. Example: range 10 and push 0.5 turn a hit at 4 into 4.5,
            // while a hit at 9.7 stays put.
            if( startPosition.magnitude + WarpartySettings.fLosColliderPenetration < fCurrentActualVisionRange )
            {
                startPosition += direction * WarpartySettings.fLosColliderPenetration;
            }
        }
        else
        {
            // With no hit, or with no target, the ray reaches the full range.
            startPosition = direction * fCurrentActualVisionRange;
        }

        verticies.Add( center );
        verticies.Add( startPosition );
        uvs.Add( new Vector2(0.5f, 0.5f ) );
        // UVs map the ray's X and Z from −1..1 to 0..1, so they sit on a circle of radius 0.5
        // around the centre UV, whatever distance the ray was cut to.
        uvs.Add( new Vector2( direction.x / 2f + 0.5f, direction.z / 2.0f + 0.5f ) );

        int i;
        for( i = 0; i < WarpartySettings.iLoSPrecision; i++ )
        {
            // The turn is applied before the cast, so the first loop ray is already one step past
            // the starting one.
            direction = Quaternion.Euler( 0, (360.0f)/WarpartySettings.iLoSPrecision, 0) * direction;

            if( oFollowTarget != null && Physics.SphereCast( new Ray( oFollowTarget.position, direction ), fLosRaycastThickness, out hitInfo, fCurrentActualVisionRange, Utility.RayCastOnlyLoS ) )
            {
                lastPosition = hitInfo.point - oFollowTarget.position;

                if( lastPosition.magnitude + WarpartySettings.fLosColliderPenetration < fCurrentActualVisionRange )
                {
                    lastPosition += direction * WarpartySettings.fLosColliderPenetration;
                }
            }
            else
            {
                lastPosition = direction * fCurrentActualVisionRange;
            }

            verticies.Add( lastPosition );
            uvs.Add( new Vector2( direction.x/2.0f + 0.5f, direction.z/2.0f + 0.5f ) );

            tri.Add( 0 );
            tri.Add( i + 1 );
            tri.Add( i + 2 );

            startPosition = lastPosition;
        }

        Mesh ret = new Mesh();
        ret.SetVertices( verticies );
        ret.SetUVs( 0, uvs );
        ret.SetTriangles( tri, 0 );

        return ret;
    }

    public void SetFollowTarget( Transform target, float fThickness )
    {
        oFollowTarget = target;

        // The plane is moved and rebuilt for the new target at once instead of waiting for Update.
        transform.position = oFollowTarget.position - new Vector3( 0, WarpartyPlayer.Local.oRenderingManager.iMinimapIconHeight, 0 );
        if( oCurrentMainPlane != null )
        {
            oCurrentMainPlane.StartFadeout();
        }
        oCurrentMainPlane = CreateFadingLosPlane( CreateApertureMesh(), transform.position );

        fLosRaycastThickness = fThickness;
    }
}
