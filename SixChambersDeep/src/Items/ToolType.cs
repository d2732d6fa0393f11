/*
 * Names the three tools; Lasso, at zero, is the default value.
 */
using Microsoft.Xna.Framework;
using SixChambersDeep.Combat;
using SixChambersDeep.Entities;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Items;

public enum ToolType { Lasso, Lantern, Pick }
