/*
 * A pedestal that the player charges by holding an interaction; a full charge unlocks it for good,
 * reveals a hidden text panel and fires an optional event. StartInteraction begins charging and
 * plays the charge cue, and EndInteraction stops charging and zeroes the charge. Update advances
 * the charge and drives a radial indicator that fills and shrinks as the charge builds. Once
 * Unlocked is set, StartInteraction and Update return early and CanBeInteractedWith reports false.
 */
using DG.Tweening;
using GARTADOR.Player;
using Belvovan.Audio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GARTADOR.Interactables
{
    public class PedestalInteractable : MonoBehaviour, IInteractable
    {
        [SerializeField]
        private CanvasGroup Group;
        [SerializeField]
        private Transform Scaler;
        [SerializeField]
        private Image ChargeIndicator;
        [SerializeField]
        private float ChargeTime;
        [SerializeField]
        private JHSoundCue ChargingCue;
        [SerializeField]
        private JHSoundCue ChargingStopCue;

        [SerializeField]
        private UnityEvent OptionalInteraction;

        public float ChargeProgress
        {
            get
            {
                // Fraction of ChargeTime reached, clamped to 0..1; with ChargeTime 2 and 1 second
                // held, this gives 0.5.
                return Mathf.Clamp01(CurrentChargeTime / ChargeTime);
            }
        }

        private float CurrentChargeTime;

        private bool IsCharging;
        /// <summary>
        /// Set only by ShowText and never cleared, so the unlock happens a single time.
        /// </summary>
        private bool Unlocked;

        private JHSFXManager.SFXEmitter ChargeCueEmitter;

        GameObject IInteractable.gameObject => gameObject;

        /// <summary>
        /// Smoothed copy of ChargeProgress that the indicator draws, so the indicator eases instead
        /// of jumping.
        /// </summary>
        private float DisplayedChargeProgress;

        private void Awake()
        {
            // The text panel starts invisible until ShowText fades it in.
            Group.alpha = 0.0f;

            ChargeIndicator.enabled = true;
            ChargeIndicator.gameObject.SetActive(true);
        }

        public void StartInteraction(PlayerController instigator)
        {
            if (Unlocked)
            {
                return;
            }

            // Stops a repeated start from playing a second charge cue.
            if (IsCharging)
            {
                return;
            }

            IsCharging = true;

            ChargeCueEmitter = JHSFXManager.Play(ChargingCue, transform);

        }

        public void EndInteraction(PlayerController instigator)
        {
            if (!IsCharging)
            {
                return;
            }

            IsCharging = false;
            // Releasing the hold discards all progress, so the next attempt starts from zero.
            CurrentChargeTime = 0.0f;

            // The stop cue plays only while the charge cue is still sounding and the pedestal is
            // not yet unlocked.
            if (ChargeCueEmitter.IsPlaying && !Unlocked)
            {
                JHSFXManager.Play(ChargingStopCue, transform);
                ChargeCueEmitter.Release();
            }
        }

        private void Update()
        {
            if (Unlocked)
            {
                return;
            }

            if(CurrentChargeTime < ChargeTime && IsCharging)
            {
                CurrentChargeTime += Time.deltaTime;
            }

            if(CurrentChargeTime > 0.0f && !IsCharging)
            {
                CurrentChargeTime -= Time.deltaTime;
            }

            // Reached on the first frame the charge reaches ChargeTime while held; ShowText sets
            // Unlocked, so the event is invoked once.
            if(IsCharging && ChargeProgress >= 1.0f)
            {
                ShowText();

                OptionalInteraction?.Invoke();
            }

            // Closes 15*deltaTime of the remaining gap each frame, about a quarter at 60 fps;
            // Mathf.Lerp clamps t to 1 on long frames.
            DisplayedChargeProgress = Mathf.Lerp(DisplayedChargeProgress, ChargeProgress, 15f * Time.deltaTime);

            // Scale runs from 1.2 at no charge (0.5 + 1*0.7) down to 0.5 at full charge.
            ChargeIndicator.transform.localScale = Vector3.one * (0.5f + ((1f - DisplayedChargeProgress) * 0.7f));

            ChargeIndicator.fillAmount = DisplayedChargeProgress;
        }

        void ShowText ()
        {
            Unlocked = true;
            ChargeIndicator.gameObject.SetActive(false);

            // The text group starts 25% oversized and transparent, then shrinks to normal size
            // while fading in over 1.5 seconds.
            Scaler.localScale = Vector3.one * 1.25f;
            Group.alpha = 0.0f;

            Group.DOFade(1.0f, 1.5f).SetEase(Ease.OutSine);
            Scaler.DOScale(Vector3.one, 1.5f).SetEase(Ease.OutSine);
        }

        public bool CanBeInteractedWith()
        {
            return !Unlocked;
        }

        public string GetInteractionPrompt()
        {
            return null;
        }
    }
}
