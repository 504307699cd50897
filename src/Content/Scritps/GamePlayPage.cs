/*
 * Puts the scene into a play mode while the page is enabled and returns it to the editor setup
 * when the page is disabled. Entering turns off the camera's editor controller and transform
 * gizmo, binds scene colliders, adds PlayerMovement to the avatar and CameraMovement to the
 * camera, and restores poses stored in GlobalInteraction.avatarGameData. Leaving stores the
 * current camera and avatar poses there, re-enables the editor tools, removes the movement
 * components and colliders, and returns the camera to the home editor view.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Content.Scritps
{
    public class GamePlayPage : MonoBehaviour
    {
        public Toggle bindCamera;

        void Start()
        {
            // The toggle is read once on entering and is then followed live through this listener.
            bindCamera.onValueChanged.AddListener(OnBindCamera);
        }

        private void OnBindCamera(bool arg0)
        {
            var cameraObj = EnvInstanceCtrl.Instance.GetCamera().GetResObject();
            var avatar = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Avator).GetResObject();
            // Only the avatar's PlayerMovement is updated, so the toggle takes effect while play
            // mode is active.
            avatar.GetComponent<PlayerMovement>().bindCamera = arg0;
            var cameraMove = cameraObj.GetComponent<CameraMovement>();
        }

        public void OnEnable()
        {
            EnterGamePlayMode();
        }

        public void OnDisable()
        {
            ExitGamePlayMode();
        }

        void ExitGamePlayMode()
        {
            var cameraObj = EnvInstanceCtrl.Instance.GetCamera().GetResObject();
            var avatarCtrl = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Avator);

            // Poses are stored before the avatar transform is reset, so the next enter can put
            // camera and avatar back where they were.
            GlobalInteraction.avatarGameData.editCameraPose = cameraObj.transform.localPosition;
            GlobalInteraction.avatarGameData.editCameraRotation = cameraObj.transform.localEulerAngles;
            GlobalInteraction.avatarGameData.avatarPos = avatarCtrl.GetResObject().transform.localPosition;
            GlobalInteraction.avatarGameData.avatarEuler = avatarCtrl.GetResObject().transform.localEulerAngles;

            //whenExit
            cameraObj.GetComponent<CameraInterController>().enabled = true;
            cameraObj.GetComponent<RuntimeGizmos.TransformGizmo>().enabled = true; //启动Gizmo
            // Unity's Destroy removes the components at the end of the frame, not at once.
            GameObject.Destroy(cameraObj.GetComponent<CameraMovement>());
            GameObject.Destroy(avatarCtrl.GetResObject().GetComponent<PlayerMovement>());
            // Resets the avatar's transform before returning to the editor view.
            Util.ResetTrans(avatarCtrl.GetResObject().transform);
            EnvInstanceCtrl.Instance.GetScene().RemoveCollider();
            VRMInstanceCtrl.Instance.ResumeCameraToHomeEditor();
        }

        void EnterGamePlayMode()
        {
            // Colliders are bound before the movement components are added, and they are removed
            // again on exit.
            EnvInstanceCtrl.Instance.GetScene().BindCollider();
            var cameraObj = EnvInstanceCtrl.Instance.GetCamera().GetResObject();
            //closeCameraCtrl and Gizmo
            cameraObj.GetComponent<CameraInterController>().enabled = false;
            cameraObj.GetComponent<RuntimeGizmos.TransformGizmo>().enabled = false;

            var avatarCtrl = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Avator);
            var playerCtl = Util.AddMissingComponent<PlayerMovement>(avatarCtrl.GetResObject());
            playerCtl.followCamera = cameraObj;
            // Starts from the toggle's current state.
            playerCtl.bindCamera = bindCamera.isOn;
            Util.AddMissingComponent<CameraMovement>(cameraObj).player = avatarCtrl.GetResObject();

            cameraObj.transform.localPosition = GlobalInteraction.avatarGameData.editCameraPose;
            cameraObj.transform.localEulerAngles = GlobalInteraction.avatarGameData.editCameraRotation;
            avatarCtrl.GetResObject().transform.localPosition = GlobalInteraction.avatarGameData.avatarPos;
            avatarCtrl.GetResObject().transform.localEulerAngles = GlobalInteraction.avatarGameData.avatarEuler;
        }
    }
}
