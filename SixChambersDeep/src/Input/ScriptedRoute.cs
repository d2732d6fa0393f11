using System.Globalization;

namespace SixChambersDeep.Input;

/// <summary>
/// A preset key script for the controller: steps separated by ';', each a word and its arguments.
/// <c>to x y</c> heads for tile (x, y) until the player's pixel center is within a pixel of
/// the tile's center, then the script moves on; after <see cref="StuckSeconds"/> without
/// getting closer it also moves on.
/// <code>
/// to x y       head straight for tile (x, y) until you stand on it
/// wait s       stand still for s seconds
/// face x y     nudge toward direction x y for one frame: (-1, 0) left, (1, 0) right, (0, -1) up, (0, 1) down
/// press KEY    tap a player input this frame, by its <see cref="InputButtons"/> name
/// speed f      scale the walking that follows by f, 0 to 1; the default 1
/// loop         once the script runs out, start again from the step after this one
/// </code>
/// </summary>
public sealed class ScriptedRoute
{
    /// <summary>How long without getting closer before an unfinished <c>to</c> gives up and the route moves on: a tile walled off must not hold the route forever.</summary>
    public const float StuckSeconds = 1.5f;

    private const float Arrived = 1f;
    private const float FaceNudge = 0.25f;

    private readonly List<string[]> _steps;
    private readonly int _loopStart = -1;
    private int _index;
    private float _timer;

    /// <summary>The closest this <c>to</c> has yet come to its tile; the stall timer resets on improvement, not on position, so a circle around a pillar stalls it.</summary>
    private float _closest = float.MaxValue;
    private float _speed = 1f;

    public ScriptedRoute(string text)
    {
        // Empty steps and repeated spaces are dropped, so every kept step has at least one word at
        // index 0.
        _steps = [.. text.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(step => step.Split(' ', StringSplitOptions.RemoveEmptyEntries))];
        // Only the first "loop" counts. A "loop" as the last step leaves nothing to restart from,
        // so the script just ends.
        var loop = _steps.FindIndex(step => step[0] == "loop");
        if (loop >= 0)
            _loopStart = loop + 1;
    }

    /// <summary>The next frame's walk and buttons; zero once the script is exhausted.</summary>
    /// <param name="player">The player's body, for judging <c>to</c> arrival; null before the level loads, when a <c>to</c> step holds.</param>
    public (Vector2 Move, InputButtons Buttons) Next(Vector2? player, float dt)
    {
        // Caps the zero-time steps (speed, unknown words, arrivals) handled in one frame, so a
        // script made only of them cannot spin forever.
        for (var guard = 0; guard <= _steps.Count; guard++)
        {
            if (_index >= _steps.Count)
            {
                if (_loopStart < 0 || _loopStart >= _steps.Count)
                    return (Vector2.Zero, InputButtons.None);
                _index = _loopStart;
            }

            var step = _steps[_index];
            switch (step[0])
            {
                case "to" when player is { } body:
                    var target = new Vector2(Number(step, 1), Number(step, 2)) * World.CollisionGrid.TileSize
                        + new Vector2(8f) - body;
                    var distance = target.Length();
                    // Only an improvement of more than 0.01 pixel resets the stall timer; hovering
                    // in place keeps it counting.
                    if (distance < _closest - 0.01f)
                    {
                        _closest = distance;
                        _timer = 0f;
                    }
                    else
                    {
                        _timer += dt;
                    }

                    _closest = Math.Min(_closest, distance);
                    if (distance <= Arrived || _timer >= StuckSeconds)
                    {
                        Advance();
                        continue;
                    }

                    // Slows near the end so a frame's walk does not overshoot: with dt 1/60 and
                    // 0.5 pixel left, pace is 0.5 / (80 / 60) = 0.375.
                    var pace = Math.Min(_speed, distance / (Entities.Player.WalkSpeed * dt));
                    return (target / distance * pace, InputButtons.None);
                // With no player yet, a "to" holds in place without advancing or running its stall
                // timer.
                case "to":
                    return (Vector2.Zero, InputButtons.None);
                case "wait":
                    _timer += dt;
                    // A missing or unreadable count reads 0, so that wait ends on its first frame.
                    if (_timer >= Number(step, 1))
                        Advance();
                    return (Vector2.Zero, InputButtons.None);
                case "face":
                    // "face" and "press" advance before returning, so each acts for exactly one
                    // frame.
                    Advance();
                    var direction = new Vector2(Number(step, 1), Number(step, 2));
                    return (direction == Vector2.Zero ? direction : Vector2.Normalize(direction) * FaceNudge, InputButtons.None);
                case "press":
                    Advance();
                    // An unknown button name taps nothing, and the step is still spent.
                    return (Vector2.Zero, Enum.TryParse<InputButtons>(step.ElementAtOrDefault(1), ignoreCase: true, out var button) ? button : InputButtons.None);
                case "speed":
                    _speed = Math.Clamp(Number(step, 1), 0f, 1f);
                    Advance();
                    // "speed" and unknown words take no frame; the loop goes straight on to the
                    // next step.
                    continue;
                default:
                    Advance();
                    continue;
            }
        }

        return (Vector2.Zero, InputButtons.None);
    }

    private void Advance()
    {
        _index++;
        _timer = 0f;
        // Each step starts with a fresh timer and best distance, so one "to"'s stall never carries
        // into the next.
        _closest = float.MaxValue;
    }

    /// <summary>
    /// Missing or unparsable arguments read as 0; the invariant culture keeps "1.5" meaning one and
    /// a half on every machine.
    /// </summary>
    private static float Number(string[] step, int at) =>
        float.TryParse(step.ElementAtOrDefault(at), NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : 0f;
}
