using Microsoft.Xna.Framework;
using SixChambersDeep.Audio;
using SixChambersDeep.Entities;
using SixChambersDeep.Items;
using SixChambersDeep.Input;
using SixChambersDeep.Levels;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Gym;

/// <summary>
/// Hookbill's Gym: a ring of connected rooms. Leave one through any edge
/// opening and you arrive in the next — "clear" is stepping out through an
/// edge with no room beyond it.
/// </summary>
public sealed class GymScene
{
    /// <summary>
    /// Seconds a dead player stays down before going back to the room entry.
    /// </summary>
    public const float RespawnDelay = 1f;
    /// <summary>How long the "clear" read holds before the trial counts as complete.</summary>
    public const float ClearFlashDuration = 1.5f;
    /// <summary>How long the camera takes to slide to a neighbouring room.</summary>
    public const float ScrollSeconds = 0.5f;
    /// <summary>How long a found-it notice reads before the room falls silent again.</summary>
    public const float ToolNoteSeconds = 4f;

    /// <summary>How close to a room edge counts as touching it.</summary>
    private const float EdgeTouch = 0.5f;
    /// <summary>How far inside the new room the player arrives.</summary>
    private const float EntryMargin = 1f;

    private readonly LdtkWorld _world;
    private Vector2 _roomEntry;
    private float _respawnTimer;
    private float _scrollTime;
    private ToolType? _toolNote;
    private float _toolNoteRemaining;

    public GymScene(LdtkWorld world, string? startLevel = null)
    {
        if (world.Levels.Count == 0)
        {
            throw new InvalidDataException("The LDtk project has no levels.");
        }

        _world = world;
        // The first level is always built first, even when a start level is given, because a spawn
        // entity in level 0 is required either way.
        Room = new Room(world.Levels[0], Tools);
        _roomEntry = Room.PlayerSpawn
                     ?? throw new InvalidDataException(
                         $"Level '{world.Levels[0].Identifier}' needs a {Room.PlayerSpawnEntity} entity.");
        Player = new Player(_roomEntry, Tools);

        // The developer skip: begin in a named room, carrying what's already
        // out there — as if the kit had been won along the way.
        if (startLevel is not null)
        {
            var level = world.Levels.FirstOrDefault(l => l.Identifier == startLevel)
                        ?? throw new ArgumentException(
                            $"No level named '{startLevel}'. Levels: {string.Join(", ", world.Levels.Select(l => l.Identifier))}.");
            JumpTo(level);
        }
    }

    public Room Room { get; private set; }
    public Player Player { get; private set; }

    public ToolKit Tools { get; } = new();

    /// <summary>How long the clear flash still holds before the trial is complete, or zero.</summary>
    public float ClearFlashRemaining { get; private set; }

    /// <summary>Sounds from the most recent update. Overwritten each frame.</summary>
    public List<SoundEvent> Sounds { get; } = new();

    /// <summary>The room being left behind while the camera scrolls, or null once it has settled.</summary>
    public Room? ScrollingFrom { get; private set; }
    /// <summary>
    /// Can go slightly past 1 on the last scroll frame, since the check only stops the slide once
    /// the time reaches ScrollSeconds.
    /// </summary>
    public float ScrollProgress => ScrollingFrom is null ? 1f : _scrollTime / ScrollSeconds;
    public bool IsScrolling => ScrollingFrom is not null;

    public bool IsCleared => ClearFlashRemaining > 0;
    public bool IsComplete { get; private set; }
    public float Elapsed { get; private set; }
    public int Deaths { get; private set; }

    /// <summary>
    /// The note that holds for a moment when a tool is found, otherwise
    /// whichever sign the player stands in reach of.
    /// </summary>
    public string? Message => ScrollingFrom is null && _toolNoteRemaining > 0 && _toolNote is { } tool
        ? ToolNotes.For(tool, Tools.Owned.Count > 1)
        : ScrollingFrom is null ? Room.SignInReach(Player)?.Text : null;

    public void Update(in InputSnapshot input, float dt)
    {
        // Sounds are per frame; the clear hold, completion and scroll stay silent.
        Sounds.Clear();
        if (IsComplete)
        {
            return;
        }

        if (IsCleared)
        {
            ClearFlashRemaining -= dt;
            // Completion is set on the frame the flash runs out, and after that Update returns at
            // once.
            IsComplete = !IsCleared;
            return;
        }

        Elapsed += dt;

        // The camera is moving: the player arrived at its destination already
        // and waits there; nothing else is meant to happen until the slide ends.
        if (IsScrolling)
        {
            _scrollTime += dt;
            if (_scrollTime >= ScrollSeconds)
            {
                ScrollingFrom = null;
            }

            return;
        }

        // The note timer stops counting down while the camera scrolls, so a note found just before
        // a slide still gets its full time.
        _toolNoteRemaining = Math.Max(0, _toolNoteRemaining - dt);

        if (Player.IsDead)
        {
            // Counted once per death.
            if (_respawnTimer == 0)
            {
                Deaths++;
            }

            _respawnTimer += dt;

            // A death puts the player back where they entered this room, with
            // the room reset. Restart (R) is the same, without waiting the fall out.
            if (_respawnTimer >= RespawnDelay)
            {
                RespawnInRoom();
            }

            return;
        }

        Room.Update(Player, input, dt);
        Sounds.AddRange(Room.Sounds);

        // Say what was found, for a little while.
        foreach (var found in Room.Collected)
        {
            _toolNote = found;
            _toolNoteRemaining = ToolNoteSeconds;
        }

        // A death in this frame's room update stops any edge crossing, so the player cannot carry
        // a death into the next room.
        if (!Player.IsDead)
        {
            TryLeaveRoom(input.MoveVector);
        }
    }

    /// <summary>Give Hookbill every implemented tool.</summary>
    public void GrantAllTools()
    {
        foreach (var tool in ToolKit.Implemented)
        {
            Tools.Add(tool);
        }
    }

    /// <summary>
    /// Developer skip: move along the ring of rooms by <paramref name="offset"/>
    /// (wrapping both ways), arriving as if the trial had run there in order,
    /// carrying every tool found in the rooms before it.
    /// </summary>
    public void SkipRooms(int offset)
    {
        var count = _world.Levels.Count;
        var index = _world.Levels.ToList().IndexOf(Room.Level);
        // Double modulo keeps the index in range for negative offsets: with 6 rooms, index 1 and
        // offset -3 gives (-2 % 6) = -2, then (-2 + 6) % 6 = 4.
        JumpTo(_world.Levels[(((index + offset) % count) + count) % count]);
    }

    private void JumpTo(LevelData level)
    {
        // Tools come from every level listed before the target, in list order, so a skip arrives
        // with the kit an in-order run would have collected by then.
        foreach (var tool in _world.Levels.TakeWhile(l => l != level).SelectMany(Room.ToolsIn))
        {
            Tools.Add(tool);
        }

        Room = new Room(level, Tools);
        // Rooms without a spawn entity get an entry on the west edge instead, so skipping into a
        // mid-ring room still places the player.
        _roomEntry = Room.PlayerSpawn ?? WestEntry(level);
        Player = new Player(_roomEntry, Tools);
        _respawnTimer = 0;
        ClearFlashRemaining = 0;
        ScrollingFrom = null; // skipping is instant, no slide
    }

    private static Vector2 WestEntry(LevelData level)
    {
        var middle = level.Collision.Height / 2;
        // Picks the open tile in column 0 closest to the middle row; if the column is fully
        // blocked it falls back to the middle row anyway.
        var row = Enumerable.Range(0, level.Collision.Height)
            .Where(y => level.Collision[0, y] == TileType.Empty)
            .DefaultIfEmpty(middle)
            .MinBy(y => Math.Abs(y - middle));
        const float tile = CollisionGrid.TileSize;
        // Centres the player vertically in the chosen tile, one pixel in from the left edge.
        return new Vector2(1, row * tile + (tile - Player.HitboxSize) / 2);
    }

    private void TryLeaveRoom(Vector2 move)
    {
        var bounds = Player.Bounds;
        var level = Room.Level;

        var outward = Vector2.Zero;
        if (move.X < 0 && bounds.Left <= EdgeTouch)
        {
            outward = -Vector2.UnitX;
        }
        else if (move.X > 0 && bounds.Right >= level.PixelWidth - EdgeTouch)
        {
            outward = Vector2.UnitX;
        }
        else if (move.Y < 0 && bounds.Top <= EdgeTouch)
        {
            outward = -Vector2.UnitY;
        }
        else if (move.Y > 0 && bounds.Bottom >= level.PixelHeight - EdgeTouch)
        {
            outward = Vector2.UnitY;
        }

        if (outward == Vector2.Zero)
        {
            return;
        }

        var here = level.WorldPosition.ToVector2();
        // Probes one player width past the edge from the player's centre, in world space, so the
        // room found is the one directly beyond where the player is crossing.
        var probe = here + bounds.Center + outward * Player.HitboxSize;
        var next = _world.FindLevelAt(probe);

        if (next is null)
        {
            // Nothing beyond this edge: the trial is cleared.
            ClearFlashRemaining = ClearFlashDuration;
            Sounds.Add(new SoundEvent(SoundCue.GymClear, bounds.Center));
            return;
        }

        // Keeps the player's world position and re-expresses it in the new room's coordinates,
        // then clamps it so the arrival is fully inside with a margin.
        var offset = here + bounds.Position - next.WorldPosition.ToVector2();
        var entry = Vector2.Clamp(offset,
            new Vector2(EntryMargin),
            new Vector2(next.PixelWidth - Player.HitboxSize - EntryMargin,
                next.PixelHeight - Player.HitboxSize - EntryMargin));

        // The player is moved before the slide, so Update only waits out the scroll and does no
        // collision or input until it ends.
        ScrollingFrom = Room; // the slide starts; the new room renders under it
        _scrollTime = 0;
        Room = new Room(next, Tools);
        // The arrival point becomes the room entry, so deaths and restarts here return to where
        // this room was entered, not to a spawn entity.
        _roomEntry = entry;
        Player.Teleport(entry);
    }

    /// <summary>
    /// Put the player back where they entered this room, with the room reset —
    /// what Restart (R) means. Not while the world is holding a frame: "clear"
    /// and "complete" are moments of their own, and nothing is to be in the
    /// player's hands during them.
    /// </summary>
    public void RestartRoom()
    {
        if (!IsCleared && !IsComplete && !IsScrolling)
        {
            RespawnInRoom();
        }
    }

    private void RespawnInRoom()
    {
        ScrollingFrom = null;
        Room = new Room(Room.Level, Tools);
        Player = new Player(_roomEntry, Tools);
        _respawnTimer = 0;
    }
}
