// Stand-in for KinematicCharacterController: the motor and the controller interface that PlayerCharacter implements.
// Every physics step the motor runs its controller in KCC's order, probes for ground below the capsule and moves by
// the controller's velocity. It does no sliding collision solve against walls.
using UnityEngine;

namespace KinematicCharacterController
{
    public struct HitStabilityReport
    {
        public bool IsStable;
    }

    public struct CharacterGroundingReport
    {
        public bool FoundAnyGround;
        public bool IsStableOnGround;
        public Vector3 GroundNormal;
        public Collider GroundCollider;
    }

    public interface ICharacterController
    {
        void UpdateRotation(ref Quaternion currentRotation, float deltaTime);
        void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime);
        void BeforeCharacterUpdate(float deltaTime);
        void PostGroundingUpdate(float deltaTime);
        void AfterCharacterUpdate(float deltaTime);
        bool IsColliderValidForCollisions(Collider coll);
        void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport);
        void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport);
        void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport);
        void OnDiscreteCollisionDetected(Collider hitCollider);
    }

    public class KinematicCharacterMotor : MonoBehaviour
    {
        public ICharacterController CharacterController;
        public LayerMask CollidableLayers = -1;
        public float MaxStableSlopeAngle = 60f;
        public float GroundSnappingDistance = 0.1f;

        private float MustUngroundTime;
        private bool SolveGrounding = true;

        public CapsuleCollider Capsule => GetComponent<CapsuleCollider>();
        public Vector3 TransientPosition { get; private set; }
        public Quaternion TransientRotation { get; private set; } = Quaternion.identity;
        /// <summary>
        /// Only the base velocity is given; KCC's Velocity also adds the velocity of an attached
        /// rigidbody, which this motor does not track.
        /// </summary>
        public Vector3 Velocity => BaseVelocity;
        public Vector3 BaseVelocity { get; set; }
        public CharacterGroundingReport GroundingStatus { get; private set; }
        public CharacterGroundingReport LastGroundingStatus { get; private set; }
        public Vector3 CharacterUp => TransientRotation * Vector3.up;
        public Vector3 CharacterForward => TransientRotation * Vector3.forward;

        public void SetPosition(Vector3 position)
        {
            TransientPosition = position;
            transform.position = position;
        }

        public void SetRotation(Quaternion rotation)
        {
            TransientRotation = rotation;
            transform.rotation = rotation;
        }

        public void SetCapsuleDimensions(float radius, float height, float yOffset)
        {
            Capsule.radius = radius;
            Capsule.height = height;
            Capsule.center = new Vector3(0, yOffset, 0);
        }

        public void SetGroundSolvingActivation(bool active) => SolveGrounding = active;
        /// <summary>
        /// The flag is ignored here; in KCC it turns the motor's movement collision solve on or
        /// off.
        /// </summary>
        public void SetMovementCollisionsSolvingActivation(bool active) { }
        public void ForceUnground(float time = 0.1f) => MustUngroundTime = time;

        private void FixedUpdate()
        {
            if (CharacterController == null) return;
            float deltaTime = Time.deltaTime;
            CharacterController.BeforeCharacterUpdate(deltaTime);

            LastGroundingStatus = GroundingStatus;
            GroundingStatus = default;
            if (MustUngroundTime > 0) MustUngroundTime -= deltaTime;
            else if (SolveGrounding) ProbeGround();
            CharacterController.PostGroundingUpdate(deltaTime);

            var rotation = TransientRotation;
            CharacterController.UpdateRotation(ref rotation, deltaTime);
            TransientRotation = rotation;
            var velocity = BaseVelocity;
            CharacterController.UpdateVelocity(ref velocity, deltaTime);
            BaseVelocity = velocity;
            TransientPosition += BaseVelocity * deltaTime;

            CharacterController.AfterCharacterUpdate(deltaTime);
            transform.position = TransientPosition;
            transform.rotation = TransientRotation;
        }

        /// <summary>Casts down from the capsule's bottom sphere; stable ground within reach snaps the character onto it.</summary>
        private void ProbeGround()
        {
            float radius = Capsule.radius, reach = LastGroundingStatus.IsStableOnGround ? GroundSnappingDistance : 0.02f;
            // A single ray from the bottom sphere's centre stands in for KCC's capsule sweep, so
            // ground under only the capsule's rim is not found.
            if (!Physics.Raycast(TransientPosition + CharacterUp * radius, -CharacterUp, out var hit, radius + reach, CollidableLayers,
                    QueryTriggerInteraction.Ignore, c => c != Capsule && CharacterController.IsColliderValidForCollisions(c)))
                return;

            bool stable = Vector3.Angle(hit.normal, CharacterUp) <= MaxStableSlopeAngle;
            // Unlike KCC, no OnGroundHit or ProcessHitStabilityReport call is made, so the
            // controller has no say in the ground's stability, which rests on the slope angle
            // alone.
            GroundingStatus = new CharacterGroundingReport { FoundAnyGround = true, IsStableOnGround = stable, GroundNormal = hit.normal, GroundCollider = hit.collider };
            if (!stable) return;
            TransientPosition += CharacterUp * (radius - hit.distance);
            if (Vector3.Dot(BaseVelocity, hit.normal) < 0) BaseVelocity = Vector3.ProjectOnPlane(BaseVelocity, hit.normal);
        }

        public Vector3 GetDirectionTangentToSurface(Vector3 direction, Vector3 surfaceNormal) =>
            Vector3.Cross(surfaceNormal, Vector3.Cross(direction, CharacterUp)).normalized;

        /// <summary>Counts the colliders whose bounds overlap the capsule's; merely touching (as the ground does) is no overlap.</summary>
        public int CharacterOverlap(Vector3 position, Quaternion rotation, Collider[] overlappedColliders, LayerMask layers, QueryTriggerInteraction triggerInteraction)
        {
            const float skin = 0.01f;
            var capsule = new Bounds(position + rotation * Capsule.center, new Vector3(2 * Capsule.radius, Capsule.height, 2 * Capsule.radius) - Vector3.one * (2 * skin));
            int count = 0;
            foreach (var collider in Physics.Colliders(layers, triggerInteraction))
            {
                if (count < overlappedColliders.Length && collider != Capsule && CharacterController.IsColliderValidForCollisions(collider) && collider.bounds.Intersects(capsule))
                    overlappedColliders[count++] = collider;
            }
            return count;
        }
    }
}
