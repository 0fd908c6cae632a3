/*
 * Checks the pivot factories and the two pattern factories by their geometry: where pivots fall,
 * how many six-vertex tiles a model holds and where tile centres land. Centre averages a tile's
 * four distinct corners, and every comparison allows for float rounding at four decimal places.
 */
using System;
using System.Linq;
using InductiveRotation.PatternRenderers.Iterative;
using InductiveRotation.PatternRenderers.Substitution;
using InductiveRotation.PivotFactories;
using SlimDX;
using Xunit;

namespace InductiveRotation.Tests
{
    public class PatternRuleTests
    {
        private static void AssertClose(Vector2 expected, Vector2 actual)
        {
            Assert.Equal(expected.X, actual.X, 4);
            Assert.Equal(expected.Y, actual.Y, 4);
        }

        /// <summary>The centre of the tile whose six vertices start at index first.</summary>
        private static Vector2 Centre(Vector2[] vertices, int first)
        {
            // The six vertices of a tile are two triangles over four corners: 0, 1, 2 and 3 are distinct.
            Vector2 sum = vertices[first] + vertices[first + 1] + vertices[first + 2] + vertices[first + 3];
            return sum / 4;
        }

        [Fact]
        public void PivotFactoriesPlacePivotsExponentiallyOrOnTheHexagonalGrid()
        {
            IPivotFactory exponential = new ExponentialPivotFactory();
            // The exponential factory doubles x with each index: index 5 gives 2^5 = 32, while y
            // stays at 1.
            Assert.Equal(new Vector2(1, 1), exponential.FindPivot(0));
            Assert.Equal(new Vector2(32, 1), exponential.FindPivot(5));

            IPivotFactory star = new StarPivotFactory();
            // third is √3/3, about 0.577; the star pivots step down in y by multiples of it.
            float third = (float)Math.Sqrt(3) / 3;
            AssertClose(new Vector2(0, 2), star.FindPivot(0));
            AssertClose(new Vector2(5.0f / 3, 1), star.FindPivot(1));
            AssertClose(new Vector2(8.0f / 3, 1 - third), star.FindPivot(2));
            AssertClose(new Vector2(14.0f / 3, 1 - third), star.FindPivot(3));
            AssertClose(new Vector2(23.0f / 3, 1 - 4 * third), star.FindPivot(4));
        }

        [Fact]
        public void IterativeFactoryTurnsTheTilesAboutEachIterationsPivot()
        {
            var factory = new IterativeIRPatternFactory();
            // The first CreateModel builds the start model; after CreateIterations(3) the model
            // holds Mode^(iterations − 1) tiles, here 4^2 = 16, at six vertices each.
            factory.CreateModel();
            factory.CreateIterations(3);
            Vector2[] vertices = factory.CreateModel().Vertices.ToArray();
            Assert.Equal(16 * 6, vertices.Length);
            Assert.Equal(16 * 6, factory.CreateModel().TextureCoordinates.Count);

            // Tile i stands at (15 - i) * 6: the first tiles are drawn last.
            AssertClose(new Vector2(1, 1), Centre(vertices, 15 * 6));
            AssertClose(new Vector2(2, 2), Centre(vertices, 14 * 6));
            AssertClose(new Vector2(3, 1), Centre(vertices, 13 * 6));
            AssertClose(new Vector2(2, 0), Centre(vertices, 12 * 6));
            // Tile 4 is tile 0 turned a quarter clockwise about the second pivot, (4, 1).
            AssertClose(new Vector2(4, 4), Centre(vertices, 11 * 6));
            // Turning a tile raises its rotation: tile 1's first corner is tile 0's, a quarter turn clockwise.
            AssertClose(new Vector2(-1, 1), vertices[15 * 6] - Centre(vertices, 15 * 6));
            AssertClose(new Vector2(1, 1), vertices[14 * 6] - Centre(vertices, 14 * 6));

            // Changing the mode and pivot factory rebuilds the model with the three iterations
            // kept: 3^2 = 9 tiles.
            factory.Mode = 3;
            factory.PivotFactory = new StarPivotFactory();
            Assert.Equal(9 * 6, factory.CreateModel().Vertices.Count);
        }

        [Fact]
        public void SubstitutionFactoryQuartersEveryTileIntoTheSquare()
        {
            var factory = new SubstitutionFactory();
            // Each step splits every tile into four, so the four start tiles become 4 × 4^2 = 64
            // after two steps.
            factory.PerformSubstitutionSteps(2);
            Vector2[] vertices = factory.CreateModel().Vertices.ToArray();
            Assert.Equal(4 * 16 * 6, vertices.Length);

            var centres = Enumerable.Range(0, 64).Select(t => Centre(vertices, t * 6)).ToList();
            // The 64 tiles cover the square from -1 to 1 as an 8 × 8 grid of cells 0.25 wide, so
            // the centres run from -0.875 to 0.875.
            var cells = from x in Enumerable.Range(0, 8) from y in Enumerable.Range(0, 8) select new Vector2(-0.875f + 0.25f * x, -0.875f + 0.25f * y);
            // Both sides are sorted and the centres rounded, because the test fixes which cells
            // are covered, not the order of the tiles.
            Assert.Equal(
                cells.OrderBy(c => c.X).ThenBy(c => c.Y).Select(c => Tuple.Create(c.X, c.Y)),
                centres.OrderBy(c => c.X).ThenBy(c => c.Y).Select(c => Tuple.Create((float)Math.Round(c.X, 4), (float)Math.Round(c.Y, 4))));

            // Zero steps returns to the four start tiles, so each call sets the step count rather
            // than adding to it.
            factory.PerformSubstitutionSteps(0);
            Assert.Equal(4 * 6, factory.CreateModel().Vertices.Count);
        }
    }
}
