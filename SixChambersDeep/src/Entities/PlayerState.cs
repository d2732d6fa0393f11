/*
 * Declares nine player states; values count up from Idle at zero.
 */
namespace SixChambersDeep.Entities;

public enum PlayerState { Idle, Walk, Kick, Kneel, StandUp, Lasso, Swing, LanternSwing, PickSwing }
