namespace SixChambersDeep.Combat;

/// <summary>
/// One slot in the cylinder, etched with the kind of round it fires.
/// </summary>
public readonly record struct ChamberSlot(ChamberType Etching);
