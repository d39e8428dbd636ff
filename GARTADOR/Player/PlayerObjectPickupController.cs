/*
 * Carries one Pickupable in front of the player by steering its Rigidbody toward a pickup anchor
 * with velocity changes and torques. The steering runs in PerformUpdate, which Start hooks onto
 * the character controller's after-update event and OnDestroy unhooks. Attach caches the body's
 * gravity, rotation-freeze and layer settings and turns gravity off. DropCurrent restores those
 * settings and raises EventDropped, and PickUp, Drop and Throw all release objects through it.
 */
using DG.Tweening;
using GARTADOR.Pickupables;
using Sirenix.OdinInspector;
using UnityEngine;

namespace GARTADOR.Player
{
    public class PlayerObjectPickupController : SerializedMonoBehaviour
    {
        [SerializeField]
        private PlayerController PlayerController;
        [SerializeField]
        private PickupAnchorController PickupAnchor;

        /// <summary>
        /// Gain on the distance to the anchor when computing the body's target velocity.
        /// </summary>
        [SerializeField]
        private float PickupSpeed = 10f;
        /// <summary>
        /// Scales the torque that damps the body's angular velocity.
        /// </summary>
        [SerializeField]
        private float RotationDampenFactor = 10f;
        /// <summary>
        /// Scales the corrective torque per degree of misalignment.
        /// </summary>
        [SerializeField]
        private float RotationAdjustFactor = 10f;
        /// <summary>
        /// Size of the impulse Throw applies along the anchor's forward direction.
        /// </summary>
        [SerializeField]
        private float ThrowForce = 10f;

        public event System.Action EventDropped;

        private Pickupable CurrentlyHeld;
        /// <summary>
        /// Settings of the held body captured at pickup and restored at drop; meaningful only while
        /// CurrentlyHeld is set.
        /// </summary>
        private CachedPickupableState CachedState;

        private void Start()
        {
            PlayerController.CharacterController.EventAfterCharacterUpdate += PerformUpdate;
        }

        private void OnDestroy()
        {
            PlayerController.CharacterController.EventAfterCharacterUpdate -= PerformUpdate;
        }

        public void PickUp (Pickupable obj)
        {
            // Dropping first restores the previous object's physics before Attach overwrites the
            // cache.
            if (CurrentlyHeld != null)
            {
                DropCurrent();
            }

            Attach(obj);
        }

        public void Drop()
        {
            DropCurrent();
        }

        public void Throw()
        {
            if (CurrentlyHeld == null)
            {
                return;
            }

            // Kept in a local because DropCurrent clears CurrentlyHeld; gravity is already
            // restored when the impulse lands.
            Pickupable pickupable = CurrentlyHeld;
            DropCurrent();

            pickupable.Rigidbody.AddForce(PickupAnchor.Forward * ThrowForce, ForceMode.Impulse);
        }

        private void FixedUpdate()
        {
        }

        private void PerformUpdate(float deltaTime)
        {
            // The event fires whatever the component's state, so a disabled controller stops
            // steering here.
            if (!enabled)
            {
                return;
            }

            if (CurrentlyHeld != null)
            {
                Rigidbody RB = CurrentlyHeld.Rigidbody;

                #region Position
                Vector3 Diff = PickupAnchor.Position - RB.transform.position;
                // Chosen so the body's new velocity equals Diff*deltaTime*PickupSpeed plus the
                // player's velocity; for example, 1 m off, deltaTime 0.02 and speed 10 give 0.2
                // m/s toward the anchor on top of the player's motion.
                Vector3 VelocityChange = (Diff * (deltaTime * PickupSpeed)) - RB.velocity + PlayerController.Velocity;

                RB.AddForce(VelocityChange, ForceMode.VelocityChange);
                #endregion

                #region Rotation
                // Without a reset the target is the body's own rotation, so the correction terms
                // are near zero and mainly damping acts.
                Quaternion TargetRotation = CurrentlyHeld.ResetRotationOnPickup ? PickupAnchor.Rotation : RB.rotation;
                Vector3 TargetUp = TargetRotation * Vector3.up;
                Vector3 TargetFwd = TargetRotation * Vector3.forward;

                Quaternion CurrentDifference = Quaternion.FromToRotation(RB.transform.up, TargetUp);
                // ToAngleAxis yields degrees, so the torque grows linearly with the angle: 90
                // degrees off with factor 10 gives 900.
                CurrentDifference.ToAngleAxis(out float YDifference, out Vector3 YAxis);
                RB.AddTorque(-RB.angularVelocity * RotationDampenFactor, ForceMode.Acceleration);
                RB.AddTorque(YAxis.normalized * (YDifference * RotationAdjustFactor), ForceMode.Acceleration);

                // This second pass aligns forward after up; damping is applied in both passes, so
                // it counts twice per update.
                CurrentDifference = Quaternion.FromToRotation(RB.transform.forward, TargetFwd);
                CurrentDifference.ToAngleAxis(out float ZDifference, out Vector3 ZAxis);
                RB.AddTorque(-RB.angularVelocity * RotationDampenFactor, ForceMode.Acceleration);
                RB.AddTorque(ZAxis.normalized * (ZDifference * RotationAdjustFactor), ForceMode.Acceleration);
                #endregion
            }
        }

        private void Attach (Pickupable pickupable)
        {
            CurrentlyHeld = pickupable;

            CachedState = CachePickupableState(CurrentlyHeld);

            CurrentlyHeld.Rigidbody.useGravity = false;

            if (CurrentlyHeld.ResetRotationOnPickup)
            {
                // DOTween turns the body to world identity over 0.25 seconds while the torque
                // steering also runs.
                CurrentlyHeld.Rigidbody.DORotate(Vector3.zero, 0.25f);
            }
        }

        private void DropCurrent()
        {
            if (CurrentlyHeld == null)
            {
                return;
            }

            // Restores gravity, rotation freezing and layer; the body's rotation is left as it is.
            RestorePickupableState(CurrentlyHeld, CachedState);
            CurrentlyHeld = null;

            // Raised only when an object was actually released, because of the null guard above.
            EventDropped?.Invoke();
        }

        private struct CachedPickupableState{
            public Quaternion InitialRotation;
            public bool UseGravity;
            public bool FreezeRotation;
            public int Layer;
        }

        private CachedPickupableState CachePickupableState (Pickupable pickupable)
        {
            return new CachedPickupableState {
                UseGravity = pickupable.Rigidbody.useGravity,
                FreezeRotation = pickupable.Rigidbody.freezeRotation,
                Layer = pickupable.Rigidbody.gameObject.layer,
                InitialRotation = pickupable.Rigidbody.rotation
            };
        }

        private void RestorePickupableState (Pickupable pickupable, CachedPickupableState state)
        {
            pickupable.Rigidbody.useGravity = state.UseGravity;
            pickupable.Rigidbody.freezeRotation = state.FreezeRotation;
            pickupable.Rigidbody.gameObject.layer = state.Layer;
        }
    }
}
