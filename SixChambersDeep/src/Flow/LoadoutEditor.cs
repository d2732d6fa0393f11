using SixChambersDeep.Combat;
using SixChambersDeep.Input;

namespace SixChambersDeep.Flow;

/// <summary>
/// The loadout panel: up and down to pick a line, left and right to step the selected one one place,
/// confirm to close it. A held direction acts once, on the tick it is first pushed.
/// </summary>
public sealed class LoadoutEditor
{
    private const float Threshold = .5f;
    private int _heldX, _heldY;

    /// <summary>Which line of the six, 0..5 top to bottom.</summary>
    public int Selected { get; private set; }

    /// <summary>Whether the selection or a setting moved this tick; the render repaints only then.</summary>
    public bool Moved { get; private set; }

    public void Open(in InputSnapshot input)
    {
        Selected = 0;
        // Seeding the held directions from the opening input keeps a stick already pushed from
        // acting on the first tick.
        _heldX = Direction(input.MoveVector.X);
        _heldY = Direction(input.MoveVector.Y);
    }

    /// <summary>One tick of the panel; true on the tick confirm closes it.</summary>
    public bool Update(in InputSnapshot input, Loadout loadout)
    {
        var x = Direction(input.MoveVector.X);
        var y = Direction(input.MoveVector.Y);
        Moved = false;
        // Vertical wins over horizontal in one tick; a swing straight to the opposite direction
        // counts as a new push.
        if (y != 0 && y != _heldY)
        {
            Selected = (Selected + y + Cylinder.ChamberCount) % Cylinder.ChamberCount;
            Moved = true;
        }
        else if (x != 0 && x != _heldX)
        {
            loadout.Step(Selected, x);
            Moved = true;
        }

        _heldX = x;
        _heldY = y;
        return input.MenuConfirmPressed;
    }

    /// <summary>
    /// Within half the axis counts as centered.
    /// </summary>
    private static int Direction(float axis) => axis <= -Threshold ? -1 : axis >= Threshold ? 1 : 0;
}
