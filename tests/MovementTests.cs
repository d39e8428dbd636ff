/*
 * Drives the player's character controller through keys, mouse and direct calls, then checks
 * positions, walk state, capsule height and the clips that started. The tests cover walking along
 * the camera's heading, sprint and crouch speeds, crouching under a low ceiling, jumps with coyote
 * time or a buffered press, and teleport, impulse and velocity overrides. Positions are read from
 * the player's root transform. Keys held through Input.SetKey stay down across several Frames
 * calls until they are released.
 */
using System;
using System.Collections.Generic;
using GARTADOR.Player;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class MovementTests : LevelTest
{
    private readonly PlayerCharacter Character;

    public MovementTests()
    {
        Character = Player.CharacterController;
    }

    private Vector3 Position => Player.RootTransform.position;

    /// <summary>
    /// Measures how far the player moves while the given keys are held for the given number of
    /// frames. Each measured call is preceded by a 30-frame call whose result is thrown away, so
    /// the speed-up from a standstill is left out.
    /// </summary>
    private float Distance(int frames, params KeyCode[] keys)
    {
        var start = Position;
        Game.Frames(frames, keys);
        return Vector3.Distance(start, Position);
    }

    [Fact]
    public void WKeyWalksAlongTheCameraHeadingWithFootsteps()
    {
        // Sixty frames of W move the player 3.5 to 5 units along +z with no sideways drift and two
        // or three step clips.
        Game.Frames(60, KeyCode.W);
        Assert.InRange(Position.z, 3.5f, 5f);
        Assert.Equal(0f, Position.x, 2);
        Assert.True(Character.Motor.GroundingStatus.IsStableOnGround);
        Assert.InRange(Sounds.FindAll(s => s.StartsWith("step")).Count, 2, 3);

        // A single frame of yaw 90 turns the heading to +x, and the character's forward follows it
        // to within 5 degrees.
        Input.SetMouse(new Vector2(90, 0));
        Game.Frames(1);
        Input.SetMouse(Vector2.zero);
        var start = Position;
        Game.Frames(90, KeyCode.W);
        Assert.True(Position.x - start.x > 4f);
        Assert.InRange(Vector3.Angle(Character.Motor.CharacterForward, Vector3.right), 0f, 5f);

        start = Position;
        Game.Frames(90, KeyCode.S);
        Assert.True(start.x - Position.x > 3f);
        Assert.Equal(0f, Position.y, 2);
        Assert.True(Character.Motor.GroundingStatus.IsStableOnGround);

        // After the sound list is cleared, standing still for sixty frames starts no footsteps.
        Sounds.Clear();
        Game.Frames(60);
        Assert.DoesNotContain(Sounds, s => s.StartsWith("step"));
    }

    [Fact]
    public void SprintIsFasterAndCrouchSlowerWithALowerCapsuleAndNoSprintWhileCrouched()
    {
        Distance(30, KeyCode.W);
        float walk = Distance(60, KeyCode.W);
        Distance(30, KeyCode.W, KeyCode.LeftShift);
        float sprint = Distance(60, KeyCode.W, KeyCode.LeftShift);
        // Control is set directly so that it stays held across both crouch measurements.
        Input.SetKey(KeyCode.LeftControl, true);
        Distance(30, KeyCode.W);
        // Shift is held here as well, yet the crouch distance of about 2.5 units stays below the
        // walk distance of about 5. This shows that sprint does not apply while crouched.
        float crouch = Distance(60, KeyCode.W, KeyCode.LeftShift);
        Assert.Equal(KPlayerCharacterWalkState.Crouching, Character.WalkState);
        Assert.Equal(1f, Character.Motor.Capsule.height);
        Input.SetKey(KeyCode.LeftControl, false);
        Game.Frames(2);

        Assert.InRange(walk, 4.8f, 5.2f);
        Assert.InRange(sprint, 7.8f, 8.2f);
        Assert.InRange(crouch, 2.3f, 2.7f);
        Assert.Equal(KPlayerCharacterWalkState.Walking, Character.WalkState);
        Assert.Equal(1.8f, Character.Motor.Capsule.height);
    }

    [Fact]
    public void NoStandingUpUnderALowCeiling()
    {
        // A default-size box collider centred 1.5 units above the feet sits lower than the
        // standing height of 1.8 but above the crouched capsule height of 1.
        GameObject Ceiling()
        {
            var ceiling = new GameObject("Ceiling", typeof(BoxCollider));
            ceiling.transform.position = Position + Vector3.up * 1.5f;
            return ceiling;
        }

        // A single frame of Control crouches the player, and the crouch holds while the ceiling
        // blocks standing. It ends within three frames of the ceiling being removed.
        Game.Press(KeyCode.LeftControl);
        var ceiling = Ceiling();
        Game.Frames(10);
        Assert.Equal(KPlayerCharacterWalkState.Crouching, Character.WalkState);

        Object.Destroy(ceiling);
        Game.Frames(3);
        Assert.Equal(KPlayerCharacterWalkState.Walking, Character.WalkState);

        // Released under the ceiling, then held again: still crouched once clear.
        Game.Press(KeyCode.LeftControl);
        ceiling = Ceiling();
        Game.Frames(10);
        // Holding Control again before the ceiling is removed keeps the player crouched once the
        // space above is clear.
        Input.SetKey(KeyCode.LeftControl, true);
        Game.Frames(1);
        Object.Destroy(ceiling);
        Game.Frames(3);
        Assert.Equal(KPlayerCharacterWalkState.Crouching, Character.WalkState);
        Input.SetKey(KeyCode.LeftControl, false);
    }

    [Fact]
    public void SpaceJumpsFromTheGroundAndTheLandingSounds()
    {
        int landed = 0;
        Character.EventLanded += () => landed++;
        Game.Frames(15, KeyCode.Space);
        Assert.True(Position.y > 1f);
        // This press comes in mid-air. The sound list is exactly jump then land and the landing
        // event fires once, so the press does not jump again.
        Game.Press(KeyCode.Space);
        Game.Frames(40);
        Assert.Equal(0f, Position.y, 3);
        Assert.Equal(1, landed);
        Assert.Equal(new[] { "jump", "land" }, Sounds);
    }

    [Fact]
    public void InTheAirAJumpNeedsCoyoteTimeOrAPressKeptUntilTheLanding()
    {
        int jumps = 0;
        Character.EventJumped += () => jumps++;
        // Three frames after falling from 2 units up, a press still jumps, which is coyote time.
        Player.TeleportTo(Position + Vector3.up * 2);
        Game.Frames(3);
        Game.Press(KeyCode.Space);
        Game.Frames(3);
        Assert.Equal(1, jumps);

        Game.Frames(90);
        // After an 8-unit drop, a press made 30 frames into the fall is too far from the landing
        // to be kept, so no jump follows.
        Player.TeleportTo(Position + Vector3.up * 8);
        Game.Frames(30);
        Game.Press(KeyCode.Space);
        Game.Frames(60);
        Assert.Equal(1, jumps);

        Player.TeleportTo(Position + Vector3.up * 2);
        Game.Frames(18);
        // A press 18 frames into a 2-unit fall lands within the buffer window, and the jump
        // happens on landing.
        Game.Press(KeyCode.Space);
        Game.Frames(6);
        Assert.Equal(2, jumps);
    }

    [Fact]
    public void TeleportImpulseAndVelocityOverrideMoveTheCharacter()
    {
        Player.TeleportTo(new Vector3(3, 0, 3));
        Game.Frames(2);
        Assert.Equal(new Vector3(3, 0, 3), Position);

        // An upward impulse of 8 lifts the player above 0.5 within six frames. Setting the
        // velocity to 10 along z shows up as more than 5 two frames later.
        Character.AddImpulseVelocity(Vector3.up * 8);
        Game.Frames(6);
        Assert.True(Position.y > 0.5f);

        Character.SetVelocity(new Vector3(0, -1, 10));
        Game.Frames(2);
        Assert.True(Player.Velocity.z > 5f);
    }
}
