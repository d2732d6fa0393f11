/*
 * Picks what to draw for the flow's state and draws it onto the virtual screen using PixelFont
 * text and pixel-texture boxes. Draw switches on FlowState: the title alone, or, for play, pause
 * and ending, the gym stage from GymRenderer first and then the HUD or a dimming veil with centred
 * text and a menu. A play, pause or ending state with no scene draws nothing. Prompt strings pass
 * through WithLabels, which swaps bracketed tokens for ButtonPrompts labels in the flow's current
 * style, before they are centred or wrapped.
 */
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Graphics;
using SixChambersDeep.Combat;
using SixChambersDeep.Entities;
using SixChambersDeep.Flow;
using SixChambersDeep.Gym;
using SixChambersDeep.Input;
using SixChambersDeep.Items;

namespace SixChambersDeep.Rendering;

/// <summary>
/// Draws whatever the flow is showing onto the 320x180 virtual screen: the title, the scene
/// with its HUD, the pause menu and the ending. Control tokens in its lines are named for the
/// device in use.
/// </summary>
public static partial class ScreenRenderer
{
    /// <summary>
    /// Screen layout is worked out in virtual pixels, not window pixels.
    /// </summary>
    private const int ScreenWidth = ViewportScaler.VirtualWidth;
    private const int ScreenHeight = ViewportScaler.VirtualHeight;

    /// <summary>The tool icons, drawn on the HUD and as the pickups in the rooms.</summary>
    public static readonly string[] SpriteNames = [.. ToolKit.Implemented.Select(ToolIcon)];

    /// <summary>
    /// Ink is body text, Faded is prompts, Highlight is headings and the chosen item, and BoxColor
    /// is the translucent panel behind HUD parts.
    /// </summary>
    private static readonly Color Ink = new(250, 235, 200);
    private static readonly Color Faded = new(170, 150, 120);
    private static readonly Color Highlight = new(255, 200, 80);
    private static readonly Color BoxColor = new(24, 18, 14, 230);

    /// <summary>
    /// Matches upper-case letters in square brackets; group 1 is the name passed to LabelFor, e.g.
    /// CONFIRM from "[CONFIRM] SELECT". Lower case or digits inside brackets do not match.
    /// </summary>
    [GeneratedRegex(@"\[([A-Z]+)\]")]
    private static partial Regex TokenPattern();

    /// <summary>The sprite name of a tool's icon.</summary>
    public static string ToolIcon(ToolType tool) => "tool_" + tool.ToString().ToLowerInvariant();

    /// <summary>The colour a tool's icon is drawn in when it has no sprite.</summary>
    public static Color ToolColor(ToolType tool) => tool switch
    {
        ToolType.Lasso => new Color(200, 170, 110),
        ToolType.Lantern => Color.Gold,
        _ => Color.LightSlateGray,
    };

    /// <summary>
    /// The line with every [TOKEN] naming a control swapped for that control's label in the
    /// given style; a bracketed word that names no control stays as written.
    /// </summary>
    public static string WithLabels(string text, ButtonStyle style) =>
        TokenPattern().Replace(text, match => ButtonPrompts.LabelFor(match.Groups[1].Value, style) ?? match.Value);

    public static void Draw(SpriteBatch batch, Texture2D pixel, GameFlow flow, SpriteLibrary sprites)
    {
        switch (flow.State)
        {
            case FlowState.Title:
                DrawTitle(batch, pixel, flow);
                break;

            // The when guard means a Playing state with no scene matches no case and draws
            // nothing.
            case FlowState.Playing when flow.Scene is { } scene:
                GymRenderer.Draw(batch, pixel, scene, sprites);
                DrawHud(batch, pixel, flow, scene, sprites);
                break;

            // The paused scene is drawn under the veil, so the frozen room shows through.
            case FlowState.Paused when flow.Scene is { } scene:
                GymRenderer.Draw(batch, pixel, scene, sprites);
                Dim(batch, pixel);
                Centered(batch, pixel, "PAUSED", 40, Highlight, 2);
                DrawMenu(batch, pixel, flow.PauseMenu.Items.Select(item => item.Label).ToList(), flow.PauseMenu.Selected, 72);
                Centered(batch, pixel, WithLabels("[MENUMOVE] CHOOSE   [CONFIRM] SELECT   [PAUSE] RESUME", flow.Prompts), 160, Faded);
                break;

            case FlowState.Ending when flow.Scene is { } scene:
                GymRenderer.Draw(batch, pixel, scene, sprites);
                Dim(batch, pixel);
                Centered(batch, pixel, "THE GYM IS CLEAR", 40, Highlight, 2);
                // 75.34 seconds gives TIME 01:15.3: whole minutes 1, seconds 15, and 340 ms
                // divided by 100 gives 3.
                var time = TimeSpan.FromSeconds(scene.Elapsed);
                Centered(batch, pixel, $"TIME {(int)time.TotalMinutes:00}:{time.Seconds:00}.{time.Milliseconds / 100}", 80, Ink);
                Centered(batch, pixel, $"DEATHS {scene.Deaths}", 92, Ink);
                // The continue prompt appears only once the ending has lasted EndingInputDelay.
                if (flow.StateTime >= GameFlow.EndingInputDelay)
                    Centered(batch, pixel, WithLabels("[CONFIRM] CONTINUE", flow.Prompts), 140, Faded);
                break;
        }
    }

    private static void DrawTitle(SpriteBatch batch, Texture2D pixel, GameFlow flow)
    {
        // The title is split over two lines at scale 3.
        Centered(batch, pixel, "SIX CHAMBERS", 30, Highlight, 3);
        Centered(batch, pixel, "DEEP", 52, Highlight, 3);
        DrawMenu(batch, pixel, flow.TitleMenu.Items.Select(item => item.Label).ToList(), flow.TitleMenu.Selected, 96);
        Centered(batch, pixel, WithLabels("[MENUMOVE] CHOOSE   [CONFIRM] SELECT", flow.Prompts), 160, Faded);
        var version = "V" + GameVersion.Current;
        // The version is right-aligned 2 pixels from the edge; starting 7 from the bottom leaves 2
        // pixels under the 5-pixel-tall glyphs.
        PixelFont.Draw(batch, pixel, version, new Vector2(ScreenWidth - 2 - PixelFont.Measure(version), ScreenHeight - 7), Faded);
    }

    private static void DrawMenu(SpriteBatch batch, Texture2D pixel, IReadOnlyList<string> items, int selected, int top)
    {
        for (var i = 0; i < items.Count; i++)
        {
            var chosen = i == selected;
            // Rows are 12 pixels apart; an out-of-range selected index leaves every row unmarked.
            Centered(batch, pixel, chosen ? $"> {items[i]} <" : items[i], top + i * 12, chosen ? Highlight : Ink);
        }
    }

    private static void DrawHud(SpriteBatch batch, Texture2D pixel, GameFlow flow, GymScene scene, SpriteLibrary sprites)
    {
        var player = scene.Player;

        // Health: one pip a point, the lost ones hollow.
        batch.Draw(pixel, new Rectangle(2, 2, Player.MaxHealth * 6 + 2, 8), BoxColor);
        // Pips step 6 pixels from x = 4, so each 4-pixel pip has a 2-pixel gap, and the panel is
        // sized to fit MaxHealth of them.
        for (var i = 0; i < Player.MaxHealth; i++)
        {
            var pip = new Rectangle(4 + i * 6, 4, 4, 4);
            batch.Draw(pixel, pip, i < player.Health ? Color.Red : new Color(70, 20, 20));
        }

        // The cylinder: loaded chambers bright, spent ones dark, a Brimstone etching ringed in orange.
        var gun = player.Revolver;
        var cylinder = gun.Cylinder;
        batch.Draw(pixel, new Rectangle(2, 12, Cylinder.ChamberCount * 6 + 2, 8), BoxColor);
        // The panel is sized from ChamberCount, while the loop draws as many slots as the cylinder
        // holds.
        for (var slot = 0; slot < cylinder.Slots.Count; slot++)
        {
            var place = new Rectangle(3 + slot * 6, 13, 6, 6);
            // The full 6x6 orange square is covered by the 4x4 chamber drawn next, leaving a
            // 1-pixel orange ring.
            if (cylinder.Slots[slot].Etching == ChamberType.Brimstone)
                batch.Draw(pixel, place, new Color(255, 110, 20));
            batch.Draw(pixel, new Rectangle(place.X + 1, place.Y + 1, 4, 4), cylinder.IsLoaded(slot) ? new Color(230, 190, 90) : new Color(40, 32, 26));
        }

        if (gun.IsReloading)
            PixelFont.Draw(batch, pixel, "RELOADING", new Vector2(4 + Cylinder.ChamberCount * 6, 14), (int)(scene.Elapsed * 4) % 2 == 0 ? Ink : Faded);

        // The equipped tool, top right.
        if (player.Tools.Equipped is { } tool)
        {
            var name = tool.ToString().ToUpperInvariant();
            // The 16 extra pixels hold the 12-pixel icon and its margins, with the name starting
            // at left + 15.
            var width = PixelFont.Measure(name) + 16;
            var left = ScreenWidth - 2 - width;
            batch.Draw(pixel, new Rectangle(left, 2, width, 14), BoxColor);
            GymRenderer.DrawSprite(batch, pixel, sprites.Get(ToolIcon(tool)), new Rectangle(left + 2, 3, 12, 12), ToolColor(tool));
            PixelFont.Draw(batch, pixel, name, new Vector2(left + 15, 7), Ink);
        }

        if (scene.Message is { } message)
        {
            // Labels are swapped in before wrapping so the wrap measures the text that is actually
            // shown.
            var text = PixelFont.Wrap(WithLabels(message, flow.Prompts), ScreenWidth - 24);
            var lines = text.Split('\n').Length;
            var height = lines * PixelFont.LineHeight + 6;
            // The message panel grows upward from 4 pixels above the bottom of the stage.
            var top = Camera.ViewHeight - 4 - height;
            batch.Draw(pixel, new Rectangle(8, top, ScreenWidth - 16, height), BoxColor);
            PixelFont.Draw(batch, pixel, text, new Vector2(12, top + 4), Ink);
        }

        if (scene.IsCleared)
            Centered(batch, pixel, "CLEAR", 70, (int)(scene.ClearFlashRemaining * 6) % 2 == 0 ? Highlight : Ink, 4);
    }

    private static void Dim(SpriteBatch batch, Texture2D pixel) =>
        batch.Draw(pixel, new Rectangle(0, 0, ScreenWidth, ScreenHeight), Color.Black * 0.6f);

    /// <summary>
    /// Integer division centres the text; text wider than the screen gets a negative left edge.
    /// </summary>
    private static void Centered(SpriteBatch batch, Texture2D pixel, string text, int top, Color color, int scale = 1) =>
        PixelFont.Draw(batch, pixel, text, new Vector2((ScreenWidth - PixelFont.Measure(text, scale)) / 2, top), color, scale);
}
