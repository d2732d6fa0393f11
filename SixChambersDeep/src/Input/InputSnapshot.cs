using Microsoft.Xna.Framework;

namespace SixChambersDeep.Input;

/// <summary>
/// One frame's input: the move vector after the dead zone, every button that is down,
/// and the ones that went down this frame. The split between held and pressed is what
/// lets movement respond every frame while the weapons wait for a fresh press.
/// </summary>
public readonly struct InputSnapshot
{
    /// <summary>
    /// Below 0.2 the stick is drift, and a player standing still must stand still.
    /// </summary>
    public const float DeadZone = 0.2f;

    /// <summary>
    /// The move vector, in screen space: x to the right, y down, matching the world, where
    /// pixel (0,0) is the top-left corner and y increases down the screen.
    /// </summary>
    public Vector2 MoveVector { get; }

    /// <summary>Every button down this frame.</summary>
    public InputButtons Held { get; }

    /// <summary>The buttons that went down this frame and were not down on the last.</summary>
    public InputButtons Pressed { get; }

    public InputSnapshot(Vector2 moveVector, InputButtons held, InputButtons pressed)
    {
        MoveVector = moveVector;
        Held = held;
        Pressed = pressed;
    }

    public bool FirePressed => IsPressed(InputButtons.Fire);
    public bool FireHeld => IsHeld(InputButtons.Fire);
    public bool StrafeHeld => IsHeld(InputButtons.Strafe);
    public bool KickPressed => IsPressed(InputButtons.Kick);
    public bool ReloadPressed => IsPressed(InputButtons.Reload);
    public bool SubWeaponPressed => IsPressed(InputButtons.SubWeapon);
    public bool CycleToolPressed => IsPressed(InputButtons.CycleTool);
    public bool CycleToolBackPressed => IsPressed(InputButtons.CycleToolBack);
    public bool PausePressed => IsPressed(InputButtons.Pause);
    /// <summary>
    /// Any of fire, kick or confirm counts as confirming a menu, so a pad player can confirm with a
    /// face button.
    /// </summary>
    public bool MenuConfirmPressed => IsPressed(InputButtons.Fire | InputButtons.Kick | InputButtons.Confirm);

    public bool IsHeld(InputButtons button) => (Held & button) != 0;
    public bool IsPressed(InputButtons button) => (Pressed & button) != 0;

    /// <summary>
    /// Condition the raw move vector: zero inside the dead zone, and the magnitude clamped
    /// to 1 for diagonals whose components add up to more.
    /// </summary>
    private static Vector2 ConditionMove(Vector2 raw)
    {
        // Keyboard diagonals come in as (±1, ±1) with length about 1.41, and are scaled back to 1
        // here.
        float length = raw.Length();
        if (length < DeadZone)
        {
            return Vector2.Zero;
        }
        if (length > 1f)
        {
            return raw / length;
        }
        return raw;
    }

    /// <summary>
    /// Pressed is the set of buttons down now that were not held the frame before, so holding a
    /// button registers as a press only once.
    /// </summary>
    public static InputSnapshot Create(Vector2 rawMove, InputButtons held, InputButtons previousHeld)
        => new(ConditionMove(rawMove), held, held & ~previousHeld);
}
