namespace SixChambersDeep.Entities;

/// <summary>A trigger tied to a door by the door's id.</summary>
public interface IDoorTrigger
{
    /// <summary>
    /// Matches the door's id string; a trigger with no door matching it opens nothing.
    /// </summary>
    string DoorIid { get; }

    bool IsActive { get; }
}
