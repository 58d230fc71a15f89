// Stand-in for the members of RhinoCommon's Curve that Rhino3dm lacks (RhinoCommon computes them in
// Rhino's kernel). Each is computed here from the curve itself, through Rhino3dm's evaluation
// (PointAt, DerivativeAt, spans). Approximations: Smooth and Arc extensions are both an arc with the
// end's curvature (never more than a full turn); blends are Bezier curves whose handles are
// bulge * chord / 3; Rebuild is a least-squares fit to points spaced evenly by length.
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

        /// <summary>The parameter at an arc length from the start; false (and the nearer end) when the
        /// length is outside the curve.</summary>
        public bool LengthParameter(double segmentLength, out double t) => LengthParam(curve, segmentLength, 1e-8, out t);
        public bool NormalizedLengthParameter(double s, out double t) => curve.NormalizedLengthParameter(s, out t, 1e-8);
        public bool NormalizedLengthParameter(double s, out double t, double fractionalTolerance) => LengthParam(curve, s * curve.GetLength(), fractionalTolerance, out t);
        public Point3d PointAtMid => curve.PointAtNormalizedLength(0.5);
        public Point3d PointAtNormalizedLength(double length)
        {
            curve.NormalizedLengthParameter(Math.Max(0, Math.Min(1, length)), out double t);
            return curve.PointAt(t);
        }

        /// <summary>The global closest point: the nearest of a fine sampling, refined by Newton's method on
        /// the distance between the neighbouring samples.</summary>
        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            t = Closest(curve, Samples(curve), testPoint);
            return true;
        }

        /// <summary>Parameters at equal arc lengths; a closed curve does not repeat its start at the end.</summary>
        public double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points)
        {
            points = null;
            if (segmentCount < 1) return null;
            double length = curve.GetLength(), from = curve.Domain.T0, at = 0;
            int last = curve.IsClosed ? segmentCount - 1 : segmentCount;
            var ts = new List<double>();
            // Each parameter is searched for onward from the one before, so the curve is measured once.
            for (int k = includeEnds ? 0 : 1; k <= (includeEnds ? last : segmentCount - 1); k++)
            {
                LengthParam(curve, length * k / segmentCount, 1e-8, length, from, at, out double t);
                ts.Add(t);
                from = t;
                at = length * k / segmentCount;
            }
            points = ts.Select(curve.PointAt).ToArray();
            return ts.ToArray();
        }

        public Curve[] DuplicateSegments() => Pieces(curve, true).ToArray();

        /// <summary>A copy longer by length at the chosen end(s): a straight piece along the end tangent
        /// (Line style) or an arc with the end's curvature (Arc and Smooth).</summary>
        public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style)
        {
            if (side == CurveEnd.None || !(length > 0)) return curve.DuplicateCurve();
            bool atStart = side != CurveEnd.End, atEnd = side != CurveEnd.Start, arc = style != CurveExtensionStyle.Line;
            if (curve is LineCurve line)
            {
                Vector3d dir = line.Line.Direction / line.Line.Length * length;
                return new LineCurve(line.Line.From - (atStart ? dir : Vector3d.Zero), line.Line.To + (atEnd ? dir : Vector3d.Zero));
            }
            var joined = new PolyCurve();
            if (atStart)
            {
                Curve piece = ExtensionPiece(curve.PointAtStart, -curve.TangentAtStart, curve.CurvatureAt(curve.Domain.T0), length, arc);
                piece.Reverse();
                joined.Append(piece);
            }
            foreach (Curve segment in Pieces(curve, false)) joined.Append(segment);
            if (atEnd) joined.Append(ExtensionPiece(curve.PointAtEnd, curve.TangentAtEnd, curve.CurvatureAt(curve.Domain.T1), length, arc));
            return curve is PolyCurve || !arc ? joined : joined.ToNurbsCurve();
        }

        /// <summary>Each control point moves by smoothFactor toward the average of its two neighbours,
        /// in the chosen coordinates only; the ends of an open curve stay when bFixBoundaries.</summary>
        public Curve Smooth(double smoothFactor, bool bXSmooth, bool bYSmooth, bool bZSmooth, bool bFixBoundaries, SmoothingCoordinateSystem coordinateSystem, Plane plane)
        {
            NurbsCurve nc = curve.ToNurbsCurve();
            int count = nc.Points.Count;
            // Closed curves smooth the ring of distinct points (a periodic curve repeats `degree` of them).
            int ring = nc.IsPeriodic ? count - nc.Degree : curve.IsClosed ? count - 1 : count;
            var old = Enumerable.Range(0, count).Select(i => nc.Points[i].Location).ToArray();
            Plane frame = coordinateSystem == SmoothingCoordinateSystem.World ? Plane.WorldXY : plane;
            bool open = ring == count;
            for (int i = 0; i < ring; i++)
            {
                if (open && (i == 0 || i == count - 1) && (bFixBoundaries || count < 3)) continue;
                Point3d prev = old[open ? Math.Max(i - 1, 0) : (i + ring - 1) % ring], next = old[open ? Math.Min(i + 1, count - 1) : (i + 1) % ring];
                Vector3d move = ((prev + next) / 2 - old[i]) * smoothFactor;
                Point3d p = old[i] + (bXSmooth ? frame.XAxis * (move * frame.XAxis) : Vector3d.Zero) + (bYSmooth ? frame.YAxis * (move * frame.YAxis) : Vector3d.Zero) + (bZSmooth ? frame.ZAxis * (move * frame.ZAxis) : Vector3d.Zero);
                nc.Points.SetPoint(i, p, nc.Points[i].Weight);
            }
            for (int i = ring; i < count; i++) nc.Points.SetPoint(i, nc.Points[i - ring].Location, nc.Points[i].Weight);
            return nc;
        }

        /// <summary>A least-squares fit with uniform knots to points spaced evenly by length; the ends are
        /// kept, and with preserveTangents so are the end tangents.</summary>
        public NurbsCurve Rebuild(int pointCount, int degree, bool preserveTangents)
        {
            int m = Math.Max(pointCount, 2), p = Math.Max(1, Math.Min(degree, m - 1));
            int samples = Math.Max(10 * m, 50);
            double length = curve.GetLength();
            var knots = new double[m + p - 1];
            for (int i = 0; i < knots.Length; i++) knots[i] = Math.Max(0, Math.Min(1, (double)(i - p + 1) / (m - p)));
            var targets = new Point3d[samples + 1];
            var u = new double[samples + 1];
            for (int k = 0; k <= samples; k++)
            {
                LengthParam(curve, length * k / samples, 1e-8, out double t);
                targets[k] = curve.PointAt(t);
                u[k] = (double)k / samples;
            }
            NurbsCurve fit = null;
            // Each further pass moves every sample's parameter to its closest point on the last fit.
            for (int pass = 0; pass < 3; pass++)
            {
                if (fit != null) { double[] ts = Samples(fit); for (int k = 1; k < samples; k++) u[k] = Closest(fit, ts, targets[k]); }
                var rows = Enumerable.Range(0, samples + 1).Select(k => (Basis(knots, p, m, u[k]), targets[k], k == 0 || k == samples ? 1e3 : 1.0)).ToList();
                if (preserveTangents && m > 3)
                {
                    rows.Add((Unit(m, 1, 0), (Point3d)(curve.TangentAtStart * length * knots[p] / p), 1e3));
                    rows.Add((Unit(m, m - 1, m - 2), (Point3d)(curve.TangentAtEnd * length * (1 - knots[m - 2]) / p), 1e3));
                }
                fit = Fit(p, m, knots, rows);
            }
            fit.Domain = curve.Domain;
            return fit;
        }

        /// <summary>An open curve whose ends are within tolerance (any distance when tolerance &lt;= 0) gets
        /// its end moved onto its start; returns whether the curve is closed.</summary>
        public bool MakeClosed(double tolerance)
        {
            if (curve.IsClosed) return true;
            if (tolerance > 0 && curve.PointAtStart.DistanceTo(curve.PointAtEnd) > tolerance) return false;
            curve.SetEndPoint(curve.PointAtStart);
            return curve.IsClosed;
        }
    }

    extension(Curve)
    {
        /// <summary>A Bezier curve from the end of curveA to the start of curveB: a line for Position, a
        /// cubic leaving and entering along the end tangents for Tangency, and a quintic whose second
        /// control points also match each end's curvature for Curvature.</summary>
        public static Curve CreateBlendCurve(Curve curveA, Curve curveB, BlendContinuity continuity, double bulgeA, double bulgeB)
        {
            if (curveA == null || curveB == null) return null;
            Point3d p0 = curveA.PointAtEnd, p1 = curveB.PointAtStart;
            if (continuity == BlendContinuity.Position) return new LineCurve(p0, p1);
            double ha = bulgeA * p0.DistanceTo(p1) / 3, hb = bulgeB * p0.DistanceTo(p1) / 3;
            Vector3d ta = curveA.TangentAtEnd, tb = curveB.TangentAtStart;
            if (continuity == BlendContinuity.Tangency) return NurbsCurve.Create(false, 3, new[] { p0, p0 + ta * ha, p1 - tb * hb, p1 });
            // For a quintic, C'' = 20 (P2 - 2 P1 + P0): its part across the tangent equals the curvature
            // vector times the squared speed (5 h)^2 when P2 = P0 + 2 h T + K 5 h^2 / 4.
            Vector3d ka = curveA.CurvatureAt(curveA.Domain.T1), kb = curveB.CurvatureAt(curveB.Domain.T0);
            return NurbsCurve.Create(false, 5, new[] { p0, p0 + ta * ha, p0 + ta * 2 * ha + ka * (1.25 * ha * ha), p1 - tb * 2 * hb + kb * (1.25 * hb * hb), p1 - tb * hb, p1 });
        }

        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree) => Curve.CreateInterpolatedCurve(points, degree, CurveKnotStyle.Chord, Vector3d.Unset, Vector3d.Unset);

        /// <summary>A curve through every point (a polyline for degree 1): clamped knots averaged from the
        /// point parameters (uniform, chord or square-root chord), solved exactly; an end tangent that is
        /// set adds a control point. When the first point is the last, the ends share one tangent.</summary>
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots, Vector3d startTangent, Vector3d endTangent)
        {
            var q = new List<Point3d>();
            foreach (Point3d pt in points) if (q.Count == 0 || q[q.Count - 1].DistanceTo(pt) > 1e-12) q.Add(pt);
            int n = q.Count;
            if (n < 2) return null;
            if (degree <= 1 || n == 2) return new PolylineCurve(q);
            bool closed = n > 3 && q[0].DistanceTo(q[n - 1]) <= 1e-12;
            if (closed && !startTangent.IsValid && !endTangent.IsValid) startTangent = endTangent = q[1] - q[n - 2];
            bool hasS = startTangent.IsValid && !startTangent.IsZero, hasE = endTangent.IsValid && !endTangent.IsZero;
            var u = new double[n];
            for (int i = 1; i < n; i++)
            {
                double d = q[i].DistanceTo(q[i - 1]);
                u[i] = u[i - 1] + (knots == CurveKnotStyle.Chord || knots == CurveKnotStyle.ChordPeriodic ? d : knots == CurveKnotStyle.ChordSquareRoot || knots == CurveKnotStyle.ChordSquareRootPeriodic ? Math.Sqrt(d) : 1);
            }
            int m = n + (hasS ? 1 : 0) + (hasE ? 1 : 0), p = Math.Min(degree, m - 1);
            var ext = (hasS ? new[] { u[0] } : new double[0]).Concat(u).Concat(hasE ? new[] { u[n - 1] } : new double[0]).ToArray();
            var kv = new double[m + p - 1];
            for (int i = 0; i < kv.Length; i++)
                kv[i] = i < p ? u[0] : i >= m - 1 ? u[n - 1] : ext.Skip(i - p + 1).Take(p).Average();
            var rows = u.Select((t, i) => (Basis(kv, p, m, t), q[i], 1.0)).ToList();
            // The end speed is the mean chord per parameter unit; C'(start) = p (P1 - P0) / (knot after start).
            double chord = Enumerable.Range(1, n - 1).Sum(i => q[i].DistanceTo(q[i - 1])) / (u[n - 1] - u[0]);
            if (hasS) { startTangent.Unitize(); rows.Add((Unit(m, 1, 0), (Point3d)(startTangent * chord * (kv[p] - u[0]) / p), 1.0)); }
            if (hasE) { endTangent.Unitize(); rows.Add((Unit(m, m - 1, m - 2), (Point3d)(endTangent * chord * (u[n - 1] - kv[m - 2]) / p), 1.0)); }
            return Fit(p, m, kv, rows);
        }
    }

    /// <summary>The parameter at arc length s (clamped to the curve), by safeguarded Newton steps that
    /// measure only the length added since the last bracket end.</summary>
    private static bool LengthParam(Curve curve, double s, double fractionalTolerance, out double t) =>
        LengthParam(curve, s, fractionalTolerance, curve.GetLength(), curve.Domain.T0, 0, out t);

    /// <summary>The search from parameter lo, where the arc length is lengthLo (s is not before it).</summary>
    private static bool LengthParam(Curve curve, double s, double fractionalTolerance, double total, double lo, double lengthLo, out double t)
    {
        Interval d = curve.Domain;
        double tol = Math.Max(fractionalTolerance, 1e-12) * Math.Max(total, 1e-12);
        bool inside = s >= -tol && s <= total + tol;
        s = Math.Max(0, Math.Min(total, s));
        double hi = d.T1;
        t = Math.Max(lo, total > 0 ? d.ParameterAt(s / total) : d.T0);
        double length = lengthLo + curve.GetLength(new Interval(lo, t));
        for (int i = 0; i < 60 && Math.Abs(length - s) > tol; i++)
        {
            if (length < s) { lo = t; lengthLo = length; } else hi = t;
            double speed = curve.DerivativeAt(t, 1)[1].Length, next = speed > 0 ? t + (s - length) / speed : (lo + hi) / 2;
            if (!(next > lo && next < hi)) next = (lo + hi) / 2;
            t = next;
            length = lengthLo + curve.GetLength(new Interval(lo, t));
        }
        return inside;
    }

    /// <summary>The pieces of a curve: polycurves flattened, polylines exploded into lines when asked.</summary>
    private static IEnumerable<Curve> Pieces(Curve c, bool explodePolylines)
    {
        if (c is PolyCurve pc) return Enumerable.Range(0, pc.SegmentCount).SelectMany(i => Pieces(pc.SegmentCurve(i), explodePolylines));
        if (explodePolylines && c is PolylineCurve pl) return Enumerable.Range(0, pl.PointCount - 1).Select(i => (Curve)new LineCurve(pl.Point(i), pl.Point(i + 1)));
        return new[] { c.DuplicateCurve() };
    }

    private static Curve ExtensionPiece(Point3d from, Vector3d tangent, Vector3d curvature, double length, bool arc)
    {
        double k = curvature.Length;
        if (!arc || k * length < 1e-9) return new LineCurve(from, from + tangent * length);
        Vector3d toCentre = curvature / k;
        return new ArcCurve(new Arc(new Plane(from + toCentre / k, -toCentre, tangent), 1 / k, Math.Min(length * k, 2 * Math.PI)));
    }

    /// <summary>Parameters sampling the curve: 32 per span (one per span where it is straight), both ends
    /// included. Shared with the intersections.</summary>
    internal static double[] Samples(Curve curve)
    {
        var ts = new List<double>();
        for (int i = 0; i < curve.SpanCount; i++)
        {
            Interval span = curve.SpanDomain(i);
            int n = curve.Degree == 1 ? 1 : 32;
            for (int k = 0; k < n; k++) ts.Add(span.ParameterAt((double)k / n));
        }
        ts.Add(curve.Domain.T1);
        return ts.ToArray();
    }

    /// <summary>The closest parameter: the nearest sample, then Newton's method on (C - q).C' = 0
    /// kept inside the neighbouring samples, with bisection when a step leaves them.</summary>
    internal static double Closest(Curve curve, double[] ts, Point3d q)
    {
        double[] dist = ts.Select(s => curve.PointAt(s).DistanceToSquared(q)).ToArray();
        int best = Array.IndexOf(dist, dist.Min());
        double lo = ts[Math.Max(best - 1, 0)], hi = ts[Math.Min(best + 1, ts.Length - 1)], t = ts[best];
        for (int i = 0; i < 60 && hi - lo > 1e-14 * (1 + Math.Abs(t)); i++)
        {
            Vector3d[] d = curve.DerivativeAt(t, 2);
            Vector3d r = new Point3d(d[0]) - q;
            double f = r * d[1], slope = r * d[2] + d[1] * d[1];
            if (f > 0) hi = t; else lo = t;
            double next = slope > 0 ? t - f / slope : (lo + hi) / 2;
            if (!(next > lo && next < hi)) next = (lo + hi) / 2;
            if (Math.Abs(next - t) < 1e-15 * (1 + Math.Abs(t))) break;
            t = next;
        }
        return curve.PointAt(t).DistanceToSquared(q) <= dist[best] ? t : ts[best];
    }

    /// <summary>The B-spline basis values at u (Cox-de Boor) for m control points of degree p, with knots
    /// as Rhino counts them (m + p - 1, the outermost ones left out).</summary>
    private static double[] Basis(double[] knots, int p, int m, double u)
    {
        var k = new double[m + p + 1];
        Array.Copy(knots, 0, k, 1, knots.Length);
        k[0] = knots[0];
        k[m + p] = knots[knots.Length - 1];
        u = Math.Max(k[p], Math.Min(k[m], u));
        var N = new double[m + p];
        for (int i = 0; i < N.Length; i++) N[i] = (u >= k[i] && u < k[i + 1]) || (u == k[m] && i == m - 1) ? 1 : 0;
        for (int d = 1; d <= p; d++)
            for (int i = 0; i + d < N.Length; i++)
                N[i] = (k[i + d] > k[i] ? (u - k[i]) / (k[i + d] - k[i]) * N[i] : 0) + (k[i + d + 1] > k[i + 1] ? (k[i + d + 1] - u) / (k[i + d + 1] - k[i + 1]) * N[i + 1] : 0);
        return N.Take(m).ToArray();
    }

    /// <summary>A row for P[plus] - P[minus].</summary>
    private static double[] Unit(int m, int plus, int minus)
    {
        var row = new double[m];
        row[plus] = 1;
        row[minus] = -1;
        return row;
    }

    /// <summary>The control points that best meet the weighted rows (row . P = point), by the normal
    /// equations and Gaussian elimination with partial pivoting.</summary>
    private static NurbsCurve Fit(int p, int m, double[] knots, List<(double[] row, Point3d rhs, double weight)> rows)
    {
        var a = new double[m, m + 3];
        foreach (var (row, rhs, w) in rows)
            for (int i = 0; i < m; i++)
            {
                for (int j = 0; j < m; j++) a[i, j] += w * w * row[i] * row[j];
                for (int c = 0; c < 3; c++) a[i, m + c] += w * w * row[i] * rhs[c];
            }
        for (int col = 0; col < m; col++)
        {
            int piv = Enumerable.Range(col, m - col).OrderByDescending(r => Math.Abs(a[r, col])).First();
            for (int j = 0; j < m + 3; j++) (a[col, j], a[piv, j]) = (a[piv, j], a[col, j]);
            for (int r = 0; r < m; r++)
            {
                if (r == col || a[col, col] == 0) continue;
                double f = a[r, col] / a[col, col];
                for (int j = col; j < m + 3; j++) a[r, j] -= f * a[col, j];
            }
        }
        var nc = new NurbsCurve(3, false, p + 1, m);
        for (int i = 0; i < m; i++) nc.Points.SetPoint(i, new Point3d(a[i, m], a[i, m + 1], a[i, m + 2]) / a[i, i]);
        for (int i = 0; i < knots.Length; i++) nc.Knots[i] = knots[i];
        return nc;
    }
}
