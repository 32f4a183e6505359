/*
 * Moves a Rigidbody player with Source-style kinematics, tracking horizontal and vertical velocity
 * in fields and writing them to the body on every physics step. Input callbacks and Update set
 * flags and timers (sprint, crouch, jump buffer, slide cooldown) and resize the capsule.
 * FixedUpdate then checks ground, applies custom gravity, takes a buffered jump, runs slide,
 * ground or air movement, and sets linearVelocity. Camera, sound and UI read the public state, and
 * this class calls Player.Instance for the camera impact and sounds.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using _Project.Scripts.Utilities;

namespace _Project.Scripts.PlayerUtils
{
    [RequireComponent(typeof(Rigidbody), typeof(CapsuleCollider))]
    public class PlayerMovement : MonoBehaviour
    {
        [Header("Скорости передвижения (м/с)")]
        [SerializeField] private float moveSpeed = 6.5f;
        [SerializeField] private float sprintSpeed = 9.5f;
        [SerializeField] private float crouchSpeed = 3.0f;

        [Header("Параметры Подката (Slide)")]
        [SerializeField] private float slideInitialSpeed = 15.0f;
        [SerializeField] private float slideDuration = 0.85f;
        [SerializeField] private float slideFriction = 2.8f;
        [SerializeField] private float slideCooldown = 0.35f;

        [Header("Физика CS / Source (Bunnyhop & Strafe)")]
        [SerializeField] private float groundFriction = 5.0f;
        [SerializeField] private float groundAcceleration = 10.0f;
        [SerializeField] private float airAcceleration = 80.0f;
        [SerializeField] private float airCap = 2.0f;
        [SerializeField] private bool showSpeedometer = true;

        [Header("Гравитация и Прыжок")]
        [SerializeField] private float jumpHeight = 1.35f;
        [SerializeField] private float gravity = -25.0f;
        [SerializeField] private float fallMultiplier = 1.8f;
        [SerializeField] private float groundCheckDistance = 0.12f;
        [SerializeField] private float jumpBufferTime = 0.12f;

        [Header("Коллайдер (Приседание)")]
        [SerializeField] private float standingHeight = 2.0f;
        [SerializeField] private float crouchingHeight = 1.05f;
        [SerializeField] private float crouchTransitionSpeed = 15f;
        [SerializeField] private LayerMask groundLayer;

        public bool IsGrounded { get; private set; }
        public bool IsSprinting { get; private set; }
        public bool IsCrouching { get; private set; }
        public bool IsSliding { get; private set; }
        public Vector2 MoveInput { get; private set; }
        public float CurrentSpeed => horizontalVelocity.magnitude;

        private Rigidbody rb;
        private CapsuleCollider col;
        private PlayerControls controls;

        private Vector3 horizontalVelocity = Vector3.zero;
        private bool wasGrounded;
        private float jumpBufferTimer;

        private float verticalVelocity;
        private float slideTimer;
        private float slideCurrentSpeed;
        private Vector3 slideDirection = Vector3.zero;
        private float slideCooldownTimer;

        private void Start()
        {
            rb = GetComponent<Rigidbody>();
            col = GetComponent<CapsuleCollider>();
            
            // CalculateCustomGravity handles gravity instead, and frozen rotation keeps contacts
            // from tipping the capsule.
            rb.useGravity = false;
            rb.freezeRotation = true;
            rb.interpolation = RigidbodyInterpolation.None;
            
            controls = Player.Instance.Controls;

            controls.Player.Sprint.started += ctx => IsSprinting = true;
            controls.Player.Sprint.canceled += ctx => IsSprinting = false;

            controls.Player.Crouch.started += ctx => OnCrouchPressed();
            controls.Player.Crouch.canceled += ctx => OnCrouchReleased();
            // A jump press only arms a buffer. FixedUpdate performs the jump once grounded, so a
            // press up to jumpBufferTime before landing still counts.
            controls.Player.Jump.performed += ctx => QueueJump();
        }

        private void Update()
        {
            MoveInput = controls.Player.Move.ReadValue<Vector2>();

            if (jumpBufferTimer > 0f) jumpBufferTimer -= Time.deltaTime;
            if (slideCooldownTimer > 0f) slideCooldownTimer -= Time.deltaTime;

            // Any scroll wheel movement over 0.1 also arms the jump buffer, on every frame it
            // happens.
            float scrollY = Mouse.current != null ? Mouse.current.scroll.y.ReadValue() : 0f;
            if (Mathf.Abs(scrollY) > 0.1f)
            {
                QueueJump();
            }

            HandleColliderHeight();
        }

        private void FixedUpdate()
        {
            CheckGrounded();
            CalculateCustomGravity();

            // Runs after gravity, so this step's launch speed is not reduced by it.
            if (jumpBufferTimer > 0f && IsGrounded)
            {
                ExecuteJump();
            }

            ApplyMovement();

            // Replaces whatever velocity the physics step left on the body, except where
            // CheckGrounded adopts it.
            rb.linearVelocity = new Vector3(horizontalVelocity.x, verticalVelocity, horizontalVelocity.z);

            wasGrounded = IsGrounded;
        }

        private void HandleColliderHeight()
        {
            float targetHeight = (IsCrouching || IsSliding) ? crouchingHeight : standingHeight;
            col.height = Mathf.Lerp(col.height, targetHeight, Time.deltaTime * crouchTransitionSpeed);
            // Setting center.y to half the height keeps the capsule's bottom at the transform
            // origin, so crouching lowers the top while the feet stay put.
            col.center = new Vector3(col.center.x, col.height * 0.5f, col.center.z);
        }

        private void QueueJump()
        {
            jumpBufferTimer = jumpBufferTime;
        }

        private void ExecuteJump()
        {
            // Jumping out of a slide carries the slide's current velocity into the air and starts
            // the slide cooldown.
            if (IsSliding)
            {
                horizontalVelocity = slideDirection * slideCurrentSpeed;
                StopSlide();
            }

            // Launch speed is sqrt(2 · 1.35 · 25) ≈ 8.2 m/s. Since fallMultiplier only applies on
            // the way down, the peak comes out near jumpHeight.
            verticalVelocity = Mathf.Sqrt(jumpHeight * -2f * gravity);
            jumpBufferTimer = 0f;
            
            Player.Instance.CameraController.TriggerJumpImpact();
            Player.Instance.Sound.PlayJump();
        }

        private void ApplyMovement()
        {
            if (IsSliding)
            {
                // Speed closes fixedDeltaTime*slideFriction of its gap to crouchSpeed each step,
                // 5.6% at a 0.02 s step. From 15 m/s, the 0.85 s timer (about 43 steps) runs out
                // first, near 4 m/s.
                slideCurrentSpeed = Mathf.Lerp(slideCurrentSpeed, crouchSpeed, Time.fixedDeltaTime * slideFriction);
                slideTimer -= Time.fixedDeltaTime;

                Vector3 lookDir = (transform.forward * MoveInput.y + transform.right * MoveInput.x).normalized;
                
                if (lookDir.sqrMagnitude > 0.01f)
                {
                    // Steering is slow: at a 0.02 s step, each step turns the slide only 5% of the
                    // way toward the input direction.
                    slideDirection = Vector3.Slerp(slideDirection, lookDir, Time.fixedDeltaTime * 2.5f);
                }

                horizontalVelocity = slideDirection * slideCurrentSpeed;

                if (slideTimer <= 0f || slideCurrentSpeed <= (crouchSpeed + 0.5f))
                {
                    StopSlide();
                    // If crouch is still held when the slide ends, the player stays crouched.
                    IsCrouching = controls.Player.Crouch.IsPressed();
                }
                return;
            }

            Vector3 wishDir = transform.forward * MoveInput.y + transform.right * MoveInput.x;
            wishDir.y = 0f;
            // With no input, wishDir becomes zero, so the acceleration below adds nothing and only
            // friction acts.
            wishDir.Normalize();

            float wishSpeed = IsCrouching ? crouchSpeed : (IsSprinting ? sprintSpeed : moveSpeed);

            if (IsGrounded)
            {
                // While a jump is buffered or was just taken this step (rising), ground friction
                // is skipped, so a jump taken on the landing step keeps its speed; this is what
                // allows bunny hopping.
                if (jumpBufferTimer <= 0f && verticalVelocity <= 0f)
                {
                    ApplyGroundFriction();
                }
                Accelerate(wishDir, wishSpeed, groundAcceleration);
            }
            else
            {
                AirAccelerate(wishDir, wishSpeed, airAcceleration, airCap);
            }
        }

        private void ApplyGroundFriction()
        {
            float speed = horizontalVelocity.magnitude;
            if (speed < 0.0001f)
            {
                horizontalVelocity = Vector3.zero;
                return;
            }

            float drop = speed * groundFriction * Time.fixedDeltaTime;
            // Each step keeps 1 - groundFriction·dt of the speed, 0.9 at the defaults with a 0.02
            // s step, so 10 m/s drops to 9 m/s. Speeds under 0.0001 snap to zero.
            horizontalVelocity *= Mathf.Max(speed - drop, 0f) / speed;
        }

        private void Accelerate(Vector3 wishDir, float wishSpeed, float accel)
        {
            // Only the velocity component along wishDir is limited to wishSpeed. Each step adds at
            // most accel·wishSpeed·dt, which is 10·6.5·0.02 = 1.3 m/s when walking.
            float currentSpeed = Vector3.Dot(horizontalVelocity, wishDir);
            float addSpeed = wishSpeed - currentSpeed;

            if (addSpeed <= 0f) return;

            float accelSpeed = accel * wishSpeed * Time.fixedDeltaTime;
            if (accelSpeed > addSpeed) accelSpeed = addSpeed;

            horizontalVelocity += wishDir * accelSpeed;
        }

        private void AirAccelerate(Vector3 wishDir, float wishSpeed, float accel, float cap)
        {
            float currentSpeed = Vector3.Dot(horizontalVelocity, wishDir);
            // The cap limits only the speed along wishDir, while the step size still uses the full
            // wishSpeed. Strafing perpendicular to a 10 m/s velocity adds 2 m/s sideways, lifting
            // the speed to about 10.2 m/s, which is how air strafing builds speed.
            float capWishSpeed = Mathf.Min(wishSpeed, cap);
            float addSpeed = capWishSpeed - currentSpeed;

            if (addSpeed <= 0f) return;

            float accelSpeed = accel * wishSpeed * Time.fixedDeltaTime;
            if (accelSpeed > addSpeed) accelSpeed = addSpeed;

            horizontalVelocity += wishDir * accelSpeed;
        }

        private void CheckGrounded()
        {
            // The sphere is 85% of the capsule radius and starts with its bottom 0.05 above the
            // capsule's bottom. It casts groundCheckDistance+0.05, so ground up to 0.12 below the
            // feet counts by default. The narrower sphere stays clear of walls touching the
            // capsule's sides.
            float checkRadius = col.radius * 0.85f;
            float distToBottom = (col.height * 0.5f) - checkRadius;
            Vector3 origin = transform.position + col.center - (Vector3.up * distToBottom) + (Vector3.up * 0.05f);
            
            IsGrounded = Physics.SphereCast(origin, checkRadius, Vector3.down, out RaycastHit _, groundCheckDistance + 0.05f, groundLayer, QueryTriggerInteraction.Ignore);

            // wasGrounded is updated at the end of FixedUpdate, so the landing sound plays once,
            // on the first grounded step.
            if (!wasGrounded && IsGrounded)
            {
                Player.Instance.Sound.PlayLand();
            }

            if (IsGrounded && jumpBufferTimer <= 0f)
            {
                // When the tracked horizontal velocity is exactly zero but the body is moving, the
                // body's horizontal motion is adopted so ground friction takes it over.
                if (rb.linearVelocity.magnitude > 0.01f && horizontalVelocity == Vector3.zero)
                {
                        horizontalVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
                }
            }
        }

        private void CalculateCustomGravity()
        {
            if (IsGrounded && verticalVelocity < 0f)
            {
                // A small constant downward velocity keeps the body pressed to the ground instead
                // of building up gravity while standing.
                verticalVelocity = -2.0f;
            }
            else
            {
                // Falling uses gravity times fallMultiplier, -45 m/s² at the defaults, so descents
                // are faster than ascents.
                float appliedGravity = verticalVelocity < 0f ? (gravity * fallMultiplier) : gravity;
                verticalVelocity += appliedGravity * Time.fixedDeltaTime;
            }
        }

        private void OnCrouchPressed()
        {
            // A slide needs sprint held, ground contact, forward input above 0.2 and an expired
            // cooldown; otherwise the press just crouches. Sliding does not set IsCrouching.
            if (IsSprinting && IsGrounded && MoveInput.y > 0.2f && slideCooldownTimer <= 0f)
            {
                StartSlide();
            }
            else
            {
                IsCrouching = true;
            }
        }

        private void OnCrouchReleased()
        {
            IsCrouching = false;
            if (IsSliding)
            {
                StopSlide();
            }
        }

        private void StartSlide()
        {
            IsSliding = true;
            slideTimer = slideDuration;
            slideCurrentSpeed = slideInitialSpeed;
            
            slideDirection = (transform.forward * MoveInput.y + transform.right * MoveInput.x).normalized;
            if (slideDirection.sqrMagnitude < 0.01f)
            {
                slideDirection = transform.forward;
            }

            Player.Instance.Sound.PlaySlide();
        }

        private void StopSlide()
        {
            IsSliding = false;
            // Update counts this down, blocking the next slide for slideCooldown seconds, 0.35 by
            // default.
            slideCooldownTimer = slideCooldown;
        }
    }
}
