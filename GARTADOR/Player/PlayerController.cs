/*
 * Holds the player's health, interaction state and death handling. Another component writes
 * CurrentlyFocusedInteractable, and TryPerformInteraction starts or ends an interaction with it.
 * Pickupables are also handed to the object pickup controller, whose EventDropped ends the
 * interaction again. Damage arrives through TriggerHit and is clamped by the Health setter.
 * Reaching zero health calls Die, which disables the character motor and hands the camera to a
 * physics-driven sphere.
 */
using System;
using UnityEngine;
using GARTADOR.Interactables;
using GARTADOR.Pickupables;
using Sirenix.OdinInspector;

namespace GARTADOR.Player
{
    public class PlayerController : MonoBehaviour, IHitReceiver
    {
        public bool IsAlive { get; private set; } = true;
        [field: SerializeField] public float MaxHealth { get; private set; } = 100;

        [field: SerializeField]
        public Transform PlayerCameraTransform { get; private set; }
        [field: SerializeField]
        public Transform RootTransform { get; private set; }
        [field: SerializeField]
        public PlayerCharacter CharacterController { get; private set; }
        [SerializeField] private PlayerObjectPickupController ObjectPickupController;
        [SerializeField] private PlayerInput InputController;

        public Vector3 Velocity => CharacterController.Motor.Velocity;

        /// <summary>
        /// Raises EventFocusedInteractableChanged only on a real change.
        /// OnFocusedInteractableChanged uses that event to end a non-pickup interaction when the
        /// focus moves away.
        /// </summary>
        public IInteractable CurrentlyFocusedInteractable
        {
            get => _CurrentlyFocusedInteractable;
            set
            {
                if (_CurrentlyFocusedInteractable == value)
                {
                    return;
                }

                _CurrentlyFocusedInteractable = value;
                EventFocusedInteractableChanged?.Invoke();
            }
        }
        public event Action EventFocusedInteractableChanged;
        public event Action EventInteractionStarting;
        public event Action EventInteractionForsaking;
        public event Action<HitData> EventHit;

        /// <summary>
        /// The setter clamps to the range 0 to MaxHealth and ignores changes under 0.01. It reports
        /// the signed change, so taking 30 damage at 100 reports -30 and leaves 70. Reaching 0
        /// calls Die, which acts only once.
        /// </summary>
        public float Health
        {
            get
            {
                return _Health;
            }
            set
            {
                if (value > MaxHealth)
                {
                    value = MaxHealth;
                }

                if (value < 0f)
                {
                    value = 0f;
                }

                if (Math.Abs(_Health - value) < 0.01f)
                {
                    return;
                }

                float tmpChange = value - _Health;

                _Health = value;
                EventHealthChanged?.Invoke(tmpChange);

                if (_Health <= 0)
                {
                    Die();
                }
            }
        }

        public float HealthPercentage => Health / MaxHealth;

        public delegate void PlayerHealthChangedDelegate(float change);
        public event PlayerHealthChangedDelegate EventHealthChanged;
        public event Action EventDied;

        /// <summary>
        /// Uses the same 0.01 tolerance as the Health setter.
        /// </summary>
        public bool HasFullHealth => Mathf.Abs(_Health - MaxHealth) < 0.01f;

        /// <summary>
        /// True only while the active interaction is with a pickupable.
        /// </summary>
        public bool IsHoldingAnObject 
        { 
            get
            {
                return CurrentlyUsedInteractable != null && IsCurrentlyUsedInteractablePickupable;
            }
        }

        private float _Health = 100;

        private IInteractable _CurrentlyFocusedInteractable;
        private IInteractable CurrentlyUsedInteractable;
        private bool IsCurrentlyUsedInteractablePickupable = false;

        /// <summary>
        /// Registers for drops so an object released by the pickup controller also ends the
        /// player's interaction with it.
        /// </summary>
        private void Awake()
        {
            EventFocusedInteractableChanged += OnFocusedInteractableChanged;
            ObjectPickupController.EventDropped += OnObjectDropped;
        }

        private void Update()
        {
        }

        private void OnDestroy()
        {
            EventFocusedInteractableChanged -= OnFocusedInteractableChanged;
        }

        public void TeleportTo(Vector3 position)
        {
            CharacterController.Motor.SetPosition(position);
        }

        /// <summary>
        /// Half the capsule height along the character's up axis from the root. With a height of 2,
        /// the center is 1 unit above the root.
        /// </summary>
        public Vector3 GetCenter()
        {
            return RootTransform.position + CharacterController.GetCharacterUpVector() * CharacterController.Motor.Capsule.height * .5f;
        }

        #region Interactions

        /// <summary>
        /// This allows us to see if the player is currently holding this object. It can be used by interactables
        /// to allow player only inflicted interactions.
        /// </summary>
        /// <param name="pickupable"></param>
        /// <returns></returns>
        public bool IsHolding(Pickupable pickupable)
        {
            // Requires both the pickupable flag and a runtime type check before comparing
            // references.
            if (IsCurrentlyUsedInteractablePickupable)
            {
                if (CurrentlyUsedInteractable is Pickupable)
                {
                    return (Pickupable)CurrentlyUsedInteractable == pickupable;
                }
            }

            return false;
        }

        /// <summary>
        /// Goes through the pickup controller. If that raises EventDropped, OnObjectDropped then
        /// ends the interaction.
        /// </summary>
        public void DropCurrentlyHeldObject()
        {
            ObjectPickupController.Drop();
        }

        public void ThrowCurrentlyHeldObject()
        {
            ObjectPickupController.Throw();
        }

        private void OnObjectDropped()
        {
            TryEndInteractionWithCurrentlyUsed();
        }

        private void OnFocusedInteractableChanged()
        {
            // Pickupables stay in use while the player looks elsewhere. Other interactions end as
            // soon as focus leaves them.
            if (CurrentlyUsedInteractable != null 
                && !IsCurrentlyUsedInteractablePickupable
                && CurrentlyFocusedInteractable != CurrentlyUsedInteractable)
            {
                TryEndInteractionWithCurrentlyUsed();
            }
        }

        public void TryPerformInteraction(EInteractionType interactionType)
        {
            // While holding a pickupable, a Started input releases it and Ended is ignored.
            // Pressing the button again therefore acts as a drop toggle.
            if (IsCurrentlyUsedInteractablePickupable)
            {
                // Can only drop pickupables
                if (interactionType != EInteractionType.Started)
                {
                    return;
                }

                TryEndInteractionWithCurrentlyUsed();

                return;
            }

            // For other interactables, Started begins and Ended stops, which supports
            // press-and-hold interactions.
            switch (interactionType)
            {
                case EInteractionType.Started:
                    TryStartInteractionWithCurrentlyFocused();
                    break;
                case EInteractionType.Ended:
                    TryEndInteractionWithCurrentlyUsed();
                    break;
            }
        }

        /// <summary>
        /// This method starts an interaction with the currently focused interactable.
        /// Behaviour depends on the interactable's implementation. 
        /// </summary>
        private void TryStartInteractionWithCurrentlyFocused()
        {
            // Does nothing with no focus or when the focused object is already in use. Otherwise
            // it ends the previous interaction before asking the new one whether it accepts
            // interaction.
            if (CurrentlyFocusedInteractable == null)
                return;

            if (CurrentlyUsedInteractable == CurrentlyFocusedInteractable)
                return;

            TryEndInteractionWithCurrentlyUsed();

            if (CurrentlyFocusedInteractable.CanBeInteractedWith())
            {
                EventInteractionStarting?.Invoke();
            }
            else
            {
                EventInteractionForsaking?.Invoke();

                return;
            }

            // The in-use fields are set before StartInteraction so the interactable can query
            // IsHolding or related state during the call.
            CurrentlyUsedInteractable = CurrentlyFocusedInteractable;
            IsCurrentlyUsedInteractablePickupable = CurrentlyUsedInteractable is Pickupable;

            CurrentlyUsedInteractable.StartInteraction(this);

            if (IsCurrentlyUsedInteractablePickupable)
            {
                ObjectPickupController.PickUp(CurrentlyUsedInteractable as Pickupable);
            }
        }

        /// <summary>
        /// This method is used to discard currently interacted object. If object is pickupable, it will also disattach it from 
        /// the player.
        /// </summary>
        private void TryEndInteractionWithCurrentlyUsed()
        {
            // The interactable is notified first, then a pickupable is released through the pickup
            // controller. The in-use fields are cleared last.
            if (CurrentlyUsedInteractable == null)
                return;

            CurrentlyUsedInteractable.EndInteraction(this);

            if (IsCurrentlyUsedInteractablePickupable)
            {
                ObjectPickupController.Drop();
            }

            CurrentlyUsedInteractable = null;
            IsCurrentlyUsedInteractablePickupable = false;
        }

        #endregion

        /// <summary>
        /// Listeners see the hit before health drops, so they observe the pre-damage value.
        /// </summary>
        public void TriggerHit(GameObject instigator, HitData data)
        {
            EventHit?.Invoke(data);
            Health -= data.damage;
        }

        #region Death

        private void Die()
        {
            // Guards against dying twice.
            if (!IsAlive)
            {
                return;
            }

            IsAlive = false;
            EventDied?.Invoke();

            // The velocity is read before the motor is disabled so the rolling head can inherit
            // the body's motion.
            Vector3 tmpLastVelocity = CharacterController.Motor.Velocity;

            CharacterController.Motor.enabled = false;
            CharacterController.Motor.Capsule.enabled = false;

            CreateAndAttachCameraToRollingHead(tmpLastVelocity);
        }

        /// <summary>
        /// Spawns a sphere with a rigidbody at the camera's pose, on the player's layer. It
        /// launches the sphere with the last body velocity plus a push of 1 to 2 units/s, mostly
        /// backward with random scatter. It spins the sphere around its forward axis in proportion
        /// to that speed, then parents the camera to it.
        /// </summary>
        private void CreateAndAttachCameraToRollingHead(Vector3 initialVelocity)
        {
            var head = GameObject.CreatePrimitive(PrimitiveType.Sphere);

            head.transform.position = PlayerCameraTransform.position;
            head.transform.forward = PlayerCameraTransform.forward;

            head.layer = gameObject.layer;

            Rigidbody headRb = head.AddComponent<Rigidbody>();

            Vector3 rollDirection = initialVelocity + (-head.transform.forward + UnityEngine.Random.onUnitSphere * .5f).normalized * (1f + UnityEngine.Random.value);

            headRb.AddForce(rollDirection, ForceMode.VelocityChange);
            headRb.AddRelativeTorque(0f, 0f, rollDirection.magnitude * .1f, ForceMode.VelocityChange);
            headRb.angularDrag = 10f;
            headRb.interpolation = RigidbodyInterpolation.Interpolate;

            PlayerCameraTransform.SetParent(head.transform);
        }

        #endregion
    }
}
