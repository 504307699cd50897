// Stand-in for Unity's engine: CanvasScaler; each frame it sets its canvas's scaleFactor from the screen size, as Unity does.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent]
    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight,
            Expand,
            Shrink
        }

        [SerializeField]
        private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;

        [SerializeField]
        protected float m_ReferencePixelsPerUnit = 100f;

        [SerializeField]
        protected float m_ScaleFactor = 1f;

        [SerializeField]
        protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);

        [SerializeField]
        protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;

        [SerializeField]
        [Range(0f, 1f)]
        protected float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode
        {
            get { return m_UiScaleMode; }
            set { m_UiScaleMode = value; }
        }

        public float referencePixelsPerUnit
        {
            get { return m_ReferencePixelsPerUnit; }
            set { m_ReferencePixelsPerUnit = value; }
        }

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = Mathf.Max(0.01f, value); }
        }

        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
            set { m_ReferenceResolution = value; }
        }

        public ScreenMatchMode screenMatchMode
        {
            get { return m_ScreenMatchMode; }
            set { m_ScreenMatchMode = value; }
        }

        public float matchWidthOrHeight
        {
            get { return m_MatchWidthOrHeight; }
            set { m_MatchWidthOrHeight = value; }
        }

        /// <summary>
        /// Unity's scaler sets the canvas back to a factor of 1 when disabled and passes
        /// referencePixelsPerUnit on to the canvas; this one does neither.
        /// </summary>
        protected virtual void OnEnable()
        {
            Handle();
        }

        protected virtual void Update()
        {
            Handle();
        }

        protected virtual void Handle()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace)
                return;
            switch (m_UiScaleMode)
            {
                case ScaleMode.ScaleWithScreenSize:
                    canvas.scaleFactor = ScaleWithScreenSize();
                    break;
                case ScaleMode.ConstantPhysicalSize:
                    // This stub fixes the unit to points and uses 96 dpi when the screen reports
                    // none; Unity lets the physical unit and fallback dpi be set, with these as
                    // defaults.
                    canvas.scaleFactor = (Screen.dpi == 0f ? 96f : Screen.dpi) / 72f;
                    break;
                default:
                    canvas.scaleFactor = m_ScaleFactor;
                    break;
            }
        }

        private float ScaleWithScreenSize()
        {
            var w = Screen.width / m_ReferenceResolution.x;
            var h = Screen.height / m_ReferenceResolution.y;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand:
                    return Mathf.Min(w, h);
                case ScreenMatchMode.Shrink:
                    return Mathf.Max(w, h);
                default:
                    return Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(w, 2f), Mathf.Log(h, 2f), m_MatchWidthOrHeight));
            }
        }
    }
}
