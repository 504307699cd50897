// Stand-in for UnityVMDReader: the frame clock that the motion, emotion and camera players share. Frames advance over
// engine time at 30 fps; the player applies the key frames of the current frame.
using UnityEngine;

namespace UnityVMDReader
{
    public abstract class VMDPlayerBase : MonoBehaviour
    {
        public const float FPS = 30f;

        public VMDReader vmdReader;
        public bool IsLoop = true;
        public bool IsPlaying { get; private set; }

        private float frame;

        protected void Load(string path, byte[] bytes)
        {
            vmdReader = VMDReader.Load(path, bytes);
            frame = 0f;
            OnLoad();
            Apply(frame);
            IsPlaying = true;
        }

        public void Play()
        {
            if (vmdReader != null)
                IsPlaying = true;
        }

        public void Pause()
        {
            IsPlaying = false;
        }

        // Back to frame 0; what was applied stays in place.
        public void Stop()
        {
            IsPlaying = false;
            frame = 0f;
        }

        public void ForwardBack(int addFrame)
        {
            Seek(frame + addFrame);
        }

        public void JumpToPercent(float percent)
        {
            Seek(GetMotionTimeLength() * Mathf.Clamp01(percent));
        }

        public int GetMotionFrame()
        {
            return Mathf.FloorToInt(frame);
        }

        public int GetMotionTimeLength()
        {
            return vmdReader != null ? vmdReader.FrameCount : 0;
        }

        private void Seek(float target)
        {
            if (vmdReader == null)
                return;
            frame = Mathf.Clamp(target, 0f, GetMotionTimeLength());
            Apply(frame);
        }

        protected virtual void Update()
        {
            if (!IsPlaying || vmdReader == null)
                return;
            var length = GetMotionTimeLength();
            frame += Time.deltaTime * FPS;
            if (frame > length)
            {
                if (IsLoop && length > 0)
                {
                    frame %= length;
                }
                else
                {
                    frame = length;
                    IsPlaying = false;
                }
            }
            Apply(frame);
        }

        protected virtual void OnLoad()
        {
        }

        protected abstract void Apply(float atFrame);

        internal const float Scale = LibMMD.MMDSpace.Scale;

        internal static Vector3 ToUnity(Vector3 v)
        {
            return LibMMD.MMDSpace.ToUnityPosition(v);
        }

        internal static Quaternion ToUnity(Quaternion q)
        {
            return LibMMD.MMDSpace.Turn(q);
        }
    }
}
