/*
 * Declares the bandit's three states, listed ducked first and exposed last.
 */
using Microsoft.Xna.Framework;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Entities;

/// <summary>The raise-shoot-duck cycle.</summary>
public enum BanditState
{
    Ducked, Rising, Exposed
}
