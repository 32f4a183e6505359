using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions, in the form the engine's input tooling generates from the input
/// asset: one map, Player, with its bindings.
/// </summary>
public class PlayerControls
{
    public PlayerActions Player { get; } = new PlayerActions();

    public class PlayerActions
    {
        public InputAction Move { get; }
        public InputAction Look { get; } = new InputAction("Look", InputActionType.Value, "<Mouse>/delta");
        public InputAction Sprint { get; } = new InputAction("Sprint", InputActionType.Button, "<Keyboard>/leftShift");
        public InputAction Crouch { get; } = new InputAction("Crouch", InputActionType.Button, "<Keyboard>/leftCtrl");
        public InputAction Jump { get; } = new InputAction("Jump", InputActionType.Button, "<Keyboard>/space");
        public InputAction Attack { get; } = new InputAction("Attack", InputActionType.Button, "<Mouse>/leftButton");
        public InputAction EnterMenu { get; } = new InputAction("EnterMenu", InputActionType.Button, "<Keyboard>/escape");

        public PlayerActions()
        {
            // WASD as a normalized 2D vector, so a diagonal has length 1.
            Move = new InputAction("Move", InputActionType.Value);
            Move.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/w")
                .With("Down", "<Keyboard>/s")
                .With("Left", "<Keyboard>/a")
                .With("Right", "<Keyboard>/d");
        }

        private InputAction[] All => new[] { Move, Look, Sprint, Crouch, Jump, Attack, EnterMenu };

        public void Enable()
        {
            foreach (var action in All)
            {
                action.Enable();
            }
        }

        public void Disable()
        {
            foreach (var action in All)
            {
                action.Disable();
            }
        }
    }
}
