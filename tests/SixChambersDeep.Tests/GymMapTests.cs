using SixChambersDeep.Audio;
using SixChambersDeep.Entities;
using SixChambersDeep.Flow;
using SixChambersDeep.Gym;
using SixChambersDeep.Input;
using SixChambersDeep.Items;
using SixChambersDeep.Levels;

namespace SixChambersDeep.Tests;

/// <summary>The shipped gym map, played through the flow as the program drives it.</summary>
public class GymMapTests
{
    private const float Frame = 1f / 60f;

    public static LdtkWorld LoadGym()
    {
        using var stream = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Content", "Maps", "GreyboxGym.ldtk"));
        return LdtkLoader.Load(stream);
    }

    private static void Step(GameFlow flow, Vector2 move, InputButtons press = InputButtons.None, int frames = 1)
    {
        for (var i = 0; i < frames; i++)
            flow.Update(new InputSnapshot(move, i == 0 ? press : InputButtons.None, i == 0 ? press : InputButtons.None), Frame);
    }

    private static GymScene StartedAt(string level, out GameFlow flow)
    {
        flow = new GameFlow(LoadGym(), canQuit: true, startLevel: level);
        return flow.Scene!;
    }

    /// <summary>Stands the player at a tile's corner facing a way, with one short step.</summary>
    private static void StandFacing(GameFlow flow, int tileX, int tileY, Vector2 facing)
    {
        flow.Scene!.Player.Teleport(new Vector2(tileX * 16 + 2, tileY * 16 + 2));
        Step(flow, facing);
        Step(flow, Vector2.Zero);
    }

    [Fact]
    public void ARunStartsInTheFirstRoomAtTheSpawn()
    {
        var flow = new GameFlow(LoadGym());
        Step(flow, Vector2.Zero, InputButtons.Confirm);

        Assert.Equal(FlowState.Playing, flow.State);
        Assert.Equal("Entry", flow.Scene!.Room.Level.Identifier);
        Assert.Equal(flow.Scene.Room.PlayerSpawn, flow.Scene.Player.Position);
    }

    [Fact]
    public void WalkingOutOfTheOpenEdgeSlidesIntoTheSecondRoom()
    {
        var scene = StartedAt("Entry", out var flow);
        scene.Player.Teleport(new Vector2(17 * 16, 5 * 16 + 2));

        for (var i = 0; i < 120 && !scene.IsScrolling; i++)
            Step(flow, Vector2.UnitX);

        Assert.True(scene.IsScrolling);
        Assert.Equal("Entry", scene.ScrollingFrom!.Level.Identifier);
        Assert.Equal("Switch", scene.Room.Level.Identifier);
        Assert.True(scene.Player.Position.X < 16);
    }

    [Fact]
    public void ShootingTheSwitchOpensItsDoor()
    {
        var scene = StartedAt("Switch", out var flow);
        StandFacing(flow, 17, 4, -Vector2.UnitY);

        Step(flow, Vector2.Zero, InputButtons.Fire, frames: 30);

        Assert.True(scene.Room.Switches.Single().IsActive);
        Assert.True(scene.Room.Doors.Single().IsOpen);
    }

    [Fact]
    public void LightingTheBrazierWithTheLanternOpensItsDoor()
    {
        var scene = StartedAt("Dark", out var flow);
        Assert.True(scene.Room.IsDark);
        Assert.Equal([ToolType.Lasso], scene.Tools.Owned);
        // The lantern is picked up where it lies.
        var lantern = scene.Room.Pickups.Single();
        scene.Player.Teleport(lantern.Bounds.Position);
        Step(flow, Vector2.Zero);
        Assert.Equal(ToolType.Lantern, scene.Tools.Equipped);

        StandFacing(flow, 16, 3, -Vector2.UnitY);
        Step(flow, Vector2.Zero, InputButtons.SubWeapon, frames: 30);

        Assert.True(scene.Room.Braziers.Single().IsLit);
        Assert.True(scene.Room.Doors.Single().IsOpen);
    }

    [Fact]
    public void TheForemansDeathOpensTheExitAndLeavingThroughItEndsTheRun()
    {
        var scene = StartedAt("Foreman", out var flow);
        var foreman = scene.Room.Foreman!;
        var exit = scene.Room.Doors.Single();
        Step(flow, Vector2.Zero);
        Assert.False(exit.IsOpen);
        Assert.Equal(MusicTrack.Boss, MusicTracks.For(flow));

        for (var plate = 0; plate < Foreman.ArmorPlates; plate++)
            foreman.Body.BreakArmor();
        foreman.Body.ApplyDamage(Foreman.MaxHealth);
        Step(flow, Vector2.Zero);
        Assert.True(exit.IsOpen);
        // Once he is dead the room falls silent.
        Assert.Null(MusicTracks.For(flow));

        scene.Player.Teleport(new Vector2(exit.Bounds.Left - 16, exit.Bounds.Top + 18));
        for (var i = 0; i < 60 && !scene.IsCleared; i++)
            Step(flow, Vector2.UnitX);
        Assert.True(scene.IsCleared);
        Assert.Equal(FlowState.Playing, flow.State);

        Step(flow, Vector2.Zero, frames: (int)(GymScene.ClearFlashDuration / Frame) + 2);
        Assert.True(scene.IsComplete);
        Assert.Equal(FlowState.Ending, flow.State);
        Assert.Equal(MusicTrack.Ending, MusicTracks.For(flow));
    }

    [Fact]
    public void AStartLevelArrivesWithTheToolsOfTheRoomsBeforeIt()
    {
        var scene = StartedAt("Foreman", out _);

        Assert.Equal("Foreman", scene.Room.Level.Identifier);
        Assert.Equal([ToolType.Lasso, ToolType.Lantern, ToolType.Pick], scene.Tools.Owned);
    }

    [Fact]
    public void AnUnknownStartLevelIsRefusedWithTheListOfLevels()
    {
        var error = Assert.Throws<ArgumentException>(() => new GameFlow(LoadGym(), startLevel: "Saloon"));

        Assert.Contains("Saloon", error.Message);
        Assert.Contains("Entry, Switch, Lasso, Dark, Mine, Foreman", error.Message);
    }

    [Fact]
    public void SkippingRoomsAndGrantingToolsStartARunFromTheTitle()
    {
        var flow = new GameFlow(LoadGym());
        flow.SkipRooms(-1);
        Assert.Equal(FlowState.Playing, flow.State);
        Assert.Equal("Foreman", flow.Scene!.Room.Level.Identifier);

        var granted = new GameFlow(LoadGym());
        granted.GrantAllTools();
        Assert.Equal("Entry", granted.Scene!.Room.Level.Identifier);
        Assert.Equal(ToolKit.Implemented, granted.Scene.Tools.Owned);
    }
}
