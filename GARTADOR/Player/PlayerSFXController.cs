/*
 * Plays the player's sound cues at its own transform. Interaction start and forsake sounds come
 * from PlayerController events, subscribed in Start and removed in OnDestroy. Footstep, jump and
 * landing sounds play when callers use the public methods, and footsteps are rate-limited by an
 * accumulated timer.
 */
using Belvovan.Audio;
using UnityEngine;

namespace GARTADOR.Player
{
    public class PlayerSFXController : MonoBehaviour
    {
        [SerializeField]
        private PlayerController PlayerController;

        [SerializeField]
        private JHSoundCue InteractionStartSound;
        [SerializeField]
        private JHSoundCue InteractionForsakeSound;
        [SerializeField]
        private JHSoundCue JumpSound;
        [SerializeField]
        private JHSoundCue LandingSound;

        //foot step
        [SerializeField]
        private JHSoundCue FootStepSound;
        [SerializeField]
        private float FootStepCD = 0.3f;
        private float CurrentFootStepCD;

        // Start is called before the first frame update
        void Start()
        {
            PlayerController.EventInteractionStarting += OnPlayerInteractionStarting;
            PlayerController.EventInteractionForsaking += OnPlayerInteractionForsaking;
        }

        private void OnDestroy()
        {
            PlayerController.EventInteractionStarting -= OnPlayerInteractionStarting;
            PlayerController.EventInteractionForsaking -= OnPlayerInteractionForsaking;

        }

        void OnPlayerInteractionStarting()
        {
            JHSFXManager.Play(InteractionStartSound, transform);
        }

        void OnPlayerInteractionForsaking()
        {
            JHSFXManager.Play(InteractionForsakeSound, transform);
        }

        public void PlayFootStepSound(float deltaTime)
        {
            // Time accumulates per call; with FootStepCD 0.3 and deltaTime 0.125 the sound plays
            // on the third call (0.375), then the timer restarts at zero and the excess is
            // dropped.
            CurrentFootStepCD += deltaTime;

            if(CurrentFootStepCD >= FootStepCD)
            {
                JHSFXManager.Play(FootStepSound, transform);
                CurrentFootStepCD = 0f;
            }
        }

        public void ResetFootStep()
        {
            // Makes the next footstep wait a full cooldown.
            CurrentFootStepCD = 0f;
        }

        public void PlayJumpSound()
        {
            JHSFXManager.Play(JumpSound, transform);
        }

        public void PlayLandSound()
        {
            JHSFXManager.Play(LandingSound, transform);
        }

    }
}
