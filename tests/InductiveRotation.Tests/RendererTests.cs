/*
 * Checks what each pattern renderer draws by reading the draw calls TestDevice records per render
 * target: vertex counts, start vertices and vertex buffer contents. The compute renderers draw
 * their tiles into an LOD texture in passes holding at most a fixed tile count, then show that
 * texture on the back buffer with one quad. Their iteration count, limits and pivot factory decide
 * which ranges each pass draws.
 */
using System;
using System.Linq;
using System.Reflection;
using InductiveRotation.PatternRenderers;
using InductiveRotation.PatternRenderers.CShader;
using InductiveRotation.PatternRenderers.Iterative;
using InductiveRotation.PatternRenderers.Substitution;
using InductiveRotation.PivotFactories;
using SlimDX;
using SlimDX.Direct3D11;
using Xunit;

namespace InductiveRotation.Tests
{
    public class RendererTests
    {
        [Fact]
        public void MemoryRendererDrawsTheFirstTilesTheFactoryPlaces()
        {
            var context = TestDevice.Create();
            var renderer = new IterativePatternRenderer(context);
            renderer.Mode = 6;
            renderer.PivotStrategy = PivotStrategy.Star;
            renderer.Iterations = 2;
            // After setting 2 and then 1, the buffer still matches the factory's three iterations;
            // only the drawn range shrinks.
            renderer.Iterations = 1;
            renderer.Render();

            var factory = new IterativeIRPatternFactory { Mode = 6, PivotFactory = new StarPivotFactory() };
            factory.CreateModel();
            factory.CreateIterations(3);
            Vector2[] expected = factory.CreateModel().Vertices.ToArray();

            DrawCall draw = TestDevice.DrawsOn(context, renderer.BackBufferTexture).Single();
            Assert.Equal(expected, TestDevice.ReadVectors(draw.VertexBuffers[0].Buffer.Data));
            Assert.Equal(6 * 6, draw.VertexCount);
            // The buffer holds 36 tiles, and one iteration draws the last 6 of them, from vertex
            // 36 × 6 − 6 × 6 = 180; these are the factory's first placed tiles, because it stores
            // tiles in reverse.
            Assert.Equal(36 * 6 - 6 * 6, draw.StartVertex);
        }

        [Fact]
        public void SubstitutionRendererDrawsFourTimesFourToTheIterationsTiles()
        {
            var context = TestDevice.Create();
            var renderer = new SPatternRenderer(context);
            renderer.Iterations = 2;
            renderer.Render();

            DrawCall draw = TestDevice.DrawsOn(context, renderer.BackBufferTexture).Single();
            // Two substitution steps give 4 × 4^2 = 64 tiles, all drawn from the start of the
            // buffer.
            Assert.Equal(4 * 16 * 6, draw.VertexCount);
            Assert.Equal(0, draw.StartVertex);
            Assert.Equal(4 * 16 * 6, TestDevice.ReadVectors(draw.VertexBuffers[0].Buffer.Data).Length);
        }

        [Fact]
        public void ComputeRendererDrawsAllTilesInPassesAndShowsTheLodTextureWithTheLodCamera()
        {
            var context = TestDevice.Create();
            var renderer = new CSPatternRenderer(context);
            renderer.Mode = 3;
            renderer.Iterations = 12;
            renderer.Render();

            // maxTiles = 262144 tiles per pass. Mode 3 with 12 iterations gives 3^12 = 531441 = 2
            // × 262144 + 7153 tiles, so the first pass draws the 7153 left over from the end of
            // its buffer, and two full passes follow.
            const int maxTiles = 1024 * 16 * 16;
            int partial = 531441 - 2 * maxTiles;
            // Draws is keyed by render target; the entry that is not the back buffer holds the LOD
            // texture's draws.
            var lodDraws = context.Device.ImmediateContext.Draws.Single(d => d.Key.Resource != renderer.BackBufferTexture).Value;
            Assert.Equal(
                new[] { Tuple.Create(partial * 6, (maxTiles - partial) * 6), Tuple.Create(maxTiles * 6, 0), Tuple.Create(maxTiles * 6, 0) },
                lodDraws.Select(d => Tuple.Create(d.VertexCount, d.StartVertex)));

            // The back buffer gets one six-vertex quad with a corner at (-2, 2), sampling the
            // 8192-wide LOD texture through the LOD camera's texture camera matrix.
            DrawCall shown = TestDevice.DrawsOn(context, renderer.BackBufferTexture).Single();
            Assert.Equal(6, shown.VertexCount);
            Assert.Contains(new Vector2(-2, 2), TestDevice.ReadVectors(shown.VertexBuffers[0].Buffer.Data));
            var camera = (InductiveRotation.Cameras.LODCamera2D)renderer.Camera;
            Effect effect = TestDevice.EffectOf(renderer);
            Assert.Equal(camera.TextureCamera.VPMatrix, effect.GetVariableByName("lodMvp").AsMatrix().GetMatrix());
            Assert.Equal(8192, ((Texture2D)effect.GetVariableByName("lodTexture").AsResource().GetResource().Resource).Description.Width);
        }

        [Fact]
        public void ComputeRendererDrawsOnlyThePartialRangeAndKeepsItsLowerLimitBelowTheHigher()
        {
            var context = TestDevice.Create();
            var renderer = new CSPatternRenderer(context);
            const int maxTiles = 1024 * 16 * 16;

            renderer.LLimit = 5;
            // The lower limit must stay below the higher one: against the default higher limit, 5
            // reads back as 0, and 10 against an HLimit of 10 is rejected the same way.
            Assert.Equal(0, renderer.LLimit);
            renderer.HLimit = 10;
            renderer.LLimit = 10;
            Assert.Equal(0, renderer.LLimit);
            renderer.LLimit = 5;
            renderer.UseRenderLimits = true;
            renderer.Render();
            var lodDraws = context.Device.ImmediateContext.Draws.Single(d => d.Key.Resource != renderer.BackBufferTexture).Value;
            // With limits on, the 10 − 5 = 5 tiles between them are drawn, starting 10 tiles
            // before the end of the pass, at vertex (262144 − 10) × 6.
            Assert.Equal(new[] { Tuple.Create(5 * 6, (maxTiles - 10) * 6) }, lodDraws.Select(d => Tuple.Create(d.VertexCount, d.StartVertex)));

            renderer.HLimit = maxTiles + 3;
            renderer.LLimit = maxTiles - 2;
            renderer.Render();
            lodDraws = context.Device.ImmediateContext.Draws.Single(d => d.Key.Resource != renderer.BackBufferTexture).Value;
            // The 5-tile range across the maxTiles boundary splits into two draws: 3 tiles from
            // vertex (maxTiles − 3) × 6 and 2 tiles from vertex 0.
            Assert.Equal(
                new[] { Tuple.Create(3 * 6, (maxTiles - 3) * 6), Tuple.Create(2 * 6, 0) },
                lodDraws.Select(d => Tuple.Create(d.VertexCount, d.StartVertex)));
        }

        [Fact]
        public void ComputeMemoryRendererKeepsIterationsWithinWhatMaxTilesHolds()
        {
            var context = TestDevice.Create();
            var renderer = new CSMemoryPatternRenderer(context);
            // Iterations are capped so that mode^iterations fits maxTiles = 1024 × 43 × 43 =
            // 1893376. 4^10 = 1048576 fits and 4^11 does not, so 15 becomes 10; mode 6 lowers it
            // to 8, since 6^8 = 1679616 fits and 6^9 = 10077696 does not.
            renderer.Iterations = 15;
            Assert.Equal(10, renderer.Iterations);
            renderer.Mode = 6;
            Assert.Equal(8, renderer.Iterations);
            renderer.Render();

            const int maxTiles = 1024 * 43 * 43;
            DrawCall draw = TestDevice.DrawsOn(context, renderer.BackBufferTexture).Single();
            // All 6^8 tiles are drawn, ending at the end of the buffer: they start at vertex
            // (1893376 − 1679616) × 6.
            Assert.Equal(1679616 * 6, draw.VertexCount);
            Assert.Equal((maxTiles - 1679616) * 6, draw.StartVertex);

            renderer.Mode = 4;
            renderer.Iterations = 10;
            // SetMode applies the same cap as the Mode setter.
            renderer.SetMode(6);
            Assert.Equal(8, renderer.Iterations);
            renderer.Render();

            var star = new StarPivotFactory();
            renderer.PivotFactory = star;
            renderer.Render();
            // The pivot buffer is private, so reflection reads the compute shader context's field
            // to check that rendering after the swap uploaded the star factory's pivots.
            object computeShader = typeof(CSMemoryPatternRenderer).GetField("computeShader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(renderer);
            var pivots = (SlimDX.Direct3D11.Buffer)typeof(ComputeShaderContext).GetField("pivotInputBuffer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(computeShader);
            Assert.Equal(star.FindPivot(2), TestDevice.ReadVectors(pivots.Data)[2]);
        }

        [Fact]
        public void ResizingTheViewportGivesTheRendererABackBufferOfTheNewSize()
        {
            var context = TestDevice.Create();
            var renderer = new SPatternRenderer(context);
            Matrix wide = ((InductiveRotation.Cameras.Camera2D)renderer.Camera).PerspectiveMatrix;

            // Resizing the device viewport reaches the renderer: its back buffer is recreated at
            // 300 × 600, and its camera's perspective matrix changes.
            context.ResizeDeviceViewport(300, 600);
            Assert.Equal(300, renderer.BackBufferTexture.Description.Width);
            Assert.Equal(600, renderer.BackBufferTexture.Description.Height);
            Assert.NotEqual(wide, ((InductiveRotation.Cameras.Camera2D)renderer.Camera).PerspectiveMatrix);
            renderer.Render();
            Assert.Single(TestDevice.DrawsOn(context, renderer.BackBufferTexture));
        }
    }
}
