/*
 * Plays the example level through simulated input to check how the player focuses, uses and
 * carries things. The base constructor boots the level, finds the player, runs ten frames and
 * clears Sounds, so each test starts at the spawn point with an empty sound list. The tests focus
 * the pedestal by walking to it or the box by turning the camera, then hold E or Mouse0 for a
 * number of frames. They check focus, crosshair, charge progress, held state, positions and the
 * clips that started.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using GARTADOR.Interactables;
using GARTADOR.Pickupables;
using GARTADOR.Player;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class InteractionTests : LevelTest
{
    private readonly PedestalInteractable Pedestal;
    private readonly Pickupable Box;

    public InteractionTests()
    {
        // FindObjectOfType returns one match, so these fields assume the level has a single
        // pedestal and a single pickupable box.
        Pedestal = Object.FindObjectOfType<PedestalInteractable>();
        Box = Object.FindObjectOfType<Pickupable>();
    }

    /// <summary>
    /// The mouse delta is applied for one frame only and then zeroed, so the camera turns once by
    /// this amount. The five idle frames let focus update before the caller asserts on it.
    /// </summary>
    private static void Look(float yaw, float pitch)
    {
        Input.SetMouse(new Vector2(yaw, pitch));
        Game.Frames(1);
        Input.SetMouse(Vector2.zero);
        Game.Frames(5);
    }

    private void WalkToPedestal()
    {
        // Forty frames of W followed by twenty idle frames bring the player to a stop at the
        // pedestal. Clearing the sound list drops the footsteps, so later asserts see only
        // interaction clips.
        Game.Frames(40, KeyCode.W);
        Game.Frames(20);
        Sounds.Clear();
    }

    private Color CrosshairColor => Game.Find<Image>("Crosshair").color;
    private float CrosshairAlpha => Game.Find<CanvasGroup>("Crosshair").alpha;

    [Fact]
    public void WhatIsInFrontAndInRangeIsFocusedWithTheCrosshairAndEStartsAndEndsTheInteraction()
    {
        Assert.Null(Player.CurrentlyFocusedInteractable);
        WalkToPedestal();
        Assert.Same(Pedestal, Player.CurrentlyFocusedInteractable);
        Assert.Equal(1f, CrosshairAlpha);
        Assert.Equal(Color.cyan, CrosshairColor);

        // Thirty frames of E leave the charge between 0.3 and 0.4. Releasing early plays the stop
        // clip after the charge clip and resets progress to 0.
        Game.Frames(30, KeyCode.E);
        Assert.InRange(Pedestal.ChargeProgress, 0.3f, 0.4f);
        Game.Frames(60);
        Assert.Equal(new[] { "interact", "pedestal-charge", "pedestal-stop" }, Sounds);
        Assert.Equal(0f, Pedestal.ChargeProgress);
    }

    [Fact]
    public void SolidCollidersComeBeforeTriggersAndLookingAwayEndsTheInteraction()
    {
        WalkToPedestal();
        // A trigger pickupable on layer 9, placed one world unit along +z from the camera, stays
        // unfocused while the pedestal's solid collider is hit.
        var trigger = new GameObject("Trigger", typeof(SphereCollider), typeof(Pickupable)) { layer = 9 };
        trigger.GetComponent<SphereCollider>().isTrigger = true;
        trigger.transform.position = Player.PlayerCameraTransform.position + Vector3.forward;
        Game.Frames(5);
        Assert.Same(Pedestal, Player.CurrentlyFocusedInteractable);

        // E is held through SetKey rather than Frames, so it stays down across the collider change
        // and has to be released by hand at the end.
        Input.SetKey(KeyCode.E, true);
        Game.Frames(10);
        // Disabling the pedestal's collider moves focus to the trigger, and the stop clip shows
        // that the running interaction ended.
        Pedestal.GetComponent<BoxCollider>().enabled = false;
        Game.Frames(5);
        Assert.Same(trigger.GetComponent<Pickupable>(), Player.CurrentlyFocusedInteractable);
        Assert.Contains("pedestal-stop", Sounds);
        Input.SetKey(KeyCode.E, false);
    }

    [Fact]
    public void TheBoxIsCarriedAtTheAnchorDroppedWithEAndThrownWithMouse0()
    {
        // This yaw and pitch bring the box into focus, as the next assert checks. After the turn
        // back, sixty frames let the box settle within 0.1 units and 2 degrees of the anchor.
        Look(45, -32);
        Assert.Same(Box, Player.CurrentlyFocusedInteractable);
        Game.Press(KeyCode.E);
        Assert.True(Player.IsHolding(Box));
        Look(0, 32);
        Game.Frames(60);
        var anchor = Object.FindObjectOfType<PickupAnchorController>();
        Assert.InRange(Vector3.Distance(Box.transform.position, anchor.Position), 0f, 0.1f);
        Assert.InRange(Vector3.Angle(Box.transform.forward, anchor.Forward), 0f, 2f);

        Game.Press(KeyCode.E);
        Assert.False(Player.IsHolding(Box));
        Game.Frames(60);
        // The dropped box comes to rest at a height of 0.25.
        Assert.Equal(0.25f, Box.transform.position.y, 2);

        Look(0, -42);
        Assert.Same(Box, Player.CurrentlyFocusedInteractable);
        Game.Press(KeyCode.E);
        Game.Frames(30);
        // Mouse0 throws the held box instead of starting a lightball charge, which is why the
        // thrower is still Idle. The launch velocity follows the anchor's forward direction to
        // within 1 degree.
        Game.Press(KeyCode.Mouse0);
        Assert.False(Player.IsHolding(Box));
        Assert.Equal(PlayerLightballThrower.EState.Idle, Object.FindObjectOfType<PlayerLightballThrower>().State);
        Assert.InRange(Vector3.Angle(Box.Rigidbody.velocity, anchor.Forward), 0f, 1f);
        Game.Frames(120);
        Assert.True(Vector3.Distance(Box.transform.position, Player.RootTransform.position) > 3f);
    }

    [Fact]
    public void Mouse0ThrowsTheBoxWhileItIsOutOfFocus()
    {
        Look(45, -32);
        Game.Press(KeyCode.E);
        Look(90, 0);
        Assert.Null(Player.CurrentlyFocusedInteractable);
        Game.Press(KeyCode.Mouse0);
        Assert.False(Player.IsHolding(Box));
        Assert.Equal(PlayerLightballThrower.EState.Idle, Object.FindObjectOfType<PlayerLightballThrower>().State);
    }

    [Fact]
    public void ForceDropIfHeldLetsGoOfTheBox()
    {
        Look(45, -32);
        Game.Press(KeyCode.E);
        Box.ForceDropIfHeld();
        Assert.Null(Box.HoldingPlayer);
        Assert.False(Player.IsHolding(Box));
        Assert.True(Box.Rigidbody.useGravity);
    }

    [Fact]
    public void AFullChargeUnlocksThePedestalOnceAndItCannotBeUsedAfter()
    {
        int fired = 0;
        // OptionalInteraction is a private serialized field, so it is read through reflection to
        // count how many times it is invoked.
        Pedestal.Get<UnityEvent>("OptionalInteraction").AddListener(() => fired++);
        WalkToPedestal();
        // A full charge of 100 held frames fires the event once, shows the pedestal text and turns
        // the crosshair red. It plays no stop clip, because that clip only marks a charge that is
        // cut short.
        Game.Frames(100, KeyCode.E);
        Game.Frames(90);
        Assert.Equal(1, fired);
        Assert.Equal(1f, Game.Find<CanvasGroup>("PedestalText").alpha);
        Assert.Equal(Vector3.one, Game.Find<Transform>("PedestalText").localScale);
        Assert.Equal(Color.red, CrosshairColor);
        Assert.DoesNotContain("pedestal-stop", Sounds);

        // A used pedestal does not fire again, and pressing E there plays "forsake" instead.
        Game.Frames(10, KeyCode.E);
        Assert.Equal(1, fired);
        Assert.Equal("forsake", Sounds[^1]);
    }
}
