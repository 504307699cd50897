// Stand-in for MediaPipe FaceMesh: the webcam input, over Unity's WebCamTexture device.
using System;
using UnityEngine;

namespace MediaPipe.FaceMesh
{
    public class WebcamInput : MonoBehaviour
    {
        public static event Action<bool> OnPlaySuccesse;

        public bool front = true;
        [SerializeField] private Vector2Int _resolution = new Vector2Int(1920, 1080);

        private WebCamTexture _webcam;

        public Texture Texture
        {
            get { return _webcam != null && _webcam.isPlaying ? _webcam : null; }
        }

        private void Start()
        {
            if (_webcam == null)
                Play();
        }

        private void OnDestroy()
        {
            Stop();
            Release();
        }

        public void ResetRTSize(Vector2Int size)
        {
            if (_webcam != null && _webcam.isPlaying && size == _resolution)
                return;
            _resolution = size;
            Stop();
            Release();
            Play();
        }

        public void Stop()
        {
            if (_webcam != null)
                _webcam.Stop();
        }

        public void Release()
        {
            if (_webcam != null)
                Destroy(_webcam);
            _webcam = null;
        }

        private void Play()
        {
            var devices = WebCamTexture.devices;
            if (devices.Length == 0)
            {
                OnPlaySuccesse?.Invoke(false);
                return;
            }
            var device = devices[0];
            foreach (var d in devices)
            {
                if (d.isFrontFacing == front)
                {
                    device = d;
                    break;
                }
            }
            _webcam = new WebCamTexture(device.name, _resolution.x, _resolution.y);
            _webcam.Play();
            OnPlaySuccesse?.Invoke(_webcam.isPlaying);
        }
    }
}
