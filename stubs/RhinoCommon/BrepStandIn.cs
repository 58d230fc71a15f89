// Stand-in for the members of RhinoCommon's Brep, BrepFace and BrepEdge that Rhino3dm lacks.
// Rhino's kernel does the topology work there; here a small one (BrepKernel) takes a brep apart into
// face descriptions (surface, orientation, loops of trims, each with its 2D curve and its 3D curve) and
// puts them together again through Rhino3dm's brep-building calls (AddSurface, Loops.Add, Edges.Add,
// Trims.Add ...), which work at run time (its CreateTrimmedPlane with several loops does not).
// - JoinBreps: the faces of all the breps put into one: trims whose 3D curves coincide within the
//   tolerance (edges first cut at vertices of others lying on them) share an edge; faces are flipped to
//   agree and closed pieces turned outward; one brep per connected group. Rhino3dm cannot set an edge's
//   tolerance (Edges.Add ignores it, the setter does nothing), so it is written into the brep's archive.
// - CreatePlanarBreps: the curves joined, the closed ones grouped by plane and nested by containment
//   (holes at odd depth), each outer loop with its holes a face on a PlaneSurface.
// - Split: faces are cut in their (u,v) space along chains: the cutter's plane (the unbounded plane of
//   its first face) traced over each face crossing it, or the splitters (joined curves lying wholly on
//   one face: closed, or running from edge to edge) pulled onto the face, each piece between their kinks
//   refitted on its own, so their corners stay corners. The pieces are the connected groups, cut edges
//   left apart; no cut gives an empty array.
// - GetArea/GetVolume: Green's theorem over each face's trim loops with Gauss quadrature, so trimmed
//   faces are exact up to the quadrature; GetVolume gives 0 for a brep that is not closed.
// - MergeCoplanarFaces, MergeAllEdges: the brep rebuilt with the merged faces or edges, in place.
// - CapPlanarHoles: the naked edges joined into loops, the planar ones capped and joined on (a copy
//   of the brep when there is nothing to cap).
// - ClosestPoint: each face's surface closest point, or the nearest point of its trims when that lies
//   outside the face; the component index is always the face's.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

public static class BrepStandIn
{
    extension(Brep)
    {
        public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed)
        {
            var list = curves.Where(c => c != null).ToList();
            if (list.Count < 2) return new Brep[0];
            list = Fit.Aligned(list);
            if (closed) list.Add(list[0]);
            var s = Fit.Loft(list, loftType == LoftType.Straight);
            return s == null ? new Brep[0] : new[] { Brep.CreateFromSurface(s) };
        }

        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            tolerance = Math.Max(tolerance, 1e-6);
            var loops = Curve.JoinCurves(inputLoops.Where(c => c != null), tolerance)
                .Where(c => c.IsClosed || c.PointAtStart.DistanceTo(c.PointAtEnd) <= tolerance).ToList();
            var result = new List<Brep>();
            while (loops.Count > 0)
            {
                if (!loops[0].TryGetPlane(out Plane plane, tolerance)) { loops.RemoveAt(0); continue; }
                var group = loops.Where(c => c.IsInPlane(plane, tolerance)).ToList();
                loops.RemoveAll(group.Contains);
                result.AddRange(BrepKernel.PlanarFaces(plane, group).SelectMany(f => BrepKernel.Assemble(new[] { f }, tolerance)));
            }
            return result.ToArray();
        }

        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance) => Brep.CreatePlanarBreps(new[] { inputLoop }, tolerance);

        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance, double angleTolerance)
        {
            var faces = brepsToJoin.Where(b => b != null).SelectMany(b => b.Faces.Select(BrepKernel.Describe)).ToList();
            if (faces.Count == 0) return new Brep[0];
            return BrepKernel.Assemble(faces, tolerance);
        }
    }

    extension(Brep brep)
    {
        public Brep CapPlanarHoles(double tolerance)
        {
            var naked = brep.DuplicateNakedEdgeCurves(true, true);
            var caps = naked.Length == 0 ? new Brep[0] : Brep.CreatePlanarBreps(Curve.JoinCurves(naked, tolerance), tolerance);
            if (caps.Length == 0) return brep.DuplicateBrep();
            var parts = Brep.JoinBreps(caps.Concat(new[] { brep }), tolerance, 0.01);
            if (parts.Length == 1) return parts[0];
            var all = new Brep();
            foreach (var p in parts) all.Append(p);
            return all;
        }

        public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal)
        {
            closestPoint = Point3d.Unset; ci = ComponentIndex.Unset; s = t = double.NaN; normal = Vector3d.Unset;
            if (!testPoint.IsValid) return false;
            double best = double.MaxValue;
            int bestFace = -1;
            Point2d bestUV = Point2d.Unset;
            for (int fi = 0; fi < brep.Faces.Count; fi++)
            {
                var f = brep.Faces[fi];
                if (f.GetBoundingBox(false).ClosestPoint(testPoint).DistanceTo(testPoint) >= best) continue;
                var uv = Fit.ClosestUV(f, testPoint, f.Domain(0), f.Domain(1));
                if (!BrepKernel.Inside(BrepKernel.Polys(f), uv))
                {
                    double near = double.MaxValue;
                    foreach (var loop in f.Loops)
                        foreach (var trim in loop.Trims)
                        {
                            var c2 = trim.DuplicateCurve();
                            double par = Fit.ClosestParam(x => BrepKernel.At(f, c2, x), c2.Domain, testPoint);
                            double d = BrepKernel.At(f, c2, par).DistanceTo(testPoint);
                            if (d < near) { near = d; uv = new Point2d(c2.PointAt(par)); }
                        }
                }
                double dist = f.PointAt(uv.X, uv.Y).DistanceTo(testPoint);
                if (dist < best) { best = dist; bestFace = fi; bestUV = uv; }
            }
            if (bestFace < 0 || (maximumDistance > 0 && best > maximumDistance)) return false;
            var face = brep.Faces[bestFace];
            closestPoint = face.PointAt(bestUV.X, bestUV.Y);
            ci = new ComponentIndex(ComponentIndexType.BrepFace, bestFace);
            s = bestUV.X; t = bestUV.Y;
            normal = face.NormalAt(s, t);
            return true;
        }

        public double GetArea(double relativeTolerance, double absoluteTolerance) => BrepKernel.Integral(brep, false);

        public double GetVolume(double relativeTolerance, double absoluteTolerance) => brep.IsSolid ? Math.Abs(BrepKernel.Integral(brep, true)) : 0;

        public bool MergeCoplanarFaces(double tolerance)
        {
            int n = brep.Faces.Count;
            var planes = new Plane[n];
            var planar = new bool[n];
            var root = Enumerable.Range(0, n).ToArray();
            int Find(int i) => root[i] == i ? i : root[i] = Find(root[i]);
            for (int i = 0; i < n; i++)
            {
                var f = brep.Faces[i];
                planar[i] = f.TryGetPlane(out Plane pl, tolerance);
                planes[i] = new Plane(pl.Origin, f.NormalAt(f.Domain(0).Mid, f.Domain(1).Mid));
            }
            foreach (var e in brep.Edges)
            {
                var af = e.AdjacentFaces();
                if (af.Length == 2 && af[0] != af[1] && planar[af[0]] && planar[af[1]] && planes[af[0]].ZAxis * planes[af[1]].ZAxis > Math.Cos(0.01)
                    && Math.Abs(planes[af[0]].DistanceTo(planes[af[1]].Origin)) <= tolerance)
                    root[Find(af[0])] = Find(af[1]);
            }
            var groups = Enumerable.Range(0, n).GroupBy(Find).ToList();
            if (groups.All(g => g.Count() == 1)) return false;
            var faces = new List<FaceDesc>();
            foreach (var g in groups)
            {
                if (g.Count() == 1) { faces.Add(BrepKernel.Describe(brep.Faces[g.First()])); continue; }
                var set = new HashSet<int>(g);
                var outline = new List<Curve>();
                foreach (int fi in g)
                    foreach (var loop in brep.Faces[fi].Loops)
                        foreach (var trim in loop.Trims)
                        {
                            var af = trim.Edge?.AdjacentFaces();
                            if (af == null || (af.Length == 2 && af[0] != af[1] && set.Contains(af[0]) && set.Contains(af[1]))) continue;
                            outline.Add(trim.Edge.DuplicateCurve());
                        }
                faces.AddRange(BrepKernel.PlanarFaces(planes[g.Key], Curve.JoinCurves(outline, tolerance).ToList()));
            }
            BrepKernel.Replace(brep, BrepKernel.Assemble(faces, tolerance));
            return true;
        }

        public Brep[] Split(IEnumerable<Curve> splitters, double intersectionTolerance)
        {
            double tol = Math.Max(intersectionTolerance, 1e-6), near = Math.Max(10 * tol, 1e-3);
            var curves = Curve.JoinCurves(splitters.Where(c => c != null), tol);
            var faces = new List<FaceDesc>();
            bool cut = false;
            foreach (var face in brep.Faces)
            {
                var d = BrepKernel.Describe(face);
                var polys = d.Loops.Select(BrepKernel.Poly).ToList();
                var box = face.GetBoundingBox(false);
                box.Inflate(near);
                var chains = new List<Chain>();
                var closed = new List<Tr>();
                foreach (var c in curves)
                {
                    if (!BoundingBox.Intersection(box, c.GetBoundingBox(false)).IsValid) continue;
                    var c2 = BrepKernel.OnFace(face, c, near, polys);
                    if (c2 == null) continue;
                    if (c.IsClosed) { closed.Add(new Tr(c2, c.DuplicateCurve(), false)); continue; }
                    var a = BrepKernel.NearestOnLoops(d, c.PointAtStart);
                    var b = BrepKernel.NearestOnLoops(d, c.PointAtEnd);
                    if (a.dist <= near && b.dist <= near)
                        chains.Add(new Chain { La = a.l, Ta = a.t, Pa = a.p, Lb = b.l, Tb = b.t, Pb = b.p, C2 = c2, C3 = c.DuplicateCurve() });
                }
                var pieces = chains.Count + closed.Count == 0 ? new List<FaceDesc> { d } : BrepKernel.SplitFace(d, chains, closed);
                cut |= pieces.Count > 1;
                faces.AddRange(pieces);
            }
            return cut ? BrepKernel.Assemble(faces, tol) : new Brep[0];
        }

        public Brep[] Split(Brep cutter, double intersectionTolerance)
        {
            if (cutter == null || cutter.Faces.Count == 0) return new Brep[0];
            double tol = Math.Max(intersectionTolerance, 1e-6);
            var cf = cutter.Faces[0];
            if (!cf.TryGetPlane(out Plane plane, tol)) cf.FrameAt(cf.Domain(0).Mid, cf.Domain(1).Mid, out plane);
            Func<Point3d, double> F = plane.DistanceTo;
            var sides = new[] { new List<FaceDesc>(), new List<FaceDesc>() };
            bool cut = false;
            foreach (var face in brep.Faces)
            {
                var d = BrepKernel.Describe(face);
                var (lo, hi) = BrepKernel.Range(d, F);
                if (hi <= tol) { sides[1].Add(d); continue; }
                if (lo >= -tol) { sides[0].Add(d); continue; }
                var chains = Trace.Contours(d, F, tol);
                var pieces = chains.Count > 0 ? BrepKernel.SplitFace(d, chains, null) : new List<FaceDesc> { d };
                cut |= pieces.Count > 1;
                foreach (var p in pieces)
                {
                    var (plo, phi) = BrepKernel.Range(p, F);
                    sides[phi >= -plo ? 0 : 1].Add(p);
                }
            }
            if (!cut) return new Brep[0];
            return sides.Where(s => s.Count > 0).SelectMany(s => BrepKernel.Assemble(s, tol)).ToArray();
        }
    }

    extension(BrepEdge edge)
    {
        /// <summary>True when the edge has two trims and the faces' normals agree along it within the angle.</summary>
        public bool IsSmoothManifoldEdge(double angleToleranceRadians)
        {
            var ti = edge.TrimIndices();
            if (ti.Length != 2) return false;
            var b = edge.Brep;
            for (int k = 0; k < 5; k++)
            {
                Point3d p = edge.PointAt(edge.Domain.ParameterAt((k + 0.5) / 5));
                var n = ti.Select(i =>
                {
                    var f = b.Trims[i].Face;
                    var uv = Fit.ClosestUV(f, p, f.Domain(0), f.Domain(1));
                    return f.NormalAt(uv.X, uv.Y);
                }).ToArray();
                if (Vector3d.VectorAngle(n[0], n[1]) > angleToleranceRadians) return false;
            }
            return true;
        }
    }

    extension(BrepEdgeList edges)
    {
        /// <summary>Joins runs of edges that meet at a vertex of two edges, border the same faces and are tangent there; gives the edge count after.</summary>
        public int MergeAllEdges(double angleTolerance)
        {
            if (edges.Count == 0) return 0;
            var brep = edges[0].Brep;
            bool Mergeable(BrepTrim a, BrepTrim b) =>
                a.Edge != null && b.Edge != null && a.Edge.EdgeIndex != b.Edge.EdgeIndex && a.EndVertex.EdgeIndices().Length == 2
                && a.Edge.AdjacentFaces().OrderBy(x => x).SequenceEqual(b.Edge.AdjacentFaces().OrderBy(x => x))
                && Vector3d.VectorAngle(BrepKernel.Dir3(a).TangentAtEnd, BrepKernel.Dir3(b).TangentAtStart) <= angleTolerance;
            bool any = false;
            var faces = new List<FaceDesc>();
            foreach (var face in brep.Faces)
            {
                var d = BrepKernel.Describe(face);
                var loops = BrepKernel.Loops(face);
                for (int li = 0; li < loops.Count; li++)
                {
                    var trims = loops[li];
                    int n = trims.Count, start = Enumerable.Range(0, n).FirstOrDefault(i => !Mergeable(trims[(i + n - 1) % n], trims[i]));
                    var merged = new List<Tr>();
                    for (int k = 0; k < n; k++)
                    {
                        int i = (start + k) % n;
                        if (k > 0 && Mergeable(trims[(i + n - 1) % n], trims[i]))
                        {
                            var last = merged[merged.Count - 1];
                            merged[merged.Count - 1] = new Tr(BrepKernel.Join(last.C2, d.Loops[li][i].C2), BrepKernel.Join(last.C3, d.Loops[li][i].C3));
                            any = true;
                        }
                        else merged.Add(d.Loops[li][i]);
                    }
                    d.Loops[li] = merged;
                }
                faces.Add(d);
            }
            if (any) BrepKernel.Replace(brep, BrepKernel.Assemble(faces, Math.Max(1e-6, edges.Max(e => e.Tolerance))));
            return brep.Edges.Count;
        }
    }

    extension(BrepFace face)
    {
        public bool ShrinkSurfaceToEdge() => face.ShrinkFace(BrepFace.ShrinkDisableSide.ShrinkAllSides);
    }
}

/// <summary>A trim of a face description: its 2D curve and its 3D curve (null for a singular trim), both in the loop's direction.</summary>
internal sealed class Tr
{
    public Curve C2, C3;
    public bool Share;
    public Tr(Curve c2, Curve c3, bool share = true) { C2 = c2; C3 = c3; Share = share; }
    public Tr Reversed()
    {
        var a = C2.DuplicateCurve();
        a.Reverse();
        var b = C3?.DuplicateCurve();
        b?.Reverse();
        return new Tr(a, b, Share);
    }
}

/// <summary>A face to build: its surface, orientation, and loops (the outer one first).</summary>
internal sealed class FaceDesc
{
    public Surface S;
    public bool Rev;
    public List<List<Tr>> Loops = new List<List<Tr>>();
}

/// <summary>A cut across a face from one point of its loops (loop, trim, trim parameter) to another.</summary>
internal sealed class Chain
{
    public int La, Ta, Lb, Tb;
    public double Pa, Pb;
    public Curve C2, C3;
}

internal static class BrepKernel
{
    internal static List<List<BrepTrim>> Loops(BrepFace f) =>
        f.Loops.OrderBy(l => l.LoopType == BrepLoopType.Outer ? 0 : 1).Select(l => l.Trims.ToList()).ToList();

    /// <summary>The trim's edge curve in the trim's direction.</summary>
    internal static Curve Dir3(BrepTrim t)
    {
        var e = t.Edge?.DuplicateCurve();
        if (e != null && t.IsReversed()) e.Reverse();
        return e;
    }

    internal static FaceDesc Describe(BrepFace f)
    {
        var d = new FaceDesc { S = f.DuplicateSurface(), Rev = f.OrientationIsReversed };
        foreach (var loop in Loops(f)) d.Loops.Add(loop.Select(t => new Tr(t.DuplicateCurve(), Dir3(t))).ToList());
        return d;
    }

    internal static Point3d At(Surface s, Curve c2, double t)
    {
        var p = c2.PointAt(t);
        return s.PointAt(p.X, p.Y);
    }

    internal static Curve Join(Curve a, Curve b)
    {
        var j = Curve.JoinCurves(new[] { a, b }, 1e-3, true);
        if (j.Length == 1) return j[0];
        var pc = new PolyCurve();
        pc.Append(a.DuplicateCurve());
        pc.Append(b.DuplicateCurve());
        return pc;
    }

    internal static void Replace(Brep target, Brep[] parts)
    {
        for (int i = target.Faces.Count - 1; i >= 0; i--) target.Faces.RemoveAt(i);
        target.Compact();
        foreach (var p in parts) target.Append(p);
    }

    // ---- 2D regions: loops sampled into polygons in (u,v)
    internal static List<Point2d> Poly(Curve c2)
    {
        int n = Math.Max(24, c2.SpanCount * 8);
        return Enumerable.Range(0, n).Select(i => new Point2d(c2.PointAt(c2.Domain.ParameterAt(i / (double)n)))).ToList();
    }

    internal static List<Point2d> Poly(List<Tr> loop) => loop.SelectMany(t => Poly(t.C2)).ToList();

    internal static List<List<Point2d>> Polys(BrepFace f) => f.Loops.Select(l => Poly(l.To2dCurve())).ToList();

    internal static double Area(List<Point2d> p)
    {
        double a = 0;
        for (int i = 0; i < p.Count; i++) { var q = p[(i + 1) % p.Count]; a += p[i].X * q.Y - q.X * p[i].Y; }
        return a / 2;
    }

    internal static bool Inside(List<List<Point2d>> polys, Point2d p) => polys.Count(poly => Inside(poly, p)) % 2 == 1;

    internal static bool Inside(List<Point2d> poly, Point2d p)
    {
        bool inside = false;
        for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y) && p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                inside = !inside;
        return inside;
    }

    /// <summary>The lowest and highest value of F over the face's boundary and the inside points of a grid.</summary>
    internal static (double lo, double hi) Range(FaceDesc f, Func<Point3d, double> F)
    {
        var polys = f.Loops.Select(Poly).ToList();
        var vals = polys.SelectMany(p => p).Select(p => F(f.S.PointAt(p.X, p.Y))).ToList();
        var box = new BoundingBox(polys.SelectMany(p => p).Select(p => new Point3d(p.X, p.Y, 0)));
        for (int i = 1; i < 12; i++)
            for (int j = 1; j < 12; j++)
            {
                var p = new Point2d(box.Min.X + (box.Max.X - box.Min.X) * i / 12, box.Min.Y + (box.Max.Y - box.Min.Y) * j / 12);
                if (Inside(polys, p)) vals.Add(F(f.S.PointAt(p.X, p.Y)));
            }
        return (vals.Min(), vals.Max());
    }

    /// <summary>The curve pulled onto the face as a (u,v) curve, each piece between its kinks fitted through its
    /// samples, or null when it does not lie on the face.</summary>
    internal static Curve OnFace(BrepFace face, Curve c, double near, List<List<Point2d>> polys)
    {
        int n = Math.Max(32, c.SpanCount * 8);
        var runs = new List<List<Point3d>> { new List<Point3d>() };
        foreach (double t in Fit.Samples(c, n, out var kinks))
        {
            var p = c.PointAt(t);
            var q = Fit.ClosestUV(face, p, face.Domain(0), face.Domain(1));
            if (face.PointAt(q.X, q.Y).DistanceTo(p) > near) return null;
            runs[runs.Count - 1].Add(new Point3d(q.X, q.Y, 0));
            // the pieces meet at the curve's kinks, so corners stay corners
            if (kinks.Contains(t)) runs.Add(new List<Point3d> { new Point3d(q.X, q.Y, 0) });
        }
        Curve c2 = Fit.Through(runs[0]);
        if (runs.Count > 1)
        {
            var pulled = new PolyCurve();
            pulled.Append(c2);
            foreach (var run in runs.Skip(1)) pulled.Append(Fit.Through(run));
            c2 = pulled;
        }
        return Inside(polys, new Point2d(c2.PointAt(c2.Domain.Mid))) ? c2 : null;
    }

    internal static (int l, int t, double p, double dist) NearestOnLoops(FaceDesc f, Point3d p)
    {
        var best = (l: -1, t: -1, p: 0.0, dist: double.MaxValue);
        for (int l = 0; l < f.Loops.Count; l++)
            for (int t = 0; t < f.Loops[l].Count; t++)
            {
                var c = f.Loops[l][t].C2;
                double par = Fit.ClosestParam(x => At(f.S, c, x), c.Domain, p);
                double d = At(f.S, c, par).DistanceTo(p);
                if (d < best.dist) best = (l, t, par, d);
            }
        return best;
    }

    // ---- planar faces
    internal static List<FaceDesc> PlanarFaces(Plane plane, List<Curve> loops)
    {
        var toPlane = Transform.PlaneToPlane(plane, Plane.WorldXY);
        var items = loops.Select(c =>
        {
            var c3 = c.DuplicateCurve();
            var c2 = c.DuplicateCurve();
            c2.Transform(toPlane);
            var poly = Poly(c2);
            if (Area(poly) < 0) { c2.Reverse(); c3.Reverse(); poly.Reverse(); }
            return (tr: new Tr(c2, c3), poly, area: Area(poly));
        }).ToList();
        int Depth(int i) => Enumerable.Range(0, items.Count).Count(j => j != i && Inside(items[j].poly, items[i].poly[0]));
        var depth = Enumerable.Range(0, items.Count).Select(Depth).ToList();
        var all = items.SelectMany(x => x.poly).ToList();
        var surface = new PlaneSurface(plane, new Interval(all.Min(p => p.X) - 1, all.Max(p => p.X) + 1), new Interval(all.Min(p => p.Y) - 1, all.Max(p => p.Y) + 1));
        var faces = new List<FaceDesc>();
        for (int i = 0; i < items.Count; i++)
        {
            if (depth[i] % 2 == 1) continue;
            var f = new FaceDesc { S = surface };
            f.Loops.Add(new List<Tr> { items[i].tr });
            for (int j = 0; j < items.Count; j++)
                if (depth[j] == depth[i] + 1 && Inside(items[i].poly, items[j].poly[0]))
                    f.Loops.Add(new List<Tr> { items[j].tr.Reversed() });
            faces.Add(f);
        }
        return faces;
    }

    // ---- cutting a face along chains (edge to edge) and closed cuts inside it
    internal static List<FaceDesc> SplitFace(FaceDesc f, List<Chain> chains, List<Tr> closed)
    {
        // split the loops' trims at the chain ends; a node is the start of a piece in a loop
        var ends = chains.SelectMany((c, i) => new[] { (l: c.La, t: c.Ta, p: c.Pa, chain: i, atA: true), (l: c.Lb, t: c.Tb, p: c.Pb, chain: i, atA: false) }).ToList();
        var nodeOf = new (int l, int k)[ends.Count];
        var loops = new List<List<Tr>>();
        for (int li = 0; li < f.Loops.Count; li++)
        {
            var loop = new List<Tr>();
            for (int ti = 0; ti < f.Loops[li].Count; ti++)
            {
                var t = f.Loops[li][ti];
                var d = t.C2.Domain;
                double eps = 1e-9 * (1 + d.Length);
                var mine = Enumerable.Range(0, ends.Count).Where(e => ends[e].l == li && ends[e].t == ti).ToList();
                var inner = mine.Select(e => ends[e].p).Where(p => p > d.Min + eps && p < d.Max - eps).OrderBy(p => p).ToList();
                var pieces = inner.Count > 0 ? SplitTr(f.S, t, inner) : new List<Tr> { t };
                foreach (int e in mine)
                {
                    double p = ends[e].p;
                    int k = p <= d.Min + eps ? 0 : p >= d.Max - eps ? pieces.Count : 1 + inner.FindIndex(x => x == p);
                    nodeOf[e] = (li, loop.Count + k);
                }
                loop.AddRange(pieces);
            }
            for (int e = 0; e < ends.Count; e++) if (nodeOf[e].l == li && nodeOf[e].k == loop.Count) nodeOf[e] = (li, 0);
            loops.Add(loop);
        }
        var byNode = new Dictionary<(int, int), int>();
        for (int e = 0; e < ends.Count; e++)
        {
            if (byNode.ContainsKey(nodeOf[e])) return new List<FaceDesc> { f };
            byNode[nodeOf[e]] = e;
        }
        // the chains, their ends set on the nodes
        var cuts = chains.Select((c, i) =>
        {
            Tr a = loops[nodeOf[2 * i].l][nodeOf[2 * i].k], b = loops[nodeOf[2 * i + 1].l][nodeOf[2 * i + 1].k];
            var c2 = c.C2.DuplicateCurve();
            var c3 = c.C3.DuplicateCurve();
            c2.SetStartPoint(a.C2.PointAtStart); c2.SetEndPoint(b.C2.PointAtStart);
            c3.SetStartPoint(At(f.S, a.C2, a.C2.Domain.Min)); c3.SetEndPoint(At(f.S, b.C2, b.C2.Domain.Min));
            return new Tr(c2, c3, false);
        }).ToList();
        // walk the regions: an arc of a loop from a node to the next, then the chain leaving that node
        var cycles = new List<List<Tr>>();
        var used = new HashSet<(int, int)>();
        foreach (var startNode in byNode.Keys.ToList())
        {
            if (used.Contains(startNode)) continue;
            var cycle = new List<Tr>();
            var node = startNode;
            for (int guard = 0; ; guard++)
            {
                if (!used.Add(node) || guard > 10000) return new List<FaceDesc> { f };
                var loop = loops[node.Item1];
                int k = node.Item2;
                do { cycle.Add(loop[k]); k = (k + 1) % loop.Count; } while (!byNode.ContainsKey((node.Item1, k)));
                int e = byNode[(node.Item1, k)];
                cycle.Add(ends[e].atA ? cuts[ends[e].chain] : cuts[ends[e].chain].Reversed());
                node = nodeOf[e ^ 1];
                if (node == startNode) break;
            }
            cycles.Add(cycle);
        }
        // nest the cycles, the untouched loops and the closed cuts (each both ways round) into faces
        var cands = cycles.Concat(loops.Where((l, i) => !byNode.Keys.Any(n => n.Item1 == i)))
            .Select(l => (loop: l, poly: Poly(l), twin: -1)).ToList();
        foreach (var c in closed ?? new List<Tr>())
        {
            var ccw = Area(Poly(c.C2)) > 0 ? c : c.Reversed();
            cands.Add((new List<Tr> { ccw }, Poly(ccw.C2), cands.Count + 1));
            cands.Add((new List<Tr> { ccw.Reversed() }, Poly(ccw.Reversed().C2), cands.Count - 1));
        }
        var areas = cands.Select(c => Area(c.poly)).ToList();
        var outers = Enumerable.Range(0, cands.Count).Where(i => areas[i] > 0).ToList();
        var faces = outers.Select(i => new FaceDesc { S = f.S, Rev = f.Rev, Loops = { cands[i].loop } }).ToList();
        for (int h = 0; h < cands.Count; h++)
        {
            if (areas[h] >= 0) continue;
            var p = cands[h].poly[0];
            var home = outers.Where(o => o != cands[h].twin && Inside(cands[o].poly, p)).OrderBy(o => areas[o]).ToList();
            if (home.Count > 0) faces[outers.IndexOf(home[0])].Loops.Add(cands[h].loop);
        }
        return faces.Count > 0 ? faces : new List<FaceDesc> { f };
    }

    /// <summary>The trim cut at the given parameters of its 2D curve, its 3D curve cut at the matching points.</summary>
    internal static List<Tr> SplitTr(Surface s, Tr t, List<double> pars2d)
    {
        var p2 = new[] { t.C2.Domain.Min }.Concat(pars2d).Concat(new[] { t.C2.Domain.Max }).ToList();
        var p3 = p2.Select((x, i) => t.C3 == null ? 0 : i == 0 ? t.C3.Domain.Min : i == p2.Count - 1 ? t.C3.Domain.Max
            : Fit.ClosestParam(t.C3.PointAt, t.C3.Domain, At(s, t.C2, x), 64)).ToList();
        var pieces = new List<Tr>();
        for (int k = 0; k + 1 < p2.Count; k++)
            pieces.Add(new Tr(t.C2.Trim(p2[k], p2[k + 1]), t.C3?.Trim(p3[k], p3[k + 1]), t.Share));
        return pieces;
    }

    // ---- building breps from face descriptions: one for each group joined by shared edges, closed ones outward
    internal static Brep[] Assemble(IList<FaceDesc> faces, double tol)
    {
        tol = Math.Max(tol, 1e-7);
        CutAtVertices(faces, tol);
        var V = new List<Point3d>();
        int Vx(Point3d p)
        {
            int i = V.FindIndex(q => q.DistanceTo(p) <= tol);
            if (i >= 0) return i;
            V.Add(p);
            return V.Count - 1;
        }
        var E = new List<(int a, int b, Curve c, bool share, List<(int f, bool rev)> uses)>();
        var plan = new Dictionary<(int, int, int), (int e, bool rev)>();
        for (int fi = 0; fi < faces.Count; fi++)
            for (int li = 0; li < faces[fi].Loops.Count; li++)
                for (int ti = 0; ti < faces[fi].Loops[li].Count; ti++)
                {
                    var t = faces[fi].Loops[li][ti];
                    if (t.C3 == null) { plan[(fi, li, ti)] = (-1 - Vx(At(faces[fi].S, t.C2, t.C2.Domain.Min)), false); continue; }
                    int a = Vx(t.C3.PointAtStart), b = Vx(t.C3.PointAtEnd), ei = -1;
                    bool rev = false;
                    Point3d mid = t.C3.PointAt(t.C3.Domain.Mid);
                    for (int k = 0; k < E.Count && ei < 0 && t.Share; k++)
                    {
                        var e = E[k];
                        if (!e.share || e.uses.Count != 1 || !((e.a == a && e.b == b) || (e.a == b && e.b == a))) continue;
                        if (e.c.PointAt(Fit.ClosestParam(e.c.PointAt, e.c.Domain, mid)).DistanceTo(mid) > tol) continue;
                        ei = k;
                        // a closed edge runs the other way when two points along the trim come on it in the other order
                        // (the start tangents of a loop starting at a corner need not be opposite)
                        rev = a != b ? e.a != a : Fit.ClosestParam(e.c.PointAt, e.c.Domain, t.C3.PointAt(t.C3.Domain.ParameterAt(0.3)))
                            > Fit.ClosestParam(e.c.PointAt, e.c.Domain, t.C3.PointAt(t.C3.Domain.ParameterAt(0.35)));
                    }
                    if (ei < 0) { E.Add((a, b, t.C3, t.Share, new List<(int, bool)>())); ei = E.Count - 1; }
                    E[ei].uses.Add((fi, rev));
                    plan[(fi, li, ti)] = (ei, rev);
                }
        // turn faces to agree with their neighbours: a shared edge runs opposite ways in the two faces
        var flip = faces.Select(f => f.Rev).ToArray();
        var seen = new bool[faces.Count];
        var byFace = E.Where(e => e.uses.Count == 2 && e.uses[0].f != e.uses[1].f).SelectMany(e => new[] { (e.uses[0], e.uses[1]), (e.uses[1], e.uses[0]) })
            .ToLookup(x => x.Item1.f);
        for (int s = 0; s < faces.Count; s++)
        {
            if (seen[s]) continue;
            seen[s] = true;
            var queue = new Queue<int>(new[] { s });
            while (queue.Count > 0)
            {
                int fi = queue.Dequeue();
                foreach (var (me, other) in byFace[fi])
                {
                    if (seen[other.f]) continue;
                    if ((me.rev ^ flip[fi]) == (other.rev ^ flip[other.f])) flip[other.f] = !flip[other.f];
                    seen[other.f] = true;
                    queue.Enqueue(other.f);
                }
            }
        }
        // one brep for each group of faces joined by shared edges
        var root = Enumerable.Range(0, faces.Count).ToArray();
        int Find(int i) => root[i] == i ? i : root[i] = Find(root[i]);
        foreach (var e in E) if (e.uses.Count == 2) root[Find(e.uses[0].f)] = Find(e.uses[1].f);
        return Enumerable.Range(0, faces.Count).GroupBy(Find).Select(group =>
        {
            var brep = new Brep();
            var bv = new Dictionary<int, BrepVertex>();
            var be = new Dictionary<int, BrepEdge>();
            BrepVertex Vert(int i) => bv.TryGetValue(i, out var v) ? v : bv[i] = brep.Vertices.Add(V[i], tol);
            BrepEdge Edge(int i) => be.TryGetValue(i, out var e) ? e : be[i] = brep.Edges.Add(Vert(E[i].a), Vert(E[i].b), brep.AddEdgeCurve(Plain(E[i].c)), tol);
            foreach (int fi in group)
            {
                // the surface cut down to the loops' (u,v) box, so the face's box follows its trims
                var f = faces[fi];
                var uv = f.Loops.SelectMany(Poly).ToList();
                Interval du = f.S.Domain(0), dv = f.S.Domain(1);
                double eu = 1e-6 * du.Length, ev = 1e-6 * dv.Length;
                var iu = new Interval(Math.Max(du.Min, uv.Min(p => p.X) - eu), Math.Min(du.Max, uv.Max(p => p.X) + eu));
                var iv = new Interval(Math.Max(dv.Min, uv.Min(p => p.Y) - ev), Math.Min(dv.Max, uv.Max(p => p.Y) + ev));
                var srf = iu.Length < du.Length - 2 * eu || iv.Length < dv.Length - 2 * ev ? f.S.Trim(iu, iv) ?? f.S : f.S;
                var bf = brep.Faces.Add(brep.AddSurface(srf));
                bf.OrientationIsReversed = flip[fi];
                for (int li = 0; li < f.Loops.Count; li++)
                {
                    var bl = brep.Loops.Add(li == 0 ? BrepLoopType.Outer : BrepLoopType.Inner, bf);
                    for (int ti = 0; ti < f.Loops[li].Count; ti++)
                    {
                        var c2 = Plain(f.Loops[li][ti].C2);
                        c2.ChangeDimension(2);
                        int c2i = brep.AddTrimCurve(c2);
                        var (ei, rev) = plan[(fi, li, ti)];
                        var bt = ei < 0 ? brep.Trims.AddSingularTrim(Vert(-1 - ei), bl, IsoStatus.None, c2i) : brep.Trims.Add(Edge(ei), rev, bl, c2i);
                        bt.TrimType = ei < 0 ? BrepTrimType.Singular : E[ei].uses.Count == 1 ? BrepTrimType.Boundary
                            : E[ei].uses[0].f == E[ei].uses[1].f ? BrepTrimType.Seam : BrepTrimType.Mated;
                        bt.SetTolerances(tol, tol);
                    }
                }
            }
            brep.SetTrimIsoFlags();
            brep.SetTolerancesBoxesAndFlags();
            if (brep.IsSolid && Integral(brep, true) < 0) brep.Flip();
            return WithEdgeTolerances(brep, tol);
        }).ToArray();
    }

    /// <summary>A polycurve as a NURBS curve (a polycurve's domain read back from the archive can differ in the last digit).</summary>
    private static Curve Plain(Curve c) => c is PolyCurve ? c.ToNurbsCurve() : c.DuplicateCurve();

    /// <summary>Rhino3dm leaves a new edge's tolerance unset (Edges.Add ignores it, BrepEdge.Tolerance's
    /// setter does nothing), which makes the brep invalid; the unset values are written into its archive.</summary>
    private static Brep WithEdgeTolerances(Brep brep, double tol)
    {
        if (brep.IsValid) return brep;
        var json = brep.ToJSON(new Rhino.FileIO.SerializationOptions());
        var m = System.Text.RegularExpressions.Regex.Match(json, "\"data\":\"([^\"]+)\"");
        if (!m.Success) return brep;
        var bytes = Convert.FromBase64String(m.Groups[1].Value);
        byte[] unset = BitConverter.GetBytes(Rhino.RhinoMath.UnsetValue), value = BitConverter.GetBytes(tol);
        for (int i = 0; i + 8 <= bytes.Length; i++)
            if (Enumerable.Range(0, 8).All(k => bytes[i + k] == unset[k])) Array.Copy(value, 0, bytes, i, 8);
        var fixedBrep = Rhino.Runtime.CommonObject.FromJSON(json.Replace(m.Groups[1].Value, Convert.ToBase64String(bytes))) as Brep;
        return fixedBrep != null && fixedBrep.IsValid ? fixedBrep : brep;
    }

    /// <summary>Cuts each shareable trim where a vertex of another trim lies inside its 3D curve.</summary>
    private static void CutAtVertices(IList<FaceDesc> faces, double tol)
    {
        // a closed trim lying on another closed one first takes that one's seam, when its 2D curve is closed too
        var closed = faces.SelectMany(f => f.Loops.SelectMany(l => l).Where(t => t.Share && t.C3 != null && t.C3.IsClosed).Select(t => (f, t))).ToList();
        foreach (var (f, t) in closed.Where(x => x.t.C2.IsClosed))
            foreach (var (_, o) in closed)
            {
                Point3d p = o.C3.PointAtStart, m = o.C3.PointAt(o.C3.Domain.Mid);
                if (o == t || p.DistanceTo(t.C3.PointAtStart) <= tol) continue;
                double s3 = Fit.ClosestParam(t.C3.PointAt, t.C3.Domain, p, 64);
                if (t.C3.PointAt(s3).DistanceTo(p) > tol || t.C3.PointAt(Fit.ClosestParam(t.C3.PointAt, t.C3.Domain, m, 64)).DistanceTo(m) > tol) continue;
                double s2 = Fit.ClosestParam(x => At(f.S, t.C2, x), t.C2.Domain, p, 64);
                Curve c3 = t.C3.DuplicateCurve(), c2 = t.C2.DuplicateCurve();
                if (c3.ChangeClosedCurveSeam(s3) && c2.ChangeClosedCurveSeam(s2)) { t.C3 = c3; t.C2 = c2; }
                break;
            }
        var pts = new List<Point3d>();
        foreach (var t in faces.SelectMany(f => f.Loops.SelectMany(l => l)).Where(t => t.C3 != null))
            foreach (var p in new[] { t.C3.PointAtStart, t.C3.PointAtEnd })
                if (!pts.Any(q => q.DistanceTo(p) <= tol)) pts.Add(p);
        foreach (var f in faces)
            foreach (var loop in f.Loops)
                for (int i = 0; i < loop.Count; i++)
                {
                    var t = loop[i];
                    if (!t.Share || t.C3 == null) continue;
                    var box = t.C3.GetBoundingBox(false);
                    box.Inflate(tol);
                    var cuts = new List<double>();
                    foreach (var p in pts)
                    {
                        if (!box.Contains(p) || p.DistanceTo(t.C3.PointAtStart) <= tol || p.DistanceTo(t.C3.PointAtEnd) <= tol) continue;
                        double s = Fit.ClosestParam(t.C3.PointAt, t.C3.Domain, p, 64);
                        if (t.C3.PointAt(s).DistanceTo(p) > tol) continue;
                        // a point within tol of the curve near its end gives no cut (no piece of no length)
                        double c = Fit.ClosestParam(x => At(f.S, t.C2, x), t.C2.Domain, p, 64), eps = 1e-9 * (1 + t.C2.Domain.Length);
                        if (c > t.C2.Domain.Min + eps && c < t.C2.Domain.Max - eps && !cuts.Any(x => Math.Abs(x - c) <= eps)) cuts.Add(c);
                    }
                    if (cuts.Count == 0) continue;
                    var pieces = SplitTr(f.S, t, cuts.OrderBy(x => x).ToList());
                    loop.RemoveAt(i);
                    loop.InsertRange(i, pieces);
                    i += pieces.Count - 1;
                }
    }

    // ---- measures
    private static readonly double[] GaussX = { -0.9602898564975363, -0.7966664774136267, -0.5255324099163290, -0.1834346424956498, 0.1834346424956498, 0.5255324099163290, 0.7966664774136267, 0.9602898564975363 };
    private static readonly double[] GaussW = { 0.1012285362903763, 0.2223810344533745, 0.3137066458778873, 0.3626837833783620, 0.3626837833783620, 0.3137066458778873, 0.2223810344533745, 0.1012285362903763 };

    private static double Gauss(double a, double b, Func<double, double> g)
    {
        double sum = 0, half = (b - a) / 2;
        for (int i = 0; i < GaussX.Length; i++) sum += GaussW[i] * half * g(a + half * (1 + GaussX[i]));
        return sum;
    }

    /// <summary>The area (volume false) or signed volume (true) of the brep: over each face, Green's theorem
    /// turns the (u,v) integral into one along the trims of an integral in u.</summary>
    internal static double Integral(Brep brep, bool volume)
    {
        double total = 0;
        foreach (var f in brep.Faces)
        {
            var du = f.Domain(0);
            var ub = Enumerable.Range(0, f.SpanCount(0) + 1).Select(i => i == 0 ? du.Min : i == f.SpanCount(0) ? du.Max : f.GetSpanVector(0)[i]).ToArray();
            double G(double u, double v)
            {
                f.Evaluate(u, v, 1, out Point3d p, out Vector3d[] d);
                var n = Vector3d.CrossProduct(d[0], d[1]);
                return volume ? new Vector3d(p) * n / 3 : n.Length;
            }
            double F(double u, double v)
            {
                double sum = 0, a = du.Min;
                foreach (double b in ub.Where(x => x > du.Min).Append(u).OrderBy(x => x))
                {
                    if (b > u) break;
                    for (int k = 0; k < 2; k++) sum += Gauss(a + (b - a) * k / 2, a + (b - a) * (k + 1) / 2, s => G(s, v));
                    a = b;
                }
                return sum;
            }
            double face = 0;
            foreach (var loop in f.Loops)
                foreach (var trim in loop.Trims)
                {
                    var c = trim.DuplicateCurve();
                    for (int i = 0; i < c.SpanCount; i++)
                    {
                        var sd = c.SpanDomain(i);
                        for (int k = 0; k < 2; k++)
                            face += Gauss(sd.ParameterAt(k / 2.0), sd.ParameterAt((k + 1) / 2.0), t =>
                            {
                                var d = c.DerivativeAt(t, 1);
                                return d[1].Y == 0 ? 0 : F(d[0].X, d[0].Y) * d[1].Y;
                            });
                    }
                }
            total += volume ? (f.OrientationIsReversed ? -face : face) : Math.Abs(face);
        }
        return total;
    }
}
