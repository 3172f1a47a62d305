/*
 * Checks how the player mounts and leaves ladders: recognition by name, hover tip or flag,
 * mounting by interact or by walking in, jumping off, the remount cooldown and the auto-climb
 * setting.
 */
using UnityEngine.InputSystem;
using Xunit;

public class LadderTests : World
{
    private const string ClimbTip = "Climb : [Walk / W] or [E]";

    /// <summary>
    /// A Rope counts as a ladder when its tip is Climb up or its flag is set; only the Rope with
    /// tip Use and no flag does not.
    /// </summary>
    [Theory]
    [InlineData("Ladder", "Use", false, true)]
    [InlineData("Rope", "Climb up", false, true)]
    [InlineData("Rope", "Use", true, true)]
    [InlineData("Rope", "Use", false, false)]
    public void Ladder_TriggerByNameTipOrFlagIsMountedInOnePressWithTwoHandedItem(string name, string tip, bool flag, bool isLadder)
    {
        Load();
        S.Ladder.name = name;
        S.Ladder.hoverTip = tip;
        S.Ladder.isLadder = flag;
        PlacePlayer(-10f, 0f);
        S.Player.twoHanded = true;
        Host.Frame(S);

        // A recognised ladder shows the climb tip even with both hands full, while any other
        // trigger shows [Hands full] and a press does not mount it.
        Assert.Equal(isLadder ? ClimbTip : "[Hands full]", S.Player.cursorTip.text);
        S.Player.Interact_performed();
        Assert.Equal(isLadder, S.Player.isClimbingLadder);
    }

    [Fact]
    public void Ladder_WalkingIntoLadderMountsItAndSpaceJumpsOffBackAndUp()
    {
        Load();
        PlacePlayer(-10f, -0.5f);
        Keyboard.current.wKey.isPressed = true;
        Host.Frame(S);
        Assert.True(S.Player.isClimbingLadder);

        Keyboard.current.spaceKey.wasPressedThisFrame = true;
        Host.Frame(S);
        Assert.False(S.Player.isClimbingLadder);
        // Jumping off leaves the player behind its starting z of -0.5 and above the ground.
        Assert.True(S.Player.transform.position.z < -0.5f);
        Assert.True(S.Player.transform.position.y > 0f);
    }

    [Fact]
    public void Ladder_JumpCooldownBlocksRemountThenMoveInputMounts()
    {
        Load();
        PlacePlayer(-10f, -0.5f);
        S.Player.moveInputVector = new UnityEngine.Vector2(0f, 1f);
        Host.Frame(S);
        S.Player.playerActions.Movement.Jump.triggered = true;
        Host.Frame(S);
        // Thirty frames after the jump, the cooldown still stops forward input from remounting;
        // five more frames and the player mounts.
        Host.Frame(S, 30);
        Assert.False(S.Player.isClimbingLadder);

        Host.Frame(S, 5);
        Assert.True(S.Player.isClimbingLadder);
    }

    [Fact]
    public void Ladder_AutoClimbOff_WalkingDoesNotMount()
    {
        Load("[Ladders]\nEnableAutoLadderClimb = false\n");
        PlacePlayer(-10f, -0.5f);
        Keyboard.current.wKey.isPressed = true;
        Host.Frame(S, 5);
        Assert.False(S.Player.isClimbingLadder);
    }
}
