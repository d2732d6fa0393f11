/*
 * A fixed 12x12 switch that carries its own id and the id of its linked door; IsActive latches
 * true when it is shot or activated and nothing here clears it.
 */
using Microsoft.Xna.Framework;
using SixChambersDeep.Combat;
using SixChambersDeep.Items;
using SixChambersDeep.Physics;

namespace SixChambersDeep.Entities;

/// <summary>Switch that any landed shot activates, opening its linked door.</summary>
public sealed class ShootSwitch : IShootable, ILassoTarget, IDoorTrigger
{
    public const int Size = 12;

    public ShootSwitch(string iid, Vector2 position, string doorIid)
    {
        Iid = iid;
        DoorIid = doorIid;
        Bounds = new Aabb(position.X, position.Y, Size, Size);
    }

    public string Iid { get; }

    public string DoorIid { get; }

    public Aabb Bounds { get; }

    public bool IsActive { get; private set; }

    public void Activate()
    {
        IsActive = true;
    }

    public bool TryReceiveShot(ShotImpact impact)
    {
        // Every shot is accepted and reported as landed, even on a switch that is already active.
        Activate();
        return true;
    }
}
