/*
 * Ten states that MaVarmint's update runs, with Leap flown before everything else.
 */
namespace SixChambersDeep.Entities;

public enum MaState
{
    Ducked = 0,
    Rising = 1,
    Exposed = 2,
    Holler = 3,
    Scramble = 4,
    Lamp = 5,
    Leap = 6,
    Stalk = 7,
    Windup = 8,
    Throw = 9,
}
