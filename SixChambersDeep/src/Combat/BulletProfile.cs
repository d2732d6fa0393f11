/*
 * Maps each chamber type to a fixed damage, ricochet count, damage gained per ricochet and two
 * effect flags, which Bullet reads when it is constructed.
 */
namespace SixChambersDeep.Combat;

/// <summary>
/// The blueprint a chamber hands the Bullet it fires.
/// </summary>
public readonly record struct BulletProfile(
    int Damage,
    int Ricochets,
    int DamagePerRicochet,
    bool Incendiary,
    bool PiercesSpectral)
{
    public const int BaseRicochets = 1;

    /// <summary>
    /// DeadMansRicochet gets one extra bounce and +1 damage per bounce, so after two bounces its
    /// round hits for 3. Unlisted chamber values throw.
    /// </summary>
    public static BulletProfile For(ChamberType chamber) => chamber switch
    {
        ChamberType.Standard => new(Damage: 1, Ricochets: BaseRicochets, DamagePerRicochet: 0, Incendiary: false, PiercesSpectral: false),
        ChamberType.Brimstone => new(Damage: 2, Ricochets: BaseRicochets, DamagePerRicochet: 0, Incendiary: true, PiercesSpectral: false),
        ChamberType.SilverInlaid => new(Damage: 1, Ricochets: BaseRicochets, DamagePerRicochet: 0, Incendiary: false, PiercesSpectral: true),
        ChamberType.DeadMansRicochet => new(Damage: 1, Ricochets: BaseRicochets + 1, DamagePerRicochet: 1, Incendiary: false, PiercesSpectral: false),
        _ => throw new ArgumentOutOfRangeException(nameof(chamber), chamber, null),
    };
}
