/*
 * Builds a rotation tiling by repetition: each iteration asks the pivot factory for a pivot and
 * adds Mode-1 rotated copies of every existing tile around it, so the tile count multiplies by
 * Mode. Tile centers and rotation indices are kept in two parallel lists. CreateModel turns them
 * into six-vertex quads in a LinkedListPatternModel, adds only tiles not yet emitted, and rebuilds
 * everything after PivotFactory or Mode changes. CreateModel must run once before
 * CreateIterations, since the tile lists are first allocated there.
 */
using System.Collections.Generic;
using GraphicsUtilities.MathUtils;
using InductiveRotation.PatternRenderers.RenderingHelpers;
using InductiveRotation.PivotFactories;
using SlimDX;

namespace InductiveRotation.PatternRenderers.Iterative
{
    public class IterativeIRPatternFactory
    {
        public IPivotFactory PivotFactory
        {
            get { return pivotFactory; }
            set
            {
                pivotFactory = value;
                // A new pivot source invalidates the tiles, and the next CreateModel regenerates
                // them at the current iteration count; the constructor's assignment here is what
                // makes the first CreateModel allocate the lists.
                needUpdate = true;
            }
        }

        public Vector2 Center { get; set; }
        /// <summary>
        /// Gets the number of iterations that have already been calculated.
        /// </summary>
        public int ComputedIterations { get { return computedIterations; } }

        /// <summary>
        /// Texture coordinates for one tile's two triangles, in the same vertex order as each
        /// six-entry block of coordinateTable; every tile reuses them unchanged.
        /// </summary>
        Vector2[] textureCoords = new Vector2[]
            {
                new Vector2(-0.5f, -0.5f),
                new Vector2(0.5f, 0.5f),
                new Vector2(-0.5f, 0.5f),
                new Vector2(0.5f, -0.5f),
                new Vector2(0.5f, 0.5f),
                new Vector2(-0.5f, -0.5f)
            };

        IPivotFactory pivotFactory;
        /// <summary>
        /// Starts at 1 because the single seed tile counts as the first iteration.
        /// </summary>
        int computedIterations = 1;

        /// <summary>
        /// Rotation index per tile, parallel to tileCoordinates; values stay in 0..mode-1.
        /// </summary>
        List<int> tileRotations = new List<int>();
        int mode = 4;

        bool needUpdate;

        LinkedListPatternModel model = new LinkedListPatternModel();
        Vector2[] coordinateTable;
        List<Vector2> tileCoordinates;

        /// <summary>
        /// Initializes a new instance of the <see cref="IterativeIRPatternFactory"/> class.
        /// </summary>
        public IterativeIRPatternFactory()
        {
            this.Center = new Vector2(1, 1);
            this.PivotFactory = new ExponentialPivotFactory();
        }

        void InitializeVariables()
        {
            this.computedIterations = 1;
            this.tileCoordinates = new List<Vector2>();
            this.tileRotations = new List<int>();
            this.tileCoordinates.Add(Center); //Initial pivot
            this.tileRotations.Add(0);
            // Rebuilt so the offsets match the current Mode; CreateModel reads it at index
            // rotation*6+j.
            this.coordinateTable = TileCoordinateGenerator.PrecomputeRotationCoordinates(Mode);
        }

        /// <summary>
        /// Gets or sets the mode. Determines how many tiles should be aligned around a pivot.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        public int Mode
        {
            get { return mode; }
            set
            {
                this.mode = value;
                this.needUpdate = true;
            }
        }

        /// <summary>
        /// Creates the specified number of iterations of the IR-Pattern.
        /// </summary>
        /// <param name="iterations">The number of Iterations that should be created.</param>
        public void CreateIterations(int iterations)
        {
            // Runs only the missing iterations: with 2 computed and a request for 4, two run; a
            // request at or below the computed count does nothing.
            int numIterations = iterations - this.computedIterations;
            for (int i = 0; i < numIterations; i++)
            {
                this.CreateIteration();
            }
        }

        /// <summary>
        /// Creates one iteration of the IR-Patter.
        /// </summary>
        void CreateIteration()
        {
            // Pivots are shifted by Center-(1,1); with the exponential factory, Center (3,1) and
            // iteration 1, the pivot is (2,1)+(3,1)-(1,1) = (4,1).
            Vector2 pivot = this.pivotFactory.FindPivot(computedIterations) + Center - new Vector2(1, 1);
            List<Vector2> newCoordinates = new List<Vector2>();
            List<int> newRotations = new List<int>();
            float rotation = (float)(System.Math.PI * 2 / Mode);
            float rotOffset = rotation;
            // Copies j = 1..mode-1 turn the existing tiles by -j*2π/mode; new tiles go to separate
            // lists so only tiles from before this iteration are rotated. With mode 4, one tile
            // becomes 4, then 16.
            for (int j = 1; j < mode; j++)
            {
                for (int i = 0; i < this.tileCoordinates.Count; i++)
                {
                    newCoordinates.Add(MathHelper.RotateAroundPoint(tileCoordinates[i], pivot, -rotOffset));
                    // Index 3 in copy 2 of mode 4 becomes (3+2)%4 = 1.
                    newRotations.Add((tileRotations[i] + j) % mode);
                }

                rotOffset += rotation;
            }

            this.tileCoordinates.AddRange(newCoordinates);
            this.tileRotations.AddRange(newRotations);
            this.computedIterations++;
        }

        int modelmax;

        /// <summary>
        /// Creates a linked list pattern model containing all of the current tiles (all of the curren iteration).
        /// </summary>
        /// <returns></returns>
        public LinkedListPatternModel CreateModel()
        {
            if (needUpdate)
            {
                // Regenerates from the seed to the same iteration count and starts an empty model
                // so stale quads are dropped.
                int iterations = computedIterations;
                this.InitializeVariables();
                this.CreateIterations(iterations);
                model = new LinkedListPatternModel();
                modelmax = 0;
                needUpdate = false;
            }
            // modelmax counts tiles already in the model, so repeated calls only extend the same
            // model object.
            for (int i = modelmax; i < tileCoordinates.Count; i++)
            {
                List<Vector2> vertices = new List<Vector2>();

                for (int j = 0; j < 6; j++)
                {
                    // Rotation 2 reads table entries 12..17.
                    vertices.Add(tileCoordinates[i] + coordinateTable[tileRotations[i] * 6 + j]);
                }

                // Prepending in reverse keeps each tile's six vertices in order while placing
                // newer tiles ahead of older ones; texture coordinates are prepended the same way
                // so both lists stay aligned.
                for (int k = vertices.Count - 1; k >= 0; k--)
                {
                    model.Vertices.AddFirst(vertices[k]);
                }

                for (int k = vertices.Count - 1; k >= 0; k--)
                {
                    model.TextureCoordinates.AddFirst(textureCoords[k]);
                }
            }
            
            modelmax = tileCoordinates.Count;
            return model;
        }
    }
}
