/*
 * Builds a playable room from level data and advances it one frame at a time. The constructor
 * turns each level entity into a prop, enemy, trigger, door, pickup, sign or oil patch. It works
 * on a cloned collision grid, and the room closes doors, opens them and breaks rock on that grid.
 * Update moves the player first, then resolves the player's tools against the room, then moves
 * props and enemies, bullets, fire, blasts and shockwaves, and opens doors last. It then reports
 * the frame's sounds and drops whatever has finished. Sounds and Collected are refilled every
 * frame, so they hold only the current frame's events.
 */
namespace SixChambersDeep.Gym;

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SixChambersDeep.Audio;
using SixChambersDeep.Combat;
using SixChambersDeep.Entities;
using SixChambersDeep.Input;
using SixChambersDeep.Items;
using SixChambersDeep.Levels;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

/// <summary>
/// A playable room assembled from level data: the grid, its props and enemies,
/// the bullets in flight, and the fire left burning in it.
/// </summary>
public sealed class Room
{
    /// <summary>
    /// Entity identifiers matched against the level data; an entity whose identifier matches none
    /// of these is skipped when the room is built.
    /// </summary>
    public const string PlayerSpawnEntity = "PlayerSpawn";
    public const string KickablePropEntity = "KickableProp";
    public const string GhoulEntity = "EnemyGhoul";
    public const string BanditEntity = "EnemyBandit";
    public const string SwitchEntity = "ShootSwitch";
    public const string DoorEntity = "Door";
    public const string ToolPickupEntity = "ToolPickup";
    public const string LassoPostEntity = "LassoPost";
    public const string BrazierEntity = "Brazier";
    public const string OilEntity = "OilSlick";
    public const string ForemanEntity = "EnemyForeman";
    public const string SignEntity = "Sign";

    /// <summary>
    /// Field names read from entities. Switch, brazier and Foreman all read their door reference
    /// from the same field name.
    /// </summary>
    public const string PropTypeField = "PropType";
    public const string SwitchDoorField = "Door";
    public const string ToolField = "Tool";
    public const string ArmoredField = "Armored";
    public const string BrazierDoorField = "Door";
    public const string BrazierLitField = "Lit";
    public const string ForemanDoorField = "Door";
    public const string SignTextField = "Text";

    /// <summary>How often fire burns what stands in it; seconds.</summary>
    public const float FireTickSeconds = 0.5f;

    /// <summary>
    /// Radius of a muzzle flash, and how long after a shot the flash stays lit, for the player and
    /// for bandits alike.
    /// </summary>
    const float MuzzleLightRadius = 40f;
    const float MuzzleLightSeconds = 0.08f;
    const float FireLightRadius = 24f;
    const float FuseLightRadius = 16f;
    const float PickupLightRadius = 20f;
    /// <summary>
    /// Pixels added around a brazier's bounds when checking whether nearby fire lights it.
    /// </summary>
    const float BrazierCatchReach = 4f;
    const float PropImpactKnockback = 160f;
    const float PropImpactStun = 0.4f;
    /// <summary>
    /// How far, in pixels, back along an incoming bullet's path IsBehindCover looks for low cover.
    /// </summary>
    const float CoverReach = 20f;

    /// <summary>
    /// Seconds left before fire may burn each enemy again. A missing entry reads as zero, so an
    /// enemy newly standing in fire burns at once.
    /// </summary>
    readonly Dictionary<IEnemy, float> _fireTicks = [];
    /// <summary>
    /// Compares room state before and after each Update to add sounds, taking the bullet counts
    /// recorded at the start of the frame.
    /// </summary>
    readonly SoundWatch _soundWatch = new();

    public Room(LevelData level, ToolKit? owned = null)
    {
        Level = level;
        // The room edits only this clone, so level.Collision keeps its original tiles.
        Grid = level.Collision.Clone();
        Fire = new FireField(Grid.Width, Grid.Height);

        foreach (var entity in level.Entities)
        {
            switch (entity.Identifier)
            {
                case PlayerSpawnEntity:
                    PlayerSpawn = CenteredOrigin(entity.Bounds, Player.HitboxSize);
                    break;

                case KickablePropEntity:
                    // A missing or unrecognised prop type falls back to a barrel.
                    var kind = Enum.TryParse<PropType>(entity.GetString(PropTypeField), out var parsed) ? parsed : PropType.Barrel;
                    Props.Add(new KickableProp(kind, CenteredOrigin(entity.Bounds, KickableProp.Size)));
                    break;

                case GhoulEntity:
                    Ghouls.Add(new Ghoul(CenteredOrigin(entity.Bounds, Ghoul.Size), entity.GetBool(ArmoredField)));
                    break;

                case BanditEntity:
                    Bandits.Add(new Bandit(CenteredOrigin(entity.Bounds, Bandit.Size)));
                    break;

                case SwitchEntity:
                    Switches.Add(new ShootSwitch(entity.Iid, CenteredOrigin(entity.Bounds, ShootSwitch.Size), entity.GetEntityRef(SwitchDoorField)?.EntityIid));
                    break;

                case DoorEntity:
                    Doors.Add(new Door(entity.Iid, ToTileArea(entity.Bounds)));
                    break;

                case ToolPickupEntity:
                    // A pickup is placed only when its tool name parses and the player does not
                    // already own that tool. With no toolkit given, every parsed pickup is placed.
                    if (ParseTool(entity) is { } tool && owned?.Has(tool) != true)
                    {
                        Pickups.Add(new ToolPickup(tool, CenteredOrigin(entity.Bounds, ToolPickup.Size)));
                    }
                    break;

                case LassoPostEntity:
                    Posts.Add(new LassoPost(CenteredOrigin(entity.Bounds, LassoPost.Size)));
                    break;

                case BrazierEntity:
                    Braziers.Add(new Brazier(entity.Iid, CenteredOrigin(entity.Bounds, Brazier.Size), entity.GetEntityRef(BrazierDoorField)?.EntityIid, entity.GetBool(BrazierLitField)));
                    break;

                case SignEntity:
                    Signs.Add(new Sign(CenteredOrigin(entity.Bounds, Sign.Size), entity.GetString(SignTextField) ?? ""));
                    break;

                case ForemanEntity:
                    // The room holds a single Foreman; if the level has more than one, the last
                    // one read replaces the earlier ones.
                    Foreman = new Foreman(entity.Iid, CenteredOrigin(entity.Bounds, Foreman.Size), entity.GetEntityRef(ForemanDoorField)?.EntityIid);
                    break;

                case OilEntity:
                    // Oil covers every tile the entity's bounds touch, because ToTileArea rounds
                    // outward.
                    var area = ToTileArea(entity.Bounds);
                    for (var y = area.Top; y < area.Bottom; y++)
                    {
                        for (var x = area.Left; x < area.Right; x++)
                        {
                            Fire.AddOil(x, y);
                        }
                    }
                    break;
            }
        }

        // Doors close only after all entities are read, and each marks its tiles on the grid.
        foreach (var door in Doors)
        {
            door.Close(Grid);
        }
    }

    public LevelData Level { get; }
    public CollisionGrid Grid { get; }
    public FireField Fire { get; }

    /// <summary>Whether the room is dark: it is a dark room, or its Foreman has put the lights out.</summary>
    public bool IsDark => Level.IsDark || IsDarkened;

    /// <summary>Whether the Foreman's roar has put the lights out.</summary>
    public bool IsDarkened { get; private set; }

    public float Elapsed { get; private set; }

    public Vector2? PlayerSpawn { get; }
    public List<KickableProp> Props { get; } = [];
    public List<Ghoul> Ghouls { get; } = [];
    public List<Bandit> Bandits { get; } = [];
    public List<ShootSwitch> Switches { get; } = [];
    public List<Door> Doors { get; } = [];
    public List<ToolPickup> Pickups { get; } = [];
    public List<LassoPost> Posts { get; } = [];
    public List<Brazier> Braziers { get; } = [];
    public Foreman? Foreman { get; }
    public List<Sign> Signs { get; } = [];
    public List<Bullet> PlayerBullets { get; } = [];
    public List<Bullet> EnemyBullets { get; } = [];
    public List<Explosion> Explosions { get; } = [];
    public List<ImpactEffect> Impacts { get; } = [];
    public List<Shockwave> Shockwaves { get; } = [];
    public List<SoundEvent> Sounds { get; } = [];
    public List<ToolType> Collected { get; } = [];

    /// <summary>
    /// A dead Foreman is left out here, while dead ghouls and bandits stay in the sequence until
    /// RemoveFinished drops them at the end of a frame.
    /// </summary>
    public IEnumerable<IEnemy> Enemies => Ghouls.Cast<IEnemy>().Concat(Bandits).Concat(Foreman is { IsDead: false } foreman ? [foreman] : []);

    /// <summary>Everything that can open a door: the switches, the braziers and the Foreman.</summary>
    public IEnumerable<IDoorTrigger> DoorTriggers => Switches.Cast<IDoorTrigger>().Concat(Braziers).Concat(Foreman is not null ? [Foreman] : []);

    /// <summary>The tools a level holds in its pickups.</summary>
    public static IEnumerable<ToolType> ToolsIn(LevelData level)
    {
        // Pickups whose tool name fails to parse yield null and are dropped by OfType.
        return level.Entities.Where(entity => entity.Identifier == ToolPickupEntity).Select(ParseTool).OfType<ToolType>();
    }

    static ToolType? ParseTool(EntityData entity)
    {
        return Enum.TryParse<ToolType>(entity.GetString(ToolField), out var tool) ? tool : null;
    }

    /// <summary>The sign within talking distance of the player; none while dead.</summary>
    public Sign? SignInReach(Player player)
    {
        return !player.IsDead ? Signs.FirstOrDefault(sign => sign.InReach(player.Bounds)) : null;
    }

    /// <summary>Every light in the room: the player's lantern, flame and muzzle flash, then the room's own.</summary>
    public IEnumerable<LightSource> Lights(Player player)
    {
        if (!player.IsDead)
        {
            // The lantern tool widens the player's light; without it the player still gives off
            // the smaller bare radius.
            yield return new LightSource(player.Bounds.Center, player.Tools.Has(ToolType.Lantern) ? Lantern.LightRadius : Lantern.BareLightRadius);

            if (player.IsFlameActive)
            {
                yield return new LightSource(player.FlameHitbox.Center, Lantern.FlameLightRadius);
            }

            if (player.SinceFired < MuzzleLightSeconds)
            {
                yield return new LightSource(player.Bounds.Center, MuzzleLightRadius);
            }
        }

        foreach (var light in RoomLights())
        {
            yield return light;
        }
    }

    /// <summary>Every light the room itself casts — braziers, burning ground, fuses, blasts, muzzle flashes, pickups.</summary>
    public IEnumerable<LightSource> RoomLights()
    {
        foreach (var brazier in Braziers.Where(brazier => brazier.IsLit))
        {
            yield return new LightSource(brazier.Bounds.Center, Brazier.LightRadius);
        }

        foreach (var tile in Fire.BurningTiles)
        {
            yield return new LightSource(FireField.TileCenter(tile.X, tile.Y), FireLightRadius);
        }

        foreach (var prop in Props.Where(prop => prop.FuseRemaining.HasValue && !prop.IsDestroyed))
        {
            yield return new LightSource(prop.Bounds.Center, FuseLightRadius);
        }

        foreach (var explosion in Explosions)
        {
            // A blast's light shrinks as it plays out: at progress 0.25 the radius is 80 × 0.75 =
            // 60, reaching 0 when the blast is done.
            yield return new LightSource(explosion.Center, 80 * (1 - explosion.Progress));
        }

        foreach (var bandit in Bandits.Where(bandit => bandit.SinceFired < MuzzleLightSeconds))
        {
            yield return new LightSource(bandit.Bounds.Center, MuzzleLightRadius);
        }

        foreach (var pickup in Pickups)
        {
            yield return new LightSource(pickup.Bounds.Center, PickupLightRadius);
        }
    }

    /// <summary>
    /// Runs one frame. The order matters: the player's tools act on positions from before the
    /// enemies move, and doors are checked only after bullets, fire and blasts have had their
    /// chance to activate triggers.
    /// </summary>
    public void Update(Player player, in InputSnapshot input, float dt)
    {
        Elapsed += dt;
        Sounds.Clear();
        Collected.Clear();
        _soundWatch.Before(this, player);

        // The bullet counts are taken before anything fires, so the sound watch can tell new shots
        // from old ones.
        var playerShotsBefore = PlayerBullets.Count;
        var enemyShotsBefore = EnemyBullets.Count;

        // The static obstacles are gathered once per frame and reused for ghouls and bandits.
        var solids = new List<Aabb>();
        solids.AddRange(Props.Select(prop => prop.Bounds));
        solids.AddRange(Switches.Select(sw => sw.Bounds));
        solids.AddRange(Posts.Select(post => post.Bounds));
        solids.AddRange(Braziers.Select(brazier => brazier.Bounds));
        solids.AddRange(Signs.Select(sign => sign.Bounds));

        // Only targetable enemies block the player.
        var enemyBodies = Enemies.Where(enemy => enemy.Body.IsTargetable).Select(enemy => enemy.Bounds).ToList();

        player.Update(in input, dt, Grid, [.. solids, .. enemyBodies], PlayerBullets);

        var kickables = new List<IKickable>(Props);
        kickables.AddRange(Enemies);
        if (player.ResolveKick(kickables))
        {
            Hear(SoundCue.KickHit, player.KickHitbox.Center);
        }

        var pickTargets = new List<IPickTarget>(Props);
        pickTargets.AddRange(Enemies);
        var struck = player.ResolvePick(pickTargets);

        if (player.IsPickActive)
        {
            // While the pick is swinging it also breaks cracked rock inside its hitbox, and a hit
            // on rock counts as a strike just as a hit on a target does.
            struck |= AddRubble(Grid.BreakCracked(player.PickHitbox));
        }

        if (struck)
        {
            Hear(SoundCue.PickHit, player.PickHitbox.Center);
        }

        var burnables = new List<IFlammable>(Braziers);
        burnables.AddRange(Props);
        burnables.AddRange(Enemies);
        player.ResolveFlame(burnables);

        if (player.IsFlameActive)
        {
            // The flame also sets the ground alight, so oil in its reach starts burning.
            Fire.Ignite(player.FlameHitbox);
        }

        var snares = new List<ILassoTarget>();
        snares.AddRange(Posts);
        snares.AddRange(Props);
        snares.AddRange(Enemies);
        snares.AddRange(Switches);
        snares.AddRange(Braziers);
        player.ResolveLasso(snares);

        CollectPickups(player);
        UpdateProps(player, dt);

        foreach (var ghoul in Ghouls)
        {
            var ghoulSolids = new List<Aabb>(solids);
            // Each ghoul is blocked by the other targetable enemies but not by itself. Its target
            // list adds the living player on top of those obstacles.
            ghoulSolids.AddRange(Enemies.Where(other => other != ghoul && other.Body.IsTargetable).Select(other => other.Bounds));
            var ghoulTargets = new List<Aabb>(ghoulSolids);

            if (!player.IsDead)
            {
                ghoulTargets.Add(player.Bounds);
            }

            ghoul.Update(dt, Grid, player, ghoulTargets);
        }

        // Bandits treat the living player as a solid body.
        var banditSolids = player.IsDead ? solids : [.. solids, player.Bounds];

        foreach (var bandit in Bandits)
        {
            bandit.Update(dt, Grid, player, banditSolids, EnemyBullets);
        }

        UpdateForeman(player, dt);

        UpdateBullets(player, dt);
        UpdateFire(player, dt);
        ResolveExplosions(player);
        UpdateShockwaves(player, dt);

        foreach (var explosion in Explosions)
        {
            explosion.Update(dt);
        }

        foreach (var impact in Impacts)
        {
            impact.Update(dt);
        }

        UpdateDoors();

        // Runs before RemoveFinished, so things that died or ended this frame are still present
        // for the sound watch.
        _soundWatch.After(this, player, playerShotsBefore, enemyShotsBefore, Sounds);
        RemoveFinished();
    }

    void Hear(SoundCue cue, Vector2 position)
    {
        Sounds.Add(new SoundEvent(cue, position));
    }

    void UpdateForeman(Player player, float dt)
    {
        // Nothing happens for a room without a Foreman or once it is dead.
        if (Foreman is not { } foreman || foreman.IsDead)
        {
            return;
        }

        // Props are left out of these solids and passed to the Foreman separately.
        var solids = new List<Aabb>();
        solids.AddRange(Switches.Select(sw => sw.Bounds));
        solids.AddRange(Posts.Select(post => post.Bounds));
        solids.AddRange(Braziers.Select(brazier => brazier.Bounds));
        solids.AddRange(Signs.Select(sign => sign.Bounds));
        solids.AddRange(Enemies.Where(other => other != foreman && other.Body.IsTargetable).Select(other => other.Bounds));

        // The Foreman counts as lit only by the room's own lights; the player's lantern, flame and
        // muzzle flash are not checked.
        var lit = RoomLights().Any(light => light.Touches(foreman.Bounds));
        foreman.Update(dt, Grid, player, solids, Props, lit);

        // A roar snuffs every brazier and darkens the room. Nothing shown here clears IsDarkened
        // again.
        if (foreman.TryConsumeRoar())
        {
            foreach (var brazier in Braziers)
            {
                brazier.Snuff();
            }

            IsDarkened = true;
        }

        if (foreman.TryConsumeCrash(out var rock))
        {
            AddRubble(Grid.BreakCracked(rock));
            Impacts.Add(new ImpactEffect(rock.Center, ImpactKind.Dust, 0));
        }

        if (foreman.TryConsumeSlam())
        {
            // The slam's shockwave starts 4 pixels above the Foreman's feet.
            var center = new Vector2(foreman.Bounds.Center.X, foreman.Bounds.Bottom - 4);
            Shockwaves.Add(new Shockwave(center));
            Hear(SoundCue.ForemanSlam, center);
        }
    }

    void UpdateShockwaves(Player player, float dt)
    {
        foreach (var wave in Shockwaves)
        {
            wave.Update(dt);

            // A player in the Swing state is passed over by shockwaves, just as fire in UpdateFire
            // skips a swinging player.
            if (!player.IsDead && player.State != PlayerState.Swing && wave.Catches(player.Bounds, Grid))
            {
                player.TakeDamage(Shockwave.Damage);
                wave.MarkHit();
            }
        }
    }

    void CollectPickups(Player player)
    {
        foreach (var pickup in Pickups)
        {
            if (!player.IsDead && player.Bounds.Intersects(pickup.Bounds))
            {
                player.Tools.Add(pickup.Tool);
                pickup.Collect();
                Collected.Add(pickup.Tool);
                Hear(SoundCue.Pickup, pickup.Bounds.Center);
                Impacts.Add(new ImpactEffect(pickup.Bounds.Center, ImpactKind.Spark, 0));
            }
        }

        // Collected pickups are removed after the loop, so the list is not changed while it is
        // being enumerated.
        Pickups.RemoveAll(pickup => pickup.IsCollected);
    }

    void UpdateProps(Player player, float dt)
    {
        foreach (var prop in Props)
        {
            if (prop.IsDestroyed)
            {
                continue;
            }

            var solids = new List<Aabb>();
            solids.AddRange(Props.Where(other => other != prop && !other.IsDestroyed).Select(other => other.Bounds));
            solids.AddRange(Posts.Select(post => post.Bounds));
            solids.AddRange(Signs.Select(sign => sign.Bounds));

            // A prop being pulled treats the living player as a wall, so it stops against the
            // player instead of passing through.
            if (prop.IsBeingPulled && !player.IsDead)
            {
                solids.Add(player.Bounds);
            }

            prop.Update(dt, Grid, solids);

            // A flying prop hits the first enemy it meets.
            if (prop.IsProjectile)
            {
                foreach (var enemy in Enemies)
                {
                    if (enemy.Body.IsTargetable && prop.Bounds.Intersects(enemy.Bounds))
                    {
                        var direction = Vector2.Normalize(prop.Velocity);
                        enemy.TakeImpact(KickableProp.ImpactDamage, new KickImpact(direction * PropImpactKnockback, PropImpactStun));
                        prop.Impact();
                        break;
                    }
                }
            }

            // ... and a switch one slung across the room trips.
            if (prop.IsProjectile)
            {
                foreach (var sw in Switches)
                {
                    if (prop.Bounds.Intersects(sw.Bounds))
                    {
                        sw.Activate();
                        prop.Impact();
                        break;
                    }
                }
            }
        }
    }

    void UpdateBullets(Player player, float dt)
    {
        foreach (var bullet in PlayerBullets)
        {
            bullet.Update(dt, Grid);

            // The || chain stops at the first hit, so a player bullet is tested against switches,
            // then braziers, then props, then enemies, and strikes at most one of them per frame.
            _ = TryHitAny(bullet, Switches)
                || TryHitAny(bullet, Braziers)
                || TryHitAny(bullet, Props)
                || TryHitAny(bullet, Enemies);

            AddImpacts(bullet);

            // A brimstone bullet sets fire to a one-pixel area where it stopped, once End is no
            // longer its default value.
            if (bullet.Chamber == ChamberType.Brimstone && bullet.End != default)
            {
                Fire.Ignite(Aabb.FromCenter(bullet.Position, 1, 1));
            }
        }

        foreach (var bullet in EnemyBullets)
        {
            bullet.Update(dt, Grid);

            // A kneeling player with low cover behind them, looking back toward the shooter,
            // blocks an enemy bullet that reaches them.
            if (player.IsKneeling && bullet.Bounds.Intersects(player.Bounds) && IsBehindCover(player, bullet))
            {
                bullet.Block();
            }

            // Enemy bullets can hit the player, braziers and props, but never other enemies.
            _ = bullet.TryHit(player) || TryHitAny(bullet, Braziers) || TryHitAny(bullet, Props);

            AddImpacts(bullet);
        }
    }

    void UpdateFire(Player player, float dt)
    {
        Fire.Update(dt);

        foreach (var brazier in Braziers)
        {
            // An unlit brazier catches when any burning tile lies within 4 pixels of its bounds.
            if (!brazier.IsLit && Fire.AnyBurning(brazier.Bounds.Inflate(BrazierCatchReach)))
            {
                brazier.Light();
            }
        }

        foreach (var prop in Props)
        {
            // Props get flame every frame their center sits on a burning tile, with no tick delay.
            if (!prop.IsDestroyed && Fire.IsBurningAt(prop.Bounds.Center))
            {
                prop.ReceiveFlame(Vector2.Zero);
            }
        }

        foreach (var enemy in Enemies)
        {
            // Example with dt 0.1: the first burn sets the tick to 0.5, and the next frames take
            // it to 0.4, 0.3, 0.2, 0.1 and 0. On that fifth frame the enemy burns again if it is
            // still in the fire.
            var remaining = _fireTicks.GetValueOrDefault(enemy) - dt;

            if (remaining <= 0 && enemy.Body.IsTargetable && Fire.IsBurningAt(enemy.Bounds.Center))
            {
                enemy.ReceiveFlame(Vector2.Zero);
                remaining = FireTickSeconds;
            }

            _fireTicks[enemy] = remaining;
        }

        // The player takes 1 damage on every frame spent standing in fire. There is no tick here,
        // so the damage rate depends on the frame rate.
        if (player.State != PlayerState.Swing && Fire.IsBurningAt(player.Bounds.Center))
        {
            player.TakeDamage(1);
        }
    }

    /// <summary>Raises dust and a sound where rock tiles broke; whether any did.</summary>
    bool AddRubble(List<Point> broken)
    {
        foreach (var tile in broken)
        {
            Impacts.Add(new ImpactEffect(FireField.TileCenter(tile.X, tile.Y), ImpactKind.Dust, 0));
        }

        if (broken.Count > 0)
        {
            // A single sound plays for the whole batch, placed at the first broken tile.
            Hear(SoundCue.RockBreak, FireField.TileCenter(broken[0].X, broken[0].Y));
        }

        return broken.Count > 0;
    }

    bool IsBehindCover(Player player, Bullet bullet)
    {
        // The check walks backwards from the player's center along the bullet's path, toward where
        // it came from.
        var reverse = -Vector2.Normalize(bullet.Velocity);

        // This samples every 2 pixels from 0 to 20 inclusive, 11 points in all; any low-cover tile
        // among them counts.
        for (var step = 0f; step <= CoverReach; step += 2)
        {
            if (Grid.TileAtPixel(player.Bounds.Center + reverse * step) == TileType.LowCover)
            {
                return true;
            }
        }

        return false;
    }

    void AddImpacts(Bullet bullet)
    {
        foreach (var point in bullet.RicochetsThisUpdate)
        {
            Impacts.Add(new ImpactEffect(point, ImpactKind.Spark, bullet.Elevation));
        }

        // Only wall and target endings leave a mark. Any other ending, or none, adds nothing here.
        switch (bullet.End)
        {
            case BulletEnd.Wall:
                Impacts.Add(new ImpactEffect(bullet.Position, ImpactKind.Dust, bullet.Elevation));
                break;

            case BulletEnd.Target:
                Impacts.Add(new ImpactEffect(bullet.Position, ImpactKind.Spark, bullet.Elevation));
                break;
        }
    }

    /// <summary>
    /// Stops at the first target the bullet hits, so one bullet strikes at most one target from the
    /// sequence.
    /// </summary>
    static bool TryHitAny<T>(Bullet bullet, IEnumerable<T> targets) where T : IShootable
    {
        foreach (var target in targets)
        {
            if (bullet.TryHit(target))
            {
                return true;
            }
        }

        return false;
    }

    void ResolveExplosions(Player player)
    {
        bool any;

        // A blast can set off another barrel in reach; chained barrels go up together.
        do
        {
            any = false;

            foreach (var prop in Props)
            {
                if (prop.TryConsumeExplosion())
                {
                    any = true;
                    Explode(prop.Bounds.Center, player);
                }
            }
        }
        while (any);
    }

    void Explode(Vector2 center, Player player)
    {
        Explosions.Add(new Explosion(center));
        Hear(SoundCue.Explosion, center);
        Fire.Ignite(center, Explosion.Radius);
        AddRubble(Grid.BreakCracked(center, Explosion.Radius));

        foreach (var brazier in Braziers.Where(brazier => Explosion.Reaches(center, brazier.Bounds)))
        {
            brazier.Light();
        }

        foreach (var enemy in Enemies)
        {
            if (enemy.Body.IsTargetable && Explosion.Reaches(center, enemy.Bounds))
            {
                // Armor is broken before the damage lands, so an armored enemy caught in a blast
                // takes the full blast damage.
                enemy.Body.BreakArmor();
                enemy.TakeImpact(Explosion.EnemyDamage, new KickImpact(AwayFrom(center, enemy.Bounds) * Explosion.KnockbackSpeed, Explosion.StunSeconds));
            }
        }

        // The player is checked for blast reach without regard to being dead or swinging.
        if (Explosion.Reaches(center, player.Bounds))
        {
            player.TakeDamage(Explosion.PlayerDamage);
        }

        foreach (var prop in Props)
        {
            if (!prop.IsDestroyed && Explosion.Reaches(center, prop.Bounds))
            {
                prop.Impact();
            }
        }
    }

    void UpdateDoors()
    {
        // Doors already open are not rechecked, so an open door stays open even if a trigger later
        // goes inactive.
        foreach (var door in Doors.Where(door => !door.IsOpen))
        {
            var triggers = DoorTriggers.Where(trigger => trigger.DoorIid == door.Iid).ToList();

            // A door needs at least one trigger tied to it, and all of them active. A door that no
            // trigger references never opens.
            if (triggers.Count > 0 && triggers.All(trigger => trigger.IsActive))
            {
                door.Open(Grid);
                Hear(SoundCue.DoorOpen, door.Bounds.Center);
            }
        }
    }

    void RemoveFinished()
    {
        // A destroyed prop whose explosion has not yet been consumed is kept, so its blast can
        // still go off.
        Props.RemoveAll(prop => prop.IsDestroyed && !prop.ExplosionPending);
        Ghouls.RemoveAll(ghoul => ghoul.IsDead);
        Bandits.RemoveAll(bandit => bandit.IsDead);
        PlayerBullets.RemoveAll(bullet => !bullet.IsAlive);
        EnemyBullets.RemoveAll(bullet => !bullet.IsAlive);
        Explosions.RemoveAll(explosion => explosion.IsFinished);
        Impacts.RemoveAll(impact => impact.IsFinished);
        Shockwaves.RemoveAll(wave => wave.IsFinished);
    }

    static Vector2 AwayFrom(Vector2 center, Aabb target)
    {
        var offset = target.Center - center;

        // When the blast sits exactly on the target's center, the push goes along +Y instead of
        // normalizing a zero vector.
        return offset == Vector2.Zero ? Vector2.UnitY : Vector2.Normalize(offset);
    }

    /// <summary>
    /// Returns the top-left corner that centers a square of the given size on the area. Example: an
    /// area centered at (50, 30) and size 12 give (44, 24).
    /// </summary>
    static Vector2 CenteredOrigin(Aabb area, int size)
    {
        return new Vector2(area.Center.X - size / 2f, area.Center.Y - size / 2f);
    }

    /// <summary>
    /// Converts pixel bounds to tile coordinates, flooring the near edges and ceiling the far ones,
    /// so any partly covered tile is included. Example: bounds running from half a tile to two and
    /// a half tiles give left 0, right 3 and width 3.
    /// </summary>
    static Rectangle ToTileArea(Aabb bounds)
    {
        var left = (int)MathF.Floor(bounds.Left / CollisionGrid.TileSize);
        var top = (int)MathF.Floor(bounds.Top / CollisionGrid.TileSize);
        var right = (int)MathF.Ceiling(bounds.Right / CollisionGrid.TileSize);
        var bottom = (int)MathF.Ceiling(bounds.Bottom / CollisionGrid.TileSize);

        return new Rectangle(left, top, right - left, bottom - top);
    }
}
