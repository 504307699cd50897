// Stand-in for Unity's engine: Camera, with projection math over the fixed screen; rendering does nothing.
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public int cullingMask = -1;
        public Color backgroundColor;
        public float depth;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public RenderTexture targetTexture;

        public static Camera main
        {
            get
            {
                foreach (var go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    var cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled)
                        return cam;
                }
                return null;
            }
        }

        public int pixelWidth
        {
            // The screen size is used even when targetTexture is set, unlike Unity, whose pixel
            // size follows the render target and the viewport rect.
            get { return Screen.width; }
        }

        public int pixelHeight
        {
            get { return Screen.height; }
        }

        public float aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        /// <summary>
        /// Draws nothing and leaves targetTexture as it is, unlike Unity, where Render draws the
        /// camera's view into its target.
        /// </summary>
        public void Render()
        {
        }

        // Screen point (pixels, z = distance along the view) of a world point.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = transform.InverseTransformPoint(position);
            var half = HalfHeight(local.z);
            var x = local.x / (half * aspect);
            var y = local.y / half;
            return new Vector3((x + 1f) * 0.5f * pixelWidth, (y + 1f) * 0.5f * pixelHeight, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var half = HalfHeight(position.z);
            var x = (position.x / pixelWidth * 2f - 1f) * half * aspect;
            var y = (position.y / pixelHeight * 2f - 1f) * half;
            return transform.TransformPoint(new Vector3(x, y, position.z));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var far = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
            return new Ray(orthographic ? near : transform.position, orthographic ? transform.forward : far - near);
        }

        private float HalfHeight(float distance)
        {
            return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * (distance == 0f ? 1e-5f : distance);
        }
    }
}
