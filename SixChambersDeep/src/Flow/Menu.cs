/*
 * Runs a vertical menu over a fixed, non-empty list. Pushing the move input past half its range
 * steps the selection once per push and wraps at both ends. Confirm returns the selected value;
 * otherwise the result is null.
 */
using SixChambersDeep.Input;

namespace SixChambersDeep.Flow;

public sealed class Menu<TChoice> where TChoice : struct
{
    private const float Threshold = 0.5f;
    /// <summary>
    /// Holds last frame's direction so that holding the input steps only once.
    /// </summary>
    private int _heldDirection;

    public Menu(IReadOnlyList<(string Label, TChoice Value)> items)
    {
        if (items.Count == 0)
            throw new ArgumentException("A menu needs at least one item.", nameof(items));
        Items = items;
    }

    public IReadOnlyList<(string Label, TChoice Value)> Items { get; }
    public int Selected { get; private set; }
    public bool Moved { get; private set; }

    public TChoice? Update(in InputSnapshot input)
    {
        int direction = input.MoveVector.Y <= -Threshold ? -1 : input.MoveVector.Y >= Threshold ? 1 : 0;
        // Moved is true only on the frame the direction changes from neutral or from the opposite
        // way.
        Moved = direction != 0 && direction != _heldDirection;
        if (Moved)
        {
            // Adding Count keeps the result non-negative. For example, with 3 items, moving up
            // from 0 gives (0 - 1 + 3) % 3 = 2.
            Selected = (Selected + direction + Items.Count) % Items.Count;
        }

        _heldDirection = direction;
        // When confirm and a move happen on the same frame, the value returned is the newly
        // selected item.
        return input.MenuConfirmPressed ? Items[Selected].Value : null;
    }

    public void Reset()
    {
        // Reset leaves Moved as it was until the next Update.
        Selected = 0;
        _heldDirection = 0;
    }
}
