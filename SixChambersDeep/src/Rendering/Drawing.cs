using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SixChambersDeep.Combat;
using SixChambersDeep.Entities;
using SixChambersDeep.Items;

namespace SixChambersDeep.Rendering;

/// <summary>What is drawn over a floor tile.</summary>
public enum FloorDecal { None, Pebbles, Grass, Rock }

/// <summary>How brightly something is lit.</summary>
public enum Shade { Lit, Dim, Dark }
