/*
 * Shows a crosshair outline while the player focuses an interactable and holds nothing. It fades
 * the outline in and out and tints it by whether the focused object can be interacted with. Focus
 * changes arrive through PlayerController's EventFocusedInteractableChanged. Update also polls
 * visibility and availability each frame, since holding state and availability can change without
 * that event.
 */
using DG.Tweening;
using GARTADOR.Interactables;
using GARTADOR.Player;
using UnityEngine;
using UnityEngine.UI;

namespace GARTADOR.Player.UI
{

    public class PlayerCrosshairInteractableOutline : MonoBehaviour
    {
        readonly string TweenID = "_CrosshairOutlineFade";

        [SerializeField]
        private PlayerController PlayerController;

        [Header("Config")]
        [SerializeField]
        private Color InteractionAvailableColor = Color.cyan;
        [SerializeField]
        private Color InteractionBlockedColor = Color.red;

        [Header("References")]
        [SerializeField]
        private Image OutlineImage;
        [SerializeField]
        private CanvasGroup OutlineGroup;

        private Tweener Tweener;
        private IInteractable ObservedInteractable;

        /// <summary>
        /// Hidden while the player holds an object, even if something is focused.
        /// </summary>
        private bool ShouldBeVisible => ObservedInteractable != null && !PlayerController.IsHoldingAnObject;

        private bool Visible = false;
        /// <summary>
        /// Last availability seen, so Update reapplies colors only when it changes.
        /// </summary>
        private bool CouldInteractWithObserved = false;
        float DesiredOutlineAlpha
        {
            get
            {
                if (!Visible)
                {
                    return 0f;
                }

                return 1f;
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            PlayerController.EventFocusedInteractableChanged += OnFocusedInteractableChanged;

            // Snaps to the hidden state at start instead of fading.
            UpdateVisibility(false);
        }

        void OnFocusedInteractableChanged()
        {
            ObservedInteractable = PlayerController.CurrentlyFocusedInteractable;

            UpdateVisibility();

            if (ObservedInteractable != null)
            {
                // Sets the color immediately on a focus change rather than waiting for Update.
                UpdateColors(ObservedInteractable.CanBeInteractedWith());
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (Visible != ShouldBeVisible)
            {
                UpdateVisibility(true);
            }

            if(ObservedInteractable == null)
            {
                return;
            }

            bool CanInteract = ObservedInteractable.CanBeInteractedWith();

            if(CanInteract != CouldInteractWithObserved)
            {
                UpdateColors(CanInteract);
            }

            CouldInteractWithObserved = CanInteract;
        }

        void UpdateVisibility (bool tween = true)
        {
            //clears out any current tween.
            Tweener?.Kill();

            // Visible must be updated before DesiredOutlineAlpha is read, because that value
            // depends on it.
            Visible = ShouldBeVisible;

            if (tween)
            {
                Tweener = OutlineGroup.DOFade(DesiredOutlineAlpha, 0.15f);
            }
            else
            {
                OutlineGroup.alpha = DesiredOutlineAlpha;
            }
        }

        void UpdateColors (bool canBeInteractedWith) {
            // By default the outline is cyan when interaction is available and red when it is
            // blocked.
            OutlineImage.color = canBeInteractedWith ? InteractionAvailableColor : InteractionBlockedColor;
        }
    }
}
