/*
 * Five tile kinds; Empty is zero, so default tiles are empty.
 */
using SixChambersDeep.Physics;

namespace SixChambersDeep.World;

public enum TileType { Empty, Solid, Pit, LowCover, Cracked }
