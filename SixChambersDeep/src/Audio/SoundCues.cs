namespace SixChambersDeep.Audio;

/// <summary>
/// One audible moment — a sample the board names.
/// </summary>
public enum SoundCue
{
    /// <summary>
    /// Each name maps to an asset file through FileName, so renaming one renames the file it loads.
    /// </summary>
    Gunshot, BrimstoneShot, ReloadStart, RoundLoaded, ReloadDone, Ricochet,
    BulletThud, Kick, KickHit, PropThud, PropBreak, EnemyHit, EnemyDie, Fall,
    ArmorClink, ArmorBreak, GhoulWindup, BanditShot, ForemanCharge,
    ForemanCrash, ForemanRoar, ForemanSlam, PlayerHurt, PlayerDie, Explosion,
    FuseLit, Ignite, BrazierLight, LassoThrow, LassoCatch, LanternSwing, PickSwing,
    PickHit, RockBreak, SwitchClick, DoorOpen, Pickup, ToolCycle, GymClear,
    MenuMove, MenuSelect,
}

public static class SoundCues
{
    /// <summary>
    /// The file name for the cue — <c>LassoThrow</c> →
    /// <c>lasso_throw</c>, <c>GymClear</c> → <c>gym_clear</c> — which is a
    /// mechanical transformation of the enum's own name rather than a second
    /// table of asset names to keep in step.
    /// </summary>
    public static string FileName(this SoundCue cue) =>
        string.Concat(cue.ToString().Select((c, i) =>
            char.IsUpper(c) && i > 0 ? "_" + char.ToLowerInvariant(c)
                : char.ToLowerInvariant(c).ToString()));
}
