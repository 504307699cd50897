/*
 * Shows the rear webcam image behind the scene. Enabling resets the webcam to the back camera at
 * 1920x1080, turns on the AR background pass and stops the camera from clearing its background.
 * Each late update then passes the current webcam texture to the material. Disabling restores
 * skybox clearing, turns the pass off, and stops and releases the webcam.
 */
using MediaPipe.FaceMesh;
using UnityEngine;
using Rect = UnityEngine.Rect;

namespace Content.Scritps
{
[RequireComponent(typeof(WebcamInput))]
public class ARBackPage : MonoBehaviour
{
    public Material material;
    public WebcamInput _webcamInput;
    private void LateUpdate()
    {
        material.mainTexture = _webcamInput.Texture;
    }

    void Reset()
    {
        _webcamInput.front = false;
        _webcamInput.ResetRTSize(GetResolution());
    }

    private Vector2Int GetResolution() {
        return new Vector2Int(1920, 1080);
    }

    private void OnEnable()
    {
        Reset();
        ARBackgroudPass.Enable = true;
        EnvInstanceCtrl.Instance.GetCamera().GetResObject().GetComponent<Camera>().clearFlags = CameraClearFlags.Nothing;
    }

    private void OnDisable()
    {
        EnvInstanceCtrl.Instance.GetCamera().GetResObject().GetComponent<Camera>().clearFlags = CameraClearFlags.Skybox;
        ARBackgroudPass.Enable = false;
        _webcamInput.Stop();
        _webcamInput.Release();
    }
}
}
