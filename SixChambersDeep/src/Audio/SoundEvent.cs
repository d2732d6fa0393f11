using Microsoft.Xna.Framework;

namespace SixChambersDeep.Audio;

/// <summary>
/// A cue the tick asks for, pinned to where it happened: the position
/// sets the pan.
/// </summary>
public readonly record struct SoundEvent(SoundCue Cue, Vector2 Position);
