/*
 * Holds the title and pause menu choices and the four flow states.
 */
using Microsoft.Xna.Framework;
using SixChambersDeep.Combat;
using SixChambersDeep.Entities;
using SixChambersDeep.Gym;

namespace SixChambersDeep.Flow;

public enum TitleChoice { Start, Quit }

public enum FlowState { Title, Playing, Paused, Ending }

public enum PauseChoice { Resume, RestartRoom, QuitToTitle }
