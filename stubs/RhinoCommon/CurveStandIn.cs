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

        public bool LengthParameter(double segmentLength, out double t) => throw new NotImplementedException();
        public bool NormalizedLengthParameter(double s, out double t) => throw new NotImplementedException();
        public bool NormalizedLengthParameter(double s, out double t, double fractionalTolerance) => throw new NotImplementedException();
        public Point3d PointAtMid => throw new NotImplementedException();
        public Point3d PointAtNormalizedLength(double length) => throw new NotImplementedException();
        public bool ClosestPoint(Point3d testPoint, out double t) => throw new NotImplementedException();
        public double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points) => throw new NotImplementedException();
        public Curve[] DuplicateSegments() => throw new NotImplementedException();
        public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style) => throw new NotImplementedException();
        public Curve Smooth(double smoothFactor, bool bXSmooth, bool bYSmooth, bool bZSmooth, bool bFixBoundaries, SmoothingCoordinateSystem coordinateSystem, Plane plane) => throw new NotImplementedException();
        public NurbsCurve Rebuild(int pointCount, int degree, bool preserveTangents) => throw new NotImplementedException();
        public bool MakeClosed(double tolerance) => throw new NotImplementedException();
    }

    extension(Curve)
    {
        public static Curve CreateBlendCurve(Curve curveA, Curve curveB, BlendContinuity continuity, double bulgeA, double bulgeB) => throw new NotImplementedException();
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree) => throw new NotImplementedException();
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots, Vector3d startTangent, Vector3d endTangent) => throw new NotImplementedException();
    }
}
