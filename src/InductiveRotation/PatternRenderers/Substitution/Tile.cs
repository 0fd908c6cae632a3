/*
 * Holds one substitution tile: type, quarter-turn count, and four corners.
 */
using SlimDX;

namespace InductiveRotation.PatternRenderers.Substitution
{
    internal class Tile
    {
        public int Rotation { get; set; }
        public TileType TileType { get; set; }
        public Vector2[] Vertices { get; set; }
    }
}
