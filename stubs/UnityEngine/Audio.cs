// Stand-in for the Unity engine's audio. Nothing is heard: a source keeps its clip and settings.
namespace UnityEngine
{
    /// <summary>
    /// Play does nothing here; Unity starts the clip.
    /// </summary>
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;

        /// <summary>Nothing is heard, so no clip is ever still playing.</summary>
        public bool isPlaying { get { return false; } }

        public void Play() { }
    }
}
