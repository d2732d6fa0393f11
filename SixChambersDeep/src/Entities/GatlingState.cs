/*
 * Five gatling states with explicit values, from Track through Overheat to Off.
 */
namespace SixChambersDeep.Entities;

public enum GatlingState
{
    Track = 0,
    SpinUp = 1,
    Fire = 2,
    Overheat = 3,
    Off = 4,
}
