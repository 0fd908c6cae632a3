/*
 * Supplies pivot positions (2^i + 0.55, 1) for iteration i; for example iteration 3 gives (8.55,
 * 1).
 */
using System;
using SlimDX;

namespace InductiveRotation.PivotFactories {
    public class Exponential2PivotFactory : IPivotFactory {
        private Random rnd = new Random();
        Vector2 IPivotFactory.FindPivot(int iteration) {
            return new Vector2((float)Math.Pow(2, iteration), 1) + new Vector2(0.55f, 0);
        }
    }
}
