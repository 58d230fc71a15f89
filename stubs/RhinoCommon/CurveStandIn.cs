// Stand-in for the members of RhinoCommon's Curve that Rhino3dm lacks (RhinoCommon computes them in
// Rhino's kernel). Each is computed here from the curve itself, through Rhino3dm's evaluation
// (PointAt, DerivativeAt, spans).
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

public static class CurveStandIn
{
    // 8-point Gauss-Legendre nodes and weights on [-1, 1].
    private static readonly double[] GaussX = { -0.9602898564975363, -0.7966664774136267, -0.5255324099163290, -0.1834346424956498, 0.1834346424956498, 0.5255324099163290, 0.7966664774136267, 0.9602898564975363 };
    private static readonly double[] GaussW = { 0.1012285362903763, 0.2223810344533745, 0.3137066458778873, 0.3626837833783620, 0.3626837833783620, 0.3137066458778873, 0.2223810344533745, 0.1012285362903763 };

    extension(Curve curve)
    {
        public double GetLength() => curve.GetLength(curve.Domain);

        /// <summary>The arc length over a part of the domain: the speed integrated span by span.</summary>
        public double GetLength(Interval subdomain)
        {
            double a = Math.Min(subdomain.T0, subdomain.T1), b = Math.Max(subdomain.T0, subdomain.T1);
            var breaks = Enumerable.Range(0, curve.SpanCount).Select(i => curve.SpanDomain(i).T1).Where(t => t > a && t < b).Concat(new[] { a, b }).OrderBy(t => t).ToArray();
            double length = 0;
            for (int s = 0; s + 1 < breaks.Length; s++)
            {
                const int pieces = 4;
                double step = (breaks[s + 1] - breaks[s]) / pieces;
                for (int p = 0; p < pieces; p++)
                {
                    double t0 = breaks[s] + p * step, half = step / 2;
                    for (int g = 0; g < GaussX.Length; g++)
                        length += GaussW[g] * half * curve.DerivativeAt(t0 + half * (1 + GaussX[g]), 1)[1].Length;
                }
            }
            return length;
        }
    }
}
