/*
 * Plays the player's one-shot sounds through a single AudioSource, and each method stays silent
 * when its clip is unassigned. Reset, which the Unity editor calls when the component is added or
 * reset, fills in the AudioSource that RequireComponent guarantees.
 */
using UnityEngine;

namespace _Project.Scripts.PlayerUtils
{
    [RequireComponent(typeof(AudioSource))]
    public class PlayerSound : MonoBehaviour
    {
        [Header("Настройки AudioSource")]
        [SerializeField] private AudioSource audioSource;

        [Header("Звуки Передвижения")]
        [SerializeField] private AudioClip[] footstepSounds;
        [SerializeField] private AudioClip jumpSound;
        [SerializeField] private AudioClip landSound;
        [SerializeField] private AudioClip slideSound;

        [Header("Звуки Оружия")]
        [SerializeField] private AudioClip shootSound;

        private void Reset()
        {
            audioSource = GetComponent<AudioSource>();
        }

        public void PlayFootstep(bool isSprinting)
        {
            if (footstepSounds == null || footstepSounds.Length == 0) return;

            // The integer Random.Range excludes its upper bound, so the index is always valid.
            // Pitch varies between 0.9 and 1.1 per step, and volume is 0.6 when sprinting and 0.4
            // when walking.
            int index = Random.Range(0, footstepSounds.Length);
            audioSource.pitch = Random.Range(0.9f, 1.1f);
            
            float volume = isSprinting ? 0.6f : 0.4f;
            audioSource.PlayOneShot(footstepSounds[index], volume);
            
            // Restores normal pitch for sounds the source plays later.
            audioSource.pitch = 1f;
        }

        public void PlayJump()
        {
            if (jumpSound != null)
            {
                audioSource.PlayOneShot(jumpSound, 0.7f);
            }
        }

        public void PlayLand()
        {
            if (landSound != null)
            {
                audioSource.PlayOneShot(landSound, 0.5f);
            }
        }

        public void PlaySlide()
        {
            if (slideSound != null)
            {
                audioSource.PlayOneShot(slideSound, 0.7f);
            }
        }

        public void PlayShoot()
        {
            if (shootSound != null)
            {
                audioSource.PlayOneShot(shootSound, 0.8f);
            }
        }
    }
}
