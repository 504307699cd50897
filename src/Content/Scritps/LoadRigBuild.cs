/*
 * When the inspector flag load is set, Update clears it and spawns one instance of prefab. It
 * forces a T-pose and gives the Animator an override controller wrapping the BaseAnimController
 * resource. It then attaches the rigs/rigs_prefab instance under the model and builds a new
 * RigBuilder whose only layer is that rig.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using UnityEngine.UIElements;

namespace Content.Scritps
{
    public class LoadRigBuild : MonoBehaviour
    { 
        public bool load;
        public GameObject prefab;
        private GameObject model;
        void Update()
        {
            if (load)
            {
                // Clearing the flag before any work means each time load is set, exactly one model
                // is spawned.
                load = false;
                model = Instantiate(prefab);
                
                var animator = model.GetComponent<Animator>();
                Util.EnforceTPose(animator, true);
                var  rac = Resources.Load<RuntimeAnimatorController>("BaseAnimController");
                animator.runtimeAnimatorController = new AnimatorOverrideController(rac);
                
                GameObject go = Instantiate(Resources.Load<GameObject>("rigs/rigs_prefab"));
                go.SetActive(true);
                go.transform.SetParent(model.transform);
                // Parenting first and then resetting the transform places the rig at the model's
                // origin.
                Util.ResetTrans(go.transform);

                var r = go.GetComponent<Rig>();
                // The rig part is bound to the new model's Animator before the RigBuilder is
                // built.
                go.GetComponent<RigPart>().InitAnimator(animator);

                var rb = model.AddComponent<RigBuilder>();
                rb.layers.Add(new RigLayer(r, true));
                rb.Build();
            }
        }
    }
}
