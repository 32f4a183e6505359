/*
 * Serves as the player's shared access point through the MonoSingleton base. It creates one
 * PlayerControls input object and caches the player's sibling components, so other scripts (such
 * as UIPanel) reach them through Player.Instance. The input map is enabled and disabled together
 * with this component.
 */
using _Project.Scripts.PlayerUtils;
using _Project.Scripts.Utilities;
using UnityEngine;

namespace _Project.Scripts
{
    public class Player : MonoSingleton<Player>
    {
        public PlayerControls Controls { get; private set; }

        public PlayerMovement Movement { get; private set; }
        public PlayerCamera CameraController { get; private set; }
        public PlayerCombat Combat { get; private set; }
        public PlayerSound Sound { get; private set; }
        public PlayerUI UI { get; private set; }

        /// <summary>
        /// base.Awake runs first; Controls must be created here, because OnEnable runs after Awake
        /// and uses it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            Controls = new PlayerControls();

            // Looked up on this same GameObject; a component that is not attached leaves its
            // property null.
            Movement = GetComponent<PlayerMovement>();
            CameraController = GetComponent<PlayerCamera>();
            Combat = GetComponent<PlayerCombat>();
            Sound = GetComponent<PlayerSound>();
            UI = GetComponent<PlayerUI>();

            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        private void OnEnable()
        {
            Controls.Player.Enable();
        }

        private void OnDisable()
        {
            Controls.Player.Disable();
        }
    }
}
