namespace SixChambersDeep.Input;

/// <summary>One control prompt, with its label for every input the game supports. The Action
/// is the game name, and Keys, Xbox, PlayStation and Nintendo are the same control on each
/// device, so a line names the button the player is actually holding.</summary>
/// <param name="Token">The name a line quotes the control by.</param>
public sealed record ControlPrompt(string Token, string Action, string Keys, string Xbox, string PlayStation, string Nintendo)
{
    /// <summary>Which label the current input device shows.</summary>
    public string Label(ButtonStyle style) => style switch
    {
        ButtonStyle.Xbox => Xbox,
        ButtonStyle.PlayStation => PlayStation,
        ButtonStyle.Nintendo => Nintendo,
        _ => Keys
    };
}

/// <summary>Every control a line may quote. The glyphs are the PlayStation symbols: the cross,
/// the circle, the square and the triangle.</summary>
public static class ButtonPrompts
{
    /// <summary>
    /// These glyphs are outside ASCII, so the font that draws prompts has to carry them.
    /// </summary>
    public const char Cross = '✕';
    public const char Circle = '○';
    public const char Square = '□';
    public const char Triangle = '△';

    /// <summary>The controls a line may quote: the gameplay actions, then <see cref="Confirm"/>
    /// and <see cref="MenuMove"/>.</summary>
    public static IEnumerable<ControlPrompt> All => [.. Controls, Confirm, MenuMove];

    /// <summary>The label of the control with this token, or null when no control has it.</summary>
    public static string? LabelFor(string token, ButtonStyle style)
        => All.FirstOrDefault(control => control.Token == token)?.Label(style);

    /// <summary>Gameplay actions.</summary>
    public static readonly IReadOnlyList<ControlPrompt> Controls =
    [
        new("MOVE", "MOVE", "WASD", "STICK", "STICK", "STICK"),
        new("FIRE", "FIRE", "J", "X", $"{Square}", "X"),
        new("KICK", "KICK", "K", "A", $"{Cross}", "A"),
        new("RELOAD", "RELOAD", "R", "Y", $"{Triangle}", "Y"),
        new("TOOL", "USE TOOL", "E", "B", $"{Circle}", "B"),
        new("NEXTTOOL", "NEXT TOOL", "Q", "LT/RT", "L2/R2", "ZL/ZR"),
        new("STRAFE", "STRAFE", "SHIFT", "LB/RB", "L1/R1", "L/R"),
        new("PAUSE", "PAUSE", "ESC", "START", "OPTIONS", "+"),
    ];

    /// <summary>The confirm control.</summary>
    public static readonly ControlPrompt Confirm = new("CONFIRM", "CONFIRM", "ENTER", "A", $"{Cross}", "A");

    /// <summary>The menu move control.</summary>
    public static readonly ControlPrompt MenuMove = new("MENUMOVE", "MENU", "W/S", "D-PAD", "D-PAD", "D-PAD");
}
