/*
 * A Rigidbody character controller for keyboard and virtual-stick input. Update only reads input
 * into inputDir; FixedUpdate keeps the body upright, turns it toward the camera yaw or the input
 * heading, moves it and chooses the animation state. The collision callbacks keep a contact count
 * and an airborne timer that decide whether the grounded branch or the airborne branch runs.
 * Attacks set attacking, which blocks movement and new attacks until a coroutine clears it after a
 * fixed number of seconds.
 */
using UnityEngine;

namespace Content.Scritps
{
    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(CapsuleCollider))]
    public class PlayerMovement : MonoBehaviour
    {
        public float moveSpeed = 5f;
        public float rotSpeed = 60;
        public float rotSmoothSpeed = 10f;
        public float jumpForce = 100f;
        
        public bool bindCamera = true;
        
        /// <summary>
        /// Number of colliders currently touching this body. OnCollisionEnter adds one and
        /// OnCollisionExit removes one; a value above zero counts as grounded.
        /// </summary>
        public int groundingCounter;

        /// <summary>
        /// Seconds since the last contact ended. It is reset to 0 when the count drops to 0 and
        /// grows each physics step while the count stays at or below 0.
        /// </summary>
        public float leveGroundTimer;
        public GameObject latestCollider;

        public Rigidbody _rigidbody;
        public CapsuleCollider _collider;
        public Animator _Animator;

        public GameObject followCamera;
        
        public bool attacking;
        /// <summary>
        /// x comes from A/D plus the stick x, y from E/Q, and z from S/W plus the stick y. Keys and
        /// stick add together, so D held with a stick x of 0.5 gives 1.5.
        /// </summary>
        public Vector3 inputDir;
        public Vector3 inputDir2;


        private void Start()
        {
            // 初始化
            _rigidbody = GetComponent<Rigidbody>();
            _rigidbody.interpolation = RigidbodyInterpolation.None;
            _rigidbody.angularDrag = 5;
            
            _collider = GetComponent<CapsuleCollider>();
            // With height 1.5 and centre y 0.8, the capsule's bottom sits 0.05 above the pivot
            // (0.8 - 0.75).
            _collider.height = 1.5f;
            _collider.center = new Vector3(0, 0.8f, 0);
            
            _Animator = GetComponent<Animator>();
        }
        
        void OnCollisionEnter(Collision other)
        {
            // Any contact switches the body back from the kinematic hover that FixedUpdate sets
            // while airborne.
            _rigidbody.isKinematic = false;
            groundingCounter++;
            latestCollider = other.gameObject;
            Debug.LogWarning(name + " OnCollisionEnter:" + other.gameObject.name);
        }


        void OnCollisionExit(Collision other)
        {
            groundingCounter--;
            // The timer and the last collider are cleared only when the final contact leaves, not
            // on every exit.
            if (groundingCounter <= 0)
            {
                leveGroundTimer = 0;
                latestCollider = null;
            }
            Debug.LogWarning(name + " OnCollisionExit:" + other.gameObject.name);
        }
        
        /// <summary>
        /// Returns -1 while l is held, 1 while only r is held, and 0 otherwise; when both keys are
        /// held, l wins.
        /// </summary>
        public int GetInputAxis(KeyCode l, KeyCode r)
        {
            if (Input.GetKey(l))
            {
                return -1;
            }
            else if (Input.GetKey(r))
            {
                return 1;
            }
            return 0;
        }
        

        void HandleInput()
        {
            int z = GetInputAxis(KeyCode.S, KeyCode.W);
            int x = GetInputAxis(KeyCode.A, KeyCode.D);
            // E gives -1 and Q gives +1. The y value is not used to build the move vector, but it
            // does make inputDir non-zero in FixedUpdate's heading check.
            int y = GetInputAxis(KeyCode.E, KeyCode.Q);

            Vector2 inputVector = GALROTO.UI.InputManager.Instance.GetVector2("Move");
            inputDir = new Vector3(x, y, z);
            inputDir.x += inputVector.x;
            inputDir.z += inputVector.y;
        }

        private void Update()
        {
            HandleInput();
        }

     
        private void FixedUpdate()
        {
            float deltaTime = Time.fixedDeltaTime;
            
        
            // 重力
            Vector3 vUp = _rigidbody.rotation * Vector3.up;
            // Rotates the body so its up axis matches world up, removing any tilt, before the
            // local axes below are derived from it.
            _rigidbody.rotation = Quaternion.FromToRotation(vUp, Vector3.up) * _rigidbody.rotation;
            
            Vector3 localMoveDir = Vector3.zero;
            Vector3 localUp = _rigidbody.rotation * Vector3.up;
            Vector3 localRight = _rigidbody.rotation * Vector3.right;
            Vector3 localForward = _rigidbody.rotation * Vector3.forward;

            if (bindCamera)
            {
                // In camera-bound mode the body strafes along its own axes. Normalizing keeps
                // diagonals at unit speed, so (1,0,1) becomes length 1.
                localMoveDir = localForward * inputDir.z + localRight * inputDir.x;
                localMoveDir = localMoveDir.normalized;
           
                // The target yaw is the camera's local Y angle. The slerp factor deltaTime *
                // rotSmoothSpeed, for example 0.02 * 10 = 0.2, closes that fraction of the
                // remaining turn each step.
                Quaternion targetRot = Quaternion.AngleAxis(followCamera.transform.localEulerAngles.y, localUp);
                if (_rigidbody.rotation != targetRot)
                {
                    Quaternion lerp = Quaternion.Slerp(_rigidbody.rotation, targetRot, deltaTime * rotSmoothSpeed);
                    _rigidbody.MoveRotation(lerp); // 转向
                }

                // Up is re-read after the turn, because the jump force and the flight code below
                // use it.
                localUp = _rigidbody.rotation * Vector3.up;
            }
            else if (inputDir != Vector3.zero)
            {
                // The heading is atan2(x, z) in degrees plus the camera yaw, so input (1,0,0)
                // faces 90 degrees right of the camera.
                Quaternion targetRot = Quaternion.AngleAxis(Mathf.Atan2(inputDir.x,inputDir.z) * Mathf.Rad2Deg + followCamera.transform.localEulerAngles.y, localUp);
                if (_rigidbody.rotation != targetRot)
                {
                    Quaternion lerp = Quaternion.Slerp(_rigidbody.rotation, targetRot, deltaTime * rotSmoothSpeed);
                    _rigidbody.MoveRotation(lerp); // 转向
                }
                // 前进
                localMoveDir = _rigidbody.transform.forward;
            }

            if (groundingCounter <= 0)
            {
                leveGroundTimer += deltaTime;
            }

            // Movement, attacks and animation run while touching something or within 0.5 s of
            // leaving contact; jumping below also needs actual contact.
            if (groundingCounter > 0 || leveGroundTimer < 0.5f)
            {
                if (!attacking)
                {
                    if (localMoveDir.magnitude > 0)
                    {
                        _rigidbody.MovePosition(_rigidbody.position + localMoveDir * deltaTime * moveSpeed); // 移动
                        _Animator.Play("run");
                    }
                    else if(GALROTO.UI.InputManager.Instance.GetFloat("combo") > 0)
                    {
                        // A combo blocks input for 4 seconds, while single attacks block it for 2.
                        StartAttack("combo", 4);
                    }
                    else if(GALROTO.UI.InputManager.Instance.GetFloat("atk_a") > 0)
                    {
                        StartAttack("atk_a", 2);
                            _Animator.Play("atk_a");
                    }
                    else if(GALROTO.UI.InputManager.Instance.GetFloat("atk_b") > 0)
                    {
                        StartAttack("atk_b", 2);
                        _Animator.Play("atk_b");
                    }else
                    {
                        _Animator.Play("idle");
                    }
                }
                
                if (groundingCounter > 0)
                {
                    // The jump force is added on every physics step the button stays held while
                    // contact lasts, so holding it longer pushes harder.
                    if (Input.GetKey(KeyCode.Space) || Input.GetButton("Jump") || GALROTO.UI.InputManager.Instance.GetFloat("jump") > 0)
                    {
                        // 添加向上
                        _rigidbody.AddForce(localUp * jumpForce);
                        _Animator.Play("jump");
                    }
                }
            }
            else if(leveGroundTimer > 0.5)
            {
                // The origin is 0.1 above the pivot, and the ray is cast 2 units down against the
                // Default layer only, so ground must be within 1.9 below the pivot.
                Ray r = new Ray(transform.position - Vector3.down * 0.1f, Vector3.down);
                RaycastHit[] hits = new RaycastHit[1];
                int hitCount = Physics.RaycastNonAlloc(r, hits, 2.0f, 1 << LayerMask.NameToLayer("Default"));
                if (hitCount <= 0)
                {
                    // With nothing below, the body goes kinematic and hovers; the next
                    // OnCollisionEnter restores physics.
                    _rigidbody.isKinematic = true;
                    _Animator.Play("fly");
                }
                else
                {
                    _rigidbody.isKinematic = false;
                }
                //如果滞空，不让偏离视线
                if (localMoveDir.magnitude > 0)
                {
                    // Adds the part of the camera's forward that lies along up, so looking up or
                    // down raises or lowers the flight path.
                    Vector3 cameraDir = Vector3.Project(followCamera.transform.forward, localUp);
                    localMoveDir += cameraDir;
                    _rigidbody.MovePosition(
                        _rigidbody.position + localMoveDir * deltaTime * moveSpeed); // 移动    
                }
            }
        }

        /// <summary>
        /// Blocks new movement and attacks for duration seconds, then the coroutine clears attacking.
        /// </summary>
        void StartAttack(string anim, int duration)
        {
            // Callers check attacking first, so while one attack runs no second coroutine is
            // started from FixedUpdate.
            attacking = true;
            _Animator.Play(anim);
            StartCoroutine(EndAttack(duration));
        }

        private System.Collections.IEnumerator EndAttack(int duration)
        {
            // WaitForSeconds uses scaled time, so changes to Time.timeScale stretch or shorten the
            // lock.
            yield return new WaitForSeconds(duration);
            attacking = false;
        }

        void OnDestroy()
        {
            // Removes the Rigidbody and collider along with this component.
            Destroy(GetComponent<Rigidbody>());
            Destroy(GetComponent<CapsuleCollider>());
        }
    }
}
