// Stand-in for Unity's engine: AudioSource; a played clip counts as playing for its length in engine time.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private AudioClip _clip;
        private bool _playing;
        private bool _paused;
        private float _startTime;
        private float _position;

        /// <summary>
        /// The volume is kept but changes nothing in this stub, since no sound is produced; in
        /// Unity it scales the source's output level.
        /// </summary>
        public float volume = 1f;
        public bool loop;

        public AudioClip clip
        {
            get { return _clip; }
            set
            {
                if (ReferenceEquals(_clip, value))
                    return;
                Stop();
                _clip = value;
            }
        }

        private float Length
        {
            get { return _clip != null ? _clip.length : 0f; }
        }

        // True while the clip sounds; a clip that has run out stops here, and its time goes back to 0.
        private bool Running
        {
            get
            {
                // Disabling the source does not stop playback in this stub, whereas in Unity a
                // disabled AudioSource stops playing.
                if (!_playing || _paused || _clip == null)
                    return false;
                if (loop ? Length > 0f : Time.time - _startTime < Length)
                    return true;
                _playing = false;
                _position = 0f;
                return false;
            }
        }

        public bool isPlaying
        {
            get { return Running; }
        }

        public float time
        {
            get
            {
                if (!Running)
                    return _position;
                var t = Time.time - _startTime;
                return loop ? t % Length : t;
            }
            set
            {
                if (_clip == null)
                    return;
                var running = Running;
                _position = Mathf.Clamp(value, 0f, Length);
                if (running)
                    _startTime = Time.time - _position;
            }
        }

        public void Play()
        {
            if (_clip == null)
            {
                Debug.LogWarning("AudioSource.Play: no clip");
                return;
            }
            _playing = true;
            _paused = false;
            _startTime = Time.time - (_position < Length ? _position : 0f);
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _position = 0f;
        }

        public void Pause()
        {
            if (!Running)
                return;
            _position = time;
            _paused = true;
        }

        public void UnPause()
        {
            if (!_paused)
                return;
            _paused = false;
            _startTime = Time.time - _position;
        }
    }
}

namespace UnityEngine
{
    // The ears of the scene; nothing is heard.
    public class AudioListener : Behaviour
    {
    }
}
