namespace SixChambersDeep.Items;

/// <summary>
/// The carried tools, with one equipped at a time.
/// </summary>
public sealed class ToolKit
{
    /// <summary>The tools that actually exist in the game, in their inventory order.</summary>
    public static readonly IReadOnlyList<ToolType> Implemented = [ToolType.Lasso, ToolType.Lantern, ToolType.Pick];

    /// <summary>
    /// Tools stay in the order they were found, with no duplicates, since Add checks Has first.
    /// </summary>
    private readonly List<ToolType> _owned = new();

    /// <summary>The tools the level granted, in order they were found.</summary>
    public IReadOnlyList<ToolType> Owned => _owned;

    /// <summary>The one in use, or null if nothing has been granted yet.</summary>
    public ToolType? Equipped { get; private set; }

    public bool Has(ToolType tool) => _owned.Contains(tool);

    /// <summary>Grant a tool and equip it. Granting one already owned changes nothing and
    /// still equips it.</summary>
    public void Add(ToolType tool)
    {
        if (!Has(tool))
        {
            _owned.Add(tool);
        }
        Equipped = tool;
    }

    /// <summary>
    /// Step the equipped tool this many owned tools ahead, wrapping at both ends. With one
    /// owned, or none, nothing changes.
    /// </summary>
    public void Cycle(int step = 1)
    {
        if (Equipped is not { } equipped || _owned.Count < 2)
        {
            return;
        }
        int count = _owned.Count;
        // This adds count back before taking the remainder again so a negative step wraps, e.g.
        // index 0, step -1, count 3 gives index 2.
        int index = ((_owned.IndexOf(equipped) + step) % count + count) % count;
        Equipped = _owned[index];
    }
}
