namespace SixChambersDeep.Combat;

/// <summary>
/// The weapon. Two actions: fire and reload.
///
/// <c>firePressed</c> is the rising edge of the fire input, <c>fireHeld</c> whether
/// it is still down. Reloading seats one round at a time; firing mid-reload cancels
/// the reload and keeps the rounds already seated.
/// </summary>
public sealed class Revolver
{
    public const float FireInterval = 0.2f;
    public const float RoundLoadTime = 0.25f;

    private float _cooldown;

    public Cylinder Cylinder { get; } = new();
    public bool IsReloading { get; private set; }
    public float RoundLoadElapsed { get; private set; }

    public ChamberSlot? Update(bool firePressed, bool fireHeld, bool reloadPressed, float dt)
    {
        _cooldown = MathF.Max(0f, _cooldown - dt);

        if (IsReloading)
        {
            // Firing may interrupt a reload only with a round seated; on an empty cylinder the
            // press is ignored and the reload continues.
            if (firePressed && !Cylinder.IsEmpty)
            {
                CancelReload();
            }
            else
            {
                AdvanceReload(dt);
                return null;
            }
        }
        else if (reloadPressed && !Cylinder.IsFull)
        {
            StartReload();
            return null;
        }

        if (!fireHeld && !firePressed)
        {
            return null;
        }

        if (Cylinder.IsEmpty)
        {
            // Pulling the trigger on an empty cylinder starts a reload automatically.
            StartReload();
            return null;
        }

        if (_cooldown > 0f)
        {
            return null;
        }

        // Holding fire repeats every FireInterval; the cooldown ticks down even while reloading.
        _cooldown = FireInterval;
        return Cylinder.Fire();
    }

    /// <summary>Stops reloading, keeping the rounds seated so far.</summary>
    public void CancelReload()
    {
        IsReloading = false;
        RoundLoadElapsed = 0f;
    }

    private void StartReload()
    {
        Cylinder.BeginReload();
        IsReloading = true;
        RoundLoadElapsed = 0f;
    }

    private void AdvanceReload(float dt)
    {
        RoundLoadElapsed += dt;

        // A loop so a long frame can seat several rounds: dt 0.6 seats two and carries 0.1 over.
        while (RoundLoadElapsed >= RoundLoadTime)
        {
            RoundLoadElapsed -= RoundLoadTime;
            // The reload ends by itself once the cylinder is full, so the loop never tries to load
            // past six.
            Cylinder.LoadRound();

            if (Cylinder.IsFull)
            {
                CancelReload();
                return;
            }
        }
    }
}
