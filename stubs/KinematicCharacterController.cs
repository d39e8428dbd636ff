// Stand-in for KinematicCharacterController: the motor and the controller interface that PlayerCharacter implements.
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

        public CapsuleCollider Capsule => GetComponent<CapsuleCollider>();
        public Vector3 TransientPosition { get; private set; }
        public Quaternion TransientRotation { get; private set; } = Quaternion.identity;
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

        public void SetGroundSolvingActivation(bool active) { }
        public void SetMovementCollisionsSolvingActivation(bool active) { }
        public void ForceUnground(float time = 0.1f) { }

        public Vector3 GetDirectionTangentToSurface(Vector3 direction, Vector3 surfaceNormal) =>
            Vector3.Cross(surfaceNormal, Vector3.Cross(direction, CharacterUp)).normalized;

        public int CharacterOverlap(Vector3 position, Quaternion rotation, Collider[] overlappedColliders, LayerMask layers, QueryTriggerInteraction triggerInteraction) => 0;
    }
}
