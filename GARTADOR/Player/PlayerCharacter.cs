/*
 * Drives a kinematic character motor through its callback interface. Public methods such as
 * ApplyWalkInput, UpdateCameraHeading, Jump, TrySetWalkState, AddImpulseVelocity and SetVelocity
 * only cache requests in fields. The motor's UpdateRotation, UpdateVelocity, PostGroundingUpdate
 * and AfterCharacterUpdate callbacks then turn those requests into rotation and velocity. Walking
 * physics run only in the Default movement state. Jumps are buffered and may use coyote time after
 * leaving ground. Crouching shrinks the capsule at once, but uncrouching is deferred until a clear
 * overlap test passes. Events fire at each stage so other components can follow movement, jumps,
 * landings and crouching.
 */
using System;
using UnityEngine;
using KinematicCharacterController;
using Sirenix.OdinInspector;

namespace GARTADOR.Player
{
    [DefaultExecutionOrder(10000)]
    public class PlayerCharacter : MonoBehaviour, ICharacterController
    {
        private const float AnchoringDuration = .125f;

        [field:SerializeField]
        public KinematicCharacterMotor Motor { get; private set; }

        [SerializeField]
        private CharacterConfig Config;

        [SerializeField]
        private PlayerSFXController SfxController;
        /// <summary>
        /// Compared with MoveInputVector's magnitude, which ApplyWalkInput clamps to 1. The 0–0.99
        /// range keeps full stick input above the threshold.
        /// </summary>
        [SerializeField]
        [Range(0f, 0.99f)]
        private float VelocityMagnitudeFootstepThreshold;

        /// <summary>
        /// Used as the crouched capsule height. The capsule's vertical offset is set to half of it,
        /// so the capsule's bottom stays at the character pivot.
        /// </summary>
        [SerializeField]
        private float CrouchedCapsuleHeight = 1f;

        /// <summary>
        /// Raises EventWalkStateChanged only when the value actually changes. Setting the same
        /// state again is ignored.
        /// </summary>
        public KPlayerCharacterWalkState WalkState
        {
            get => _InternalWalkState; private set
            {
                if (_InternalWalkState == value)
                    return;

                _InternalWalkState = value;

                EventWalkStateChanged?.Invoke();
            }
        }

        private KPlayerCharacterWalkState _InternalWalkState;

        /// <summary>
        /// Stored so ApplyWalkInput can re-rotate the last walk input whenever the camera turns
        /// without new input arriving.
        /// </summary>
        private Vector3 CachedCameraHeading = Vector3.zero;
        /// <summary>
        /// x holds the forward input and y holds the right input, matching ApplyWalkInput's
        /// parameter order.
        /// </summary>
        private Vector2 CachedWalkInput = Vector2.zero;
        /// <summary>
        /// World-space movement request on the plane perpendicular to CharacterUp. Its magnitude is
        /// at most 1.
        /// </summary>
        private Vector3 MoveInputVector = Vector3.zero;
        private Vector3 LookInputVector = Vector3.zero;
        private Vector3 LookDirection = Vector3.zero;

        /// <summary>
        /// Jump requests stay pending after the button press. DefaultVelocityUpdate consumes one
        /// when jumping is allowed, and AfterCharacterUpdate discards it once it is older than the
        /// grace period.
        /// </summary>
        private bool JumpRequested = false;
        private float TimeSinceJumpRequested = 0f;
        /// <summary>
        /// Accumulated while not stably grounded and reset only on landing. It drives coyote time
        /// and suppresses footsteps in the air.
        /// </summary>
        private float AirTime = 0f;
        private bool CoyoteTimeUsed = false;

        /// <summary>
        /// Captured in Awake before any crouch can shrink the capsule. It restores the standing
        /// height and sizes the airborne position shift.
        /// </summary>
        private float WalkingCapsuleHeight;
        /// <summary>
        /// False while crouched means an uncrouch is pending. AfterCharacterUpdate keeps retrying
        /// it until nothing blocks the standing capsule.
        /// </summary>
        private bool ShouldBeCrouching = false;

        /// <summary>
        /// Both are consumed by the next UpdateVelocity and then zeroed, so each request affects
        /// exactly one velocity update.
        /// </summary>
        private Vector3 ImpulseVelocity = Vector3.zero;
        private Vector3 VelocityOverride = Vector3.zero;

        #region Movement States
        
        /// <summary>
        /// Scratch buffer for the uncrouch overlap test. Only whether the hit count is above zero
        /// matters, so eight slots suffice.
        /// </summary>
        private readonly Collider[] _ProbedColliders = new Collider[8];
        private KCharacterMovementState CurrentMovementState;

        /// <summary>
        /// OnStateExit runs while CurrentMovementState still holds the old state, and OnStateEnter
        /// runs after the switch. Both receive the other state for context.
        /// </summary>
        public void TransitionToState(KCharacterMovementState newMovementState)
        {
            KCharacterMovementState tmpInitialState = CurrentMovementState;
            OnStateExit(tmpInitialState, newMovementState);
            CurrentMovementState = newMovementState;
            OnStateEnter(newMovementState, tmpInitialState);
        }

        public void OnStateEnter(KCharacterMovementState movementState, KCharacterMovementState fromMovementState)
        {

        }

        /// <summary>
        /// Leaving Swimming or Climbing turns the motor's ground solving back on. Leaving Climbing
        /// also restores movement collision solving.
        /// </summary>
        public void OnStateExit(KCharacterMovementState movementState, KCharacterMovementState toMovementState)
        {
            switch (movementState)
            {
                case KCharacterMovementState.Default:
                    {
                        break;
                    }
                case KCharacterMovementState.Swimming:
                    {
                        Motor.SetGroundSolvingActivation(true);
                        break;
                    }
                case KCharacterMovementState.Climbing:
                    {
                        Motor.SetMovementCollisionsSolvingActivation(true);
                        Motor.SetGroundSolvingActivation(true);
                        break;
                    }
            }
        }


        #endregion

        #region Ladder climbing

        private KCharacterClimbingState _InternalClimbingState;

        /// <summary>
        /// Every assignment, even of the same value, restarts the mount timer and snapshots the
        /// motor's current pose as the new interpolation start.
        /// </summary>
        private KCharacterClimbingState ClimbingState
        {
            get => _InternalClimbingState;
            set
            {
                _InternalClimbingState = value;

                LadderMountingTimer = 0f;
                LadderMountStartPosition = Motor.TransientPosition;
                LadderMountStartRotation = Motor.TransientRotation;
            }
        }

        private Vector3 LadderTargetPosition;
        private Quaternion LadderTargetRotation;
        private float LadderMountingTimer = 0f;
        private Vector3 LadderMountStartPosition = Vector3.zero;
        private Quaternion LadderMountStartRotation = Quaternion.identity;

        #endregion

        #region Events

        public event Action<Vector3> EventGroundedVelocityUpdated;
        public event Action<Vector3> EventAirborneVelocityUpdated;
        public event Action<float> EventBeforeVelocityUpdated;
        public event Action<Vector3, float> EventVelocityUpdated;
        public event Action<Quaternion, float> EventRotationUpdated;
        public event Action<float> EventAfterCharacterUpdate;

        public event Action EventStepped;
        public event Action EventJumped;
        public event Action EventLanded;

        public event Action EventCrouched;
        public event Action EventUncrouched;

        public event Action EventWalkStateChanged;

        #endregion

        /// <summary>
        /// The initial transition runs OnStateExit for the field's default enum value before
        /// entering Default.
        /// </summary>
        private void Awake()
        {
            WalkingCapsuleHeight = Motor.Capsule.height;

            TransitionToState(KCharacterMovementState.Default);
        }

        /// <summary>
        /// Registers this as the motor's controller and snaps the motor to the transform. Rotation
        /// starts at identity while LookInputVector holds the transform's forward, so
        /// DefaultUpdateRotation turns the character toward it.
        /// </summary>
        private void OnEnable()
        {
            Motor.CharacterController = this;

            Motor.SetPosition(transform.position);
            LookInputVector = transform.forward;
            Motor.SetRotation(Quaternion.identity);
        }

        /// <summary>
        /// The input is clamped to unit length and rotated by the camera heading flattened onto the
        /// character's horizontal plane. For example, forward 1 and right 1 give (1,0,1), which
        /// clamps to about (0.707,0,0.707) before rotation. With no input LookInputVector becomes
        /// zero, which stops DefaultUpdateRotation from turning.
        /// </summary>
        public void ApplyWalkInput(float forward, float right)
        {
            CachedWalkInput = new Vector2(forward, right);

            Vector3 walkInputVector = Vector3.ClampMagnitude(new Vector3(right, 0f, forward), 1f);
            Quaternion cameraRotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(CachedCameraHeading, Motor.CharacterUp).normalized, Motor.CharacterUp);

            MoveInputVector = cameraRotation * walkInputVector;
            LookInputVector = MoveInputVector.normalized;
        }

        public void UpdateCameraHeading(Vector3 cameraHeading)
        {
            CachedCameraHeading = cameraHeading;

            ApplyWalkInput(CachedWalkInput.x, CachedWalkInput.y);
        }

        /// <summary>
        /// Ignored outside the Default movement state, and sprinting cannot be entered directly
        /// from crouching. Entering a crouch applies immediately. Leaving a crouch only clears
        /// ShouldBeCrouching and returns, so WalkState stays Crouching until AfterCharacterUpdate
        /// finds room to stand. Requesting a crouch while an uncrouch is pending cancels that
        /// pending uncrouch.
        /// </summary>
        public void TrySetWalkState(KPlayerCharacterWalkState newWalkState)
        {
            if (CurrentMovementState != KCharacterMovementState.Default)
                return;

            if (newWalkState == KPlayerCharacterWalkState.Sprinting && WalkState == KPlayerCharacterWalkState.Crouching)
                return;

            if (WalkState != KPlayerCharacterWalkState.Crouching && newWalkState == KPlayerCharacterWalkState.Crouching)
            {
                // Start crouching
                ShouldBeCrouching = true;
                Motor.SetCapsuleDimensions(Motor.Capsule.radius, CrouchedCapsuleHeight, CrouchedCapsuleHeight * .5f);

                // When crouching in the air, the character is raised by the height difference.
                // With a standing height of 2 and a crouched height of 1, it rises 1 unit, which
                // keeps the capsule's top where it was.
                if (!Motor.GroundingStatus.IsStableOnGround)
                {
                    Vector3 pos = Motor.TransientPosition;
                    pos.y += WalkingCapsuleHeight - CrouchedCapsuleHeight;
                    Motor.SetPosition(pos);
                }

                EventCrouched?.Invoke();
            }
            else if (WalkState == KPlayerCharacterWalkState.Crouching && newWalkState != KPlayerCharacterWalkState.Crouching)
            {
                // Stop crouching
                ShouldBeCrouching = false;

                // Returning here skips the WalkState assignment below. The state changes only when
                // the uncrouch succeeds.
                return;
            }
            else if (newWalkState == KPlayerCharacterWalkState.Crouching)
            {
                // Crouch requested again before uncrouching
                ShouldBeCrouching = true;
            }

            WalkState = newWalkState;
            // Character physics instantly react to walk state on TrySetWalkState.
            // See: UpdateVelocity and GetCurrentMaxSpeed methods.
        }

        /// <summary>
        /// Only records the request and restarts its age. The jump itself happens in
        /// DefaultVelocityUpdate once grounding or coyote time allows it.
        /// </summary>
        public void Jump()
        {
            if (CurrentMovementState != KCharacterMovementState.Default)
                return;

            JumpRequested = true;
            TimeSinceJumpRequested = 0f;
        }

        /// <summary>
        /// Clears the current move input of the character.
        /// </summary>
        public void ForceStop()
        {
            MoveInputVector = Vector3.zero;
        }

        /// <summary>
        /// Only Default and Climbing are handled, so other states leave the rotation unchanged.
        /// EventRotationUpdated still fires in every state.
        /// </summary>
        public void UpdateRotation(ref Quaternion currentRotation, float deltaTime)
        {
            switch(CurrentMovementState)
            {
                case KCharacterMovementState.Default:
                    DefaultUpdateRotation(ref currentRotation, deltaTime);
                    break;
                case KCharacterMovementState.Climbing:
                    ClimbingUpdateRotation(ref currentRotation, deltaTime);
                    break;
            }

            EventRotationUpdated?.Invoke(currentRotation, deltaTime);
        }

        private void DefaultUpdateRotation(ref Quaternion currentRotation, float deltaTime)
        {
            if (LookInputVector != Vector3.zero && Config.RotationSharpness > 0f)
            {
                // The factor 1 - exp(-sharpness·dt) makes turning speed independent of frame rate.
                // For example, a sharpness of 10 with a 0.02 s step gives about 0.18 of the
                // remaining angle per step.
                Vector3 lookDirection = Vector3.Slerp(Motor.CharacterForward, LookInputVector, 1 - Mathf.Exp(-Config.RotationSharpness * deltaTime)).normalized;
                currentRotation = Quaternion.LookRotation(lookDirection, Motor.CharacterUp);
            }
        }

        private void ClimbingUpdateRotation(ref Quaternion currentRotation, float deltaTime)
        {

        }

        /// <summary>
        /// The steps run in order. The state's movement comes first, then any pending impulse is
        /// added, then a pending override replaces the whole result, including that impulse.
        /// Footsteps play only when no jump is pending, AirTime is zero (no airtime since the last
        /// landing) and the input magnitude exceeds the threshold.
        /// </summary>
        public void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
        {
            if (CurrentMovementState == KCharacterMovementState.Default)
            {
                DefaultVelocityUpdate(ref currentVelocity, deltaTime);
            }

            if (ImpulseVelocity.sqrMagnitude > 0)
            {
                currentVelocity = currentVelocity + ImpulseVelocity;
                ImpulseVelocity = Vector3.zero;
            }

            if (VelocityOverride.sqrMagnitude > 0)
            {
                currentVelocity = VelocityOverride;
                VelocityOverride = Vector3.zero;
            }

            if (!JumpRequested && AirTime <= 0 && MoveInputVector.magnitude > VelocityMagnitudeFootstepThreshold)
            {
                SfxController.PlayFootStepSound(deltaTime);
            }

            EventVelocityUpdated?.Invoke(currentVelocity, deltaTime);

        }

        private void DefaultVelocityUpdate(ref Vector3 currentVelocity, float deltaTime)
        {
            EventBeforeVelocityUpdated?.Invoke(deltaTime);

            Vector3 targetMovementVelocity = Vector3.zero;

            if (Motor.GroundingStatus.IsStableOnGround)
            {
                // Redirects the existing velocity along the ground surface while keeping its
                // speed, so walking up or down a slope does not lose momentum into the ground.
                currentVelocity = Motor.GetDirectionTangentToSurface(currentVelocity, Motor.GroundingStatus.GroundNormal) * currentVelocity.magnitude;

                // Crossing with up gives a sideways axis. Crossing the ground normal with that
                // axis gives the input direction lying along the slope, scaled by input strength
                // and the current walk state's top speed.
                Vector3 inputRight = Vector3.Cross(MoveInputVector, Motor.CharacterUp);
                Vector3 reorientedInput = Vector3.Cross(Motor.GroundingStatus.GroundNormal, inputRight).normalized * MoveInputVector.magnitude * GetCurrentMaxSpeed();

                targetMovementVelocity = reorientedInput;

                // Exponential approach toward the target velocity, with the same
                // frame-rate-independent factor used for rotation.
                currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1 - Mathf.Exp(-Config.StableMovementSharpness * deltaTime));

                EventGroundedVelocityUpdated?.Invoke(currentVelocity);
            }
            else
            {
                if (MoveInputVector.sqrMagnitude > 0)
                {
                    Vector3 horizontalCurrentVelocity = new Vector3(currentVelocity.x, 0, currentVelocity.z);
                    // The air target speed is the larger of MaxAirMoveSpeed and the current
                    // horizontal speed, so steering in the air never slows a faster fall or
                    // launch.
                    targetMovementVelocity = MoveInputVector * Mathf.Max(Config.MaxAirMoveSpeed, Mathf.Abs(horizontalCurrentVelocity.magnitude));

                    // Touching ground that is not stable, such as a steep slope, removes the
                    // target's component along that slope's horizontal normal. This prevents air
                    // control from pushing up it.
                    if (Motor.GroundingStatus.FoundAnyGround)
                    {
                        Vector3 perpendicularObstructionNormal = Vector3.Cross(Vector3.Cross(Motor.CharacterUp, Motor.GroundingStatus.GroundNormal), Motor.CharacterUp).normalized;

                        targetMovementVelocity = Vector3.ProjectOnPlane(targetMovementVelocity, perpendicularObstructionNormal);
                    }

                    // Projecting out the gravity direction means air control changes only
                    // horizontal velocity, leaving vertical speed to gravity and jumps.
                    Vector3 velocityDiff = Vector3.ProjectOnPlane(targetMovementVelocity - currentVelocity, Config.Gravity);
                    currentVelocity += velocityDiff * Config.AirAccelerationSpeed * deltaTime;
                }

                currentVelocity += Config.Gravity * deltaTime;
                // Drag as a divisor keeps velocity from reversing even with large values. For
                // example, a drag of 0.1 with a 0.02 s step multiplies velocity by 1/1.002.
                currentVelocity *= (1 / (1 + (Config.Drag * deltaTime)));

                EventAirborneVelocityUpdated?.Invoke(currentVelocity);
            }

            if (JumpRequested)
            {
                TimeSinceJumpRequested += deltaTime;

                // A jump is allowed on stable ground, or in the air if no jump was made since
                // landing and AirTime is under CoyoteTime. For example, with a coyote time of 0.15
                // s, stepping off a ledge and pressing jump 0.1 s later still jumps.
                bool canJump = Motor.GroundingStatus.IsStableOnGround || !CoyoteTimeUsed && !Motor.GroundingStatus.IsStableOnGround && AirTime < Config.CoyoteTime;

                if (canJump)
                {
                    // Briefly stops the motor from snapping back to the ground so the new upward
                    // velocity can take effect.
                    Motor.ForceUnground(.1f);
                    // Replaces the vertical component with JumpForce instead of adding to it, so
                    // jump height does not depend on prior vertical speed.
                    currentVelocity += Motor.CharacterUp * Config.JumpForce - Vector3.Project(currentVelocity, Motor.CharacterUp);
                    JumpRequested = false;

                    OnCharacterJump();
                }
            }
        }

        /// <summary>
        /// Any state not listed falls back to the walking speed.
        /// </summary>
        public float GetCurrentMaxSpeed()
        {
            switch (WalkState)
            {
                case KPlayerCharacterWalkState.Walking:
                    return Config.MaxStableMoveSpeed;
                case KPlayerCharacterWalkState.Sprinting:
                    return Config.MaxStableSprintSpeed;
                case KPlayerCharacterWalkState.Crouching:
                    return Config.MaxStableCrouchSpeed;
            }

            return Config.MaxStableMoveSpeed;
        }

        public Vector3 GetCharacterUpVector()
        {
            return Motor.CharacterUp;
        }

        /// <summary>
        /// TimeSinceJumpRequested only grows inside DefaultVelocityUpdate. A pending jump is
        /// dropped once it is older than PreGroundJumpGracePeriod, which gives a short window for
        /// pressing jump just before landing.
        /// </summary>
        public void AfterCharacterUpdate(float deltaTime)
        {
            if (CurrentMovementState == KCharacterMovementState.Default)
            {
                if (JumpRequested && TimeSinceJumpRequested > Config.PreGroundJumpGracePeriod)
                {
                    JumpRequested = false;
                }
            }

            // An uncrouch tries the standing capsule and tests it for overlaps with collidable
            // layers, ignoring triggers. If anything is hit it shrinks back, and the attempt
            // repeats on the next update while the uncrouch is still pending.
            if (WalkState == KPlayerCharacterWalkState.Crouching && !ShouldBeCrouching)
            {
                // Try Uncrouching 
                Motor.SetCapsuleDimensions(Motor.Capsule.radius, WalkingCapsuleHeight, WalkingCapsuleHeight * .5f);

                if (Motor.CharacterOverlap(Motor.TransientPosition, Motor.TransientRotation, _ProbedColliders, Motor.CollidableLayers, QueryTriggerInteraction.Ignore) > 0)
                {
                    // Overlaping some other object, don't uncrouch
                    Motor.SetCapsuleDimensions(Motor.Capsule.radius, CrouchedCapsuleHeight, CrouchedCapsuleHeight * .5f);
                }
                else
                {
                    WalkState = KPlayerCharacterWalkState.Walking;

                    // Undoes the upward shift applied when crouching in the air.
                    if (!Motor.GroundingStatus.IsStableOnGround)
                    {
                        Vector3 pos = Motor.TransientPosition;
                        pos.y -= WalkingCapsuleHeight - CrouchedCapsuleHeight;
                        Motor.SetPosition(pos);
                    }

                    EventUncrouched?.Invoke();
                }
            }

            EventAfterCharacterUpdate?.Invoke(deltaTime);
        }

        public void BeforeCharacterUpdate(float deltaTime)
        {
        }

        public bool IsColliderValidForCollisions(Collider coll)
        {
            return true;
        }

        public void OnDiscreteCollisionDetected(Collider hitCollider)
        {
        }

        public void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport)
        {
        }

        public void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport)
        {
        }

        /// <summary>
        /// Landing is detected as the step where stable grounding begins after a step without it.
        /// </summary>
        public void PostGroundingUpdate(float deltaTime)
        {
            if (!Motor.GroundingStatus.IsStableOnGround)
            {
                AirTime += deltaTime;
            }

            if (Motor.GroundingStatus.IsStableOnGround && !Motor.LastGroundingStatus.IsStableOnGround)
            {
                OnCharacterLanded();
            }
        }

        public void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport)
        {
        }

        /// <summary>
        /// Marks coyote time as spent, so no second air jump is possible until OnCharacterLanded
        /// clears it.
        /// </summary>
        private void OnCharacterJump()
        {
            CoyoteTimeUsed = true;

            if (SfxController != null)
            {
                SfxController.PlayJumpSound();
            }

            EventJumped?.Invoke();
        }

        /// <summary>
        /// Resets both airtime and the coyote flag, which re-enables footsteps and ledge jumps.
        /// </summary>
        private void OnCharacterLanded()
        {
            AirTime = 0f;
            CoyoteTimeUsed = false;

            if (SfxController != null)
            {
                SfxController.PlayLandSound();
            }

            EventLanded?.Invoke();
        }

        public void TriggerCharacterStepped()
        {
            EventStepped?.Invoke();
        }

        /// <summary>
        /// Impulses from several calls add together until the next UpdateVelocity applies and
        /// clears them.
        /// </summary>
        public void AddImpulseVelocity(Vector3 impulse)
        {
            ImpulseVelocity += impulse;
        }

        /// <summary>
        /// The last call before the next velocity update wins. A zero vector has no effect because
        /// UpdateVelocity only applies non-zero overrides.
        /// </summary>
        public void SetVelocity(Vector3 newVelocity)
        {
            VelocityOverride = newVelocity;
        }
    }

}
