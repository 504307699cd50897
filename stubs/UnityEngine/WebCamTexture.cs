// Stand-in for Unity's engine: WebCamTexture over one stand-in camera device; it plays at the asked size and gives no
// picture.
namespace UnityEngine
{
    public struct WebCamDevice
    {
        internal string m_Name;
        internal bool m_FrontFacing;

        public string name
        {
            get { return m_Name; }
        }

        public bool isFrontFacing
        {
            get { return m_FrontFacing; }
        }
    }

    public sealed class WebCamTexture : Texture
    {
        private readonly int m_RequestedWidth;
        private readonly int m_RequestedHeight;

        public WebCamTexture() : this("", 640, 480)
        {
        }

        public WebCamTexture(string deviceName) : this(deviceName, 640, 480)
        {
        }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
        {
            this.deviceName = string.IsNullOrEmpty(deviceName) ? devices[0].name : deviceName;
            m_RequestedWidth = requestedWidth > 0 ? requestedWidth : 640;
            m_RequestedHeight = requestedHeight > 0 ? requestedHeight : 480;
            width = 16;
            height = 16;
        }

        public static WebCamDevice[] devices
        {
            get { return new[] { new WebCamDevice { m_Name = "Stand-in Camera", m_FrontFacing = true } }; }
        }

        public string deviceName { get; set; }

        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (deviceName != devices[0].name)
            {
                Debug.LogError("Could not start graph: no camera named " + deviceName);
                return;
            }
            // Unity keeps 16 by 16 until the first frame, then gives the camera's actual size,
            // which may differ from the asked one; this stub takes the asked size at once.
            width = m_RequestedWidth;
            height = m_RequestedHeight;
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
