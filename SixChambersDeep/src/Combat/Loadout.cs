namespace SixChambersDeep.Combat;

/// <summary>The cylinder loadout: six chambers, each holding a round from the <see cref="Owned"/> collection.
/// Standard at all six is the default.</summary>
public sealed class Loadout
{
    private readonly ChamberType[] _slots;
    private readonly List<ChamberType> _owned;

    /// <param name="brimstone">Whether to start with <see cref="ChamberType.Brimstone"/> owned and loaded in
    /// a chamber.</param>
    public Loadout(bool brimstone = true)
    {
        _slots = new ChamberType[Cylinder.ChamberCount];
        // Standard is placed first and never removed, so it always stays at index 0.
        _owned = [ChamberType.Standard];

        if (brimstone)
            Add(ChamberType.Brimstone);
    }

    public IReadOnlyList<ChamberType> Slots => _slots;

    /// <summary>The rounds owned, Standard always first. This only ever grows, and it is what a chamber
    /// rolls through.</summary>
    public IReadOnlyList<ChamberType> Owned => _owned;

    /// <summary>Adds a round to the owned list once, and loads it into the last chamber still holding
    /// Standard, if there is one.</summary>
    public void Add(ChamberType round)
    {
        // A round already owned is ignored and loaded nowhere.
        if (_owned.Contains(round))
            return;

        _owned.Add(round);

        // When all six hold Standard, the first new round goes to chamber 5.
        var receiving = Array.LastIndexOf(_slots, ChamberType.Standard);

        // With no Standard chamber left, the round is owned but not loaded.
        if (receiving >= 0)
            _slots[receiving] = round;
    }

    /// <summary>Rolls a chamber's round a number of places along the owned list, forward or back, wrapping.
    /// A round other than Standard sits in one chamber only, so the chamber that held it falls back to
    /// Standard.</summary>
    public void Step(int slot, int step = 1)
    {
        // Slot must be 0 to 5.
        ArgumentOutOfRangeException.ThrowIfNegative(slot);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(slot, Cylinder.ChamberCount);

        var count = _owned.Count;
        // The double modulo wraps negative steps: with three owned and index 0, a step of -1 gives
        // 2.
        var rolled = _owned[((_owned.IndexOf(_slots[slot]) + step) % count + count) % count];

        // Standard may sit in any number of chambers.
        if (rolled != ChamberType.Standard)
        {
            // If the rolled round is already in this same slot, that slot is blanked and then
            // refilled below.
            var holder = Array.IndexOf(_slots, rolled);

            if (holder >= 0)
                _slots[holder] = ChamberType.Standard;
        }

        _slots[slot] = rolled;
    }
}
