namespace SixChambersDeep.Combat;

/// <summary>
/// The revolver's six slots: fire one, advance one.
/// </summary>
public sealed class Cylinder
{
    public const int ChamberCount = 6;

    private readonly ChamberSlot[] _slots = new ChamberSlot[ChamberCount];

    /// <summary>
    /// Slots default to the first ChamberType value; only the last slot starts etched Brimstone,
    /// and all six start loaded.
    /// </summary>
    public Cylinder()
    {
        _slots[ChamberCount - 1] = new(ChamberType.Brimstone);
        RoundsLoaded = ChamberCount;
    }

    public IReadOnlyList<ChamberSlot> Slots => _slots;

    /// <summary>Next slot to fire, 0–5.</summary>
    public int Index { get; private set; }

    /// <summary>
    /// Rounds still in the cylinder. Etching a slot says what it fires; spending
    /// one marks it fired.
    /// </summary>
    public int RoundsLoaded { get; private set; }

    public bool IsEmpty => RoundsLoaded == 0;
    /// <summary>
    /// Full also needs Index at 0: after firing, Index advances, so a cylinder is only full once a
    /// reload has rewound it.
    /// </summary>
    public bool IsFull => Index == 0 && RoundsLoaded == ChamberCount;

    /// <summary>
    /// Loaded rounds are the contiguous run from Index; slots before Index have been fired.
    /// </summary>
    public bool IsLoaded(int slot) => slot >= Index && slot < Index + RoundsLoaded;

    public void Etch(int slot, ChamberType etching)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(slot);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(slot, ChamberCount);
        _slots[slot] = new(etching);
    }

    /// <summary>Fires the next round, or returns nothing when there is none.</summary>
    public ChamberSlot? Fire()
    {
        if (IsEmpty)
        {
            return null;
        }

        var fired = _slots[Index];
        Index++;
        RoundsLoaded--;
        return fired;
    }

    /// <summary>
    /// Opens the cylinder; the rounds still in it stay in their slots, so a cancelled reload fires
    /// them as etched.
    /// </summary>
    public void BeginReload() { }

    /// <summary>
    /// Seats one more round, or returns false when the cylinder has no room.
    /// </summary>
    public bool LoadRound()
    {
        // Rounds fill the fired slots from Index downward; once slot 0 is seated there is no room left.
        if (Index == 0)
        {
            return false;
        }

        Index--;
        RoundsLoaded++;
        return true;
    }
}
