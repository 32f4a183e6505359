/*
 * Drives the first-person view each frame from look input and from PlayerMovement state read
 * through Player.Instance, whose Controls and Movement must exist by Start. Mouse look yaws the
 * whole body and pitches and rolls the camera pivot. The pivot's local position combines a
 * smoothed crouch height, a head-bob offset and a decaying jump dip. The bob's phase also
 * schedules footstep sounds. Other components feed in recoil and jump impact through the two
 * public methods.
 */
using UnityEngine;
using _Project.Scripts.Utilities;

namespace _Project.Scripts.PlayerUtils
{
    public class PlayerCamera : MonoBehaviour
    {
        [Header("Камера и Настройки")]
        [SerializeField] private Transform cameraPosition;
        [SerializeField] private float mouseSensitivity = 0.1f;
        [SerializeField] private float maxLookAngle = 80f;

        [Header("Высота камеры")]
        [SerializeField] private float standingCameraY = 1.6f;
        [SerializeField] private float crouchingCameraY = 0.8f;
        [SerializeField] private float crouchTransitionSpeed = 15f;
        [SerializeField] private float slideCameraTiltAngle = 4f;

        [Header("Тряска Камеры (Headbob)")]
        public bool enableHeadBob = true;
        [SerializeField] private float walkBobSpeed = 12f;
        [SerializeField] private float walkBobAmount = 0.04f;
        [SerializeField] private float sprintBobSpeed = 15f;
        [SerializeField] private float sprintBobAmount = 0.07f;
        [SerializeField] private float impactRecoverySpeed = 6f;

        private PlayerControls controls;
        private PlayerMovement movement;

        private float cameraPitch;
        private float yRotation;
        private float currentCameraTilt;
        private float baseCameraY;

        private float bobTimer;
        private Vector3 bobOffset = Vector3.zero;
        private float currentImpactOffset;
        private bool stepTaken;

        private void Start()
        {
            controls = Player.Instance.Controls;
            movement = Player.Instance.Movement;
            
            // A saved MouseSensitivity preference overrides the Inspector value, which only serves
            // as the fallback.
            mouseSensitivity = PlayerPrefs.GetFloat("MouseSensitivity", mouseSensitivity);

            baseCameraY = standingCameraY;
            yRotation = transform.eulerAngles.y;
        }

        private void Update()
        {
            HandleMouseLook();
            HandleCameraAndBobbing();
        }

        private void HandleMouseLook()
        {
            Vector2 lookInput = controls.Player.Look.ReadValue<Vector2>();
            
            // Upward mouse movement lowers pitch, which tilts the view up. The clamp keeps pitch
            // within ±maxLookAngle, 80 degrees by default.
            cameraPitch -= lookInput.y * mouseSensitivity;
            cameraPitch = Mathf.Clamp(cameraPitch, -maxLookAngle, maxLookAngle);

            float targetTilt = movement.IsSliding ? -slideCameraTiltAngle : 0f;
            // Rolls toward -slideCameraTiltAngle while sliding and back to zero otherwise. Each
            // frame closes deltaTime*10 of the remaining gap, so the roll eases in instead of
            // snapping.
            currentCameraTilt = Mathf.Lerp(currentCameraTilt, targetTilt, Time.deltaTime * 10f);

            cameraPosition.localRotation = Quaternion.Euler(cameraPitch, 0f, currentCameraTilt);

            yRotation += lookInput.x * mouseSensitivity;
            transform.rotation = Quaternion.Euler(0f, yRotation, 0f);
        }

        private void HandleCameraAndBobbing()
        {
            float targetBaseCameraY = (movement.IsCrouching || movement.IsSliding) ? crouchingCameraY : standingCameraY;
            baseCameraY = Mathf.Lerp(baseCameraY, targetBaseCameraY, Time.deltaTime * crouchTransitionSpeed);

            if (movement.MoveInput.sqrMagnitude > 0.01f && movement.IsGrounded && !movement.IsSliding && enableHeadBob)
            {
                float activeSpeed = movement.IsSprinting ? sprintBobSpeed : walkBobSpeed;
                float activeAmount = movement.IsSprinting ? sprintBobAmount : walkBobAmount;

                bobTimer += Time.deltaTime * activeSpeed;
                // The sideways sway runs at half the vertical frequency, so it completes one
                // side-to-side cycle for every two vertical dips.
                bobOffset.x = Mathf.Cos(bobTimer * 0.5f) * activeAmount;
                bobOffset.y = Mathf.Sin(bobTimer) * activeAmount;

                // A step sounds at the bottom of each bob and rearms only once the sine climbs
                // above -0.2, so each dip gives one footstep. At walk speed 12, a dip comes every
                // 2π/12 ≈ 0.52 s.
                if (Mathf.Sin(bobTimer) <= -0.9f && !stepTaken)
                {
                    Player.Instance.Sound.PlayFootstep(movement.IsSprinting);
                    stepTaken = true;
                }
                else if (Mathf.Sin(bobTimer) > -0.2f)
                {
                    stepTaken = false;
                }
            }
            else
            {
                // Resetting the phase means the first footstep after moving again waits until the
                // sine next falls to -0.9.
                bobTimer = 0f;
                stepTaken = false;
                bobOffset = Vector3.Lerp(bobOffset, Vector3.zero, Time.deltaTime * 10f);
            }

            currentImpactOffset = Mathf.Lerp(currentImpactOffset, 0f, Time.deltaTime * impactRecoverySpeed);

            cameraPosition.localPosition = new Vector3(bobOffset.x, baseCameraY + bobOffset.y - currentImpactOffset, 0f);
        }

        public void ApplyRecoil(float amount)
        {
            // Raises the view by the kick. Nothing here eases it back, and the next
            // HandleMouseLook reapplies the pitch clamp.
            cameraPitch -= amount;
        }

        public void TriggerJumpImpact()
        {
            if (enableHeadBob)
            {
                currentImpactOffset = 0.1f;
            }
        }
    }
}
