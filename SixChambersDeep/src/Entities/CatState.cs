/*
 * Three cat postures, Sitting through Walking, with explicit values from zero.
 */
namespace SixChambersDeep.Entities;

public enum CatState
{
    Sitting = 0,
    Standing = 1,
    Walking = 2,
}
