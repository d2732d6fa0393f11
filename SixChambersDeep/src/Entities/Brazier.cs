/*
 * Acts as a light source that counts as an active door trigger only while lit. Flame or a
 * Brimstone shot lights it, and Snuff puts it out. Its bounds are a fixed Size-by-Size box at the
 * given position.
 */
using Microsoft.Xna.Framework;
using SixChambersDeep.Combat;
using SixChambersDeep.Items;
using SixChambersDeep.Physics;

namespace SixChambersDeep.Entities;

public sealed class Brazier : IDoorTrigger, IShootable, ILassoTarget, IFlammable
{
    public const int Size = 12;
    public const float LightRadius = 56f;

    public Brazier(string iid, Vector2 position, string doorIid, bool lit = false)
    {
        Iid = iid;
        DoorIid = doorIid;
        Bounds = new Aabb(position.X, position.Y, Size, Size);
        IsLit = lit;
    }

    public string Iid { get; }
    public string DoorIid { get; }
    public Aabb Bounds { get; }
    public bool IsLit { get; private set; }
    public bool IsActive => IsLit;

    public void Light() => IsLit = true;
    public void Snuff() => IsLit = false;
    public void ReceiveFlame(Vector2 direction) => Light();
    public bool TryReceiveShot(ShotImpact impact)
    {
        // Every shot is absorbed, since the method always returns true whatever the chamber, but
        // only Brimstone lights it.
        if (impact.Chamber == ChamberType.Brimstone)
            Light();
        return true;
    }
}
