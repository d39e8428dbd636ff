using UnityEngine;

namespace GARTADOR.Player
{
    /// <summary>
    /// Reads the keyboard and mouse each frame and drives the player: camera, movement, interaction and throwing.
    /// </summary>
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField]
        private PlayerController PlayerController;
        [SerializeField]
        private PlayerLightballThrower LightballThrower;

        [Header("Mouse")]
        [SerializeField]
        private float MouseSensitivity = 1f;
        [SerializeField]
        private float MaxPitch = 89f;

        [Header("Keys")]
        [SerializeField] private KeyCode ForwardKey = KeyCode.W;
        [SerializeField] private KeyCode BackwardKey = KeyCode.S;
        [SerializeField] private KeyCode LeftKey = KeyCode.A;
        [SerializeField] private KeyCode RightKey = KeyCode.D;
        [SerializeField] private KeyCode SprintKey = KeyCode.LeftShift;
        [SerializeField] private KeyCode CrouchKey = KeyCode.LeftControl;
        [SerializeField] private KeyCode JumpKey = KeyCode.Space;
        [SerializeField] private KeyCode InteractKey = KeyCode.E;
        [SerializeField] private KeyCode FireKey = KeyCode.Mouse0;

        private float Yaw;
        private float Pitch;

        private void Start()
        {
            Cursor.lockState = CursorLockMode.Locked;

            Vector3 forward = PlayerController.PlayerCameraTransform.forward;
            // Yaw starts from the camera's initial heading so the first frame does not snap. Pitch
            // starts at 0, which levels the view.
            Yaw = Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
        }

        private void Update()
        {
            PlayerCharacter character = PlayerController.CharacterController;

            Yaw += Input.GetAxis("Mouse X") * MouseSensitivity;
            // Moving the mouse up lowers pitch, because a positive Euler X looks down. The default
            // clamp of ±89 keeps the view short of straight up or down.
            Pitch = Mathf.Clamp(Pitch - Input.GetAxis("Mouse Y") * MouseSensitivity, -MaxPitch, MaxPitch);
            PlayerController.PlayerCameraTransform.rotation = Quaternion.Euler(Pitch, Yaw, 0f);
            // The heading is passed after this frame's rotation is set, so movement uses the
            // current view.
            character.UpdateCameraHeading(PlayerController.PlayerCameraTransform.forward);

            // Each axis is -1, 0 or 1, and opposite keys held together cancel to 0.
            character.ApplyWalkInput(GetKeyAxis(ForwardKey, BackwardKey), GetKeyAxis(RightKey, LeftKey));

            if (Input.GetKeyDown(SprintKey))
            {
                character.TrySetWalkState(KPlayerCharacterWalkState.Sprinting);
            }
            else if (Input.GetKeyUp(SprintKey) && character.WalkState == KPlayerCharacterWalkState.Sprinting)
            {
                character.TrySetWalkState(KPlayerCharacterWalkState.Walking);
            }

            if (Input.GetKeyDown(CrouchKey))
            {
                character.TrySetWalkState(KPlayerCharacterWalkState.Crouching);
            }
            else if (Input.GetKeyUp(CrouchKey))
            {
                character.TrySetWalkState(KPlayerCharacterWalkState.Walking);
            }

            if (Input.GetKeyDown(JumpKey))
            {
                character.Jump();
            }

            if (Input.GetKeyDown(InteractKey))
            {
                PlayerController.TryPerformInteraction(EInteractionType.Started);
            }
            else if (Input.GetKeyUp(InteractKey))
            {
                PlayerController.TryPerformInteraction(EInteractionType.Ended);
            }

            if (Input.GetKeyDown(FireKey))
            {
                // While holding an object, fire throws it instead of the light ball.
                if (PlayerController.IsHoldingAnObject)
                {
                    PlayerController.ThrowCurrentlyHeldObject();
                }
                else
                {
                    LightballThrower.FirePressed();
                }
            }
            else if (Input.GetKeyUp(FireKey))
            {
                LightballThrower.FireReleased();
            }
        }

        private static float GetKeyAxis(KeyCode positive, KeyCode negative)
        {
            return (Input.GetKey(positive) ? 1f : 0f) - (Input.GetKey(negative) ? 1f : 0f);
        }
    }
}
