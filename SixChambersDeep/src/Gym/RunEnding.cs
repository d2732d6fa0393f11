/*
 * Two run endings with explicit values: Mine is zero, Gulch one.
 */
namespace SixChambersDeep.Gym;

public enum RunEnding
{
    Mine = 0,
    Gulch = 1,
}
