/*
 * Each physics step casts a ray from the player camera straight ahead within Range and publishes
 * the first interactable it finds as the controller's focused interactable, or null if none is
 * found. Solid colliders on RaycastLayers are checked before trigger colliders on TriggerLayers.
 */
using UnityEngine;
using GARTADOR.Interactables;

namespace GARTADOR.Player
{
    public class PlayerInteractableFinder : MonoBehaviour
    {
        [SerializeField]
        private PlayerController PlayerController;
        [SerializeField]
        private float Range;
        [SerializeField]
        private LayerMask RaycastLayers;
        [SerializeField]
        private LayerMask TriggerLayers;

        private void FixedUpdate()
        {
            if (TryFindInteractable(out var foundInteractable))
            {
                Debug.DrawLine(PlayerController.PlayerCameraTransform.position, foundInteractable.gameObject.transform.position, Color.magenta);
            }

            // Assigned every step, so looking away from every interactable clears the focus.
            PlayerController.CurrentlyFocusedInteractable = foundInteractable;
        }

        private bool TryFindInteractable(out IInteractable interactable)
        {
            interactable = null;

            RaycastHit hit = default;

            // First just default is hit - collision layers to have priority.
            if (Physics.Raycast(PlayerController.PlayerCameraTransform.position, PlayerController.PlayerCameraTransform.forward,
                    out hit, Range, RaycastLayers, QueryTriggerInteraction.Ignore))
            {
                interactable = GetInteractableFromHit(hit);

                if (interactable != null)
                {
                    return true;
                }
            }

            if (Physics.Raycast(PlayerController.PlayerCameraTransform.position, PlayerController.PlayerCameraTransform.forward,
                    out hit, Range, TriggerLayers, QueryTriggerInteraction.Collide))
            {
                interactable = GetInteractableFromHit(hit);

                if (interactable != null)
                {
                    return true;
                }
            }

            interactable = null;
            return false;
        }

        private IInteractable GetInteractableFromHit(RaycastHit hit)
        {
            // When the collider belongs to a rigidbody, the lookup uses the rigidbody's object, so
            // child colliders of a compound body resolve to its root.
            GameObject hitObject = hit.collider.gameObject;

            if (hit.collider.attachedRigidbody != null)
            {
                hitObject = hit.collider.attachedRigidbody.gameObject;
            }

            return hitObject.GetComponent<IInteractable>();
        }
    }
}
