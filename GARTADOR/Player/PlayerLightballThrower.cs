/*
 * Charges and throws a light ball. FirePressed starts a charge with a sound, and Update grows the
 * charge each frame. Once the charge passes ChargeTime the ball is thrown automatically, while
 * FireReleased before then cancels. The ball is detached from the player and hidden in Awake.
 * Throw then shows it, moves its rigidbody to the throw anchor and launches it along the anchor's
 * forward direction.
 */
using GARTADOR.Interactables;
using Belvovan.Audio;
using System;
using UnityEngine;

namespace GARTADOR.Player
{
    public class PlayerLightballThrower : MonoBehaviour
    {
        public event Action EventBallThrown;
        public event Action EventStateChanged;
        public EState State
        {
            // Raises EventStateChanged only on an actual change.
            get => _InternalState; private set
            {
                if (_InternalState == value)
                {
                    return;
                }

                _InternalState = value;
                EventStateChanged?.Invoke();
            }
        }

        public enum EState
        {
            Idle,
            Charging
        }

        [SerializeField] private JHSoundCue ThrowSoundCue;
        [SerializeField] private Transform LightballTransform;
        [SerializeField] private Transform LightballThrowAnchor;
        [SerializeField] private float ThrowForce;
        /// <summary>
        /// 15/20 is 0.75 seconds of holding before the automatic throw.
        /// </summary>
        [SerializeField] private float ChargeTime = 15f / 20f;

        /// <summary>
        /// Normalised charge in the range 0 to 1. For example, 0.375 s held with a 0.75 s
        /// ChargeTime gives 0.5.
        /// </summary>
        public float ChargeAmount => Mathf.Clamp01(CurrentChargeTime / ChargeTime);

        private float CurrentChargeTime;

        private EState _InternalState;
        private JHSFXManager.SFXEmitter ActiveThrowEmitter;
        private PlayerLight PlayerLight;

        private void Awake()
        {
            // Unparenting lets the ball stay where it lands instead of following the player.
            LightballTransform.SetParent(null);
            LightballTransform.gameObject.SetActive(false);
            PlayerLight = LightballTransform.GetComponent<PlayerLight>();
        }

        public void FirePressed()
        {
            if (State == EState.Charging)
                return;

            State = EState.Charging;
            ActiveThrowEmitter = JHSFXManager.Play(ThrowSoundCue, transform);
            PlayerLight.BeginThrowing();
        }

        /// <summary>
        /// The sound emitter is released only when a charge was in progress. After an automatic
        /// throw, State is already Idle, so only the charge reset and light call run.
        /// </summary>
        public void FireReleased()
        {
            if(State != EState.Idle)
            {
                ActiveThrowEmitter.Release();
            }

            State = EState.Idle;
            CurrentChargeTime = 0;
            PlayerLight.EndThrown();
        }

        private void Update()
        {
            if(State == EState.Charging)
            {
                CurrentChargeTime += Time.deltaTime;
                PlayerLight.ChargingForThrow(CurrentChargeTime/ChargeTime);
                // With ChargeTime 0.75, the throw happens on the first frame where the accumulated
                // time exceeds 0.75. Throw sets Idle, which stops further accumulation.
                if (CurrentChargeTime > ChargeTime)
                {
                    Throw();
                }
            }
        }

        private void Throw()
        {
            State = EState.Idle;
            LightballTransform.gameObject.SetActive(true);
            PlayerLight.EndThrown();

            Rigidbody rb = PlayerLight.Rigidbody;
            
            // The body is briefly made kinematic to teleport it to the anchor, then made dynamic
            // and woken. The launch is a velocity change, so ThrowForce is the resulting speed
            // regardless of mass.
            rb.velocity = Vector3.zero;
            rb.isKinematic = true;
            rb.transform.position = LightballThrowAnchor.position;
            rb.isKinematic = false;
            rb.WakeUp();
            rb.AddForce(LightballThrowAnchor.forward * ThrowForce, ForceMode.VelocityChange);
            EventBallThrown?.Invoke();
        }
    }
}
