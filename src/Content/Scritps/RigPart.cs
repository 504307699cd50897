/*
 * Binds a humanoid Animator's bones to Animation Rigging constraints so that the head, hands and
 * feet can be grabbed with the pointer and dragged. InitAnimator wires each constraint to its
 * bones and snaps every interaction handle onto its bone. It then subscribes press handlers on the
 * handles and turns every constraint and handle collider off. A press sets the matching constraint
 * weight to 1 and broadcasts which body part was touched, and a false flag sets it back to 0.
 * Every LateUpdate snaps the handles of inactive constraints back to their bones, while active
 * handles follow the mouse at their own camera depth.
 */
using System;
using UnityEngine;
using MILAREL.UI;
using UnityEngine.Animations.Rigging;

namespace Content.Scritps {
    /// <summary>
    /// The component has to sit at or under the Animator it drives, because SetHip and SetChest
    /// find that Animator through GetComponentInParent rather than through bindAnimator.
    /// </summary>
    public class RigPart : MonoBehaviour {
        #region CollecttedReference( can reset from TPose)

        /// <summary>
        /// Aim constraint on the head bone; its first source object is both the aim target and the
        /// grab handle for the head.
        /// </summary>
        public MultiAimConstraint head;

        public MultiAimConstraint spine;

        /// <summary>
        /// Two-bone IK chains from upper arm to hand; each data.target is the draggable handle and
        /// must carry a Collider for EnableCollider.
        /// </summary>
        public TwoBoneIKConstraint leftHand;

        public TwoBoneIKConstraint rightHand;

        /// <summary>
        /// Leg chains run from upper leg to foot, with the same handle rules as the hands.
        /// </summary>
        public TwoBoneIKConstraint leftFoot;

        public TwoBoneIKConstraint rightFoot;
        /// <summary>
        /// Pins the hips to its first source object, which SetHip places on the hip bone.
        /// </summary>
        public MultiParentConstraint root_pose_interaction;

        /// <summary>
        /// Hip rotation recorded on every SetHip call.
        /// </summary>
        Quaternion hipInitRotation;
        public MultiPositionConstraint lFootInteractionPose;
        public MultiPositionConstraint rFootInteractionPose;
        public GameObject chestInteraction;
        bool chestInteractionActive;
        public GameObject upperChestInteraction;
        /// <summary>
        /// Moved every LateUpdate, either to the main camera or onto full_look_at.
        /// </summary>
        public GameObject auto_look_at_camera;
        /// <summary>
        /// Point that SetSpine keeps one unit in front of the head.
        /// </summary>
        public GameObject full_look_at;
        #endregion

        Transform bagTrans => bindAnimator.transform; // 预计不支持从子节点
        Transform bagSource => bindAnimator.transform; // 包子等背包绑定的节点-[弃用]
        Quaternion bagInitQuaternion; // 包子初期rotation
        /// <summary>
        /// Set by InitAnimator; bagTrans, SetHeadAim and SetSpine read it, so they need
        /// InitAnimator to have run first.
        /// </summary>
        [SerializeField] Animator bindAnimator;

        public void InitAnimator(Animator animator) {
            bindAnimator = animator;

            Transform hip = animator.GetBoneTransform(HumanBodyBones.Hips);
            root_pose_interaction.data.constrainedObject = hip.transform;

            var headTrans = animator.GetBoneTransform(HumanBodyBones.Head);
            head.data.constrainedObject = headTrans;
            // Chooses the local axis of the head bone that points closest to world forward (and
            // world up below), so the aim works whatever bone orientation the model uses.
            head.data.aimAxis = GetAimX(headTrans);
            head.data.upAxis = GetUpX(headTrans);

            var chest = animator.GetBoneTransform(HumanBodyBones.Chest);
            spine.data.constrainedObject = chest;
            spine.data.aimAxis = GetAimX(chest);
            spine.data.upAxis = GetUpX(chest);

            leftHand.data.root = animator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
            leftHand.data.mid = animator.GetBoneTransform(HumanBodyBones.LeftLowerArm);
            leftHand.data.tip = animator.GetBoneTransform(HumanBodyBones.LeftHand);

            rightHand.data.root = animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
            rightHand.data.mid = animator.GetBoneTransform(HumanBodyBones.RightLowerArm);
            rightHand.data.tip = animator.GetBoneTransform(HumanBodyBones.RightHand);

            leftFoot.data.root = animator.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
            leftFoot.data.mid = animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
            leftFoot.data.tip = animator.GetBoneTransform(HumanBodyBones.LeftFoot);

            rightFoot.data.root = animator.GetBoneTransform(HumanBodyBones.RightUpperLeg);
            rightFoot.data.mid = animator.GetBoneTransform(HumanBodyBones.RightLowerLeg);
            rightFoot.data.tip = animator.GetBoneTransform(HumanBodyBones.RightFoot);

            // Runs only after every bone is assigned, because the Set methods copy positions from
            // constrainedObject and tip.
            MapInteractionPosition();

            RegisterInteractionAction();
            // Each Interaction call snaps its handle before zeroing the weight, so the rig starts
            // inactive and aligned with the current pose.
            InteractionHipRoot(false);
            InteractionHead(false);
            InteractionChest(false);
            InteractionSpine(false);
            InteractionLHand(false);
            InteractionRHand(false);
            InteractionLFoot(false);
            InteractionRFoot(false);
            EnableCollider(false);
        }

        /// <summary>
        /// Toggles the colliders on the six grab handles: both hands, the head source, the upper
        /// chest and both feet.
        /// </summary>
        public void EnableCollider(bool enableCollider) {
            leftHand.data.target.GetComponent<Collider>().enabled = enableCollider;
            rightHand.data.target.GetComponent<Collider>().enabled = enableCollider;
            head.data.sourceObjects[0].transform.GetComponent<Collider>().enabled = enableCollider;

            upperChestInteraction.GetComponent<Collider>().enabled = enableCollider;

            leftFoot.data.target.GetComponent<Collider>().enabled = enableCollider;
            rightFoot.data.target.GetComponent<Collider>().enabled = enableCollider;
        }

        /// <summary>
        /// Handlers are added with +=, so each call adds another subscription on the same handles.
        /// </summary>
        void RegisterInteractionAction() {
            UGUIEventListener.Get(leftHand.data.target.gameObject).onPress += OnPressLHand;
            UGUIEventListener.Get(rightHand.data.target.gameObject).onPress += OnPressRHand;
            UGUIEventListener.Get(head.data.sourceObjects[0].transform.gameObject).onPress += OnPressHead;
            UGUIEventListener.Get(upperChestInteraction).onPress += OnUpperChestInteraction;
            UGUIEventListener.Get(leftFoot.data.target.gameObject).onPress += OnPressLFoot;
            UGUIEventListener.Get(rightFoot.data.target.gameObject).onPress += OnPressRFoot;
        }

        /// <summary>
        /// The constraint follows the flag, but only a true flag broadcasts the touched part.
        /// </summary>
        void OnPressLFoot(GameObject obj, bool press) {
            InteractionLFoot(press);
            if(press) {
                GlobalInteraction.Invoke(GlobalInteractionMessageId.TouchAvatarPart, HumanBodyBones.LeftFoot);
            }
        }

        void OnPressRFoot(GameObject obj, bool press) {
            InteractionRFoot(press);
            if(press) {
                GlobalInteraction.Invoke(GlobalInteractionMessageId.TouchAvatarPart, HumanBodyBones.RightFoot);
            }
        }

        /// <summary>
        /// Upper chest only broadcasts the touch and changes no constraint.
        /// </summary>
        void OnUpperChestInteraction(GameObject obj, bool press) {
            if(press) {
                GlobalInteraction.Invoke(GlobalInteractionMessageId.TouchAvatarPart, HumanBodyBones.UpperChest);
            }
        }


        /// <summary>
        /// Switches the hip root constraint and the chest flag together, and broadcasts nothing.
        /// </summary>
        private void OnPressChest(GameObject arg1, bool arg2) {
            InteractionHipRoot(arg2);
            InteractionChest(arg2);
        }

        private void OnPressHead(GameObject arg1, bool arg2) {
            InteractionHead(arg2);
            if(arg2) {
                GlobalInteraction.Invoke(GlobalInteractionMessageId.TouchAvatarPart, HumanBodyBones.Head);
            }
        }

        private void OnPressRHand(GameObject arg1, bool arg2) {
            InteractionRHand(arg2);
            if(arg2) {
                GlobalInteraction.Invoke(GlobalInteractionMessageId.TouchAvatarPart, HumanBodyBones.RightHand);
            }
        }

        private void OnPressLHand(GameObject arg1, bool arg2) {
            InteractionLHand(arg2);
            if(arg2) {
                GlobalInteraction.Invoke(GlobalInteractionMessageId.TouchAvatarPart, HumanBodyBones.LeftHand);
            }
        }
        /// <summary>
        /// 后期处理
        /// </summary>
        public void LateUpdate() {
            // auto look at mouse position.
            if(head.data.sourceObjects[0].weight == 0) {
                // The head counts as inactive when its first source weight is 0, because
                // InteractionHead changes that weight and not the constraint weight; the handle
                // then parks just in front of the head.
                SetHeadAim();
            } else {
                // While grabbed, the head aim target tracks the cursor.
                Vector3 aim = GetInputPos(head.data.sourceObjects[0].transform);
                SetHeadAim(aim);
            }

            // full_look_at is reset only while the spine weight is 0; when active, nothing here
            // moves it, so it keeps its last position.
            if(spine.weight == 0) {
                SetSpine();
            }

            // Hands and feet follow the same pattern: at weight 0 the IK target is glued to the
            // bone tip, otherwise it follows the cursor at the target's current depth.
            if(leftHand.weight == 0) {
                SetLHand();
            } else {
                var pos = GetInputPos(leftHand.data.target);
                SetLHand(pos);
            }
            if(rightHand.weight == 0) {
                SetRHand();
            } else {
                var pos = GetInputPos(rightHand.data.target);

                SetRHand(pos);
            }
            if(leftFoot.weight == 0) {
                SetLFoot();
            } else {
                var pos = GetInputPos(leftFoot.data.target);

                SetLFoot(pos);
            }
            if(rightFoot.weight == 0) {
                SetRFoot();
            } else {
                var pos = GetInputPos(rightFoot.data.target);

                SetRFoot(pos);
            }
            // Both a main camera and the debug flag are needed to look at the camera; otherwise
            // the look-at point copies full_look_at.
            if(Camera.main != null && DebugSetting.Set_autoFollowCamera) {
                auto_look_at_camera.transform.position = Camera.main.transform.position;
            } else {
                auto_look_at_camera.transform.position = full_look_at.transform.position;
            }
        }

        /// <summary>
        /// Index 0 returns the animator root position, and any other index returns the cursor
        /// projected to the chest handle's depth.
        /// </summary>
        Vector3 GetHandPos(int i) {
            if(i == 0) {
                return bindAnimator.transform.position;
            } else {
                return GetInputPos(chestInteraction.transform);
            }
        }
        Vector3 GetDeviceHandDir() {
            return Vector3.forward;
        }

        // 将模型坐标转成device position.
        public Vector3 GetInputPos(Transform target) {
            // The z of WorldToScreenPoint is the target's depth in front of the camera, so reusing
            // it keeps the dragged handle at the same distance; for example, a handle 3 units
            // ahead stays on the plane 3 units ahead wherever the mouse moves. Camera.main has to
            // exist whenever a constraint is active.
            var screenPos = Camera.main.WorldToScreenPoint(target.position);
            return Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z));
        }

        /// <summary>
        /// Lets the handles be re-snapped from the component's context menu in the editor.
        /// </summary>
        [ContextMenu(nameof(MapInteractionPosition))]
        public void MapInteractionPosition() {
            SetHip();
            SetHeadAim();
            SetChest();
            SetSpine();
            SetLHand();
            SetRHand();
            SetLFoot();
            SetRFoot();
        }

        void SetHip() {
            // The bone comes from the nearest Animator on this object or its parents, not from
            // bindAnimator.
            Transform trans = GetComponentInParent<Animator>().GetBoneTransform(HumanBodyBones.Hips);
            root_pose_interaction.data.sourceObjects[0].transform.position = trans.position;
            root_pose_interaction.data.sourceObjects[0].transform.rotation = trans.rotation;
            hipInitRotation = trans.rotation;
        }

        void SetChest() {
            var chest = GetComponentInParent<Animator>().GetBoneTransform(HumanBodyBones.Chest);
            // Chest and UpperChest are optional humanoid bones, so each handle moves only if its
            // bone is mapped.
            if(chest != null)
                chestInteraction.transform.position = chest.position;


            var upperChest = GetComponentInParent<Animator>().GetBoneTransform(HumanBodyBones.UpperChest);
            if(upperChest != null)
                upperChestInteraction.transform.position = upperChest.position;
        }

        void SetHeadAim() {
            Vector3 forward = bindAnimator.transform.forward;
            // Parks the head target 0.05 units ahead of the head along the character's forward, so
            // that at weight 0 or on activation the aim stays close to straight ahead.
            head.data.sourceObjects[0].transform.position = head.data.constrainedObject.position + forward * 0.05f;
        }
        void SetHeadAim(Vector3 aim) {
            head.data.sourceObjects[0].transform.position = aim;
        }
        void SetSpine() {
            Vector3 forward = bindAnimator.transform.forward;
            // One unit ahead along the character's forward, measured from the head rather than the
            // chest.
            full_look_at.transform.position = head.data.constrainedObject.position + forward * 1f;
        }

        void SetRHand() {
            // Copying both position and rotation of the tip means that turning the weight to 1
            // reproduces the current pose, so the limb does not jump.
            rightHand.data.target.position = rightHand.data.tip.position;
            rightHand.data.target.rotation = rightHand.data.tip.rotation;
        }
        void SetRHand(Vector3 pos) {
            // Only position is driven; rotation keeps whatever the last snap set.
            rightHand.data.target.position = pos;
        }
        void SetLHand() {
            leftHand.data.target.position = leftHand.data.tip.position;
            leftHand.data.target.rotation = leftHand.data.tip.rotation;
        }
        void SetLHand(Vector3 pos) {
            leftHand.data.target.position = pos;
        }
        void SetLFoot() {
            leftFoot.data.target.position = leftFoot.data.tip.position;
            leftFoot.data.target.rotation = leftFoot.data.tip.rotation;
        }

        void SetLFoot(Vector3 pos) {
            leftFoot.data.target.position = pos;
        }

        void SetRFoot() {
            rightFoot.data.target.position = rightFoot.data.tip.position;
            rightFoot.data.target.rotation = rightFoot.data.tip.rotation;
        }

        void SetRFoot(Vector3 pos) {
            rightFoot.data.target.position = pos;
        }

        #region   Action
        void InteractionChest(in bool active) {
            chestInteractionActive = active;
        }
        /// <summary>
        /// The hip source is re-snapped before the weight changes, so enabling it holds the hips
        /// where they already are.
        /// </summary>
        public void InteractionHipRoot(bool active) {
            SetHip();
            root_pose_interaction.weight = active ? 1 : 0;
        }
        public void InteractionSpine(bool active) {
            SetSpine();
            spine.weight = active ? 1 : 0;
        }
        /// <summary>
        /// WeightedTransformArray is a struct, so the weight is changed on a copy that must be
        /// assigned back to sourceObjects to take effect.
        /// </summary>
        public void InteractionHead(bool active) {
            SetHeadAim();
            WeightedTransformArray transforms = head.data.sourceObjects;
            transforms.SetWeight(0, active ? 1 : 0);
            head.data.sourceObjects = transforms;
        }
        public void InteractionLHand(bool active) {
            SetLHand();
            leftHand.weight = active ? 1 : 0;
        }
        public void InteractionRHand(bool active) {
            SetRHand();
            rightHand.weight = active ? 1 : 0;
        }
        public void InteractionLFoot(bool active) {
            SetLFoot();
            leftFoot.weight = active ? 1 : 0;
        }
        public void InteractionRFoot(bool active) {
            SetRFoot();
            rightFoot.weight = active ? 1 : 0;
        }
        #endregion

        MultiAimConstraintData.Axis GetAimX(Transform headTransTransform) {
            return GetNearestAxis(headTransTransform, Vector3.forward);
        }
        MultiAimConstraintData.Axis GetUpX(Transform headTransTransform) {
            return GetNearestAxis(headTransTransform, Vector3.up);
        }
        /// <summary>
        /// Scores six candidate axes by their dot product with the wanted world direction and
        /// returns the largest; for example, if the bone's local up points along world forward, the
        /// +up score is 1 and index 2 is returned.
        /// </summary>
        MultiAimConstraintData.Axis GetNearestAxis(Transform trans, Vector3 forward) {
            float[] ms = new float[6];
            int index = 0;
            ms[index++] = Vector3.Dot(forward, trans.right);
            ms[index++] = Vector3.Dot(forward, -trans.right);
            ms[index++] = Vector3.Dot(forward, trans.up);
            ms[index++] = Vector3.Dot(forward, -trans.up);
            ms[index++] = Vector3.Dot(forward, trans.forward);
            ms[index++] = Vector3.Dot(forward, -trans.forward);
            float value = float.MinValue;
            int maxIndex = 0;
            // A strict greater-than keeps the first axis on ties, and starting from float.MinValue
            // guarantees that index 0 is taken first.
            for(int i = 0; i < 6; i++) {
                if(ms[i] > value) {
                    value = ms[i];
                    maxIndex = i;
                }
            }
            // The index maps onto the enum because the scores are filled in the order X, X_NEG, Y,
            // Y_NEG, Z, Z_NEG.
            return (MultiAimConstraintData.Axis)maxIndex;
        }

    }
}
