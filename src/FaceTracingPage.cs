/*
 * Drives the scene avatar's face from webcam face tracking. Each LateUpdate feeds the webcam frame
 * through a FacePipeline, derives mouth, head and per-eye values, then applies them as morphs and
 * head rotation. Four sliders tune each eye's min and max sensitivity; they are stored in the
 * shared system cache and pushed into the eye calculators. The on-screen content is hidden after
 * three idle seconds while the camera toggle is off. The preview box and webcam texture size
 * follow screen orientation.
 */
using System.Collections;
using System.Collections.Generic;
using MediaPipe.FaceMesh;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using static Unity.Mathematics.math;
using Graphics = UnityEngine.Graphics;
using Content.Scritps.MediaPipe;
using Content.Scritps;
using UnityEngine.Events;
using TMPro;
using static UnityVMDReader.UnityVMDPlayer;

public class FaceTracingPage : MonoBehaviour
{
    #region Editable attributes

    /// <summary>
    /// When true, each left-eye getter reads the pipeline's right-eye detector and each right-eye
    /// getter the left one.
    /// </summary>
    public bool flip = true;

    [SerializeField] private WebcamInput _webcam = null;
    [Space]
    [SerializeField] private ResourceSet _resources = null;
    [SerializeField] private Shader _shader = null;

    public Slider leftEyeMinSensitivity;
    public Slider leftEyeMaxSensitivity;
    public Slider rightEyeMinSensitivity;
    public Slider rightEyeMaxSensitivity;

    public CanvasGroup playContent;

    public RawImage cameraTexture;
    public GameObject cameraContent;

    public Toggle toggleCamera;
    public FaceTracingDebug debugHelper;
    public bool debugRender = false;
    #endregion

    #region Private members

    private FacePipeline _pipeline;

    private Material _material;
    #endregion

    /// <summary>
    /// Rebuilt on every OnEnable from the cached sensitivities. Unity calls OnEnable before Start,
    /// so it already exists when Start and the slider handlers use it.
    /// </summary>
    public FaceLandMarkDataCal faceLandMarkDataCal;

    Coroutine idleCoroutine;

    void Start()
    {
        _material = new Material(_shader);

        DictDataManager.AppSystemCacheData cache = DictDataManager.Instance.GetSysCache();
        leftEyeMinSensitivity.SetValueWithoutNotify(cache.leftEyeMinValue);
        // Max sliders show the complement of the stored max: a cached 0.3 puts the slider at 0.7,
        // and the max handlers invert it back on change.
        leftEyeMaxSensitivity.SetValueWithoutNotify(1 - cache.leftEyeMaxValue);
        rightEyeMinSensitivity.SetValueWithoutNotify(cache.rightEyeMinValue);
        rightEyeMaxSensitivity.SetValueWithoutNotify(1 - cache.rightEyeMaxValue);
        leftEyeMinSensitivity.onValueChanged.AddListener(OnLeftMinValueChange);
        leftEyeMaxSensitivity.onValueChanged.AddListener(OnLeftMaxValueChange);
        rightEyeMinSensitivity.onValueChanged.AddListener(OnRightMinValueChange);
        rightEyeMaxSensitivity.onValueChanged.AddListener(OnRightMaxValueChange);
        // The listener is attached while the toggle is off and the content hidden. The toggle is
        // then set on silently and OnCameraOn is called directly, so the preview shows and the
        // idle timer starts.
        toggleCamera.SetIsOnWithoutNotify(false);
        cameraContent.gameObject.SetActive(false);
        toggleCamera.onValueChanged.AddListener(OnCameraOn);
        toggleCamera.SetIsOnWithoutNotify(true);
        OnCameraOn(true);
    }

    private void OnCameraOn(bool arg0)
    {
        cameraContent.gameObject.SetActive(arg0);
        // Every interaction handler restores full opacity and restarts the three-second idle
        // timer.
        ResetIdle();
    }

    private void OnLeftMinValueChange(float arg0)
    {
        DictDataManager.AppSystemCacheData cache = DictDataManager.Instance.GetSysCache();
        cache.leftEyeMinValue = arg0;
        faceLandMarkDataCal.leye.UpdateStrengthValue(cache.leftEyeMinValue, cache.leftEyeMaxValue);
        ResetIdle();
    }
    private void OnLeftMaxValueChange(float arg0)
    {
        DictDataManager.AppSystemCacheData cache = DictDataManager.Instance.GetSysCache();

        // A slider value of 0.8 stores 0.2. The min handlers store their value unchanged.
        cache.leftEyeMaxValue = 1 - arg0;
        faceLandMarkDataCal.leye.UpdateStrengthValue(cache.leftEyeMinValue, cache.leftEyeMaxValue);
        ResetIdle();
    }
    private void OnRightMinValueChange(float arg0)
    {
        DictDataManager.AppSystemCacheData cache = DictDataManager.Instance.GetSysCache();
        cache.rightEyeMinValue = arg0;
        faceLandMarkDataCal.reye.UpdateStrengthValue(cache.rightEyeMinValue, cache.rightEyeMaxValue);
        ResetIdle();
    }

    private void OnRightMaxValueChange(float arg0)
    {
        DictDataManager.AppSystemCacheData cache = DictDataManager.Instance.GetSysCache();
        cache.rightEyeMaxValue = 1 - (arg0);
        faceLandMarkDataCal.reye.UpdateStrengthValue(cache.rightEyeMinValue, cache.rightEyeMaxValue);
        ResetIdle();
    }

    void OnDestroy()
    {
        // The pipeline lives across disable and enable cycles and is disposed only here, together
        // with the debug material.
        _pipeline.Dispose();
        Destroy(_material);
    }
    bool portrait = true;
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            ResetIdle();
        }

        // Current orientation is compared with the last applied one, so sizes reset only on a
        // change. A square screen counts as portrait.
        if ((Screen.width <= Screen.height) != portrait)
        {
            ResetImageSize();
        }


    }
    private void ResetImageSize()
    {
        portrait = Screen.width <= Screen.height;

        cameraContent.GetComponent<RectTransform>().sizeDelta = portrait ? new Vector2(400, 700) : new Vector2(700, 400);
        // The preview box and the webcam texture swap width and height together.
        _webcam.ResetRTSize(portrait ? new Vector2Int(1080, 1920) : new Vector2Int(1920, 1080));
    }

    void OnDisable()
    {
        _webcam.Stop();
        _webcam.Release();
    }

    private void ResetIdle()
    {
        playContent.alpha = 1;
        // Any running countdown is stopped first, so only the latest interaction's timer can hide
        // the content.
        if (idleCoroutine != null)
        {
            StopCoroutine(idleCoroutine);
            idleCoroutine = null;
        }

        idleCoroutine = StartCoroutine(_ResetIdle());
    }

    private IEnumerator _ResetIdle()
    {
        yield return new WaitForSeconds(3);

        // After three seconds the content is hidden only if the camera toggle is off; with the
        // camera on it stays visible.
        if (!toggleCamera.isOn)
        {
            playContent.alpha = 0;
        }
    }

    void LateUpdate()
    {
        // Nothing runs until the webcam has produced a texture.
        if (_webcam.Texture == null) return;

        // Feed the webcam image into the pipeline.
        _pipeline.ProcessImage(_webcam.Texture);

        cameraTexture.texture = _webcam.Texture;

        // Order matters: the pipeline runs first, then the eye calculators, then mouth and head
        // from the filtered vertices, then the avatar drivers, so the avatar receives this frame's
        // values.
        faceLandMarkDataCal.Update();

        faceLandMarkDataCal.calcMouthData = CalcMouth.calcMouth(_pipeline.FilterFaceVertexArray);
        faceLandMarkDataCal.calcHeadData = CalcHead.calcHead(_pipeline.FilterFaceVertexArray);

        debugHelper.DebugInfo(_pipeline);

        DriverMorph();
        DriverHead();
    }

    
    void OnEnable()
    {

        // Morph and head APIs are built only when a scene avatar controller exists; otherwise
        // DriverMorph and DriverHead do nothing.
        if (HomeInstanceCtrl.Instance.GetSceneAvatarCtrl() != null)
        {
            GameObject avatar = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Avator).GetResObject();
            _unityMorphAPI = new UnityMorphAPI(avatar.transform);
            _unityHeadTrackingAPI = new UnityHeadTrackingAPI(avatar.GetComponentInChildren<Animator>());
        }
        if (_pipeline == null) _pipeline = new FacePipeline(_resources);

        DictDataManager.AppSystemCacheData cache = DictDataManager.Instance.GetSysCache();
        // Each eye calculator gets the two fixed constants, that eye's cached min and max, and the
        // height and width getters, which follow flip.
        faceLandMarkDataCal = new FaceLandMarkDataCal()
        {
            leye = new FaceLandMarkDataCal.DistanceCal(0.9f, 1.2f, cache.leftEyeMinValue, cache.leftEyeMaxValue, GetLeftEyeHeight, GetLeftEyeWidth),
            reye = new FaceLandMarkDataCal.DistanceCal(0.9f, 1.2f, cache.rightEyeMinValue, cache.rightEyeMaxValue, GetRightEyeHeight, GetRightEyeWidth)

        };
        ResetIdle();
        ResetImageSize();
    }

    private float GetLeftEyeHeight()
    {
        if (flip)
        {
            return _pipeline.LandmarkDetectorEyeR.GetHeight();
        }
        else
        {
            return _pipeline.LandmarkDetectorEyeL.GetHeight();
        }
    }
    private float GetRightEyeHeight()
    {
        if (flip)
        {
            return _pipeline.LandmarkDetectorEyeL.GetHeight();
        }
        else
        {
            return _pipeline.LandmarkDetectorEyeR.GetHeight();
        }
    }
    float GetLeftEyeWidth()
    {
        if (flip)
        {
            return _pipeline.LandmarkDetectorEyeR.GetWidth();
        }
        else
        {
            return _pipeline.LandmarkDetectorEyeL.GetWidth();
        }
    }
    float GetRightEyeWidth()
    {
        if (flip)
        {
            return _pipeline.LandmarkDetectorEyeL.GetWidth();
        }
        else
        {
            return _pipeline.LandmarkDetectorEyeR.GetWidth();
        }
    }
    UnityMorphAPI _unityMorphAPI;
    UnityHeadTrackingAPI _unityHeadTrackingAPI;
    public void DriverMorph()
    {
        if (_unityMorphAPI != null)
        {
            _unityMorphAPI.Morph("あ", faceLandMarkDataCal.calcMouthData.a);
            _unityMorphAPI.Morph("い", faceLandMarkDataCal.calcMouthData.i);
            _unityMorphAPI.Morph("う", faceLandMarkDataCal.calcMouthData.u);
            _unityMorphAPI.Morph("え", faceLandMarkDataCal.calcMouthData.e);
            _unityMorphAPI.Morph("お", faceLandMarkDataCal.calcMouthData.o);

            // Wink morphs take the complement of each eye's blendShapeValue: 1 gives no wink, and
            // 0.2 gives 0.8.
            _unityMorphAPI.Morph("ウィンク", 1.0f - faceLandMarkDataCal.leye.blendShapeValue);
            _unityMorphAPI.Morph("ウィンク右", 1.0f - faceLandMarkDataCal.reye.blendShapeValue);
        }
    }

    void DriverHead()
    {
        if (_unityHeadTrackingAPI != null)
        {
            // The head is driven by the forward and up vectors and then by the Euler angles, both
            // from the same frame's head data.
            _unityHeadTrackingAPI.DriverRotation(faceLandMarkDataCal.calcHeadData.forward, faceLandMarkDataCal.calcHeadData.up);
            _unityHeadTrackingAPI.DriverEuler(faceLandMarkDataCal.calcHeadData.euler);
        }
    }

    void OnDrawGizmos()
    {
        if (_unityHeadTrackingAPI != null)
        {
            var n = Quaternion.LookRotation(faceLandMarkDataCal.calcHeadData.forward, faceLandMarkDataCal.calcHeadData.up);

            var e = n.eulerAngles;
            e.x *= -1;
            var rh = Quaternion.Euler(e);

            // Draws the head bone's forward, up and right axes, one unit long, in red, green and
            // blue.
            var head = _unityHeadTrackingAPI.animator.GetBoneTransform(HumanBodyBones.Head);
            Vector3 headP = head.position;
            Gizmos.color = Color.red;
            Gizmos.DrawLine(headP, headP + head.forward);
            Gizmos.color = Color.green;
            Gizmos.DrawLine(headP, headP + head.up);
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(headP, headP + head.right);
        }
    }

    #region Callback procedures

    // Renderer callback for debug
    void OnRenderObject()
    {
        // Only draws the refined face mesh when debugRender is set.
        if (!debugRender) return;

        var m = float4x4.Translate(float3(-0.875f, -0.5f, 0));

        // Paint the refined face mesh
        _material.SetBuffer("_Vertices", _pipeline.RefinedFaceVertexBuffer);
        _material.SetPass(1);
        Graphics.DrawMeshNow(_resources.faceLineTemplate, m);
    }
    #endregion
}
