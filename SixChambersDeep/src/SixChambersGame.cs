using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SixChambersDeep.Audio;
using SixChambersDeep.Flow;
using SixChambersDeep.Input;
using SixChambersDeep.Levels;
using SixChambersDeep.Rendering;

namespace SixChambersDeep;

/// <summary>
/// Thin MonoGame shell: loads content, reads input, applies display
/// settings, and draws the frame. All game decisions live in <see cref="GameFlow"/>.
/// </summary>
public class SixChambersGame : Game
{
    private static readonly Color HudBackground = new(24, 18, 14);
    private static readonly string GymMapPath = Path.Combine("Content", "Maps", "GreyboxGym.ldtk");

    private const int WindowedWidth = 1280;
    private const int WindowedHeight = 720;

    /// <summary>Environment: write the framed render to this PNG path and quit.</summary>
    public const string ScreenshotVariable = "SIXCHAMBERS_SCREENSHOT";

    /// <summary>Environment: the render pass (1-indexed) the screenshot is taken on.</summary>
    public const string ScreenshotFrameVariable = "SIXCHAMBERS_SCREENSHOT_FRAME";

    /// <summary>Environment: level key the run starts on instead of the gym.</summary>
    public const string StartLevelVariable = "SIXCHAMBERS_START_LEVEL";

    /// <summary>Environment: held moves as "x,y:frames" segments joined by ";";
    /// the first segment that has not yet expired drives the move.</summary>
    public const string HoldMoveVariable = "SIXCHAMBERS_HOLD_MOVE";

    /// <summary>Environment: scripted button presses as "BUTTON:frame,BUTTON:from-to".</summary>
    public const string PressVariable = "SIXCHAMBERS_PRESS";

    /// <summary>Environment: force the control-hint art ("Keyboard" or "Xbox"); unset follows the device in use.</summary>
    public const string ButtonsVariable = "SIXCHAMBERS_BUTTONS";

    private readonly GraphicsDeviceManager _graphics;
    private readonly KeyboardGamePadInputReader _inputReader = new();
    private readonly string? _screenshotPath = Environment.GetEnvironmentVariable(ScreenshotVariable);
    /// <summary>
    /// A missing, unparsable, zero or negative frame falls back to the first render pass.
    /// </summary>
    private readonly int _screenshotFrame = int.TryParse(Environment.GetEnvironmentVariable(ScreenshotFrameVariable), out var frame) && frame > 0 ? frame : 1;
    private readonly List<(Vector2 Move, int UntilUpdate)> _heldMoves = ParseHeldMoves(Environment.GetEnvironmentVariable(HoldMoveVariable));
    private readonly Dictionary<int, InputButtons> _scriptedPresses = ParsePresses(Environment.GetEnvironmentVariable(PressVariable));
    /// <summary>
    /// An unset or unrecognised value leaves this null, so the device in use decides the hint art.
    /// </summary>
    private readonly ButtonStyle? _forcedButtons = Enum.TryParse<ButtonStyle>(Environment.GetEnvironmentVariable(ButtonsVariable), ignoreCase: true, out var style) ? style : null;
    private int _updates;
    private KeyboardState _previousKeys;

    private SpriteBatch _spriteBatch = null!;
    private RenderTarget2D _virtualScreen = null!;
    private Texture2D _pixel = null!;
    private SpriteLibrary _sprites = null!;
    private SoundBoard _sounds = null!;
    private MusicPlayer _music = null!;
    private GameFlow _flow = null!;

    public SixChambersGame()
    {
        _graphics = new GraphicsDeviceManager(this)
        {
            PreferredBackBufferWidth = WindowedWidth,
            PreferredBackBufferHeight = WindowedHeight,
        };

        // A screenshot run must not run "as fast as possible" to the deadline — it
        // drives hundreds of frames — so cap it to a steady, VSync-independent 60 Hz.
        if (!string.IsNullOrEmpty(_screenshotPath))
        {
            _graphics.SynchronizeWithVerticalRetrace = false;
            IsFixedTimeStep = true;
        }

        Content.RootDirectory = "Content";
        IsMouseVisible = true;
        Window.AllowUserResizing = true;
        Window.Title = "Six Chambers Deep";
    }

    protected override void LoadContent()
    {
        _spriteBatch = new SpriteBatch(GraphicsDevice);
        _virtualScreen = new RenderTarget2D(GraphicsDevice, ViewportScaler.VirtualWidth, ViewportScaler.VirtualHeight);
        _pixel = new Texture2D(GraphicsDevice, 1, 1);
        _pixel.SetData([Color.White]);
        _sprites = SpriteLibrary.Load(GraphicsDevice, [.. GymRenderer.SpriteNames, .. ScreenRenderer.SpriteNames]);
        _sounds = SoundBoard.Load();
        _sounds.IsMuted = !string.IsNullOrEmpty(_screenshotPath); // silent unattended runs
        _music = MusicPlayer.Create();
        _music.IsMuted = _sounds.IsMuted;

        using var mapStream = TitleContainer.OpenStream(GymMapPath);
        _flow = new GameFlow(
            LdtkLoader.Load(mapStream),
            canQuit: true,
            Environment.GetEnvironmentVariable(StartLevelVariable));
    }

    protected override void UnloadContent()
    {
        _sprites.Dispose();
        _sounds.Dispose();
        _music.Dispose();
        base.UnloadContent();
    }

    protected override void Update(GameTime gameTime)
    {
        HandleWindowKeys();
        var input = _inputReader.Read();

        _updates++;
        // Scripting only takes over when a variable supplied something; otherwise live input
        // passes through unchanged.
        if (_heldMoves.Count > 0 || _scriptedPresses.Count > 0)
        {
            // Press frames are matched against the update count, which starts at 1 after the
            // increment above, so "A:1" fires on the first update.
            var scriptedHeld = _scriptedPresses.GetValueOrDefault(_updates);
            // Feeding the previous update's scripted buttons in as "held before" makes a one-frame
            // script read as a fresh press, and a range like 60-75 as one press held for 16
            // updates rather than a new press each frame.
            var scriptedHeldBefore = _scriptedPresses.GetValueOrDefault(_updates - 1);
            input = InputSnapshot.Create(
                _heldMoves.Count == 0 ? input.MoveVector : _heldMoves.FirstOrDefault(segment => _updates <= segment.UntilUpdate).Move,
                input.Held | scriptedHeld,
                (input.Held & ~input.Pressed) | scriptedHeldBefore);
        }

        // A forced artwork style overrides the device in use; "None" keeps the
        // device's pad art but shows keyboard hints.
        _flow.PadStyle = _forcedButtons is { } forced && forced != ButtonStyle.None ? forced : _inputReader.PadStyle;
        // Any forced style, even None, overrides detection here: None means keyboard hints, every
        // other style means pad hints.
        _flow.UsingGamePad = _forcedButtons is { } forcedStyle ? forcedStyle != ButtonStyle.None : _inputReader.UsingGamePad;

        var dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
        _flow.Update(input, dt);
        // The soundtrack picks its cue and volume from the flow's state.
        _music.Update(MusicTracks.For(_flow), MusicTracks.VolumeFor(_flow), dt);
        // The room width in pixels is passed for sound placement; with no scene the 320-pixel
        // virtual width stands in.
        _sounds.Play(_flow.Sounds, _flow.Scene?.Room.Level.PixelWidth ?? ViewportScaler.VirtualWidth);

        if (_flow.QuitRequested)
        {
            Exit();
        }

        base.Update(gameTime);
    }

    /// <summary>F11 and Alt+Enter fullscreen/windowed; M mutes the sound.</summary>
    private void HandleWindowKeys()
    {
        var keys = Keyboard.GetState();
        // Edge detection against last update's keys, so holding F11 or M toggles only once.
        bool Pressed(Keys key) => keys.IsKeyDown(key) && !_previousKeys.IsKeyDown(key);

        var altHeld = keys.IsKeyDown(Keys.LeftAlt) || keys.IsKeyDown(Keys.RightAlt);
        if (Pressed(Keys.F11) || (altHeld && Pressed(Keys.Enter)))
        {
            ToggleFullScreen();
        }

        if (Pressed(Keys.M))
        {
            _sounds.IsMuted = !_sounds.IsMuted;
            _music.IsMuted = _sounds.IsMuted;
        }

        // Stored after both checks so each key compares against the same previous frame.
        _previousKeys = keys;
    }

    private void ToggleFullScreen()
    {
        // Set on every toggle so entering fullscreen resizes a borderless window to the desktop
        // mode instead of switching the display mode.
        _graphics.HardwareModeSwitch = false; // borderless fullscreen
        if (_graphics.IsFullScreen)
        {
            _graphics.PreferredBackBufferWidth = WindowedWidth;
            _graphics.PreferredBackBufferHeight = WindowedHeight;
        }
        else
        {
            _graphics.PreferredBackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
            _graphics.PreferredBackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
        }
        _graphics.IsFullScreen = !_graphics.IsFullScreen;
        _graphics.ApplyChanges();
    }

    /// <summary>"START:0,A:60-75" - button presses at frame indexes, used by the recorder.</summary>
    private static Dictionary<int, InputButtons> ParsePresses(string? text)
    {
        var presses = new Dictionary<int, InputButtons>();
        // Null or empty text yields an empty dictionary, which leaves live input untouched.
        foreach (var entry in (text ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var parts = entry.Split(':');
            // Entries with no colon, extra colons or an unknown button name are skipped rather
            // than failing the run.
            if (parts.Length != 2 || !Enum.TryParse<InputButtons>(parts[0], ignoreCase: true, out var button))
            {
                continue;
            }

            // A single frame has no dash, so range[0] and range[^1] are the same number and
            // "START:0" covers frame 0 only.
            var range = parts[1].Split('-');
            if (!int.TryParse(range[0], out var from) || !int.TryParse(range[^1], out var through))
            {
                continue;
            }

            // A reversed range such as "60-50" adds nothing; several entries on one frame combine
            // their buttons.
            for (var frame = from; frame <= through; frame++)
            {
                presses[frame] = presses.GetValueOrDefault(frame) | button;
            }
        }

        return presses;
    }

    /// <summary>"1,0:120;0,0:999" - held moves for the recorders. Each
    /// segment drives the move while its until-update window has not elapsed;
    /// segments run in order and the last one's window is usually open-ended.</summary>
    private static List<(Vector2 Move, int UntilUpdate)> ParseHeldMoves(string? text)
    {
        var moves = new List<(Vector2 Move, int UntilUpdate)>();
        foreach (var entry in (text ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var parts = entry.Split(':');
            // A segment without a valid ":frames" part never expires, so later segments after it
            // are unreachable.
            var untilUpdate = parts.Length == 2 && int.TryParse(parts[1], out var expiry) ? expiry : int.MaxValue;
            var components = parts[0].Split(',');
            // Invariant culture keeps "0.5" parsing the same on machines whose locale uses a
            // decimal comma.
            if (components.Length == 2
                && float.TryParse(components[0], System.Globalization.CultureInfo.InvariantCulture, out var x)
                && float.TryParse(components[1], System.Globalization.CultureInfo.InvariantCulture, out var y))
            {
                moves.Add((new Vector2(x, y), untilUpdate));
            }
        }

        return moves;
    }

    protected override void Draw(GameTime gameTime)
    {
        // 1) The flow's virtual-resolution composition.
        GraphicsDevice.SetRenderTarget(_virtualScreen);
        GraphicsDevice.Clear(HudBackground);
        _spriteBatch.Begin(samplerState: SamplerState.PointClamp);
        ScreenRenderer.Draw(_spriteBatch, _pixel, _flow, _sprites);
        _spriteBatch.End();

        // 2) Integer scale + letterbox onto the back buffer.
        if (!string.IsNullOrEmpty(_screenshotPath) && _updates >= _screenshotFrame)
        {
            // Catch the virtual-resolution composition on its configured pass before
            // presenting. CI waits for the PNG, not for window pixels to settle.
            using (var file = File.Create(_screenshotPath))
            {
                _virtualScreen.SaveAsPng(file, _virtualScreen.Width, _virtualScreen.Height);
            }

            // Exit only requests shutdown, so the rest of this pass still presents normally.
            Exit();
        }

        GraphicsDevice.SetRenderTarget(null);
        GraphicsDevice.Clear(Color.Black);
        var pp = GraphicsDevice.PresentationParameters;
        var destination = ViewportScaler.ComputeDestination(pp.BackBufferWidth, pp.BackBufferHeight);
        _spriteBatch.Begin(samplerState: SamplerState.PointClamp);
        _spriteBatch.Draw(_virtualScreen, destination, Color.White);
        _spriteBatch.End();

        base.Draw(gameTime);
    }
}
