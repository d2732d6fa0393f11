/*
 * Turns a GymScene into draw calls for one frame of the play stage. It uses a single 1x1 pixel
 * texture for blocks, lines, discs and rings, and falls back to flat coloured blocks wherever
 * SpriteLibrary.Get returns null. Draw works out a camera position in world pixels, then passes
 * DrawRoom a screen origin equal to the room's world position minus that camera; every piece is
 * placed by adding that origin. DrawRoom draws in a fixed order: tiles and fire, doors, things,
 * enemies, the player, shots, effects and last the darkness, so each layer covers the ones before
 * it. While a scroll is under way the old room is drawn first, with no player, and the current
 * room goes over it.
 */
using Microsoft.Xna.Framework.Graphics;
using SixChambersDeep.Combat;
using SixChambersDeep.Entities;
using SixChambersDeep.Gym;
using SixChambersDeep.Items;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Rendering;

/// <summary>
/// Draws the gym's play stage: the room under the camera (and the one being left while the
/// camera slides), its tiles, fire, things, enemies, the player, shots and effects, and the
/// darkness of a dark room. Reads the scene only; decides nothing.
/// </summary>
public static class GymRenderer
{
    /// <summary>
    /// One base name serves both the list of sprites to load and the facing lookup at draw time, so
    /// the two stay in step.
    /// </summary>
    private const string PlayerSprite = "player";

    /// <summary>Every sprite the stage draws; a missing one is drawn as a plain block.</summary>
    public static readonly string[] SpriteNames =
    [
        .. DirectionalSprites.NamesFor(PlayerSprite),
        "floor", "wall", "cover", "cracked", "door",
        "barrel", "explosive_barrel", "crate", "skull",
        "switch_off", "switch_on", "brazier", "brazier_lit", "post", "sign",
        "ghoul", "bandit", "foreman",
    ];

    /// <summary>
    /// Pit tiles get this flat colour with no floor sprite under them and no fire overlay.
    /// </summary>
    private static readonly Color PitColor = new(8, 6, 6);
    /// <summary>
    /// The one palette colour here with its own alpha, laid over the floor of oil tiles that are
    /// not burning.
    /// </summary>
    private static readonly Color OilColor = new(30, 22, 18, 200);
    /// <summary>
    /// Shared by lit braziers without a sprite, burning tiles and the player's flame hitbox.
    /// </summary>
    private static readonly Color FlameColor = new(255, 140, 30);
    /// <summary>
    /// Marks player shots fired from a Brimstone chamber; enemy shots ignore the chamber.
    /// </summary>
    private static readonly Color BrimstoneColor = new(255, 110, 20);
    private static readonly Color ArmorColor = new(220, 220, 200);

    /// <summary>Draws the stage of Camera.ViewWidth x Camera.ViewHeight at the screen's top-left.</summary>
    public static void Draw(SpriteBatch batch, Texture2D pixel, GymScene scene, SpriteLibrary sprites)
    {
        // The scene's current room and player drive the camera; during a scroll the old room only
        // adds a second draw.
        var room = scene.Room;
        var player = scene.Player;
        var world = room.Level.WorldPosition.ToVector2();
        // The camera is the room's world position plus whatever Camera.Focus returns for the
        // player's centre in this room's level.
        var camera = world + Camera.Focus(room.Level, player.Bounds.Center).ToVector2();

        if (scene.ScrollingFrom is { } from)
        {
            // The camera slides from where it stood in the old room to where it settles in the new.
            var fromWorld = from.Level.WorldPosition.ToVector2();
            // The player's centre is moved into the old room's coordinates: at (4, 100) in a room
            // at world (320, 0), it becomes (324, 100) for an old room at world (0, 0).
            var fromCamera = fromWorld + Camera.Focus(from.Level, player.Bounds.Center + world - fromWorld).ToVector2();
            // Clamping keeps the camera between the two rest points even if progress overshoots.
            // Rounding keeps the origin on whole pixels; for example, from (0, 0) to (320, 0) at
            // progress 0.5 the camera sits at (160, 0).
            camera = Vector2.Round(Vector2.Lerp(fromCamera, camera, Math.Clamp(scene.ScrollProgress, 0f, 1f)));
            // The old room gets a null player, so the player is drawn once, in the new room that
            // is drawn over it.
            DrawRoom(batch, pixel, from, null, fromWorld - camera, sprites);
        }

        // The origin is where this room's top-left lands on the stage, negative when the camera is
        // inside the room.
        DrawRoom(batch, pixel, room, player, world - camera, sprites);
    }

    /// <summary>
    /// Draws a room as its last update left it: collected pickups, the dead and spent shots and
    /// effects are already gone from its lists, while a destroyed prop can stay for its blast.
    /// </summary>
    private static void DrawRoom(SpriteBatch batch, Texture2D pixel, Room room, Player? player, Vector2 origin, SpriteLibrary sprites)
    {
        // These local helpers capture the origin, so every box is moved into screen space the same
        // way; Thing draws the fallback block when the sprite is missing.
        void Box(Aabb box, Color color) => batch.Draw(pixel, Place(box, origin), color);
        void Thing(string name, Aabb box, Color fallback, SpriteEffects flip = SpriteEffects.None, int frame = 0) =>
            DrawSprite(batch, pixel, sprites.Get(name), Place(box, origin), fallback, flip, frame);

        // Tiles and fire go first so every other layer sits on top of them.
        DrawTiles(batch, pixel, room, origin, sprites);

        // Open doors draw nothing and leave the floor showing.
        foreach (var door in room.Doors.Where(door => !door.IsOpen))
            Thing("door", door.Bounds, new Color(120, 70, 30));

        // Pickups use the HUD's icon name and fallback colour, so a tool looks the same on the
        // floor and in the corner.
        foreach (var pickup in room.Pickups)
            Thing(ScreenRenderer.ToolIcon(pickup.Tool), pickup.Bounds, ScreenRenderer.ToolColor(pickup.Tool));
        foreach (var post in room.Posts)
            Thing("post", post.Bounds, new Color(140, 100, 60));
        foreach (var sign in room.Signs)
            Thing("sign", sign.Bounds, new Color(160, 168, 180));
        foreach (var sw in room.Switches)
            Thing(sw.IsActive ? "switch_on" : "switch_off", sw.Bounds, sw.IsActive ? Color.LimeGreen : Color.DarkRed);
        foreach (var brazier in room.Braziers)
        {
            Thing(brazier.IsLit ? "brazier_lit" : "brazier", brazier.Bounds, brazier.IsLit ? FlameColor : Color.DimGray);
            // The flame dot sits 3 pixels above the brazier's top and bobs up to 2 pixels as
            // Elapsed advances.
            if (brazier.IsLit)
                Box(new Aabb(brazier.Bounds.Center.X - 2, brazier.Bounds.Top - 3 - Flicker(room.Elapsed, 2), 4, 4), Color.Yellow);
        }

        // Destroyed props are skipped here; their blast is drawn from the room's explosions
        // further down.
        foreach (var prop in room.Props.Where(prop => !prop.IsDestroyed))
        {
            // A prop type not listed, plain barrels included, falls to the barrel sprite and brown
            // block.
            var (name, color) = prop.Type switch
            {
                PropType.ExplosiveBarrel => ("explosive_barrel", Color.Red),
                PropType.Crate => ("crate", new Color(160, 110, 50)),
                PropType.Skull => ("skull", Color.Beige),
                _ => ("barrel", new Color(110, 70, 40)),
            };
            Thing(name, prop.Bounds, color);
            // A lit fuse sparks on top, blinking faster as it burns down.
            if (prop.FuseRemaining is { } fuse && (int)(fuse * 10) % 2 == 0)
                Box(new Aabb(prop.Bounds.Center.X - 1, prop.Bounds.Top - 3, 3, 3), Color.Yellow);
        }

        foreach (var ghoul in room.Ghouls)
        {
            // The wind-up is shown by a red tint, the strike by a lunge flash.
            var tint = ghoul.State switch
            {
                GhoulState.Windup => Color.Red,
                GhoulState.Strike => Color.OrangeRed,
                _ => Color.White,
            };
            // The tint is multiplied into the sprite or fallback colour, so White leaves it as
            // drawn.
            DrawEnemy(batch, pixel, sprites.Get("ghoul"), ghoul.Body, origin, new Color(90, 140, 90), tint);
        }

        foreach (var bandit in room.Bandits)
        {
            // Only the share of the man clear of his cover shows, rising from its bottom edge.
            var reveal = CoverPose.Reveal(bandit);
            var bounds = bandit.Bounds;
            // The shown box keeps the bandit's bottom edge: a 16-high bandit at reveal 0.25 gives
            // a box 4 high whose top is 12 below his own.
            var shown = bounds with { Y = bounds.Bottom - bounds.Height * reveal, Height = bounds.Height * reveal };
            // With less than a pixel showing he is not drawn, but the muzzle flash check below
            // still runs.
            if (shown.Height >= 1)
                DrawEnemy(batch, pixel, sprites.Get("bandit"), bandit.Body, origin, new Color(60, 60, 120), Color.White, shown, reveal);
            // The flash is placed from the full bounds' centre, not the revealed part.
            if (CoverPose.ShowsMuzzleFlash(bandit))
                Box(Aabb.FromCenter(GunPose.Muzzle(bounds.Center, bandit.Aim), 4, 4), Color.Yellow);
        }

        // A dead foreman is not drawn at all.
        if (room.Foreman is { IsDead: false } foreman)
        {
            // All three wind-ups share the red tint the ghoul's wind-up uses.
            var tint = foreman.State switch
            {
                ForemanState.ChargeWindup or ForemanState.LungeWindup or ForemanState.SlamWindup => Color.Red,
                ForemanState.Roar => Color.Orange,
                ForemanState.Stunned => Color.Gray,
                ForemanState.Asleep => new Color(150, 150, 170),
                _ => Color.White,
            };
            DrawEnemy(batch, pixel, sprites.Get("foreman"), foreman.Body, origin, new Color(110, 60, 40), tint);
            // The Z floats at the foreman's top-right corner, 6 pixels up plus a 2-pixel bob.
            if (foreman.State == ForemanState.Asleep)
                PixelFont.Draw(batch, pixel, "Z", foreman.Bounds.Position + origin + new Vector2(foreman.Bounds.Width, -6 - Flicker(room.Elapsed, 2)), Color.White);
        }

        // The player is null only for the room being scrolled away from.
        if (player is not null)
            DrawPlayer(batch, pixel, player, origin, sprites);

        // Shots are drawn over the player, and only those GunPose.HasClearedBarrel accepts.
        foreach (var bullet in room.PlayerBullets.Concat(room.EnemyBullets).Where(GunPose.HasClearedBarrel))
        {
            // Enemy ownership is checked first, so an enemy shot is OrangeRed whatever its
            // chamber.
            var color = bullet.Owner == BulletOwner.Enemy ? Color.OrangeRed
                : bullet.Chamber == ChamberType.Brimstone ? BrimstoneColor : Color.LightYellow;
            // The dot's point comes from GunPose.Lifted with the shot's elevation, so raised shots
            // are drawn off their ground position.
            Box(Aabb.FromCenter(GunPose.Lifted(bullet.Position, bullet.Elevation), 2, 2), color);
        }

        foreach (var impact in room.Impacts)
        {
            // At progress 0 the impact is a 2-pixel square at full colour, at 0.5 a 4-pixel one at
            // half strength, and at 1 a 6-pixel one fully faded.
            var size = 2 + 4 * impact.Progress;
            Box(Aabb.FromCenter(GunPose.Lifted(impact.Position, impact.Elevation), size, size),
                (impact.Kind == ImpactKind.Spark ? Color.Yellow : Color.Tan) * (1 - impact.Progress));
        }

        // The disc grows from 40% of Explosion.Radius to the full radius while fading out; its
        // centre is offset by hand because Disc takes a point, not a box.
        foreach (var explosion in room.Explosions)
            Disc(batch, pixel, explosion.Center + origin, Explosion.Radius * (0.4f + 0.6f * explosion.Progress), Color.Orange * (1 - explosion.Progress));

        // The ring's radius comes straight from the wave, and it fades as the wave progresses.
        foreach (var wave in room.Shockwaves)
            Ring(batch, pixel, wave.Center + origin, wave.Radius, Color.SandyBrown * (1 - wave.Progress));

        // Darkness goes last so it shades everything. The room being left uses its own lights
        // only, because it has no player.
        if (room.IsDark)
            DrawDarkness(batch, pixel, player is null ? room.RoomLights() : room.Lights(player), room, origin);
    }

    private static void DrawTiles(SpriteBatch batch, Texture2D pixel, Room room, Vector2 origin, SpriteLibrary sprites)
    {
        // The seed depends only on the level identifier, so each tile's flip and decal stay the
        // same from frame to frame.
        var seed = FloorVariation.RoomSeed(room.Level.Identifier);
        const int size = CollisionGrid.TileSize;
        for (var y = 0; y < room.Grid.Height; y++)
        {
            for (var x = 0; x < room.Grid.Width; x++)
            {
                // The origin is truncated to whole pixels before it is added to each tile's
                // offset.
                var place = new Rectangle((int)origin.X + x * size, (int)origin.Y + y * size, size, size);
                // Tiles wholly off the stage are skipped; one that overlaps an edge is still drawn
                // whole.
                if (place.Right <= 0 || place.Bottom <= 0 || place.Left >= Camera.ViewWidth || place.Top >= Camera.ViewHeight)
                    continue;

                var tile = room.Grid[x, y];
                // The continue skips floor, decal and fire for pits.
                if (tile == TileType.Pit)
                {
                    batch.Draw(pixel, place, PitColor);
                    continue;
                }

                // Floor goes under every non-pit tile, so wall, cover and cracked sprites with
                // gaps show floor through them.
                DrawSprite(batch, pixel, sprites.Get("floor"), place, new Color(150, 110, 70), FloorVariation.Flip(x, y, seed));
                switch (tile)
                {
                    case TileType.Solid:
                        DrawSprite(batch, pixel, sprites.Get("wall"), place, new Color(70, 50, 40));
                        break;
                    case TileType.LowCover:
                        // Cover is a band 12 pixels tall starting 4 pixels below the tile's top.
                        DrawSprite(batch, pixel, sprites.Get("cover"), place with { Y = place.Y + 4, Height = 12 }, new Color(100, 80, 50));
                        break;
                    case TileType.Cracked:
                        DrawSprite(batch, pixel, sprites.Get("cracked"), place, new Color(110, 90, 80));
                        // Two black strokes cross the cracked tile whether or not it has a sprite.
                        batch.Draw(pixel, new Rectangle(place.X + 3, place.Y + 7, 10, 1), Color.Black);
                        batch.Draw(pixel, new Rectangle(place.X + 7, place.Y + 3, 1, 10), Color.Black);
                        break;
                    default:
                        // Only tile types not listed above get a floor decal.
                        DrawDecal(batch, pixel, place, FloorVariation.Decal(x, y, seed));
                        break;
                }

                // A burning tile hides any oil under it; adding x + y offsets the flicker phase so
                // neighbouring tiles change colour out of step.
                if (room.Fire.IsBurning(x, y))
                    batch.Draw(pixel, place, (Flicker(room.Elapsed + x + y, 1) > 0 ? Color.Orange : FlameColor) * 0.8f);
                else if (room.Fire.IsOil(x, y))
                    batch.Draw(pixel, place, OilColor);
            }
        }
    }

    private static void DrawDecal(SpriteBatch batch, Texture2D pixel, Rectangle place, (FloorDecal Decal, SpriteEffects Flip) decal)
    {
        // A mirrored decal sits on the other side of its tile.
        var x = decal.Flip == SpriteEffects.FlipHorizontally ? place.Right - 7 : place.X + 3;
        // A decal value not listed draws nothing. The 3-pixel inset mirrors exactly: a rock
        // starting at place.Right - 7 and 4 wide ends 3 pixels from the right edge.
        switch (decal.Decal)
        {
            case FloorDecal.Pebbles:
                batch.Draw(pixel, new Rectangle(x, place.Y + 5, 1, 1), Color.DimGray);
                batch.Draw(pixel, new Rectangle(x + 3, place.Y + 9, 1, 1), Color.DimGray);
                break;
            case FloorDecal.Grass:
                batch.Draw(pixel, new Rectangle(x, place.Y + 8, 1, 3), Color.OliveDrab);
                batch.Draw(pixel, new Rectangle(x + 2, place.Y + 7, 1, 4), Color.OliveDrab);
                break;
            case FloorDecal.Rock:
                batch.Draw(pixel, new Rectangle(x, place.Y + 8, 4, 3), Color.Gray);
                break;
        }
    }

    private static void DrawEnemy(SpriteBatch batch, Texture2D pixel, Sprite? sprite, EnemyBody body, Vector2 origin,
        Color fallback, Color tint, Aabb? shown = null, float reveal = 1f)
    {
        // A shown box, passed only for bandits, replaces the body's bounds.
        var bounds = shown ?? body.Bounds;
        // A falling enemy shrinks into the pit.
        if (body.IsFalling)
            bounds = Aabb.FromCenter(bounds.Center, bounds.Width * (1 - body.FallProgress), bounds.Height * (1 - body.FallProgress));

        var place = Place(bounds, origin);
        // Without a sprite the fallback and the tint are multiplied, so a tint still shows on the
        // plain block.
        if (sprite is null)
            batch.Draw(pixel, place, Multiply(fallback, tint));
        else
        {
            // Only the revealed top share of the frame is drawn.
            var source = sprite.Frame(0);
            // Enemies use frame 0 only. A 16-row frame at reveal 0.25 gives a 4-row source
            // stretched into the shown box, and the Math.Max keeps at least one row.
            batch.Draw(sprite.Texture, place, source with { Height = Math.Max(1, (int)(source.Height * reveal)) }, tint);
        }

        // The flash covers the same rectangle as the body, shrunk if falling.
        if (body.HitFlashRemaining > 0)
            batch.Draw(pixel, place, Color.White * 0.8f);

        // One bar of bone armor for each plate still on.
        for (var plate = 0; plate < body.ArmorPlates; plate++)
            batch.Draw(pixel, new Rectangle(place.X + 1 + plate * 4, place.Y + place.Height / 2, 3, 2), ArmorColor);
    }

    private static void DrawPlayer(SpriteBatch batch, Texture2D pixel, Player player, Vector2 origin, SpriteLibrary sprites)
    {
        var bounds = player.Bounds;
        // The lasso is drawn before the body so the body covers its start.
        if (player.Lasso.IsOut)
            Line(batch, pixel, bounds.Center + origin, player.Lasso.Tip(bounds.Center) + origin, new Color(200, 170, 110));

        // Blinking while invulnerable: drawn on alternate tenths of a second.
        var blinkedOut = !player.IsDead && player.InvulnerableRemaining > 0 && (int)(player.InvulnerableRemaining * 10) % 2 == 1;
        // A dead player never blinks out, because the blink check excludes IsDead.
        if (!blinkedOut)
        {
            var (sprite, flip) = DirectionalSprites.Get(sprites, PlayerSprite, player.Facing);
            // Without a sprite the frame count is 1, so every frame choice below comes out 0.
            var frames = sprite?.FrameCount ?? 1;
            // A kick takes priority over aiming; any frame index is clamped to the strip by
            // Sprite.Frame.
            var frame = player.State switch
            {
                PlayerState.Kick => ActionAnimation.FrameIndex(player.StateTime / Player.KickDuration, frames),
                _ when GunPose.IsAiming(player.SinceFired) => GunPose.AimFrame(player.Facing, frames),
                _ => 0,
            };
            // Kneeling draws the body lower and shorter.
            var place = Place(player.IsKneeling ? bounds with { Y = bounds.Y + 4, Height = bounds.Height - 4 } : bounds, origin);
            // Death tints the sprite DarkRed, or darkens the fallback block the same way.
            DrawSprite(batch, pixel, sprite, place, new Color(210, 180, 120), flip, frame, player.IsDead ? Color.DarkRed : Color.White);
            // The gun shows which way the player faces.
            if (!player.IsDead)
                batch.Draw(pixel, Place(Aabb.FromCenter(GunPose.Muzzle(bounds.Center, player.Facing, StanceRules.Elevation(player.Stance)), 2, 2), origin), Color.Silver);
        }

        // Flame and pick hitboxes are drawn even while the body is blinked out.
        if (player.IsFlameActive)
            batch.Draw(pixel, Place(player.FlameHitbox, origin), FlameColor * 0.8f);
        if (player.IsPickActive)
            batch.Draw(pixel, Place(player.PickHitbox, origin), Color.LightSlateGray);
    }

    private static void DrawDarkness(SpriteBatch batch, Texture2D pixel, IEnumerable<LightSource> lights, Room room, Vector2 origin)
    {
        // Flicker is applied to the lights once, and the result is shared by every cell.
        var flickered = Darkness.Flicker(lights, room.Elapsed);
        const int cell = Darkness.CellSize;
        // Only the room's part of the stage is shaded; runs of one shade along a row are drawn as one strip.
        var left = Math.Max(0, (int)origin.X);
        // The shaded area is the room's rectangle clipped to the stage.
        var top = Math.Max(0, (int)origin.Y);
        var right = Math.Min(Camera.ViewWidth, (int)origin.X + room.Level.PixelWidth);
        var bottom = Math.Min(Camera.ViewHeight, (int)origin.Y + room.Level.PixelHeight);
        for (var y = top; y < bottom; y += cell)
        {
            var runStart = left;
            Shade? runShade = null;
            // The extra step at x == right yields a null shade, which closes the run in progress.
            for (var x = left; x <= right; x += cell)
            {
                // Each cell is tested at its centre in room coordinates, with cell indices counted
                // from the room's edge rather than the stage's.
                Shade? shade = x < right
                    ? Darkness.ShadeAt(new Vector2(x + cell / 2f, y + cell / 2f) - origin, flickered, (x - (int)origin.X) / cell, (y - (int)origin.Y) / cell)
                    : null;
                // A cell with the same shade lengthens the run without drawing.
                if (shade == runShade)
                    continue;
                // Lit runs draw nothing; Dim is half black and any other shade is 92% black. The
                // first change, from null, draws nothing.
                if (runShade is { } ended && ended != Shade.Lit)
                    batch.Draw(pixel, new Rectangle(runStart, y, x - runStart, cell), Color.Black * (ended == Shade.Dim ? 0.5f : 0.92f));
                runStart = x;
                runShade = shade;
            }
        }
    }

    /// <summary>Draws a sprite's frame into the rectangle, or a plain block of the fallback colour without one.</summary>
    internal static void DrawSprite(SpriteBatch batch, Texture2D pixel, Sprite? sprite, Rectangle place, Color fallback,
        SpriteEffects flip = SpriteEffects.None, int frame = 0, Color? tint = null)
    {
        // Both paths use White when no tint is given, so a plain call draws the sprite or fallback
        // unchanged.
        if (sprite is null)
            batch.Draw(pixel, place, Multiply(fallback, tint ?? Color.White));
        else
            batch.Draw(sprite.Texture, place, sprite.Frame(frame), tint ?? Color.White, 0f, Vector2.Zero, flip, 0f);
    }

    /// <summary>
    /// Moves a world box by the screen origin and turns it into a Rectangle for the batch.
    /// </summary>
    private static Rectangle Place(Aabb box, Vector2 origin) => box.Offset(origin.X, origin.Y).ToRectangle();

    /// <summary>
    /// Multiplies channel by channel: the ghoul's (90, 140, 90) times Red (255, 0, 0) gives (90, 0,
    /// 0) with full alpha.
    /// </summary>
    private static Color Multiply(Color a, Color b) => new(a.ToVector4() * b.ToVector4());

    /// <summary>A small bob of up to <paramref name="amplitude"/> pixels for flames and sleep.</summary>
    private static int Flicker(float time, int amplitude) => (int)MathF.Round(amplitude * MathF.Sin(time * 12f));

    /// <summary>
    /// The 1x1 pixel is rotated to the segment's angle and stretched along x to its length, giving
    /// a one-pixel-thick line starting at from.
    /// </summary>
    private static void Line(SpriteBatch batch, Texture2D pixel, Vector2 from, Vector2 to, Color color)
    {
        var delta = to - from;
        batch.Draw(pixel, from, null, color, MathF.Atan2(delta.Y, delta.X), Vector2.Zero, new Vector2(delta.Length(), 1f), SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Draws a filled circle as 2-pixel-tall strips every second row; at radius 10 the strip at dy
    /// = 6 has half-width 8, so it is 16 wide.
    /// </summary>
    private static void Disc(SpriteBatch batch, Texture2D pixel, Vector2 center, float radius, Color color)
    {
        for (var dy = -(int)radius; dy <= (int)radius; dy += 2)
        {
            var half = (int)MathF.Sqrt(radius * radius - dy * dy);
            batch.Draw(pixel, new Rectangle((int)center.X - half, (int)center.Y + dy, half * 2, 2), color);
        }
    }

    /// <summary>
    /// Draws an outline of 48 separate 2x2 dots, so larger rings show gaps: at radius 20 the dots
    /// are about 2.6 pixels apart.
    /// </summary>
    private static void Ring(SpriteBatch batch, Texture2D pixel, Vector2 center, float radius, Color color)
    {
        const int points = 48;
        for (var i = 0; i < points; i++)
        {
            var angle = MathHelper.TwoPi * i / points;
            batch.Draw(pixel, new Rectangle((int)(center.X + radius * MathF.Cos(angle)), (int)(center.Y + radius * MathF.Sin(angle)), 2, 2), color);
        }
    }
}
