// Stand-in for the members of RhinoCommon's Surface and NurbsSurface that Rhino3dm lacks.
// - ClosestPoint: the nearest of a grid of samples, refined by Newton steps on Evaluate.
// - Extend: Rhino3dm's Extend(direction, Interval) on a copy, the parameter step fitted so the
//   extension measures the length along the middle isocurve (smooth or not, it continues the surface).
// - CreateNetworkSurface: a plain network surface: one family is lofted through its curves in order,
//   turned to run the same way, so its edges meet the other family's ends: the family crossing a family
//   of lines, else the one with more curves (on a tie the closed one, else the u curves); across closed
//   curves the loft closes back to its first curve.
// Loft (also Brep.CreateFromLoft): the sections made compatible exactly (degree raised, knots merged;
// else resampled to cubics through the same parameters) and the control points interpolated across
// them (degree 1 for a straight loft).
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

public static class SurfaceStandIn
{
    extension(Surface surface)
    {
        public bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            u = v = double.NaN;
            if (!testPoint.IsValid) return false;
            var uv = Fit.ClosestUV(surface, testPoint, surface.Domain(0), surface.Domain(1));
            u = uv.X; v = uv.Y;
            return true;
        }

        public Surface Extend(IsoStatus edge, double extensionLength, bool smooth)
        {
            int dir = edge == IsoStatus.West || edge == IsoStatus.East ? 0 : edge == IsoStatus.South || edge == IsoStatus.North ? 1 : -1;
            if (dir < 0) return null;
            bool atMin = edge == IsoStatus.West || edge == IsoStatus.South;
            Interval d = surface.Domain(dir), o = surface.Domain(1 - dir);
            double end = atMin ? d.Min : d.Max;
            surface.Evaluate(dir == 0 ? end : o.Mid, dir == 0 ? o.Mid : end, 1, out _, out Vector3d[] der);
            double step = extensionLength / Math.Max(der[dir].Length, 1e-12);
            Surface result = null;
            for (int pass = 0; pass < 2; pass++)
            {
                result = (Surface)surface.Duplicate();
                if (!result.Extend(dir, atMin ? new Interval(d.Min - step, d.Max) : new Interval(d.Min, d.Max + step)))
                {
                    result = surface.ToNurbsSurface();
                    if (!result.Extend(dir, atMin ? new Interval(d.Min - step, d.Max) : new Interval(d.Min, d.Max + step))) return null;
                }
                double got = result.IsoCurve(dir == 0 ? 0 : 1, o.Mid).GetLength(atMin ? new Interval(d.Min - step, d.Min) : new Interval(d.Max, d.Max + step));
                if (got < 1e-12 || Math.Abs(got - extensionLength) < 1e-9 * (1 + extensionLength)) break;
                step *= extensionLength / got;
            }
            return result;
        }
    }

    extension(NurbsSurface)
    {
        /// <summary>The bilinear surface with corner1 at (0,0), corner2 at (1,0), corner3 at (1,1), corner4 at (0,1).</summary>
        public static NurbsSurface CreateFromCorners(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4)
        {
            var s = NurbsSurface.Create(3, false, 2, 2, 2, 2);
            s.KnotsU[0] = s.KnotsV[0] = 0;
            s.KnotsU[1] = s.KnotsV[1] = 1;
            s.Points.SetPoint(0, 0, corner1);
            s.Points.SetPoint(1, 0, corner2);
            s.Points.SetPoint(1, 1, corner3);
            s.Points.SetPoint(0, 1, corner4);
            return s;
        }

        public static NurbsSurface CreateNetworkSurface(IEnumerable<Curve> uCurves, int uContinuityStart, int uContinuityEnd, IEnumerable<Curve> vCurves, int vContinuityStart, int vContinuityEnd, double edgeTolerance, double interiorTolerance, double angleTolerance, out int error)
        {
            var us = uCurves?.Where(c => c != null).ToList() ?? new List<Curve>();
            var vs = vCurves?.Where(c => c != null).ToList() ?? new List<Curve>();
            // a family of lines runs straight across the other, so the other is lofted (its lines come out exact)
            double near = Math.Max(edgeTolerance, 1e-6);
            bool uLines = us.Count > 0 && us.All(c => c.IsLinear(near)), vLines = vs.Count > 0 && vs.All(c => c.IsLinear(near));
            bool vFirst = uLines != vLines ? uLines : vs.Count > us.Count || (vs.Count == us.Count && vs.All(c => c.IsClosed) && !us.All(c => c.IsClosed));
            if ((vFirst ? vs : us).Count < 2) vFirst = !vFirst;
            var family = vFirst ? vs : us;
            var other = vFirst ? us : vs;
            var list = family.Count < 2 ? null : Fit.Aligned(family);
            // across closed curves the loft goes round to its first curve, unless the last already lies on it
            if (list != null && other.Count > 0 && other.All(c => c.IsClosed)
                && (list[0].PointAtStart.DistanceTo(list[list.Count - 1].PointAtStart) > near || list[0].PointAtEnd.DistanceTo(list[list.Count - 1].PointAtEnd) > near))
                list.Add(list[0]);
            var result = list == null ? null : Fit.Loft(list, false);
            error = result == null ? 1 : 0;
            return result;
        }
    }
}

/// <summary>Fitting helpers shared by the surface and brep stand-ins.</summary>
internal static class Fit
{
    /// <summary>The (u,v) of the point of the surface nearest to p within the given parameter box.</summary>
    internal static Point2d ClosestUV(Surface s, Point3d p, Interval du, Interval dv)
    {
        int nu = Math.Min(40, Math.Max(8, 3 * s.SpanCount(0) + 1)), nv = Math.Min(40, Math.Max(8, 3 * s.SpanCount(1) + 1));
        var seeds = new List<(double d, double u, double v)>();
        for (int i = 0; i <= nu; i++)
            for (int j = 0; j <= nv; j++)
            {
                double u = du.ParameterAt(i / (double)nu), v = dv.ParameterAt(j / (double)nv);
                seeds.Add((s.PointAt(u, v).DistanceToSquared(p), u, v));
            }
        Point2d best = Point2d.Unset;
        double bestD = double.MaxValue;
        foreach (var seed in seeds.OrderBy(x => x.d).Take(3))
        {
            double u = seed.u, v = seed.v;
            for (int it = 0; it < 40; it++)
            {
                s.Evaluate(u, v, 2, out Point3d q, out Vector3d[] d);
                Vector3d r = q - p;
                double gu = r * d[0], gv = r * d[1];
                double a = d[0] * d[0] + r * d[2], b = d[0] * d[1] + r * d[3], c = d[1] * d[1] + r * d[4];
                double det = a * c - b * b;
                double stepU, stepV;
                if (Math.Abs(det) > 1e-300 && a > 0 && c > 0 && det > 0) { stepU = (c * gu - b * gv) / det; stepV = (a * gv - b * gu) / det; }
                else { stepU = gu / Math.Max(d[0] * d[0], 1e-300); stepV = gv / Math.Max(d[1] * d[1], 1e-300); }
                double nu2 = Math.Max(du.Min, Math.Min(du.Max, u - stepU)), nv2 = Math.Max(dv.Min, Math.Min(dv.Max, v - stepV));
                bool done = Math.Abs(nu2 - u) < 1e-13 * (1 + du.Length) && Math.Abs(nv2 - v) < 1e-13 * (1 + dv.Length);
                u = nu2; v = nv2;
                if (done) break;
            }
            double dist = s.PointAt(u, v).DistanceToSquared(p);
            if (dist < bestD) { bestD = dist; best = new Point2d(u, v); }
        }
        return best;
    }

    /// <summary>The parameter in dom where the point function comes nearest to p: samples, then a golden-section search.</summary>
    internal static double ClosestParam(Func<double, Point3d> f, Interval dom, Point3d p, int samples = 32)
    {
        int best = 0;
        double bestD = double.MaxValue;
        for (int i = 0; i <= samples; i++)
        {
            double d = f(dom.ParameterAt(i / (double)samples)).DistanceToSquared(p);
            if (d < bestD) { bestD = d; best = i; }
        }
        double a = dom.ParameterAt(Math.Max(0, best - 1) / (double)samples), b = dom.ParameterAt(Math.Min(samples, best + 1) / (double)samples);
        const double g = 0.6180339887498949;
        double x1 = b - g * (b - a), x2 = a + g * (b - a), f1 = f(x1).DistanceToSquared(p), f2 = f(x2).DistanceToSquared(p);
        for (int it = 0; it < 80 && Math.Abs(b - a) > 1e-14 * (1 + Math.Abs(a)); it++)
        {
            if (f1 < f2) { b = x2; x2 = x1; f2 = f1; x1 = b - g * (b - a); f1 = f(x1).DistanceToSquared(p); }
            else { a = x1; x1 = x2; f1 = f2; x2 = a + g * (b - a); f2 = f(x2).DistanceToSquared(p); }
        }
        double t = (a + b) / 2;
        foreach (double end in new[] { dom.Min, dom.Max })
            if (f(end).DistanceToSquared(p) < f(t).DistanceToSquared(p)) t = end;
        return t;
    }

    /// <summary>The interpolating B-spline's control points through rows Q at parameters t (degree p, knots by averaging).</summary>
    internal static double[][] Interpolate(double[] t, double[][] Q, int p, out double[] knots)
    {
        int n = t.Length;
        var U = new double[n + p + 1];
        for (int i = 0; i <= p; i++) { U[i] = t[0]; U[n + i] = t[n - 1]; }
        for (int j = 1; j < n - p; j++) U[j + p] = t.Skip(j).Take(p).Average();
        knots = U.Skip(1).Take(n + p - 1).ToArray();
        var A = new double[n][];
        for (int k = 0; k < n; k++) A[k] = Basis(U, p, n, t[k]);
        var X = Q.Select(r => (double[])r.Clone()).ToArray();
        for (int c = 0; c < n; c++)
        {
            int piv = c;
            for (int r = c + 1; r < n; r++) if (Math.Abs(A[r][c]) > Math.Abs(A[piv][c])) piv = r;
            (A[c], A[piv]) = (A[piv], A[c]);
            (X[c], X[piv]) = (X[piv], X[c]);
            for (int r = 0; r < n; r++)
            {
                if (r == c || A[r][c] == 0) continue;
                double m = A[r][c] / A[c][c];
                for (int k = c; k < n; k++) A[r][k] -= m * A[c][k];
                for (int k = 0; k < X[r].Length; k++) X[r][k] -= m * X[c][k];
            }
        }
        for (int r = 0; r < n; r++) for (int k = 0; k < X[r].Length; k++) X[r][k] /= A[r][r];
        return X;
    }

    private static double[] Basis(double[] U, int p, int n, double t)
    {
        var N = new double[U.Length - 1];
        int span = p;
        while (span < n - 1 && t >= U[span + 1]) span++;
        N[span] = 1;
        for (int d = 1; d <= p; d++)
            for (int i = 0; i + d + 1 < U.Length; i++)
            {
                double l = U[i + d] - U[i], r = U[i + d + 1] - U[i + 1];
                N[i] = (l > 0 ? (t - U[i]) / l * N[i] : 0) + (r > 0 ? (U[i + d + 1] - t) / r * N[i + 1] : 0);
            }
        return N.Take(n).ToArray();
    }

    /// <summary>A curve through the points: cubic (or lower for few points) with chord-length parameters; a line when they are collinear.</summary>
    internal static Curve Through(IList<Point3d> pts, double tol = 1e-9)
    {
        var ps = pts.Where((q, i) => i == 0 || q.DistanceTo(pts[i - 1]) > 1e-12).ToList();
        if (ps.Count < 2) return null;
        var line = new Line(ps[0], ps[ps.Count - 1]);
        if (ps.Count == 2 || (line.Length > tol && ps.All(q => line.DistanceTo(q, true) <= tol * (1 + line.Length)))) return new LineCurve(line);
        var t = new double[ps.Count];
        for (int i = 1; i < ps.Count; i++) t[i] = t[i - 1] + ps[i].DistanceTo(ps[i - 1]);
        int deg = Math.Min(3, ps.Count - 1);
        var cps = Interpolate(t, ps.Select(q => new[] { q.X, q.Y, q.Z }).ToArray(), deg, out double[] knots);
        var nc = new NurbsCurve(3, false, deg + 1, ps.Count);
        for (int i = 0; i < knots.Length; i++) nc.Knots[i] = knots[i];
        for (int i = 0; i < cps.Length; i++) nc.Points.SetPoint(i, cps[i][0], cps[i][1], cps[i][2]);
        return nc;
    }

    /// <summary>The curve's parameters at n + 1 even steps and at its kinks (G1 breaks inside it), in order; the kinks
    /// also on their own.</summary>
    internal static List<double> Samples(Curve c, int n, out List<double> kinks)
    {
        kinks = new List<double>();
        for (double t0 = c.Domain.Min; c.GetNextDiscontinuity(Continuity.G1_continuous, t0, c.Domain.Max, out double k) && k < c.Domain.Max; t0 = k) kinks.Add(k);
        return Enumerable.Range(0, n + 1).Select(i => c.Domain.ParameterAt(i / (double)n)).Concat(kinks).Distinct().OrderBy(x => x).ToList();
    }

    /// <summary>The curves turned to run the same way as the first.</summary>
    internal static List<Curve> Aligned(IList<Curve> curves)
    {
        var list = new List<Curve> { curves[0] };
        for (int i = 1; i < curves.Count; i++)
        {
            Curve c = curves[i], prev = list[i - 1];
            if (!c.IsClosed && c.PointAtStart.DistanceTo(prev.PointAtStart) + c.PointAtEnd.DistanceTo(prev.PointAtEnd) > c.PointAtEnd.DistanceTo(prev.PointAtStart) + c.PointAtStart.DistanceTo(prev.PointAtEnd))
            {
                c = c.DuplicateCurve();
                c.Reverse();
            }
            list.Add(c);
        }
        return list;
    }

    /// <summary>A surface through the sections in their order: u along the sections, v across them.</summary>
    internal static NurbsSurface Loft(IList<Curve> sections, bool straight)
    {
        var ncs = sections.Select(c =>
        {
            var n = c.ToNurbsCurve();
            n.Domain = new Interval(0, 1);
            if (!n.Knots.IsClampedStart || !n.Knots.IsClampedEnd) n.Knots.ClampEnd(CurveEnd.Both);
            return n;
        }).ToList();
        int deg = ncs.Max(n => n.Degree);
        bool rational = ncs.Any(n => n.IsRational);
        foreach (var n in ncs)
        {
            if (n.Degree < deg) n.IncreaseDegree(deg);
            if (rational) n.Points.MakeRational();
        }
        // merge the interior knots: each curve gets every knot with the largest multiplicity any has
        var need = new List<(double k, int m)>();
        foreach (var n in ncs)
            foreach (var g in Interior(n))
            {
                int i = need.FindIndex(x => Math.Abs(x.k - g.k) < 1e-9);
                if (i < 0) need.Add(g); else if (need[i].m < g.m) need[i] = (need[i].k, g.m);
            }
        foreach (var n in ncs)
            foreach (var (k, m) in need)
            {
                int have = Interior(n).Where(x => Math.Abs(x.k - k) < 1e-9).Select(x => x.m).FirstOrDefault();
                if (have < m) n.Knots.InsertKnot(k, m - have);
            }
        int count = ncs[0].Points.Count;
        if (ncs.Any(n => n.Points.Count != count))
        {
            // not made compatible: each section resampled to a cubic through the same parameters
            count = Math.Max(8, 2 * ncs.Max(n => n.Points.Count));
            var t = Enumerable.Range(0, count).Select(i => i / (count - 1.0)).ToArray();
            rational = false;
            deg = 3;
            ncs = ncs.Select(n =>
            {
                var cps = Interpolate(t, t.Select(x => { var q = n.PointAt(x); return new[] { q.X, q.Y, q.Z }; }).ToArray(), 3, out double[] knots);
                var r = new NurbsCurve(3, false, 4, count);
                for (int i = 0; i < knots.Length; i++) r.Knots[i] = knots[i];
                for (int i = 0; i < count; i++) r.Points.SetPoint(i, cps[i][0], cps[i][1], cps[i][2]);
                return r;
            }).ToList();
        }
        int rows = ncs.Count;
        // v parameters: chord lengths between the sections' control polygons
        var tv = new double[rows];
        for (int r = 1; r < rows; r++)
            tv[r] = tv[r - 1] + Math.Max(1e-9, Enumerable.Range(0, count).Average(i => ncs[r].Points[i].Location.DistanceTo(ncs[r - 1].Points[i].Location)));
        int dv = straight ? 1 : Math.Min(3, rows - 1);
        var s = NurbsSurface.Create(3, rational, deg + 1, dv + 1, count, rows);
        for (int i = 0; i < ncs[0].Knots.Count; i++) s.KnotsU[i] = ncs[0].Knots[i];
        for (int i = 0; i < count; i++)
        {
            var q = ncs.Select(n => { var cp = n.Points[i]; return new[] { cp.Location.X * cp.Weight, cp.Location.Y * cp.Weight, cp.Location.Z * cp.Weight, cp.Weight }; }).ToArray();
            double[] kv = tv;
            double[][] cps = q;
            if (dv > 1) cps = Interpolate(tv, q, dv, out kv);
            if (i == 0) for (int k = 0; k < kv.Length; k++) s.KnotsV[k] = kv[k];
            for (int j = 0; j < rows; j++) s.Points.SetControlPoint(i, j, new ControlPoint(cps[j][0], cps[j][1], cps[j][2], cps[j][3]));
        }
        return s;
    }

    private static IEnumerable<(double k, int m)> Interior(NurbsCurve n)
    {
        var d = n.Domain;
        return Enumerable.Range(0, n.Knots.Count).Select(i => n.Knots[i]).Where(k => k > d.Min + 1e-9 && k < d.Max - 1e-9)
            .GroupBy(k => Math.Round(k, 9)).Select(g => (g.First(), g.Count()));
    }
}
