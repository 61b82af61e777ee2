using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Cinemachine.Timeline
{
    /// <summary>A Timeline track for Cinemachine Virtual Cameras</summary>
    [TrackClipType(typeof(CinemachineShot))]
    [TrackBindingType(typeof(CinemachineBrain))]
    [TrackColor(0.53f, 0.0f, 0.08f)]
    [System.Serializable]
    public class CinemachineTrack : TrackAsset
    {
        /// <summary>Creates the Timeline mixer for this track</summary>
        /// <param name="graph">The graph that owns the Playable</param>
        /// <param name="go">The gameObject that the graph is attached to</param>
        /// <param name="inputCount">The number of clips intersecting at any point in this track</param>
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            // Clip labels are refreshed from the resolved cameras each time the mixer is built.
            // Clips whose camera does not resolve keep their old label.
            foreach (var clip in GetClips())
            {
                // The cast throws for any clip asset that is not a CinemachineShot.
                var shot = (CinemachineShot)clip.asset;
                var vcam = shot.VirtualCamera.Resolve(graph.GetResolver());
                if (vcam != null)
                    clip.displayName = vcam.Name;
            }
            // The mixer is created with no inputs, then given one input per clip.
            var handle = ScriptPlayable<CinemachineMixer>.Create(graph, 0);
            handle.SetInputCount(inputCount);
            return handle;
        }
    }
}
