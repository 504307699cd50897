using UnityEngine;
using UnityEngine.UI;

namespace Content.Scritps
{
    /// <summary>
    /// Page that switches the scene into play mode while enabled and back to edit mode when
    /// disabled, keeping the camera and avatar poses of each mode.
    /// </summary>
    public class GamePlayPage : MonoBehaviour
    {
        public Toggle bindCamera;

        void Start()
        {
            bindCamera.onValueChanged.AddListener(OnBindCamera);
        }

        private void OnBindCamera(bool arg0)
        {
            // Only the avatar's flag is updated here; the CameraMovement lookup has no effect.
            var v = EnvInstanceCtrl.Instance.GetCamera().GetResObject();
            var avatar = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Avator).GetResObject();
            avatar.GetComponent<PlayerMovement>().bindCamera = arg0;
            var cameraMove = v.GetComponent<CameraMovement>();
        }

        public void OnEnable()
        {
            EnterGamePlayMode();
        }

        public void OnDisable()
        {
            ExitGamePlayMode();
        }

        /// <summary>
        /// The current play-mode poses are stored first, because ResetTrans and the return to the
        /// home editor below move these objects.
        /// </summary>
        void ExitGamePlayMode()
        {
            var b = EnvInstanceCtrl.Instance.GetCamera().GetResObject();
            var CHBase = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Avator);

            GlobalInteraction.avatarGameData.editCameraPose = b.transform.localPosition;
            GlobalInteraction.avatarGameData.editCameraRotation = b.transform.localEulerAngles;
            GlobalInteraction.avatarGameData.avatarPos = CHBase.GetResObject().transform.localPosition;
            GlobalInteraction.avatarGameData.avatarEuler = CHBase.GetResObject().transform.localEulerAngles;

            //whenExit
            b.GetComponent<CameraInterController>().enabled = true;
            b.GetComponent<RuntimeGizmos.TransformGizmo>().enabled = true; //启动Gizmo
            // The play-mode components are destroyed rather than disabled, so EnterGamePlayMode
            // adds them again on the next entry.
            GameObject.Destroy(b.GetComponent<CameraMovement>());
            GameObject.Destroy(CHBase.GetResObject().GetComponent<PlayerMovement>());
            Util.ResetTrans(CHBase.GetResObject().transform);
            EnvInstanceCtrl.Instance.GetScene().RemoveCollider();
            VRMInstanceCtrl.Instance.ResumeCameraToHomeEditor();
        }

        void EnterGamePlayMode()
        {
            // The scene collider is bound before PlayerMovement is added, so the avatar has ground
            // to move on from its first frame.
            EnvInstanceCtrl.Instance.GetScene().BindCollider();
            var b = EnvInstanceCtrl.Instance.GetCamera().GetResObject();
            //closeCameraCtrl and Gizmo
            b.GetComponent<CameraInterController>().enabled = false;
            b.GetComponent<RuntimeGizmos.TransformGizmo>().enabled = false;

            var CHBase = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Avator);
            var playerCtl = Util.AddMissingComponent<PlayerMovement>(CHBase.GetResObject());
            playerCtl.followCamera = b;
            playerCtl.bindCamera = bindCamera.isOn;
            Util.AddMissingComponent<CameraMovement>(b).player = CHBase.GetResObject();

            // Restores the poses saved on the last exit, so play mode resumes where it was left.
            b.transform.localPosition = GlobalInteraction.avatarGameData.editCameraPose;
            b.transform.localEulerAngles = GlobalInteraction.avatarGameData.editCameraRotation;
            CHBase.GetResObject().transform.localPosition = GlobalInteraction.avatarGameData.avatarPos;
            CHBase.GetResObject().transform.localEulerAngles = GlobalInteraction.avatarGameData.avatarEuler;
        }
    }
}
