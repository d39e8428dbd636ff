/*
 * An object a player can carry. It exposes its Rigidbody and whether its rotation resets on
 * pickup, and it records which player currently holds it. It accepts interaction only while this
 * component is enabled.
 */
using GARTADOR.Interactables;
using GARTADOR.Player;
using UnityEngine;

namespace GARTADOR.Pickupables
{
    public class Pickupable : MonoBehaviour, IInteractable
    {
        [field: SerializeField]
        public Rigidbody Rigidbody { get; private set; }
        [field: SerializeField]
        public bool ResetRotationOnPickup { get; private set; }

        public PlayerController HoldingPlayer { get; private set; }
        GameObject IInteractable.gameObject => base.gameObject;

        public void StartInteraction (PlayerController instigator)
        {
            if (!CanBeInteractedWith()) {
                return;
            }

            HoldingPlayer = instigator;
        }

        public void EndInteraction(PlayerController instigator)
        {
            // Clears the holder whoever the instigator is.
            HoldingPlayer = null;
        }

        public void ForceDropIfHeld()
        {
            if (HoldingPlayer == null)
            {
                return;
            }

            // Checking the holder means a stale reference to a player now carrying something else
            // does not make that player drop the other object.
            if (HoldingPlayer.IsHolding(this))
            {
                HoldingPlayer.DropCurrentlyHeldObject();
            }
        }

        public bool CanBeInteractedWith()
        {
            return enabled;
        }

        public string GetInteractionPrompt()
        {
            return null;
        }
    }
}
