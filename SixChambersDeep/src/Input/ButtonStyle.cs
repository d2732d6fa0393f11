namespace SixChambersDeep.Input;

/// <summary>Which controller layout the game is about to draw its buttons for.</summary>
public enum ButtonStyle
{
    /// <summary>The keyboard, or no pad the game has recognized.</summary>
    Keyboard,

    /// <summary>
    /// Xbox, which is also the layout given to pads the game cannot identify.
    /// </summary>
    Xbox,

    /// <summary>PlayStation 4 and 5, whether the pad reports itself as DualShock or DualSense.</summary>
    PlayStation,

    /// <summary>Nintendo Switch.</summary>
    Nintendo,

    /// <summary>No pad art forced: keyboard hints over the pad's own art.</summary>
    None
}
