/*
 * Fires a hitscan weapon from the camera pivot. Update counts the cooldown down and calls Shoot
 * while the Attack input or the left mouse button asks for fire. Shoot restarts the cooldown,
 * plays the sound and muzzle flash, and kicks the camera through ApplyRecoil. It then raycasts
 * along the camera's forward to damage an IDamageable or push a rigidbody, and places an impact
 * effect that lives for 3 s.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using _Project.Scripts.Utilities;

namespace _Project.Scripts.PlayerUtils
{
    public class PlayerCombat : MonoBehaviour
    {
        [Header("Оружие и Стрельба (Hitscan)")]
        [SerializeField] private float damage = 25f;
        [SerializeField] private float fireRate = 0.12f;
        [SerializeField] private float weaponRange = 100f;
        [SerializeField] private LayerMask hitLayers = ~0;
        [SerializeField] private bool isAutomatic = true;
        [SerializeField] private float recoilKick = 1.2f;

        [Header("Эффекты (без звука)")]
        [SerializeField] private ParticleSystem muzzleFlash;
        [SerializeField] private GameObject impactPrefab;

        [Header("Ссылки")]
        [SerializeField] private Transform cameraPosition;

        private PlayerControls controls;
        private float shootTimer;
        private bool isShootingInput;

        private void Start()
        {
            controls = Player.Instance.Controls;
            controls.Player.Attack.started += ctx => isShootingInput = true;
            controls.Player.Attack.canceled += ctx => isShootingInput = false;
        }

        private void Update()
        {
            // The timer is reset to fireRate rather than topped up, so a shot waits for the first
            // frame at or past zero. At 60 fps, a 0.12 s rate fires every 8 frames, about 0.133 s.
            if (shootTimer > 0f)
            {
                shootTimer -= Time.deltaTime;
            }

            // Input action state and direct mouse polling are combined; in semi-auto mode the
            // mouse fires only on the press frame and a held Attack action fires once per press.
            if ((isShootingInput || (Mouse.current != null && (isAutomatic ? Mouse.current.leftButton.isPressed : Mouse.current.leftButton.wasPressedThisFrame))) && shootTimer <= 0f)
            {
                Shoot();
            }
        }

        private void Shoot()
        {
            shootTimer = fireRate;

            // Without automatic fire a held button gives one shot; the next press fires again.
            if (!isAutomatic)
            {
                isShootingInput = false;
            }

            Player.Instance.Sound.PlayShoot();

            if (muzzleFlash != null)
            {
                muzzleFlash.Play();
            }

            Player.Instance.CameraController.ApplyRecoil(recoilKick);

            Ray ray = new Ray(cameraPosition.position, cameraPosition.forward);
            RaycastHit hit;

            // Trigger colliders do not stop the ray, and the default hitLayers of ~0 includes
            // every layer.
            if (Physics.Raycast(ray, out hit, weaponRange, hitLayers, QueryTriggerInteraction.Ignore))
            {
                if (hit.collider.TryGetComponent(out IDamageable damageable))
                {
                    damageable.TakeDamage(damage);
                }
                else if (hit.rigidbody != null)
                {
                    // Only hits without an IDamageable are pushed. At the default 25 damage, the
                    // impulse is 250 into the surface at the hit point.
                    hit.rigidbody.AddForceAtPosition(-hit.normal * (damage * 10f), hit.point, ForceMode.Impulse);
                }

                if (impactPrefab != null)
                {
                    // Placed 0.001 off the surface along the normal and facing outward from it;
                    // destroyed after 3 s.
                    GameObject impact = Instantiate(impactPrefab, hit.point + (hit.normal * 0.001f), Quaternion.LookRotation(hit.normal));
                    Destroy(impact, 3f);
                }
            }
        }
    }
}
