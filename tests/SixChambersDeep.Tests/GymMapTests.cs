using SixChambersDeep.Audio;
using SixChambersDeep.Entities;
using SixChambersDeep.Flow;
using SixChambersDeep.Gym;
using SixChambersDeep.Input;
using SixChambersDeep.Items;
using SixChambersDeep.Levels;
using SixChambersDeep.World;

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

    private static void Step(GameFlow flow, Vector2 move, InputButtons press = InputButtons.None, int frames = 1,
        InputButtons hold = InputButtons.None)
    {
        for (var i = 0; i < frames; i++)
            flow.Update(new InputSnapshot(move, hold | (i == 0 ? press : InputButtons.None), i == 0 ? press : InputButtons.None), Frame);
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

    /// <summary>Walks the player onto the room's one tool pickup, where it lies.</summary>
    private static void PickUpTheRoomsTool(GameFlow flow)
    {
        flow.Scene!.Player.Teleport(flow.Scene.Room.Pickups.Single().Bounds.Position);
        Step(flow, Vector2.Zero);
    }

    [Fact]
    public void TheTitlesStartBeginsARunAndItsQuitAsksToQuit()
    {
        // Down moves the choice to QUIT.
        var quitting = new GameFlow(LoadGym());
        Step(quitting, Vector2.UnitY);
        Step(quitting, Vector2.Zero, InputButtons.Confirm);
        Assert.True(quitting.QuitRequested);
        Assert.Equal(FlowState.Title, quitting.State);

        var flow = new GameFlow(LoadGym());
        Step(flow, Vector2.Zero, InputButtons.Confirm);

        Assert.False(flow.QuitRequested);
        Assert.Equal(FlowState.Playing, flow.State);
        Assert.Equal("Entry", flow.Scene!.Room.Level.Identifier);
        Assert.Equal(flow.Scene.Room.PlayerSpawn, flow.Scene.Player.Position);
    }

    [Fact]
    public void KneelingBehindLowCoverStopsTheBanditsShots()
    {
        var scene = StartedAt("Switch", out var flow);
        StandFacing(flow, 13, 5, Vector2.UnitX);

        // Two thirds of a second covers the kneel delay and the kneel itself; four seconds more
        // hold a full duck, rise and shot of the bandit.
        Step(flow, Vector2.Zero, frames: 40, hold: InputButtons.Strafe);
        Assert.True(scene.Player.IsKneeling);
        Step(flow, Vector2.Zero, frames: 240, hold: InputButtons.Strafe);
        Assert.True(scene.Room.Bandits.Single().SinceFired < 4f);
        Assert.Equal(Player.MaxHealth, scene.Player.Health);

        // Standing in the same place, the bandit's next shot lands.
        Step(flow, Vector2.Zero, frames: 240);
        Assert.True(scene.Player.Health < Player.MaxHealth);
    }

    [Fact]
    public void AnExplosiveBarrelKickedIntoCrackedRockBlowsItUp()
    {
        var scene = StartedAt("Switch", out var flow);
        var barrel = scene.Room.Props.Where(prop => prop.Type == PropType.ExplosiveBarrel).MaxBy(prop => prop.Bounds.Top)!;
        Assert.Equal(TileType.Cracked, scene.Room.Grid[12, 9]);
        StandFacing(flow, 10, 9, Vector2.UnitX);

        Step(flow, Vector2.Zero, InputButtons.Kick, frames: 30);

        Assert.True(barrel.IsDestroyed);
        Assert.Equal(TileType.Empty, scene.Room.Grid[12, 9]);
    }

    [Fact]
    public void TheLassoSwingsAcrossThePitAndThePickBreaksCrackedRock()
    {
        var scene = StartedAt("Lasso", out var flow);
        PickUpTheRoomsTool(flow);
        Assert.Equal(ToolType.Lasso, scene.Tools.Equipped);
        StandFacing(flow, 8, 5, Vector2.UnitX);

        Step(flow, Vector2.Zero, InputButtons.SubWeapon, frames: 60);

        Assert.True(scene.Player.Bounds.Left >= 11 * 16);
        Assert.Equal(Player.MaxHealth, scene.Player.Health);

        var mine = StartedAt("Mine", out flow);
        PickUpTheRoomsTool(flow);
        Assert.Equal(ToolType.Pick, mine.Tools.Equipped);
        StandFacing(flow, 17, 5, Vector2.UnitX);

        Step(flow, Vector2.Zero, InputButtons.SubWeapon, frames: 40);

        Assert.Equal(TileType.Empty, mine.Room.Grid[18, 5]);
    }

    [Fact]
    public void AGhoulThatSeesThePlayerChasesAndStrikesAndShotsKillIt()
    {
        var scene = StartedAt("Entry", out var flow);
        var ghoul = scene.Room.Ghouls.MinBy(ghoul => ghoul.Bounds.Top)!;
        StandFacing(flow, 10, 2, Vector2.UnitX);
        var seen = new HashSet<GhoulState>();

        for (var i = 0; i < 180 && scene.Player.Health == Player.MaxHealth; i++)
        {
            Step(flow, Vector2.Zero);
            seen.Add(ghoul.State);
        }

        Assert.Equal(Player.MaxHealth - Ghoul.StrikeDamage, scene.Player.Health);
        Assert.Superset(new HashSet<GhoulState> { GhoulState.Chase, GhoulState.Windup, GhoulState.Strike }, seen);

        Step(flow, Vector2.Zero, InputButtons.Fire, frames: 60, hold: InputButtons.Fire);

        Assert.True(ghoul.IsDead);
        Assert.DoesNotContain(ghoul, scene.Room.Ghouls);
    }

    [Fact]
    public void ADeathRespawnsAtTheEntryInTheResetRoomAndIsCounted()
    {
        var scene = StartedAt("Entry", out var flow);
        var entry = scene.Player.Position;
        // Read afresh each time: a respawn builds the room anew.
        Vector2 Barrel() => scene.Room.Props.Single(prop => prop.Type == PropType.Barrel).Bounds.Position;
        var home = Barrel();
        StandFacing(flow, 7, 4, Vector2.UnitX);
        Step(flow, Vector2.Zero, InputButtons.Kick, frames: 30);
        Assert.NotEqual(home, Barrel());

        scene.Player.TakeDamage(Player.MaxHealth);
        Step(flow, Vector2.Zero);
        Assert.True(scene.Player.IsDead);
        Step(flow, Vector2.Zero, frames: (int)(GymScene.RespawnDelay / Frame) + 1);

        Assert.Equal(1, scene.Deaths);
        Assert.False(scene.Player.IsDead);
        Assert.Equal(entry, scene.Player.Position);
        Assert.Equal(home, Barrel());
    }

    [Fact]
    public void ThePauseMenuResumesRestartsTheRoomAndQuitsToTheTitle()
    {
        var scene = StartedAt("Entry", out var flow);
        var entry = scene.Player.Position;
        Step(flow, Vector2.UnitX, frames: 20);
        var walked = scene.Player.Position;

        Step(flow, Vector2.Zero, InputButtons.Pause);
        Assert.Equal(FlowState.Paused, flow.State);
        Step(flow, Vector2.Zero, InputButtons.Confirm);
        Assert.Equal(FlowState.Playing, flow.State);
        Assert.Equal(walked, scene.Player.Position);

        Step(flow, Vector2.Zero, InputButtons.Pause);
        Step(flow, Vector2.UnitY);
        Step(flow, Vector2.Zero, InputButtons.Confirm);
        Assert.Equal(FlowState.Playing, flow.State);
        Assert.Equal(entry, scene.Player.Position);
        Assert.Equal(0, scene.Deaths);

        Step(flow, Vector2.Zero, InputButtons.Pause);
        Step(flow, Vector2.Zero, InputButtons.Pause);
        Assert.Equal(FlowState.Playing, flow.State);

        Step(flow, Vector2.Zero, InputButtons.Pause);
        Step(flow, Vector2.UnitY);
        Step(flow, Vector2.Zero);
        Step(flow, Vector2.UnitY);
        Step(flow, Vector2.Zero, InputButtons.Confirm);
        Assert.Equal(FlowState.Title, flow.State);
        Assert.Null(flow.Scene);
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
        PickUpTheRoomsTool(flow);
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
