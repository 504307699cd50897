/*
 * Holds the body-tracking resource chosen for playback on a shared component made on demand.
 * PlayRes only records whether it is a video and which file, and logs its name.
 */
using Keiwando.NFSO;
using UnityEngine;

namespace Content.Scritps.BodyTracingPage
{
    /// <summary>
    /// Plays a captured body-tracking resource, a video or an image, on the avatar.
    /// </summary>
    public class PoseTrackingPlayerMono : MonoBehaviour
    {
        private static PoseTrackingPlayerMono _instance;

        public bool isVideo;
        public OpenedFile playing;

        public static PoseTrackingPlayerMono Instance
        {
            get
            {
                if (_instance == null)
                {
                    // First access makes a new GameObject to carry the component.
                    _instance = new GameObject("PoseTrackingPlayerMono").AddComponent<PoseTrackingPlayerMono>();
                }
                return _instance;
            }
        }

        public void PlayRes(bool video, OpenedFile file)
        {
            isVideo = video;
            playing = file;
            Debug.LogWarning("PlayRes:" + file.Name);
        }
    }
}
