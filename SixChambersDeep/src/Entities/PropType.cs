/*
 * Four prop kinds; Barrel, being zero, is the default value.
 */
namespace SixChambersDeep.Entities;

public enum PropType { Barrel, ExplosiveBarrel, Crate, Skull }
