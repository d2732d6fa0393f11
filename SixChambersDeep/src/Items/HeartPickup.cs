using SixChambersDeep.Physics;

namespace SixChambersDeep.Items;

/// <summary>
/// A heart on the ground: the small one a bounce leaves behind fades after <see cref="Lifetime"/>, blinking at the end;
/// the container's one stays until something touches it.
/// </summary>
public sealed class HeartPickup
{
    public const int Size = 10;

    /// <summary>How long a bounce's heart lives, seconds.</summary>
    public const float Lifetime = 8f;

    /// <summary>How long before a bounce's heart goes it blinks, seconds.</summary>
    public const float BlinkTime = 2f;

    private HeartPickup(Vector2 center, string? iid)
    {
        Iid = iid;
        // Centered on the spot: with Size 10, a center of (50, 40) gives a box from (45, 35) to
        // (55, 45).
        Bounds = new Aabb(center.X - Size / 2f, center.Y - Size / 2f, Size, Size);
        // A container's heart gets a Lifetime too, but Update never spends it and IsBlinking and
        // IsGone ignore it.
        Remaining = Lifetime;
    }

    /// <summary>A bounce's heart, centered on the given spot.</summary>
    public static HeartPickup Small(Vector2 center) => new(center, null);

    /// <summary>A container's heart, on the ground until something takes it.</summary>
    public static HeartPickup Container(Vector2 center, string iid) => new(center, iid);

    /// <summary>The container behind this heart, if any. A bounce's heart has none.</summary>
    public string? Iid { get; }

    public bool IsContainer => Iid is not null;

    public Aabb Bounds { get; }

    /// <summary>Seconds of life left, for a bounce's heart. It blinks through the last <see cref="BlinkTime"/> and then it is gone.</summary>
    public float Remaining { get; private set; }

    /// <summary>Whether a bounce's heart is inside its blink window.</summary>
    public bool IsBlinking => !IsContainer && Remaining < BlinkTime;

    public bool IsCollected { get; private set; }

    /// <summary>Whether the world should stop carrying this one. A bounce's heart with its time spent goes like one collected.</summary>
    public bool IsGone => IsCollected || !IsContainer && Remaining <= 0f;

    /// <summary>Spends one tick of a bounce's life. A container's heart never runs out.</summary>
    public void Update(float dt)
    {
        // Remaining is not clamped and may go below zero; IsGone tests <= 0, so an overshoot still
        // counts as spent.
        if (!IsContainer)
            Remaining -= dt;
    }

    public void Collect()
    {
        // Collecting marks a bounce's heart gone whatever time it has left; a second call changes
        // nothing.
        IsCollected = true;
    }
}
