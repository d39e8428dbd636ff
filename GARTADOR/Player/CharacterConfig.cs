using System;
using UnityEngine;

namespace GARTADOR.Player
{
    /// <summary>
    /// Movement tuning read by <see cref="PlayerCharacter"/>.
    /// </summary>
    [Serializable]
    public class CharacterConfig
    {
        /// <summary>
        /// Sharpness values feed 1 - exp(-sharpness * deltaTime). At 15 with a 0.02 s step, about
        /// 26% of the gap to the target closes per step.
        /// </summary>
        [field: Header("Stable Movement")]
        [field: SerializeField] public float RotationSharpness { get; private set; } = 10f;
        [field: SerializeField] public float StableMovementSharpness { get; private set; } = 15f;
        [field: SerializeField] public float MaxStableMoveSpeed { get; private set; } = 5f;
        [field: SerializeField] public float MaxStableSprintSpeed { get; private set; } = 8f;
        [field: SerializeField] public float MaxStableCrouchSpeed { get; private set; } = 2.5f;

        [field: Header("Air Movement")]
        [field: SerializeField] public float MaxAirMoveSpeed { get; private set; } = 5f;
        [field: SerializeField] public float AirAccelerationSpeed { get; private set; } = 5f;
        /// <summary>
        /// Airborne velocity is divided by 1 + Drag * deltaTime each step.
        /// </summary>
        [field: SerializeField] public float Drag { get; private set; } = 0.1f;
        [field: SerializeField] public Vector3 Gravity { get; private set; } = new Vector3(0f, -30f, 0f);

        [field: Header("Jumping")]
        [field: SerializeField] public float JumpForce { get; private set; } = 10f;
        [field: SerializeField] public float CoyoteTime { get; private set; } = 0.15f;
        /// <summary>
        /// Seconds a jump press waits for ground before it is dropped.
        /// </summary>
        [field: SerializeField] public float PreGroundJumpGracePeriod { get; private set; } = 0.15f;
    }
}
