/*
 * Builds a square substitution tiling: four typed, rotated tiles covering (-1,-1) to (1,1) are
 * each split into four half-size children per step, so n steps give 4·4ⁿ tiles. Child types and
 * rotations come from a per-type 2x2 template turned by the parent's rotation, and child corners
 * come from the parent's edge midpoints and center. All tiles live in one linked list rewritten in
 * place during a step. CreateModel then emits two triangles per tile, turning the corners by
 * quarter turns and picking a texture quarter by type.
 */
using System;
using System.Collections.Generic;
using GraphicsUtilities.MathUtils;
using InductiveRotation.PatternRenderers.RenderingHelpers;
using SlimDX;

namespace InductiveRotation.PatternRenderers.Substitution
{
    class SubstitutionFactory
    {
        /// <summary>
        /// Each tile's corners run top-left, top-right, bottom-right, bottom-left as set in
        /// Initialize, and Substitute keeps that order for children.
        /// </summary>
        LinkedList<Tile> substitutionTiles = new LinkedList<Tile>();
        /// <summary>
        /// Per-type texture coordinates for the six emitted vertices: A spans [-0.5,0]×[-0.5,0], D
        /// [0,0.5]×[-0.5,0], B [-0.5,0]×[0,0.5] and C [0,0.5]×[0,0.5], so each type draws one
        /// quarter of the texture area.
        /// </summary>
        Dictionary<TileType, Vector2[]> tileTextureCoordDict = new Dictionary<TileType, Vector2[]>();

        /// <summary>
        /// Extra quarter turns added to a tile's Rotation when CreateModel turns its corners.
        /// </summary>
        Dictionary<TileType, int> rotationAdditionDict = new Dictionary<TileType, int>();

        public SubstitutionFactory()
        {
            tileTextureCoordDict.Add(TileType.A, new Vector2[] { new Vector2(-0.5f, -0.5f), new Vector2(0f, 0f), new Vector2(-0.5f, 0), new Vector2(0f, -0.5f), new Vector2(0f, 0f), new Vector2(-0.5f, -0.5f) });
            tileTextureCoordDict.Add(TileType.D, new Vector2[] { new Vector2(0f, -0.5f), new Vector2(0.5f, 0), new Vector2(0f, 0), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0), new Vector2(0f, -0.5f) });
            tileTextureCoordDict.Add(TileType.B, new Vector2[] { new Vector2(-0.5f, 0f), new Vector2(0f, 0.5f), new Vector2(-0.5f, 0.5f), new Vector2(0f, 0), new Vector2(0f, 0.5f), new Vector2(-0.5f, 0) });
            tileTextureCoordDict.Add(TileType.C, new Vector2[] { new Vector2(0, 0), new Vector2(0.5f, 0.5f), new Vector2(0, 0.5f), new Vector2(0.5f, 0), new Vector2(0.5f, 0.5f), new Vector2(0, 0) });

            rotationAdditionDict.Add(TileType.A, 2);
            rotationAdditionDict.Add(TileType.B, 3);
            rotationAdditionDict.Add(TileType.C, 0);
            rotationAdditionDict.Add(TileType.D, 1);
            Initialize();
        }

        void Initialize()
        {
            // Clearing lets every PerformSubstitutionSteps call restart from this seed instead of
            // subdividing the previous result.
            substitutionTiles.Clear();
            Tile b = new Tile() { TileType = TileType.B, Rotation = 3, Vertices = new Vector2[] { new Vector2(-1, 1), new Vector2(0, 1), new Vector2(0, 0), new Vector2(-1, 0) } };
            Tile a = new Tile() { TileType = TileType.A, Rotation = 2, Vertices = new Vector2[] { new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0) } };
            Tile c = new Tile() { TileType = TileType.B, Rotation = 2, Vertices = new Vector2[] { new Vector2(-1, 0), new Vector2(0, 0), new Vector2(0, -1), new Vector2(-1, -1) } };
            Tile d = new Tile() { TileType = TileType.B, Rotation = 1, Vertices = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, -1), new Vector2(0, -1) } };

            // Adding to the front in reverse leaves the list as b, a, c, d.
            substitutionTiles.AddFirst(d);
            substitutionTiles.AddFirst(c);
            substitutionTiles.AddFirst(a);
            substitutionTiles.AddFirst(b);
        }

        /// <summary>
        /// A count of 0 or less leaves the four seed tiles; 3 steps give 256 tiles.
        /// </summary>
        public void PerformSubstitutionSteps(int count)
        {
            Initialize();
            //Initial substitution
            for (int i = 0; i < count; i++)
            {
                PerformSubstitutionStep();
            }
        }

        void PerformSubstitutionStep()
        {
            LinkedListNode<Tile> currentNode = substitutionTiles.First;
            LinkedListNode<Tile> nextNode = null;
            while (currentNode != null)
            {
                // The next node is taken before Substitute removes the current one; children are
                // inserted between the two, so they are not substituted again in this step.
                nextNode = currentNode.Next;
                Substitute(currentNode);
                currentNode = nextNode;
            }
        }

        void Substitute(LinkedListNode<Tile> tNode)
        {
            Tile currentTile = tNode.Value;
            Tile[,] newTiles = new Tile[2, 2];

            // Children in a 2x2 grid, row index first; the C and D templates are identical.
            if (currentTile.TileType == TileType.A)
            {
                newTiles[0, 0] = new Tile() { TileType = TileType.D, Rotation = 1 };
                newTiles[0, 1] = new Tile() { TileType = TileType.A, Rotation = 0 };
                newTiles[1, 0] = new Tile() { TileType = TileType.B, Rotation = 0 };
                newTiles[1, 1] = new Tile() { TileType = TileType.C, Rotation = 1 };
            }
            else if (currentTile.TileType == TileType.B)
            {
                newTiles[0, 0] = new Tile() { TileType = TileType.C, Rotation = 3 };
                newTiles[0, 1] = new Tile() { TileType = TileType.A, Rotation = 0 };
                newTiles[1, 0] = new Tile() { TileType = TileType.B, Rotation = 0 };
                newTiles[1, 1] = new Tile() { TileType = TileType.D, Rotation = 3 };
            }
            else if (currentTile.TileType == TileType.C)
            {
                newTiles[0, 0] = new Tile() { TileType = TileType.D, Rotation = 1 };
                newTiles[0, 1] = new Tile() { TileType = TileType.A, Rotation = 0 };
                newTiles[1, 0] = new Tile() { TileType = TileType.B, Rotation = 0 };
                newTiles[1, 1] = new Tile() { TileType = TileType.D, Rotation = 3 };
            }
            else if (currentTile.TileType == TileType.D)
            {
                newTiles[0, 0] = new Tile() { TileType = TileType.D, Rotation = 1 };
                newTiles[0, 1] = new Tile() { TileType = TileType.A, Rotation = 0 };
                newTiles[1, 0] = new Tile() { TileType = TileType.B, Rotation = 0 };
                newTiles[1, 1] = new Tile() { TileType = TileType.D, Rotation = 3 };
            }

            // The parent's rotation stays in 0..3 because RotateTile wraps it; each turn also adds
            // one to every child's rotation.
            for (int i = 0; i < currentTile.Rotation; i++)
            {
                RotateTile(newTiles);
            }

            Vector2 upperPivot = ((currentTile.Vertices[0] + currentTile.Vertices[1]) / 2);
            Vector2 leftPivot = ((currentTile.Vertices[0] + currentTile.Vertices[3]) / 2);
            Vector2 rightPivot = ((currentTile.Vertices[1] + currentTile.Vertices[2]) / 2);
            Vector2 lowerPivot = ((currentTile.Vertices[3] + currentTile.Vertices[2]) / 2);

            // Equals upperPivot + leftPivot - Vertices[0], the parent's center for a
            // parallelogram: for tile a, (0.5,1)+(0,0.5)-(0,1) = (0.5,0.5).
            Vector2 middlePivot = currentTile.Vertices[0] + (upperPivot - currentTile.Vertices[0]) + (leftPivot - currentTile.Vertices[0]);

            // Each child keeps one parent corner and the same corner order: [0,0] at Vertices[0],
            // [0,1] at Vertices[1], [1,1] at Vertices[2], [1,0] at Vertices[3].
            newTiles[0, 0].Vertices = new Vector2[] { currentTile.Vertices[0], upperPivot, middlePivot, leftPivot };
            newTiles[0, 1].Vertices = new Vector2[] { upperPivot, currentTile.Vertices[1], rightPivot, middlePivot };
            newTiles[1, 0].Vertices = new Vector2[] { leftPivot, middlePivot, lowerPivot, currentTile.Vertices[3] };
            newTiles[1, 1].Vertices = new Vector2[] { middlePivot, rightPivot, currentTile.Vertices[2], lowerPivot };

            // Each AddAfter places its child right after tNode, so the final order is [1,1],
            // [1,0], [0,1], [0,0]; tNode is removed last because it is the insertion anchor.
            substitutionTiles.AddAfter(tNode, newTiles[0, 0]);
            substitutionTiles.AddAfter(tNode, newTiles[0, 1]);
            substitutionTiles.AddAfter(tNode, newTiles[1, 0]);
            substitutionTiles.AddAfter(tNode, newTiles[1, 1]);
            substitutionTiles.Remove(tNode);
        }

        /// <summary>
        /// Moves entries one place around the grid, [0,0] to [0,1], [0,1] to [1,1], [1,1] to [1,0],
        /// [1,0] to [0,0], and adds one quarter turn, wrapping at 4, to each tile's Rotation.
        /// </summary>
        void RotateTile(Tile[,] tiles)
        {
            Tile topLeft = tiles[1, 0];
            tiles[1, 0] = tiles[1, 1];
            tiles[1, 1] = tiles[0, 1];
            tiles[0, 1] = tiles[0, 0];
            tiles[0, 0] = topLeft;

            tiles[0, 0].Rotation = (tiles[0, 0].Rotation + 1) % 4;
            tiles[0, 1].Rotation = (tiles[0, 1].Rotation + 1) % 4;
            tiles[1, 0].Rotation = (tiles[1, 0].Rotation + 1) % 4;
            tiles[1, 1].Rotation = (tiles[1, 1].Rotation + 1) % 4;
        }

        public LinkedListPatternModel CreateModel()
        {
            LinkedListPatternModel model = new LinkedListPatternModel();

            float rotation = -(float)Math.PI / 2;

            foreach (Tile t in substitutionTiles)
            {
                Vector2[] vertices = t.Vertices;
                // Two triangles per tile, (V0, V2, V3) and (V1, V2, V0), sharing the diagonal from
                // V0 to V2; texture coordinates are indexed in this same order.
                List<Vector2> newVertices = new List<Vector2>()
                {
                    vertices[0],
                    vertices[2],
                    vertices[3],
                    vertices[1],
                    vertices[2],
                    vertices[0]
                };

                // Average of the four corners, the point the vertices are turned around.
                Vector2 center = vertices[0] + vertices[1] + vertices[2] + vertices[3];
                center /= 4;
                int rotAdd = rotationAdditionDict[t.TileType];
                for (int i = 0; i < newVertices.Count; i++)
                {
                    // Turns by ((Rotation + rotAdd) mod 4) steps of -π/2: seed tile a (A, rotation
                    // 2, add 2) gets 0 steps, tile b (B, rotation 3, add 3) gets 2.
                    newVertices[i] = MathHelper.RotateAroundPoint(newVertices[i], center, ((t.Rotation + rotAdd) % 4) * rotation);
                }

                Vector2[] textureCoords = tileTextureCoordDict[t.TileType];

                // Prepending in reverse keeps each tile's six entries in order while later tiles
                // land before earlier ones; both lists are filled alike so vertex i matches
                // texture coordinate i.
                for (int i = newVertices.Count - 1; i >= 0; i--)
                {
                    model.Vertices.AddFirst(newVertices[i]);
                }
                for (int i = newVertices.Count - 1; i >= 0; i--)
                {
                    model.TextureCoordinates.AddFirst(textureCoords[i]);
                }
            }

            return model;
        }
    }
}
