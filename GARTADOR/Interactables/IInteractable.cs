/*
 * Contract for objects a player can start and end interacting with, check for availability, and
 * query for a prompt.
 */
using GARTADOR.Player;
using UnityEngine;

namespace GARTADOR.Interactables
{
    public interface IInteractable
    {
        GameObject gameObject { get; }
        void StartInteraction(PlayerController instigator);
        void EndInteraction(PlayerController instigator);
        bool CanBeInteractedWith();
        string GetInteractionPrompt();
    }
}
