/*
 * Shared player enums for walk, climbing, firing, interaction and movement states, plus a movement
 * input struct.
 */
using KinematicCharacterController;
using UnityEngine;

namespace GARTADOR.Player
{

    public enum KPlayerCharacterWalkState
    {
        Walking,
        Sprinting,
        Crouching
    }

    public enum KCharacterClimbingState
    {
        Anchoring,
        Climbing,
        DeAnchoring
    }

    public enum EFireType
    {
        Started,
        Ended,
    }

    public enum EInteractionType
    {
        Started,
        Ended
    }

    public enum KCharacterMovementState
    {
        Default,
        Climbing,
        Swimming
    }

    /// <summary>
    /// Movement amounts on three axes together with a camera orientation.
    /// </summary>
    public struct PlayerCharacterInput
    {
        public float forwardMoveAmt;
        public float rightMoveAmt;
        public float upMoveAmt;
        public Quaternion cameraOrientation;
    }
}
