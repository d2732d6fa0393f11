/*
 * Polls the keyboard and player one's gamepad and merges both into one InputSnapshot per call, so
 * either device drives every action at any time. Read first updates which device is active and,
 * when a pad newly connects, its prompt layout. It then builds the held-button mask and the move
 * vector. Finally it stores the mask so the next call can work out which buttons are fresh
 * presses, which means Read should run exactly once per frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SixChambersDeep.Input;

/// <summary>
/// Keyboard and gamepad read into an InputSnapshot.
/// </summary>
public sealed class KeyboardGamePadInputReader
{
    /// <summary>
    /// Held mask from the previous Read; a second Read in the same frame would see nothing as newly
    /// pressed.
    /// </summary>
    private InputButtons _previousHeld;
    /// <summary>
    /// Connection state from the previous Read, so capabilities are queried only on the
    /// disconnected-to-connected transition.
    /// </summary>
    private bool _padConnected;

    public bool UsingGamePad { get; private set; }

    /// <summary>Which controller layout the button prompts draw in, settled when a pad
    /// connects; Xbox until one has. Picking up a keyboard does not change it.</summary>
    public ButtonStyle PadStyle { get; private set; } = ButtonStyle.Xbox;

    public InputSnapshot Read()
    {
        KeyboardState keyboard = Keyboard.GetState();
        GamePadState gamePad = GamePad.GetState(PlayerIndex.One);
        TrackDevices(keyboard, gamePad);

        InputButtons held = ReadButtons(keyboard, gamePad);
        InputSnapshot snapshot = InputSnapshot.Create(ReadMove(keyboard, gamePad), held, _previousHeld);
        // Stored only after Create has used the old value to compute this frame's presses.
        _previousHeld = held;
        return snapshot;
    }

    private void TrackDevices(KeyboardState keyboard, GamePadState gamePad)
    {
        if (gamePad.IsConnected && !_padConnected)
        {
            GamePadCapabilities capabilities = GamePad.GetCapabilities(PlayerIndex.One);
            PadStyle = ButtonStyles.ForGamePad(capabilities.DisplayName, capabilities.Identifier);
        }
        _padConnected = gamePad.IsConnected;

        // Keyboard wins a tie: any key down in the same frame as pad activity selects keyboard
        // prompts.
        if (keyboard.GetPressedKeyCount() > 0)
        {
            UsingGamePad = false;
            return;
        }
        if (gamePad.IsConnected && PadInUse(gamePad))
        {
            UsingGamePad = true;
            return;
        }
        // A connected but idle pad leaves the last choice in place, so prompts don't flicker while
        // nothing is touched.
        if (!gamePad.IsConnected)
        {
            UsingGamePad = false;
        }
    }

    private static bool PadInUse(GamePadState gamePad)
    {
        GamePadThumbSticks sticks = gamePad.ThumbSticks;
        // Compares against the default, all-released state, and reuses the stick dead zone for the
        // triggers so drift alone never switches prompts to the pad.
        return gamePad.Buttons != default
            || gamePad.DPad != default
            || sticks.Left.LengthSquared() >= InputSnapshot.DeadZone * InputSnapshot.DeadZone
            || sticks.Right.LengthSquared() >= InputSnapshot.DeadZone * InputSnapshot.DeadZone
            || gamePad.Triggers.Left >= InputSnapshot.DeadZone
            || gamePad.Triggers.Right >= InputSnapshot.DeadZone;
    }

    private static Vector2 ReadMove(KeyboardState keyboard, GamePadState gamePad)
    {
        // The left stick overrides keys and d-pad once it is past the dead zone; below it, those
        // inputs are read instead.
        Vector2 thumb = gamePad.ThumbSticks.Left;
        if (thumb.LengthSquared() >= InputSnapshot.DeadZone * InputSnapshot.DeadZone)
        {
            // MonoGame's stick y is up-positive, the opposite of the screen, where y is
            // down-positive, so the stick's y is negated.
            return new Vector2(thumb.X, -thumb.Y);
        }

        // Keys and d-pad add per axis, so opposite keys cancel to 0, and A+W gives (-1,-1) of
        // length about 1.41, which InputSnapshot.Create scales back to 1.
        Vector2 move = Vector2.Zero;
        if (keyboard.IsKeyDown(Keys.A) || keyboard.IsKeyDown(Keys.Left) || gamePad.DPad.Left == ButtonState.Pressed)
        {
            move.X -= 1f;
        }
        if (keyboard.IsKeyDown(Keys.D) || keyboard.IsKeyDown(Keys.Right) || gamePad.DPad.Right == ButtonState.Pressed)
        {
            move.X += 1f;
        }
        if (keyboard.IsKeyDown(Keys.W) || keyboard.IsKeyDown(Keys.Up) || gamePad.DPad.Up == ButtonState.Pressed)
        {
            move.Y -= 1f;
        }
        if (keyboard.IsKeyDown(Keys.S) || keyboard.IsKeyDown(Keys.Down) || gamePad.DPad.Down == ButtonState.Pressed)
        {
            move.Y += 1f;
        }
        return move;
    }

    private static InputButtons ReadButtons(KeyboardState keyboard, GamePadState gamePad)
    {
        InputButtons held = InputButtons.None;
        if (keyboard.IsKeyDown(Keys.J) || gamePad.IsButtonDown(Buttons.X))
        {
            held |= InputButtons.Fire;
        }
        if (keyboard.IsKeyDown(Keys.LeftShift) || gamePad.IsButtonDown(Buttons.LeftShoulder) || gamePad.IsButtonDown(Buttons.RightShoulder))
        {
            held |= InputButtons.Strafe;
        }
        if (keyboard.IsKeyDown(Keys.K) || gamePad.IsButtonDown(Buttons.A))
        {
            held |= InputButtons.Kick;
        }
        if (keyboard.IsKeyDown(Keys.R) || gamePad.IsButtonDown(Buttons.Y))
        {
            held |= InputButtons.Reload;
        }
        if (keyboard.IsKeyDown(Keys.E) || gamePad.IsButtonDown(Buttons.B))
        {
            held |= InputButtons.SubWeapon;
        }
        if (keyboard.IsKeyDown(Keys.Q) || gamePad.IsButtonDown(Buttons.RightTrigger))
        {
            held |= InputButtons.CycleTool;
        }
        // Only the left trigger sets this; the keyboard has no backward cycle, as Q steps forward.
        if (gamePad.IsButtonDown(Buttons.LeftTrigger))
        {
            held |= InputButtons.CycleToolBack;
        }
        if (keyboard.IsKeyDown(Keys.Escape) || keyboard.IsKeyDown(Keys.P)
            || gamePad.IsButtonDown(Buttons.Start) || gamePad.IsButtonDown(Buttons.Back))
        {
            held |= InputButtons.Pause;
        }
        // Confirm has no pad button of its own; MenuConfirmPressed also accepts Fire and Kick,
        // which covers the pad.
        if (keyboard.IsKeyDown(Keys.Enter) || keyboard.IsKeyDown(Keys.Space))
        {
            held |= InputButtons.Confirm;
        }
        return held;
    }
}
