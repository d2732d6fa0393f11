/*
 * Builds rooms in code from a collision grid and hand-made entities, then steps Room.Update one 60
 * fps frame at a time. The tests check sound cues, the revolver's cylinder order and reload, and
 * the foreman's charge into cracked rock. Sounds are read after every Update, so a cue that
 * repeats on later frames is counted each time.
 */
using SixChambersDeep.Audio;
using SixChambersDeep.Combat;
using SixChambersDeep.Entities;
using SixChambersDeep.Gym;
using SixChambersDeep.Input;
using SixChambersDeep.Levels;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Tests;

public class RoomRuleTests
{
    private const float Frame = 1f / 60f;

    private static readonly InputSnapshot Still = new(Vector2.Zero, InputButtons.None, InputButtons.None);

    /// <summary>
    /// Makes a square box of the given size at (x, y); field names become dictionary keys, so a
    /// repeated name makes ToDictionary throw.
    /// </summary>
    private static EntityData Entity(string identifier, string iid, float x, float y, float size = 16,
        params (string Name, object? Value)[] fields) =>
        new(identifier, iid, new Aabb(x, y, size, size), fields.ToDictionary(f => f.Name, f => f.Value));

    private static Room RoomOf(CollisionGrid grid, params EntityData[] entities) =>
        new(new LevelData("Test", "test", Point.Zero, grid, entities));

    [Fact]
    public void EachCueSoundsOnceOnItsTransition()
    {
        // The switch's door field points at the door's iid, paired with the same "test" string
        // that RoomOf hands to LevelData.
        var room = RoomOf(new CollisionGrid(10, 10),
            Entity(Room.SwitchEntity, "switch", 16, 96, 16, (Room.SwitchDoorField, new EntityRef("door", "test"))),
            Entity(Room.DoorEntity, "door", 128, 128));
        // The player faces south by default, straight at the switch below.
        var player = new Player(new Vector2(18, 16));
        var heard = new List<SoundCue>();

        room.Update(player, new InputSnapshot(Vector2.Zero, InputButtons.Fire, InputButtons.Fire), Frame);
        heard.AddRange(room.Sounds.Select(sound => sound.Cue));
        // Sixty still frames, one second, give the bullet time to reach the switch and the door
        // time to open; any cue sounded twice is counted twice.
        for (var i = 0; i < 60; i++)
        {
            room.Update(player, Still, Frame);
            heard.AddRange(room.Sounds.Select(sound => sound.Cue));
        }

        Assert.True(room.Switches[0].IsActive);
        Assert.Equal(1, heard.Count(cue => cue == SoundCue.Gunshot));
        Assert.Equal(1, heard.Count(cue => cue == SoundCue.SwitchClick));
        Assert.Equal(1, heard.Count(cue => cue == SoundCue.DoorOpen));
        Assert.DoesNotContain(SoundCue.ReloadStart, heard);
    }

    [Fact]
    public void AReloadSoundsItsStartAndItsEndOnce()
    {
        var room = RoomOf(new CollisionGrid(10, 10));
        var player = new Player(new Vector2(64, 64));
        var heard = new List<SoundCue>();
        // One shot spends a round, so a reload has something to load.
        room.Update(player, new InputSnapshot(Vector2.Zero, InputButtons.Fire, InputButtons.Fire), Frame);
        // Twenty still frames, a third of a second, separate the shot from the reload press.
        for (var i = 0; i < 20; i++)
            room.Update(player, Still, Frame);

        room.Update(player, new InputSnapshot(Vector2.Zero, InputButtons.Reload, InputButtons.Reload), Frame);
        heard.AddRange(room.Sounds.Select(sound => sound.Cue));
        // Half a second must cover both the start and the end of reloading the one spent round.
        for (var i = 0; i < 30; i++)
        {
            room.Update(player, Still, Frame);
            heard.AddRange(room.Sounds.Select(sound => sound.Cue));
        }

        Assert.Equal(1, heard.Count(cue => cue == SoundCue.ReloadStart));
        Assert.Equal(1, heard.Count(cue => cue == SoundCue.ReloadDone));
    }

    [Fact]
    public void SixShotsSpendTheCylinderInSlotOrderAndAnEmptyTriggerReloadsRoundByRound()
    {
        var room = RoomOf(new CollisionGrid(10, 10));
        var player = new Player(new Vector2(64, 64));
        var fire = new InputSnapshot(Vector2.Zero, InputButtons.Fire, InputButtons.Fire);

        List<ChamberType> Shoot(int shots)
        {
            var fired = new List<ChamberType>();
            for (var shot = 0; shot < shots; shot++)
            {
                room.Update(player, fire, Frame);
                // The newest bullet sits at the end of PlayerBullets, so its chamber is the one
                // just fired; 15 still frames, a quarter second, follow each shot.
                fired.Add(room.PlayerBullets[^1].Chamber);
                for (var i = 0; i < 15; i++)
                    room.Update(player, Still, Frame);
            }
            return fired;
        }

        Assert.Equal([.. Enumerable.Repeat(ChamberType.Standard, 5), ChamberType.Brimstone], Shoot(Cylinder.ChamberCount));
        Assert.True(player.Revolver.Cylinder.IsEmpty);

        // With the cylinder empty, the fire press starts a reload instead of shooting.
        room.Update(player, fire, Frame);
        Assert.True(player.Revolver.IsReloading);
        // One round seats per RoundLoadTime: one after a little more than that time, two after twice it.
        var roundFrames = (int)MathF.Ceiling(Revolver.RoundLoadTime / Frame) + 1;
        for (var rounds = 1; rounds <= 2; rounds++)
        {
            for (var i = 0; i < roundFrames; i++)
                room.Update(player, Still, Frame);
            Assert.Equal(rounds, player.Revolver.Cylinder.RoundsLoaded);
        }

        // Firing now cancels the reload; the two seated rounds sit in the last two slots and fire as etched.
        Assert.Equal([ChamberType.Standard, ChamberType.Brimstone], Shoot(2));
    }

    [Fact]
    public void TheForemansChargeIntoAWallBreaksItsCrackedRock()
    {
        var grid = new CollisionGrid(14, 8);
        for (var y = 0; y < grid.Height; y++)
            grid[11, y] = TileType.Cracked;
        var room = RoomOf(grid, Entity(Room.ForemanEntity, "foreman", 16, 40, 32));
        var player = new Player(new Vector2(120, 50));
        var foreman = room.Foreman!;

        // A limit of 600 frames, ten seconds, bounds the wait, so a foreman that never stuns ends
        // the loop and fails the assert below.
        for (var i = 0; i < 600 && foreman.State != ForemanState.Stunned; i++)
        {
            room.Update(player, Still, Frame);
            // Once the charge is aimed, the player steps out of its line so it ends in the wall.
            if (foreman.State == ForemanState.ChargeWindup)
                player.Teleport(new Vector2(8, 110));
        }

        Assert.Equal(ForemanState.Stunned, foreman.State);
        // Only column 11 held cracked rock, so its cells that are now Empty are the ones the
        // charge broke; between one and three of its eight must be broken.
        var broken = Enumerable.Range(0, grid.Height).Count(y => room.Grid[11, y] == TileType.Empty);
        Assert.InRange(broken, 1, 3);
    }
}
