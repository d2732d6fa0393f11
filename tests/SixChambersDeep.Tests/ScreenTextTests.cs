/*
 * Checks the text layer: button tokens become labels for the chosen device, and the pixel font has
 * a glyph for every character the game's own strings use.
 */
using SixChambersDeep.Flow;
using SixChambersDeep.Input;
using SixChambersDeep.Items;
using SixChambersDeep.Levels;
using SixChambersDeep.Rendering;

namespace SixChambersDeep.Tests;

public class ScreenTextTests
{
    [Fact]
    public void TokensAreNamedForTheDeviceAndUnknownWordsStay()
    {
        const string line = "[FIRE] SHOOTS, [CONFIRM] GOES ON. [LATER] MAYBE.";

        // Known tokens such as [FIRE] are swapped for that style's label, while an unknown one
        // like [LATER] stays as written.
        Assert.Equal("J SHOOTS, ENTER GOES ON. [LATER] MAYBE.", ScreenRenderer.WithLabels(line, ButtonStyle.Keyboard));
        Assert.Equal($"{ButtonPrompts.Square} SHOOTS, {ButtonPrompts.Cross} GOES ON. [LATER] MAYBE.",
            ScreenRenderer.WithLabels(line, ButtonStyle.PlayStation));
    }

    [Fact]
    public void TheFontCarriesEveryCharacterTheGameWrites()
    {
        var styles = Enum.GetValues<ButtonStyle>();
        var world = GymMapTests.LoadGym();
        var flow = new GameFlow(world);
        var lines = ButtonPrompts.All.SelectMany(control => styles.Select(control.Label))
            .Concat(ToolKit.Implemented.Select(tool => ToolNotes.For(tool, hasOthers: true)))
            .Concat(flow.TitleMenu.Items.Select(item => item.Label))
            .Concat(flow.PauseMenu.Items.Select(item => item.Label))
            .Concat(world.Levels.SelectMany(level => level.Entities).Select(entity => entity.GetString("Text") ?? ""));

        // Newlines are skipped because they break lines rather than draw glyphs; entities without
        // Text add only an empty string.
        var missing = lines.SelectMany(line => line).Where(c => c != '\n' && !PixelFont.Has(c)).Distinct();

        Assert.Empty(missing);
    }

    [Fact]
    public void LowerCaseReadsAsUpperAndAnUnknownCharacterAsAQuestionMark()
    {
        Assert.Equal(PixelFont.Glyph('A'), PixelFont.Glyph('a'));
        // § has no glyph, so it falls back to the question mark's.
        Assert.Equal(PixelFont.Glyph('?'), PixelFont.Glyph('§'));
        Assert.NotEqual(PixelFont.Glyph(ButtonPrompts.Circle), PixelFont.Glyph(ButtonPrompts.Square));
    }
}
