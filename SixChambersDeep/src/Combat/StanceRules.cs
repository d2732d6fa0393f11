namespace SixChambersDeep.Combat;

/// <summary>
/// Shot modifiers for the steadied and kneeling stances, and the height each
/// stance fires from.
/// </summary>
public static class StanceRules
{
    /// <summary>
    /// Seconds the player must hold still before a shot counts as steadied.
    /// </summary>
    public const float SteadyDelay = 0.3f;
    public const float SteadySpeedMultiplier = 1.35f;
    public const int SteadyExtraRicochets = 1;
    public const int KneelDamageBonus = 1;

    public const float StandingGunHeight = 10f;
    public const float KneelingGunHeight = 6f;

    public static float Elevation(ShotStance stance) =>
        stance == ShotStance.Kneeling ? KneelingGunHeight : StandingGunHeight;
}
