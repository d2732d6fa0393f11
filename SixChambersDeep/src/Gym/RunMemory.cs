namespace SixChambersDeep.Gym;

/// <summary>What a run remembers: the containers already used, and the keys and boss keys carried, by dungeon.</summary>
public sealed class RunMemory
{
    private readonly HashSet<string> _done = [];
    private readonly Dictionary<string, int> _keys = [];
    private readonly HashSet<string> _bossKeys = [];

    public bool IsDone(string iid) => _done.Contains(iid);

    /// <summary>
    /// Marking the same iid twice keeps one entry.
    /// </summary>
    public void MarkDone(string iid) => _done.Add(iid);

    public int KeysFor(string dungeon) => _keys.GetValueOrDefault(dungeon);

    public bool HasBossKey(string dungeon) => _bossKeys.Contains(dungeon);

    /// <summary>
    /// A dungeon with no entry counts as zero keys, so its first key creates the entry at 1.
    /// </summary>
    public void AddKey(string dungeon) => _keys[dungeon] = KeysFor(dungeon) + 1;

    public void AddBossKey(string dungeon) => _bossKeys.Add(dungeon);

    public bool TrySpendKey(string dungeon)
    {
        // Counts never drop below zero: spending with none left returns false and changes nothing.
        if (KeysFor(dungeon) == 0)
            return false;
        _keys[dungeon] -= 1;
        return true;
    }
}
