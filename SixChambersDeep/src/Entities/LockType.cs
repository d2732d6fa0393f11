/*
 * Lock kinds: None is zero, then Key, then BossKey.
 */
namespace SixChambersDeep.Entities;

public enum LockType
{
    None = 0,
    Key = 1,
    BossKey = 2,
}
