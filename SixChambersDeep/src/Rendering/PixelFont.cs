using Microsoft.Xna.Framework.Graphics;
using SixChambersDeep.Input;

namespace SixChambersDeep.Rendering;

/// <summary>
/// The game's 3x5 pixel font, drawn a bit at a time with the 1x1 pixel texture. It carries the
/// upper-case strings the game writes and the four PlayStation glyphs its prompts use.
/// </summary>
public static class PixelFont
{
    public const int GlyphWidth = 3;
    public const int GlyphHeight = 5;

    /// <summary>Horizontal step from one glyph to the next, a column of space included.</summary>
    public const int Advance = GlyphWidth + 1;

    /// <summary>Vertical step from one line to the next.</summary>
    public const int LineHeight = GlyphHeight + 2;

    // Five rows a glyph, top first; each digit is a row's three bits, the high bit leftmost.
    private static readonly Dictionary<char, string> Glyphs = new()
    {
        ['A'] = "25755", ['B'] = "65656", ['C'] = "34443", ['D'] = "65556", ['E'] = "74647",
        ['F'] = "74644", ['G'] = "34553", ['H'] = "55755", ['I'] = "72227", ['J'] = "11153",
        ['K'] = "55655", ['L'] = "44447", ['M'] = "57755", ['N'] = "65555", ['O'] = "25552",
        ['P'] = "65644", ['Q'] = "25573", ['R'] = "65655", ['S'] = "34216", ['T'] = "72222",
        ['U'] = "55557", ['V'] = "55552", ['W'] = "55775", ['X'] = "55255", ['Y'] = "55222",
        ['Z'] = "71247",
        ['0'] = "75557", ['1'] = "26227", ['2'] = "61247", ['3'] = "61216", ['4'] = "55711",
        ['5'] = "74616", ['6'] = "34757", ['7'] = "71122", ['8'] = "75757", ['9'] = "75716",
        [' '] = "00000", ['.'] = "00002", [','] = "00024", ['!'] = "22202", ['?'] = "61202",
        [':'] = "02020", [';'] = "02024", ['\''] = "22000", ['-'] = "00700", ['+'] = "02720", ['/'] = "11244",
        ['('] = "24442", [')'] = "42224", ['['] = "64446", [']'] = "31113", ['>'] = "42124",
        ['<'] = "12421", ['='] = "07070", ['*'] = "05250",
        [ButtonPrompts.Cross] = "05250", [ButtonPrompts.Circle] = "02520",
        [ButtonPrompts.Square] = "07570", [ButtonPrompts.Triangle] = "02570",
    };

    /// <summary>
    /// The rows of a character's glyph; lower case reads as upper case, and a character the
    /// font lacks shows as a question mark.
    /// </summary>
    public static string Glyph(char c) =>
        Glyphs.GetValueOrDefault(char.ToUpperInvariant(c)) ?? Glyphs['?'];

    /// <summary>Whether the font has a glyph of its own for the character.</summary>
    public static bool Has(char c) => Glyphs.ContainsKey(char.ToUpperInvariant(c));

    /// <summary>The width in pixels of the longest line of the text.</summary>
    public static int Measure(string text, int scale = 1) =>
        text.Split('\n').Max(line => Math.Max(0, line.Length * Advance - 1)) * scale;

    /// <summary>Draws the text with its top-left corner at the position; '\n' starts a new line.</summary>
    public static void Draw(SpriteBatch batch, Texture2D pixel, string text, Vector2 position, Color color, int scale = 1)
    {
        var x = (int)position.X;
        var y = (int)position.Y;
        foreach (var c in text)
        {
            if (c == '\n')
            {
                x = (int)position.X;
                y += LineHeight * scale;
                continue;
            }

            var rows = Glyph(c);
            for (var row = 0; row < GlyphHeight; row++)
            {
                var bits = rows[row] - '0';
                for (var column = 0; column < GlyphWidth; column++)
                {
                    if ((bits & (4 >> column)) != 0)
                    {
                        batch.Draw(pixel, new Rectangle(x + column * scale, y + row * scale, scale, scale), color);
                    }
                }
            }

            x += Advance * scale;
        }
    }

    /// <summary>
    /// Breaks text into lines no wider than <paramref name="maxWidth"/> pixels at scale 1,
    /// at spaces, keeping the line breaks it already has.
    /// </summary>
    public static string Wrap(string text, int maxWidth)
    {
        var perLine = Math.Max(1, (maxWidth + 1) / Advance);
        var lines = new List<string>();
        foreach (var paragraph in text.Split('\n'))
        {
            var line = "";
            foreach (var word in paragraph.Split(' '))
            {
                if (line.Length > 0 && line.Length + 1 + word.Length > perLine)
                {
                    lines.Add(line);
                    line = word;
                }
                else
                {
                    line = line.Length == 0 ? word : line + " " + word;
                }
            }

            lines.Add(line);
        }

        return string.Join('\n', lines);
    }
}
