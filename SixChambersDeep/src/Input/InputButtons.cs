using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SixChambersDeep.Gym;
using SixChambersDeep.Input;
using SixChambersDeep.Rendering;

namespace SixChambersDeep.Input;

/// <summary>The game's controls, as flags so several can be held at once.</summary>
[Flags]
public enum InputButtons
{
    /// <summary>
    /// Powers of two so held buttons combine with bitwise or.
    /// </summary>
    None = 0, Fire = 1, Strafe = 2, Kick = 4, Reload = 8,
    SubWeapon = 16, CycleTool = 32, Pause = 64, Confirm = 128,
    /// <summary>Steps the tool cycle backwards.</summary>
    CycleToolBack = 256,
}
