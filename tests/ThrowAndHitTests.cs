/*
 * Checks the player's lightball thrower and the player's hit handling on the example level.
 * Holding Mouse0 charges the ball's light, a release after enough frames throws a ball from the
 * pickup anchor, and an early release cancels the charge. The hit test sends hits through the
 * level's only IHitReceiver and watches the player's health, hit and death events and what happens
 * to the body after death.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARTADOR.Player;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class ThrowAndHitTests : LevelTest
{
    private readonly PlayerLightballThrower Thrower;

    public ThrowAndHitTests()
    {
        Thrower = Object.FindObjectOfType<PlayerLightballThrower>();
    }

    /// <summary>
    /// Null while no PlayerLight exists, which is the case until a ball has been thrown.
    /// </summary>
    private static Light BallLight => Object.FindObjectsOfType<PlayerLight>().Length > 0 ? Object.FindObjectOfType<PlayerLight>().GetComponent<Light>() : null;

    /// <summary>
    /// True while any audio source is playing the charge clip.
    /// </summary>
    private static bool ThrowSoundPlaying => Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.clip.name == "throw-charge");

    [Fact]
    public void HoldingMouse0ChargesTheLightThenThrowsTheBallFromTheAnchor()
    {
        // Thirty frames of Mouse0 produce no ball yet, but after 16 more one exists at intensity
        // 1. The ball starts within 0.5 units of the anchor, lands beyond z 10 at a height of 0.15
        // and then stays still.
        Input.SetKey(KeyCode.Mouse0, true);
        Game.Frames(30);
        Assert.Null(BallLight);
        Game.Frames(16);
        Assert.NotNull(BallLight);
        Assert.Equal(1f, BallLight.intensity);
        Input.SetKey(KeyCode.Mouse0, false);
        Assert.Contains("throw-charge", Sounds);

        var ball = BallLight.transform;
        var anchor = Object.FindObjectOfType<PickupAnchorController>();
        Assert.InRange(Vector3.Distance(ball.position, anchor.Position), 0f, 0.5f);
        Game.Frames(240);
        Assert.True(ball.position.z > 10f);
        Assert.Equal(0.15f, ball.position.y, 2);
        var rest = ball.position;
        Game.Frames(30);
        Assert.Equal(rest, ball.position);
    }

    [Fact]
    public void ChargeShowsOnTheBallsLightAndAnEarlyReleaseCancels()
    {
        // LightballTransform is a private field read through reflection. Its light grows to about
        // 3 after 30 held frames, fewer than the 46 that threw a ball above.
        var light = Thrower.Get<Transform>("LightballTransform").GetComponent<Light>();
        Game.Frames(30, KeyCode.Mouse0);
        Assert.InRange(light.intensity, 2.9f, 3.1f);
        Assert.True(ThrowSoundPlaying);

        // Frames released Mouse0, so this single frame handles an early release: the state goes
        // back to Idle, the intensity to 1 and the charge sound stops, and no ball appears.
        Game.Frames(1);
        Assert.Equal(PlayerLightballThrower.EState.Idle, Thrower.State);
        Assert.Equal(1f, light.intensity);
        Assert.False(ThrowSoundPlaying);
        Game.Frames(60);
        Assert.Null(BallLight);
    }

    [Fact]
    public void ASecondPressWhileChargingIsIgnored()
    {
        Input.SetKey(KeyCode.Mouse0, true);
        Game.Frames(20);
        // Calling FirePressed in the middle of a charge starts no second charge sound, and the
        // first charge still ends in a throw.
        Thrower.FirePressed();
        Game.Frames(30);
        Input.SetKey(KeyCode.Mouse0, false);
        Assert.Single(Sounds, "throw-charge");
        Assert.NotNull(BallLight);
    }

    [Fact]
    public void HitsLowerHealthAndRaiseTheirEventsAndZeroHealthKillsOnce()
    {
        // Hits are sent straight to the receiver with a null source. A damage of 30 brings health
        // to 70, and -50 heals only the 30 lost, back to 100. A further -10 at full health changes
        // nothing and raises no change event.
        var receiver = Object.FindObjectsOfType<MonoBehaviour>().OfType<IHitReceiver>().Single();
        var changes = new List<float>();
        int hits = 0, deaths = 0;
        Player.EventHealthChanged += changes.Add;
        Player.EventHit += _ => hits++;
        Player.EventDied += () => deaths++;

        receiver.TriggerHit(null, new HitData { damage = 30 });
        receiver.TriggerHit(null, new HitData { damage = -50 });
        Assert.Equal(new[] { -30f, 30f }, changes);
        Assert.Equal(100f, Player.Health);
        receiver.TriggerHit(null, new HitData { damage = -10 });
        Assert.Equal(2, changes.Count);

        // Of these two, the first hit takes health to 0 and the second lands on a dead player. The
        // hit event fires for all five hits, but the death event fires only once. After death the
        // character motor and its capsule are disabled.
        receiver.TriggerHit(null, new HitData { damage = 500 });
        receiver.TriggerHit(null, new HitData { damage = 10 });
        Assert.Equal(0f, Player.Health);
        Assert.Equal(5, hits);
        Assert.Equal(1, deaths);
        Assert.False(Player.IsAlive);
        Assert.False(Player.CharacterController.Motor.enabled);
        Assert.False(Player.CharacterController.Motor.Capsule.enabled);

        // On death the head object "Sphere" gets a Rigidbody and falls to rest at a height of 0.5.
        // The camera stays at the head's position, and only one sphere collider named Sphere
        // exists.
        var head = GameObject.Find("Sphere");
        Assert.NotNull(head.GetComponent<Rigidbody>());
        Game.Frames(120);
        Assert.Equal(0.5f, head.transform.position.y, 2);
        Assert.Equal(head.transform.position, Player.PlayerCameraTransform.position);
        Assert.Single(Object.FindObjectsOfType<SphereCollider>(), c => c.name == "Sphere");
    }
}
