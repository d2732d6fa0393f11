using Microsoft.Xna.Framework;

internal class Program
{
    static void Main(string[] args)
    {
        // The using block disposes the game after Run returns, releasing its resources.
        using (var game = new SixChambersDeep.SixChambersGame())
        {
            // MonoGame starts SDL in the game's constructor; the mappings go in before SDL reports the pads.
            SixChambersDeep.DesktopGL.GamePadSetup.Apply();
            game.Run();
        }
    }
}
