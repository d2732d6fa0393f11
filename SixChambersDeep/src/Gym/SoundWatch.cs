using Microsoft.Xna.Framework;
using SixChambersDeep.Audio;
using SixChambersDeep.Combat;
using SixChambersDeep.Entities;
using SixChambersDeep.Items;
using SixChambersDeep.World;

namespace SixChambersDeep.Gym;

/// <summary>
/// Finds the cues an update cycle deserves, by diffing the state the cycle left against the state it
/// entered with, so the simulation itself never has to know about sound.
///
/// A cue only fires on a real transition: a reload starting, a round going into the cylinder, an action
/// entered, a hit taken, a trigger that has just come on.
/// </summary>
internal sealed class SoundWatch
{
    private readonly record struct EnemySnapshot(
        int Health,
        int TimesHit,
        int Plates,
        bool Falling,
        GhoulState? Ghoul,
        ForemanState? Foreman);

    private readonly record struct PropSnapshot(bool Destroyed, bool Projectile, bool FuseLit);

    // What each enemy and prop looked like when the last cycle ended, keyed by reference.
    private readonly Dictionary<IEnemy, EnemySnapshot> _enemies = [];
    private readonly Dictionary<KickableProp, PropSnapshot> _props = [];

    // What was active when the last cycle ended, so a trigger that has held its edge since then cannot
    // fire over and over. Kept as references.
    private readonly HashSet<object> _active = [];

    private PlayerState _playerState;
    private int _health;
    private bool _reloading;
    private int _rounds;
    private ToolType? _equipped;
    private bool _hooked;
    private bool _burning;

    /// <summary>
    /// Takes the snapshot that <see cref="After"/> compares against, at the start of the cycle.
    /// </summary>
    public void Before(Room room, Player player)
    {
        _playerState = player.State;
        _health = player.Health;
        _reloading = player.Revolver.IsReloading;
        _rounds = player.Revolver.Cylinder.RoundsLoaded;
        _equipped = player.Tools.Equipped;
        _hooked = player.Lasso.Hooked is not null;
        _burning = room.Fire.BurningTiles.Any();

        _enemies.Clear();
        foreach (IEnemy enemy in room.Enemies)
        {
            EnemyBody body = enemy.Body;
            _enemies[enemy] = new EnemySnapshot(
                body.Health, body.TimesHit, body.ArmorPlates, body.IsFalling,
                (enemy as Ghoul)?.State, (enemy as Foreman)?.State);
        }

        _props.Clear();
        foreach (KickableProp prop in room.Props)
            _props[prop] = new PropSnapshot(prop.IsDestroyed, prop.IsProjectile, prop.FuseRemaining is not null);

        _active.Clear();
        _active.UnionWith(room.Switches.Where(sw => sw.IsActive));
        _active.UnionWith(room.Braziers.Where(brazier => brazier.IsLit));
    }

    public void After(
        Room room, Player player, int playerBulletsBefore, int enemyBulletsBefore, ICollection<SoundEvent> sounds)
    {
        Vector2 at = player.Bounds.Center;

        foreach (var bullet in room.PlayerBullets.Skip(playerBulletsBefore))
            sounds.Add(new SoundEvent(bullet.Chamber == ChamberType.Brimstone
                ? SoundCue.BrimstoneShot : SoundCue.Gunshot, at));

        foreach (var bullet in room.EnemyBullets.Skip(enemyBulletsBefore))
            sounds.Add(new SoundEvent(SoundCue.BanditShot, bullet.Position));

        Revolver gun = player.Revolver;

        if (gun.IsReloading && !_reloading)
            sounds.Add(new SoundEvent(SoundCue.ReloadStart, at));

        if (gun.Cylinder.RoundsLoaded > _rounds)
            sounds.Add(new SoundEvent(gun.Cylinder.IsFull ? SoundCue.ReloadDone : SoundCue.RoundLoaded, at));

        if (player.State != _playerState)
        {
            SoundCue? cue = player.State switch
            {
                PlayerState.Kick => SoundCue.Kick,
                PlayerState.Lasso => SoundCue.LassoThrow,
                PlayerState.LanternSwing => SoundCue.LanternSwing,
                PlayerState.PickSwing => SoundCue.PickSwing,
                _ => null
            };

            if (cue is { } entered) sounds.Add(new SoundEvent(entered, at));
        }

        if (player.Tools.Equipped != _equipped && _equipped is not null)
            sounds.Add(new SoundEvent(SoundCue.ToolCycle, at));

        if (player.Lasso.Hooked is { } hooked && !_hooked)
            sounds.Add(new SoundEvent(SoundCue.LassoCatch, hooked.Bounds.Center));

        if (player.Health < _health)
            sounds.Add(new SoundEvent(player.IsDead ? SoundCue.PlayerDie : SoundCue.PlayerHurt, at));

        foreach ((IEnemy enemy, EnemySnapshot before) in _enemies)
        {
            EnemyBody body = enemy.Body;
            Vector2 place = enemy.Bounds.Center;

            if (body.IsFalling && !before.Falling)
                sounds.Add(new SoundEvent(SoundCue.Fall, place));
            else if (body.Health < before.Health)
                sounds.Add(new SoundEvent(body.IsDead ? SoundCue.EnemyDie : SoundCue.EnemyHit, place));
            else if (body.TimesHit > before.TimesHit && body.IsArmored)
                sounds.Add(new SoundEvent(SoundCue.ArmorClink, place));

            if (body.ArmorPlates < before.Plates)
                sounds.Add(new SoundEvent(SoundCue.ArmorBreak, place));

            if (enemy is Ghoul { State: GhoulState.Windup } && before.Ghoul != GhoulState.Windup)
                sounds.Add(new SoundEvent(SoundCue.GhoulWindup, place));

            if (enemy is Foreman foreman && foreman.State != before.Foreman)
            {
                SoundCue? cue = foreman.State switch
                {
                    ForemanState.ChargeWindup => SoundCue.ForemanCharge,
                    ForemanState.Stunned => SoundCue.ForemanCrash,
                    ForemanState.Roar => SoundCue.ForemanRoar,
                    ForemanState.LungeWindup => SoundCue.GhoulWindup,
                    _ => null
                };

                if (cue is { } winding) sounds.Add(new SoundEvent(winding, place));
            }
        }

        foreach ((KickableProp prop, PropSnapshot before) in _props)
        {
            Vector2 place = prop.Bounds.Center;

            if (prop.FuseRemaining is not null && !before.FuseLit)
                sounds.Add(new SoundEvent(SoundCue.FuseLit, place));

            if (prop.IsDestroyed && !before.Destroyed)
            {
                // Over a pit the prop falls rather than smashing.
                if (room.Grid.TileAtPixel(place) == TileType.Pit)
                    sounds.Add(new SoundEvent(SoundCue.Fall, place));
                else if (prop.Type != PropType.ExplosiveBarrel)
                    sounds.Add(new SoundEvent(SoundCue.PropBreak, place));
            }
            else if (before.Projectile && !prop.IsDestroyed && prop.Velocity == Vector2.Zero)
            {
                // A kicked prop that has come to rest.
                sounds.Add(new SoundEvent(SoundCue.PropThud, place));
            }
        }

        // Triggers that have come on since the last cycle.
        foreach (ShootSwitch sw in room.Switches.Where(sw => sw.IsActive && !_active.Contains(sw)))
            sounds.Add(new SoundEvent(SoundCue.SwitchClick, sw.Bounds.Center));

        foreach (Brazier brazier in room.Braziers.Where(brazier => brazier.IsLit && !_active.Contains(brazier)))
            sounds.Add(new SoundEvent(SoundCue.BrazierLight, brazier.Bounds.Center));

        if (!_burning && room.Fire.BurningTiles.Select(tile => (Point?)tile).FirstOrDefault() is { } tile)
            sounds.Add(new SoundEvent(SoundCue.Ignite, FireField.TileCenter(tile.X, tile.Y)));

        // One ricochet cue per bounce this update, and a thud for a bullet that ended in a wall.
        foreach (Bullet bullet in room.PlayerBullets.Concat(room.EnemyBullets))
        {
            foreach (Vector2 site in bullet.RicochetsThisUpdate)
                sounds.Add(new SoundEvent(SoundCue.Ricochet, site));

            if (bullet.End == BulletEnd.Wall)
                sounds.Add(new SoundEvent(SoundCue.BulletThud, bullet.Position));
        }
    }
}
