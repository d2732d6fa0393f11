/*
 * Four townsfolk with explicit values, Barkeep at zero, Prospector at three.
 */
namespace SixChambersDeep.Items;

public enum Townsfolk
{
    Barkeep = 0,
    Storekeeper = 1,
    Sheriff = 2,
    Prospector = 3,
}
