/*
 * Keeps a flat square plane centred under a target, sized by a vision range that can ease from its
 * last value to a new one. SetFollowTarget assigns the target and sets up the renderer and shader
 * properties. SetRange either restarts the ease from the size shown now or jumps straight to the
 * new size. While an ease runs, Update advances it each frame and rebuilds the mesh. The mesh
 * components are added on first use through the two properties.
 */
using UnityEngine;

public class AperturePlane : MonoBehaviour
{
    /// <summary>
    /// Sent as _ApertureBorderWidth each time the size is pushed to the material, so the feather
    /// width never follows the range.
    /// </summary>
    const float ApertureFeatherBorder = 3.0f;

    public float        fTargetVisionRange;
    /// <summary>
    /// Elapsed time of the current ease; a value at or above fVisionSmoothingTime means no ease is
    /// running.
    /// </summary>
    public float        fTimeSinceLastAdjust;
    /// <summary>
    /// The Lerp start value, taken from the size on screen when a lerped SetRange call arrives.
    /// </summary>
    public float        fVisionRangeOnLastAdjust;
    public float        fCurrentActualVisionRange;
    public Transform    oFollowTarget;

    private MeshFilter      m_oMeshFilter;
    private MeshRenderer    m_oMeshRenderer;

    /// <summary>
    /// The first read adds a MeshFilter to this object and caches it, and later reads return the
    /// cached one; oMeshRenderer below works the same way.
    /// </summary>
    public MeshFilter oMeshFilter
    {
        get
        {
            if( m_oMeshFilter == null )
            {
                m_oMeshFilter = gameObject.AddComponent<MeshFilter>();
            }

            return m_oMeshFilter;
        }
    }

    public MeshRenderer oMeshRenderer
    {
        get
        {
            if( m_oMeshRenderer == null )
            {
                m_oMeshRenderer = gameObject.AddComponent<MeshRenderer>();
            }

            return m_oMeshRenderer;
        }
    }

    private LocalGameSettings WarpartySettings
    {
        get
        {
            return Data.LocalGameSettings;
        }
    }

    void Update()
    {
        if( oFollowTarget == null )
        {
            Destroy( gameObject );
        }
        else if( WarpartyPlayer.Local != null && WarpartyPlayer.Local.oRenderingManager )
        {
            // Puts the plane iMinimapIconHeight units straight below the target.
            transform.position = oFollowTarget.transform.position - new Vector3( 0, WarpartyPlayer.Local.oRenderingManager.iMinimapIconHeight, 0 );
        }

        // Only a plane with no range set at all (zero start and target) skips the ease; the ease
        // ends once the smoothing time has passed.
        if( ( fTargetVisionRange > 0 || fVisionRangeOnLastAdjust > 0 ) && fTimeSinceLastAdjust < WarpartySettings.fVisionSmoothingTime )
        {
            // Mathf.Lerp clamps its factor to 0..1, so the frame that passes the smoothing time
            // lands exactly on the target. Example: start 2, target 10, smoothing 0.5 s, 0.25 s
            // elapsed gives factor 0.5 and size 6.
            fTimeSinceLastAdjust += Time.deltaTime;
            fCurrentActualVisionRange = Mathf.Lerp( fVisionRangeOnLastAdjust, fTargetVisionRange, fTimeSinceLastAdjust / WarpartySettings.fVisionSmoothingTime );

            // A new square mesh is built on every eased frame, not scaled.
            oMeshFilter.mesh = CreateApertureMesh( fCurrentActualVisionRange );
            oMeshRenderer.material.SetFloat( "_ApertureSize", fCurrentActualVisionRange );
            oMeshRenderer.material.SetFloat( "_ApertureBorderWidth", ApertureFeatherBorder );
        }
    }

    public void SetFollowTarget( Transform target )
    {
        oFollowTarget = target;

        oMeshFilter.mesh = CreateApertureMesh( fCurrentActualVisionRange );
        // Later reads of oMeshRenderer.material go through Unity's Renderer.material, which hands
        // back this renderer's own copy of the material, so the properties set below affect only
        // this plane.
        oMeshRenderer.material = WarpartySettings.mAperturePlaneMaterial;
        oMeshRenderer.shadowCastingMode        = UnityEngine.Rendering.ShadowCastingMode.Off;
        oMeshRenderer.receiveShadows           = false;
        oMeshRenderer.lightProbeUsage          = UnityEngine.Rendering.LightProbeUsage.Off;
        oMeshRenderer.reflectionProbeUsage     = UnityEngine.Rendering.ReflectionProbeUsage.Off;

        oMeshRenderer.material.SetColor( "_ApertureColor", Color.white );
        oMeshRenderer.material.SetFloat( "_ApertureSize", fCurrentActualVisionRange );
        oMeshRenderer.material.SetFloat( "_ApertureBorderWidth", ApertureFeatherBorder );
    }

    public void SetRange( float fVisionRange, bool bLerpRange )
    {
        // Asking again for the current target does nothing, so repeated calls don't restart a
        // running ease.
        if( fVisionRange != fTargetVisionRange )
        {
            if( bLerpRange )
            {
                // Starting from fCurrentActualVisionRange, not the old target, makes a change
                // during an ease go on from the size shown now.
                fTimeSinceLastAdjust     = 0;
                fVisionRangeOnLastAdjust = fCurrentActualVisionRange;
            }
            else
            {
                fCurrentActualVisionRange = fVisionRange;
                // Putting the timer at the smoothing time keeps Update from easing, so the mesh
                // and material are updated here at once.
                fTimeSinceLastAdjust      = WarpartySettings.fVisionSmoothingTime;

                oMeshFilter.mesh = CreateApertureMesh( fCurrentActualVisionRange );
                oMeshRenderer.material.SetFloat( "_ApertureSize", fCurrentActualVisionRange );
                oMeshRenderer.material.SetFloat( "_ApertureBorderWidth", ApertureFeatherBorder);
            }

            fTargetVisionRange = fVisionRange;
        }
    }

    /// <summary>
    /// Builds a square in the XZ plane centred on the local origin, with side 2 × size. Example:
    /// size 5 gives corners at (±5, 0, ±5), with UVs running from 0 to 1 across it.
    /// </summary>
    protected Mesh CreateApertureMesh(float size)
    {
        Mesh mesh = new Mesh();
        Vector3[] verticies = new Vector3[4];

        const float c_depthScale = 1.0f;
        verticies[0] = new Vector3(-size,   0, -size * c_depthScale );
        verticies[1] = new Vector3(-size,   0,  size * c_depthScale );
        verticies[2] = new Vector3( size,   0, -size * c_depthScale );
        verticies[3] = new Vector3( size,   0,  size * c_depthScale );

        Vector2[] uv = new Vector2[verticies.Length];
        uv[0] = new Vector2(0, 0);
        uv[1] = new Vector2(0, 1);
        uv[2] = new Vector2(1, 0);
        uv[3] = new Vector2(1, 1);

        // The two triangles share the edge between vertices 1 and 2 and wind the same way, so both
        // face the same side.
        int[] tri = new int[6];
        //Lower left triangle.
        tri[0] = 0;
        tri[1] = 1;
        tri[2] = 2;
        //Upper right triangle.
        tri[3] = 3;
        tri[4] = 2;
        tri[5] = 1;

        Vector3[] normals = new Vector3[verticies.Length];
        for( int i = 0; i < normals.Length; i++ )
        {
            normals[i] = Vector3.forward;
        }

        mesh.vertices = verticies;
        mesh.uv = uv;
        mesh.triangles = tri;
        mesh.normals = normals;

        return mesh;
    }
}
