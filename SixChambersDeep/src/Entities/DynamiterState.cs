/*
 * Three dynamiter states, Wait, Light then Throw, with values zero to two.
 */
namespace SixChambersDeep.Entities;

public enum DynamiterState
{
    Wait = 0,
    Light = 1,
    Throw = 2,
}
