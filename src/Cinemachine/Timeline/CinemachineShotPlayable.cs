using UnityEngine.Playables;

namespace Cinemachine.Timeline
{
    /// <summary>
    /// Per-clip behaviour that carries the virtual camera the clip shows.
    /// </summary>
    internal sealed class CinemachineShotPlayable : PlayableBehaviour
    {
        public CinemachineVirtualCameraBase VirtualCamera;
    }
}
