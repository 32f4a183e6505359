/*
 * Runs a pause menu toggled by the EnterMenu action on the Player's shared Controls. Opening shows
 * the panel, sets the time scale to zero, frees the cursor and disables the player's camera and
 * combat components. Closing reverses each of these steps. isInMenu records which state is
 * current, so each press flips it.
 */
using _Project.Scripts.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;

namespace _Project.Scripts
{
    public class UIPanel : MonoBehaviour
    {
        [Header("UI элементы")]
        [SerializeField] private GameObject panel;

        private bool isInMenu;

        /// <summary>
        /// Needs Player.Instance and its Controls to exist here; they are created in Player.Awake,
        /// which runs before any Start.
        /// </summary>
        private void Start()
        {
            // Подписка на событие InputSystem для клавиши Escape
            Player.Instance.Controls.Player.EnterMenu.performed += OnEnterMenu;
            
            // Убеждаемся, что при старте панель скрыта
            CloseMenu();
        }

        private void OnDestroy()
        {
            // The player may be destroyed first, so the handler is removed only while it still
            // exists.
            if (Player.Instance != null && Player.Instance.Controls != null)
            {
                Player.Instance.Controls.Player.EnterMenu.performed -= OnEnterMenu;
            }
        }

        private void OnEnterMenu(InputAction.CallbackContext ctx) => ToggleMenu();

        public void ToggleMenu()
        {
            if (isInMenu)
            {
                CloseMenu();
            }
            else
            {
                OpenMenu();
            }
        }

        public void OpenMenu()
        {
            isInMenu = true;
            if (panel != null)
            {
                panel.SetActive(true);
            }
           
            // With a time scale of 0, FixedUpdate stops and Time.deltaTime reads 0. Input
            // callbacks still arrive, so EnterMenu can close the menu.
            Time.timeScale = 0;
            
            // Включаем курсор
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            // Отключаем обработку взгляда и стрельбы в игроке, пока открыто меню
            if (Player.Instance != null)
            {
                Player.Instance.CameraController.enabled = false;
                Player.Instance.Combat.enabled = false;
            }
        }

        public void CloseMenu()
        {
            isInMenu = false;
            if (panel != null)
            {
                panel.SetActive(false);
            }

            Time.timeScale = 1;
            
            // Скрываем и лочим курсор
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            if (Player.Instance != null)
            {
                Player.Instance.CameraController.enabled = true;
                Player.Instance.Combat.enabled = true;
            }
        }
    }
}
