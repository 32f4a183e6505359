/*
 * Draws a speedometer with IMGUI, reading PlayerMovement through Player.Instance. OnGUI can run
 * several times per frame, and it returns early while no movement component has been found.
 */
using UnityEngine;

namespace _Project.Scripts.PlayerUtils
{
    public class PlayerUI : MonoBehaviour
    {
        [Header("Настройки Интерфейса")]
        [SerializeField] private bool showSpeedometer = true;

        private PlayerMovement movement;

        private void Start()
        {
            movement = Player.Instance.Movement;
        }

        private void OnGUI()
        {
            if (!showSpeedometer || movement == null) return;

            float speedMetersPerSec = movement.CurrentSpeed;
            // The second figure is the horizontal speed times 38.5, so 10 m/s reads as 385 u/s.
            float speedUnitsPerSec = speedMetersPerSec * 38.5f;

            GUIStyle style = new GUIStyle
            {
                fontSize = 24,
                fontStyle = FontStyle.Bold
            };

            string stateText = "";
            // Sliding takes precedence over being airborne: yellow with [SLIDE], then green with
            // [AIR], otherwise white with no tag.
            if (movement.IsSliding)
            {
                style.normal.textColor = Color.yellow;
                stateText = " [SLIDE]";
            }
            else if (!movement.IsGrounded)
            {
                style.normal.textColor = Color.green;
                stateText = " [AIR]";
            }
            else
            {
                style.normal.textColor = Color.white;
            }

            GUI.Label(new Rect(30, 30, 500, 50), $"Speed: {speedMetersPerSec:F1} m/s ({speedUnitsPerSec:F0} u/s){stateText}", style);
        }
    }
}
