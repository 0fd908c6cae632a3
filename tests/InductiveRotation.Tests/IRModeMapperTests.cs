/*
 * Checks that IRModeMapper turns each IrModes tile shape into a mode number, pivot strategy and
 * shape type, and turns the mode and strategy back into the same IrModes.
 */
using System;
using InductiveRotation.PatternRenderers;
using InductiveRotation.TextureHandlers;
using IRWPFUserInterface.Helpers;
using Xunit;

namespace InductiveRotation.Tests
{
    public class IRModeMapperTests
    {
        [Fact]
        public void EachTileShapeMapsToItsModeStrategyAndShapeAndBack()
        {
            Assert.Equal(Tuple.Create(4, PivotStrategy.Exponential, ShapeType.Quad), Map(IrModes.Quad));
            Assert.Equal(Tuple.Create(6, PivotStrategy.Exponential, ShapeType.Hexagon), Map(IrModes.Hexagon));
            Assert.Equal(Tuple.Create(3, PivotStrategy.Star, ShapeType.Star), Map(IrModes.Star));
            // The round trip covers every enum value, so a value added without both mappings fails
            // here.
            foreach (IrModes irMode in Enum.GetValues(typeof(IrModes)))
            {
                Assert.Equal(irMode, IRModeMapper.GetIrModeFromModeAndStrategy(IRModeMapper.GetModeFromIrMode(irMode), IRModeMapper.GetStrategyFromIrMode(irMode)));
            }

            // The compute renderer starts at mode 4 with the star strategy.
            Assert.Equal(IrModes.Quad, IRModeMapper.GetIrModeFromModeAndStrategy(4, PivotStrategy.Star));
        }

        private static Tuple<int, PivotStrategy, ShapeType> Map(IrModes irMode)
        {
            // Bundling the three mappings as a tuple lets one Assert.Equal check them together.
            return Tuple.Create(IRModeMapper.GetModeFromIrMode(irMode), IRModeMapper.GetStrategyFromIrMode(irMode), IRModeMapper.GetShapeTypeFromIrMode(irMode));
        }
    }
}
