/*
 * Checks the extrusion, indent, volcano and sweep components by building each one with the Host
 * extension methods, solving it and measuring the geometry on its outputs. Expected volumes, face
 * counts and heights are worked out by hand from the inputs, so a failing assert shows which shape
 * rule moved. Where one component feeds another, such as a Cube or SCir output, Wire links them.
 * RoundTrip followed by IsChecked confirms that menu choices survive saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace ID_Tools.Tests
{
    public class ExtrudeIndentTests
    {
        /// <summary>
        /// Spans 20 by 20 by 10 below z 0, so its volume is 4000 and an outline drawn at z 0 lies
        /// on its top face.
        /// </summary>
        static readonly Box Plate = new Box(new BoundingBox(-10, -10, -10, 10, 10, 0));

        /// <summary>
        /// As a NURBS curve the circle starts on its plane's X direction, at (x + r, y, z), which
        /// the start-point checks rely on.
        /// </summary>
        static Curve Circle(double x, double y, double z, double r) => new Circle(new Plane(new Point3d(x, y, z), Vector3d.ZAxis), r).ToNurbsCurve();

        /// <summary>
        /// Fails unless output 0 holds exactly one item and that item is a Brep, then returns it.
        /// </summary>
        static Brep Single(Extrude_Indent c) => Assert.IsType<Brep>(Assert.Single(c.Out(0)));

        /// <summary>
        /// Both tolerances are 1e-6, tight enough for the decimal places the asserts compare.
        /// </summary>
        static double Volume(Brep b) => b.GetVolume(1e-6, 1e-6);

        [Fact]
        public void ExtrudeIndentStandsAClosedCurveUpAsASolid()
        {
            // A radius 5 circle raised by 5 gives a volume of pi × 25 × 5 ≈ 392.7, with three
            // faces: bottom, top and wall.
            var c = new Extrude_Indent().Set(0, Circle(0, 0, 0, 5)).Set(4, 5.0).Solved();
            var b = Single(c);
            Assert.True(b.IsSolid);
            Assert.Equal(3, b.Faces.Count);
            Assert.Equal(Math.PI * 25 * 5, Volume(b), 1);
            // Output 2 is the curve at the base (z 0) and output 3 the one at the top (z 5), whose
            // length is the full circumference 10 pi.
            Assert.Equal(0, c.Out<Curve>(2).PointAtStart.Z, 9);
            Assert.Equal(5, c.Out<Curve>(3).PointAtStart.Z, 9);
            Assert.Equal(10 * Math.PI, c.Out<Curve>(3).GetLength(), 6);
            // The message and output 4 carry the same text, ending in the default count 27.
            Assert.Equal("Simple Extrude 27", c.Message);
            Assert.Equal("Simple Extrude 27", c.Out<string>(4));
        }

        [Fact]
        public void FreeExtrusionFlipCentresNegativeGoesDownInsetShrinksAndNoExtrudeIsASurface()
        {
            // Starts from a radius 5 circle and sets each (input, value) pair before solving, so
            // the cases differ only in the inputs listed.
            Brep Solve(params (int i, object v)[] inputs)
            {
                var c = new Extrude_Indent().Set(0, Circle(0, 0, 0, 5));
                foreach (var (i, v) in inputs) c.Set(i, v);
                return Single(c.Solved());
            }
            // Input 6 set true centres the height of 5 on the outline's plane, from -2.5 to 2.5.
            var centred = Solve((4, 5.0), (6, true)).GetBoundingBox(true);
            Assert.Equal(-2.5, centred.Min.Z, 9);
            Assert.Equal(2.5, centred.Max.Z, 9);
            // A negative extrude of -5 puts the solid below the outline, with its bottom at z -5.
            Assert.Equal(-5, Solve((4, -5.0)).GetBoundingBox(true).Min.Z, 9);
            // Input 5 of 1 shrinks the radius from 5 to 4, so the volume becomes pi × 16 × 5.
            Assert.Equal(Math.PI * 16 * 5, Volume(Solve((4, 5.0), (5, 1.0))), 1);

            // With no extrude value the outline comes back as a one-face planar surface and the
            // message reads Surface.
            var flat = new Extrude_Indent().Set(0, Circle(0, 0, 0, 5)).Solved();
            Assert.Equal("Surface", flat.Message);
            Assert.Equal(1, Single(flat).Faces.Count);
        }

        [Fact]
        public void SmoothnessMenuSetsTheSectorCountAndIsSaved()
        {
            // Click is not followed by Solved, yet the message already reads 9, so choosing the
            // item re-solves the component.
            var c = new Extrude_Indent().Set(0, Circle(0, 0, 0, 5)).Set(4, 5.0).Click("Min 9");
            Assert.Equal("Simple Extrude 9", c.Message);
            Assert.True(c.RoundTrip().IsChecked("Min 9"));
            // A new component starts with Max 27 checked, matching the 27 in every default
            // message.
            Assert.True(new Extrude_Indent().IsChecked("Max 27"));
        }

        [Fact]
        public void BrepModesIndentFlipToAPlugAndHoleThroughWithoutExtrude()
        {
            // Draws a radius 3 circle on the plate's top. A null extrude leaves input 4 unset,
            // which the through-hole cases need.
            Extrude_Indent Solve(double? extrude, bool flip)
            {
                var c = new Extrude_Indent().Set(0, Circle(0, 0, 0, 3)).Set(1, Plate).Set(6, flip);
                if (extrude != null) c.Set(4, extrude.Value);
                return c.Solved();
            }
            // The pocket is radius 3 cut 2 deep, pi × 9 × 2. The hole is radius 3 through the full
            // depth of 10, pi × 9 × 10.
            double pocket = Math.PI * 9 * 2, hole = Math.PI * 9 * 10;

            var indent = Solve(2, false);
            Assert.Equal("Indent 27", indent.Message);
            Assert.True(Single(indent).IsSolid);
            // The pocket is taken out of the 4000 plate. Output 1's plane and output 3's curve sit
            // at the pocket floor, z -2.
            Assert.Equal(4000 - pocket, Volume(Single(indent)), 0);
            Assert.Equal(new Point3d(0, 0, -2), indent.Out<Plane>(1).Origin);
            Assert.Equal(-2, indent.Out<Curve>(3).PointAtStart.Z, 6);

            // Flipped, only the cut-out plug is returned, so its volume is the pocket's.
            var plug = Solve(2, true);
            Assert.Equal("Indent Inner 27", plug.Message);
            Assert.Equal(pocket, Volume(Single(plug)), 0);

            var through = Solve(null, false);
            Assert.Equal("Through Hole 27", through.Message);
            // The through hole gives seven faces: the plate's six plus the hole wall.
            Assert.Equal(7, Single(through).Faces.Count);
            Assert.Equal(4000 - hole, Volume(Single(through)), 0);

            // Flipped without an extrude value, the component returns the core that filled the
            // hole.
            var core = Solve(null, true);
            Assert.Equal("Through Hole Inner 27", core.Message);
            Assert.Equal(hole, Volume(Single(core)), 0);
        }

        [Fact]
        public void OutlinesOffTheBrepAreSkippedAndTheInputBrepIsLeftInPlace()
        {
            // The asserted bounding box shows this cube runs from z -2 to 2. Each outline below
            // sits on its top face at z 2.
            var cube = new Cube().Set(0, 20.0).Set(2, 4.0).Solved();
            // The circle at x 30 lies off the cube, so the cube comes back unchanged with its six
            // faces.
            var c = new Extrude_Indent().Wire(1, cube, 0).Set(0, Circle(30, 0, 2, 3)).Set(4, 1.0).Solved();
            Assert.Equal(6, Single(c).Faces.Count);
            var indented = new Extrude_Indent().Wire(1, cube, 0).Set(0, Circle(3, 3, 2, 2)).Set(4, 1.0).Solved();
            // Inside the cube, the 1-deep pocket adds a wall and a floor, giving 8 faces.
            Assert.Equal(8, Single(indented).Faces.Count);
            // The upstream cube's own output keeps its original box, so indenting doesn't alter
            // the brep it reads.
            Assert.Equal(new BoundingBox(-10, -10, -2, 10, 10, 2), cube.Out<Brep>(0).GetBoundingBox(true));
        }

        [Fact]
        public void FilletsChooseQuickOrFullExtrusionAndCloseTheSolid()
        {
            // One fillet value gives Quick Extrude and two give Full Extrusion. Both stay solid
            // with 5 faces, two more than the plain cylinder.
            var quick = new Extrude_Indent().Set(0, Circle(0, 0, 0, 5)).Set(4, 10.0).Set(2, 1.0).Solved();
            Assert.Equal("Quick Extrude 27", quick.Message);
            var full = new Extrude_Indent().Set(0, Circle(0, 0, 0, 5)).Set(4, 10.0).Set(2, 1.0, 2.0).Solved();
            Assert.Equal("Full Extrusion 27", full.Message);
            foreach (var b in new[] { Single(quick), Single(full) })
            {
                Assert.True(b.IsSolid);
                Assert.Equal(5, b.Faces.Count);
            }
        }

        [Fact]
        public void EnlargedFilletsFitTheHeightAndEveryOutlineGetsTheSame()
        {
            // Blends of -1 ask for fillets 1.5 times larger: 2 becomes 3, and 2.1 would then no
            // longer fit in the height of 6, so the wall runs from 3 up to 6 - 2.1.
            var c = new Extrude_Indent().Set(0, Circle(0, 0, 0, 10)).Set(4, 6.0).Set(2, 2.0, 2.1).Set(3, -1.0).Solved();
            // Picks the one face lying wholly between z 1 and 5, which is the straight wall
            // between the fillets.
            var wall = Single(c).Faces.Select(f => f.GetBoundingBox(true)).Single(bb => bb.Min.Z > 1 && bb.Max.Z < 5);
            Assert.Equal(3, wall.Min.Z, 6);
            Assert.Equal(3.9, wall.Max.Z, 6);

            // Two equal circles 20 apart share the same fillet settings, so equal areas show each
            // outline got the same fillets.
            var two = new Extrude_Indent().Set(0, Circle(0, 0, 0, 6), Circle(20, 0, 0, 6)).Set(4, 10.0).Set(2, 1.0, 2.0).Set(3, -1.0).Solved();
            var areas = two.Outs<Brep>(0).Select(b => b.GetArea(1e-6, 1e-6)).ToList();
            Assert.Equal(2, areas.Count);
            Assert.Equal(areas[0], areas[1], 6);
        }

        [Fact]
        public void CurvesAreJoinedIntoOutlinesAndOpenChainsAreSkipped()
        {
            // Five lines make a 10 by 10 square with its bottom side in two pieces. Joined and
            // raised by 5, the volume is 500.
            var lines = new[] { (0, 0, 5, 0), (5, 0, 10, 0), (10, 0, 10, 10), (10, 10, 0, 10), (0, 10, 0, 0) }
                .Select(l => (object)new LineCurve(new Point3d(l.Item1, l.Item2, 0), new Point3d(l.Item3, l.Item4, 0))).ToArray();
            var box = Single(new Extrude_Indent().Set(0, lines).Set(4, 5.0).Solved());
            Assert.True(box.IsSolid);
            Assert.Equal(500, Volume(box), 6);

            // The bottom side in three pieces, the first and last of the list meeting across the seam.
            var seam = new[] { (4, 0, 7, 0), (7, 0, 10, 0), (10, 0, 10, 10), (10, 10, 0, 10), (0, 10, 0, 0), (0, 0, 4, 0) }
                .Select(l => (object)new LineCurve(new Point3d(l.Item1, l.Item2, 0), new Point3d(l.Item3, l.Item4, 0))).ToArray();
            Assert.Equal(500, Volume(Single(new Extrude_Indent().Set(0, seam).Set(4, 5.0).Solved())), 6);

            var open = new LineCurve(new Point3d(10, 0, 0), new Point3d(15, 0, 0));
            // The open line can't close an outline, so it is skipped without any runtime message.
            // Only the radius 3 circle is raised, giving pi × 9 × 5.
            var c = new Extrude_Indent().Set(0, Circle(0, 0, 0, 3), open).Set(4, 5.0).Solved();
            Assert.Empty(c.RuntimeMessages);
            Assert.Equal(Math.PI * 9 * 5, Volume(Single(c)), 1);
        }

        [Fact]
        public void OpenBrepsGetHollowModesAndStayInPlaceWithoutExtrude()
        {
            // A 20 by 20 open sheet at z 0. Outlines on it give hollow rather than solid results.
            var sheet = Brep.CreateTrimmedPlane(Plane.WorldXY, new Rectangle3d(Plane.WorldXY, new Interval(-10, 10), new Interval(-10, 10)).ToNurbsCurve());
            var bump = new Extrude_Indent().Set(0, Circle(5, 5, 0, 3)).Set(1, sheet).Set(4, 2.0).Solved();
            Assert.Equal("Hollow 27", bump.Message);
            Assert.False(Single(bump).IsSolid);
            // The bump rises to the extrude height 2 and the result stays open.
            Assert.Equal(2, Single(bump).GetBoundingBox(true).Max.Z, 6);

            var same = new Extrude_Indent().Set(0, Circle(5, 5, 0, 3)).Set(1, sheet).Set(6, true).Solved();
            Assert.Equal("Hollow Inner 27", same.Message);
            // Flipped without an extrude value, the sheet stays where it was. Output 3 starts at
            // the circle's start point, (5 + 3, 5, 0).
            Assert.Equal(sheet.GetBoundingBox(true), Single(same).GetBoundingBox(true));
            Assert.Equal(new Point3d(8, 5, 0), same.Out<Curve>(3).PointAtStart);
        }
    }

    public class CurvedVolcanoTests
    {
        /// <summary>
        /// Runs from z -10 to -2, so its volume is 20 × 20 × 8 = 3200 and its top face is at z -2.
        /// </summary>
        static readonly Box Plate = new Box(new BoundingBox(-10, -10, -10, 10, 10, -2));

        /// <summary>
        /// The outline circle is centred on the world origin at z 0, which is 2 above the plate
        /// top.
        /// </summary>
        static Volcano_Curved Volcano(double radius) =>
            new Volcano_Curved().Set(0, Plate).Set(1, new Circle(radius).ToNurbsCurve());

        [Fact]
        public void CurvedVolcanoRaisesTheOutlineFromTheBrep()
        {
            var c = Volcano(3).Solved();
            var b = c.Out<Brep>(0);
            Assert.True(b.IsSolid);
            Assert.Equal(8, b.Faces.Count);
            // The result is the plate plus a radius 3 column 2 high, from z -2 to 0: 3200 + pi × 9
            // × 2.
            Assert.Equal(3200 + Math.PI * 9 * 2, b.GetVolume(1e-6, 1e-6), 0);
            // Output 2 is the top outline at z 0 and output 4 the foot at the plate top, z -2.
            // Output 6 holds 24 side curves, each the full rise of 2.
            Assert.Equal(0, c.Outs<Curve>(2).Single().PointAtStart.Z, 9);
            Assert.Equal(-2, c.Outs<Curve>(4).Single().PointAtStart.Z, 9);
            var sides = c.Outs<Curve>(6);
            Assert.Equal(24, sides.Count);
            Assert.All(sides, s => Assert.Equal(2, s.GetLength(), 6));
        }

        [Fact]
        public void VolcanoFilletCapFromEdgeAndDensityMenus()
        {
            // Input 7 of 1 adds a ninth face and pulls the top curve in to radius 2, a length of 4
            // pi.
            var filleted = Volcano(3).Set(7, 1.0).Solved();
            Assert.Equal(9, filleted.Out<Brep>(0).Faces.Count);
            Assert.Equal(4 * Math.PI, filleted.Outs<Curve>(2).Single().GetLength(), 0.01);

            // Cap is on by default, and clicking it leaves the result open.
            var open = Volcano(3).Click("Cap");
            Assert.False(open.Out<Brep>(0).IsSolid);
            // Max 32 gives 64 side curves instead of the default 24.
            Assert.Equal(64, Volcano(3).Click("Max 32").Outs<Curve>(6).Count);

            // From Edge measures the offset in from the box: margin 10 - 3 less 2 gives a foot of radius 8.
            var edge = Volcano(3).Set(3, 2.0).Click("From Edge");
            Assert.Equal(16 * Math.PI, edge.Outs<Curve>(4).Single().GetLength(), 0.05);

            // A component saved with Cap cleared must load with it still cleared.
            var copy = open.RoundTrip();
            Assert.False(copy.IsChecked("Cap"));
            Assert.True(edge.RoundTrip().IsChecked("From Edge"));
            Assert.True(Volcano(3).Click("Min 7").RoundTrip().IsChecked("Min 7"));
        }

        [Fact]
        public void AnOutlineOutsideTheBrepReturnsItAndTheMessageClearsOnceItFits()
        {
            // Radius 9.95, just inside the plate's half-width of 10, counts as outside. The
            // message reads Outside Brep and the plate comes back with its six faces.
            var c = Volcano(9.95).Solved();
            Assert.Equal("Outside Brep", c.Message);
            Assert.Equal(6, c.Out<Brep>(0).Faces.Count);
            // Re-solving the same component with radius 3 empties the message, so the warning
            // doesn't linger from the earlier solve.
            c.Set(1, new Circle(3).ToNurbsCurve()).Solved();
            Assert.Equal("", c.Message);
            Assert.Equal(8, c.Out<Brep>(0).Faces.Count);
        }

        [Fact]
        public void VolcanoOnAPolylineOutlineJoinsIntoOneSolid()
        {
            // The result's box, -8..8 by -6..6 from z -3, reaches up to z 6, where the 4 by 2
            // rectangle of lines sits.
            var cube = new Cube().Set(0, 16.0).Set(1, 12.0).Set(2, 6.0).Solved();
            var corners = new[] { new Point3d(-2, -1, 6), new Point3d(2, -1, 6), new Point3d(2, 1, 6), new Point3d(-2, 1, 6) };
            var lines = Enumerable.Range(0, 4).Select(i => (object)new LineCurve(corners[i], corners[(i + 1) % 4])).ToArray();
            // The four separate lines are joined, so one closed solid comes out, with 15 faces and
            // 32 edges.
            var b = new Volcano_Curved().Wire(0, cube, 0).Set(1, lines).Set(3, 2.0).Set(7, 0.5).Solved().Out<Brep>(0);
            Assert.True(b.IsSolid);
            Assert.Equal(15, b.Faces.Count);
            Assert.Equal(32, b.Edges.Count);
            var box = b.GetBoundingBox(true);
            Assert.True(box.Min.DistanceTo(new Point3d(-8, -6, -3)) < 1e-6 && box.Max.DistanceTo(new Point3d(8, 6, 6)) < 1e-6, box.ToString());
        }

        [Fact]
        public void VolcanoLeavesTheUpstreamBrepInPlace()
        {
            var cube = new Cube().Set(0, 20.0).Set(2, 4.0).Solved();
            // The circle sits at z 5 over a cube that tops out at z 2. The volcano's top reaches z
            // 5, while the cube's own output keeps its box.
            var c = new Volcano_Curved().Wire(0, cube, 0).Set(1, new Circle(new Plane(new Point3d(2, 3, 5), Vector3d.ZAxis), 2).ToNurbsCurve()).Set(3, 2.0).Solved();
            Assert.Equal(5, c.Out<Brep>(0).GetBoundingBox(true).Max.Z, 6);
            Assert.Equal(new BoundingBox(-10, -10, -2, 10, 10, 2), cube.Out<Brep>(0).GetBoundingBox(true));
        }
    }

    public class SweepTests
    {
        /// <summary>
        /// A closed 10 by 10 square rail at z 0.
        /// </summary>
        static readonly Curve Square = new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0), new Point3d(0, 10, 0), new Point3d(0, 0, 0) }).ToPolylineCurve();
        /// <summary>
        /// Along the profile line x runs from -2 to 0 while y rises from 0 to 3, and the results
        /// show y becoming height.
        /// </summary>
        static readonly Curve Slope = new LineCurve(new Point3d(-2, 0, 0), new Point3d(0, 3, 0));

        /// <summary>
        /// Compares the boxes corner by corner within 1e-4, since swept surfaces won't match to the
        /// last digit.
        /// </summary>
        static void Near(BoundingBox expected, BoundingBox actual)
        {
            Assert.True(expected.Min.DistanceTo(actual.Min) < 1e-4 && expected.Max.DistanceTo(actual.Max) < 1e-4, $"{actual} is not {expected}");
        }

        /// <summary>The lowest and highest Z of points spread over every face.</summary>
        static Interval Heights(Brep b)
        {
            // Samples a 41 × 41 grid on each face. k / 41 is integer division and gives the row
            // 0..40, while k % 41 gives the column. Dividing each by 40.0 maps it to 0..1 across
            // the face's domain.
            var zs = b.Faces.SelectMany(f => Enumerable.Range(0, 41 * 41).Select(k => f.PointAt(f.Domain(0).ParameterAt(k / 41 / 40.0), f.Domain(1).ParameterAt(k % 41 / 40.0)).Z)).ToList();
            return new Interval(zs.Min(), zs.Max());
        }

        [Fact]
        public void SweepRunsTheProfileRoundTheRailAndCapsIt()
        {
            var c = new Sweep().Set(0, Square).Set(1, Slope).Solved();
            var b = c.Out<Brep>(0);
            Assert.True(b.IsSolid);
            Assert.Equal(6, b.Faces.Count);
            // Six faces: one wall per rail side plus the two caps counted below.
            Near(new BoundingBox(0, 0, 0, 10, 10, 3), b.GetBoundingBox(true));
            // The slope runs from 2 inside the rail at the bottom to the rail at the top.
            var caps = b.Faces.Select(f => f.GetBoundingBox(true)).Where(bb => bb.Min.Z == bb.Max.Z).OrderBy(bb => bb.Min.Z).ToList();
            Assert.Equal(2, caps.Count);
            Near(new BoundingBox(2, 2, 0, 8, 8, 0), caps[0]);
            Near(new BoundingBox(0, 0, 3, 10, 10, 3), caps[1]);
            // Output 1 holds the four rail pieces, each 10 long, and the preview draws 8 curves.
            var edges = c.Outs<Curve>(1);
            Assert.Equal(4, edges.Count);
            Assert.All(edges, e => Assert.Equal(10, e.GetLength(), 9));
            Assert.Equal(8, c.Preview().Count(d => d.Kind == "curve"));
        }

        [Fact]
        public void SweepCapMenuOriginAndMissingInputs()
        {
            // Clicking Cap turns capping off, leaving the four walls alone and open. The cleared
            // state survives saving.
            var open = new Sweep().Set(0, Square).Set(1, Slope).Click("Cap");
            Assert.False(open.Out<Brep>(0).IsSolid);
            Assert.Equal(4, open.Out<Brep>(0).Faces.Count);
            Assert.False(open.RoundTrip().IsChecked("Cap"));

            // Origin input 2 at (0, 1, 0) makes the profile's y of 1 sit at the rail's level, so
            // the solid moves down 1, to z -1..2.
            var lifted = new Sweep().Set(0, Square).Set(1, Slope).Set(2, new Point3d(0, 1, 0)).Solved();
            Near(new BoundingBox(0, 0, -1, 10, 10, 2), lifted.Out<Brep>(0).GetBoundingBox(true));

            // Without a rail, output 0 is empty but output 2 still holds a single item.
            var none = new Sweep().Set(0, Square).Solved();
            Assert.Empty(none.Out(0));
            Assert.Single(none.Out(2));
        }

        [Fact]
        public void ArcsOfAProfileStayRoundAlongStraightRails()
        {
            // A circle of radius 1 in four arcs; its centre runs 1 inside the rail, round a square of side 8.
            var arcs = new SCir().Set(0, 1.0).Set(1, 4).Solved();
            // The area is the profile circumference 2 pi × 1 times the centre path length 4 × 8 =
            // 32. It holds only if the arcs stay round.
            var b = new Sweep().Set(0, Square).Wire(1, arcs, 0).Solved().Out<Brep>(0);
            Assert.True(b.IsSolid);
            Assert.Equal(2 * Math.PI * 32, b.GetArea(1e-6, 1e-6), 3);
        }

        [Fact]
        public void TheProfileStandsUpOnCurvedRailsAsOnStraightOnes()
        {
            // A radius 10 circle rail with the same slope gives sampled heights of 0 to 3, as on
            // the square.
            var ring = new Sweep().Set(0, new Circle(10).ToNurbsCurve()).Set(1, Slope).Solved().Out<Brep>(0);
            Assert.True(ring.IsSolid);
            var h = Heights(ring);
            Assert.Equal(0, h.Min, 6);
            Assert.Equal(3, h.Max, 6);

            // A counter-clockwise rail of lines and arcs: every piece stands the same way up.
            var stadium = new object[]
            {
                new LineCurve(new Point3d(-3, -2, 0), new Point3d(3, -2, 0)), new ArcCurve(new Arc(new Point3d(3, -2, 0), new Point3d(5, 0, 0), new Point3d(3, 2, 0))),
                new LineCurve(new Point3d(3, 2, 0), new Point3d(-3, 2, 0)), new ArcCurve(new Arc(new Point3d(-3, 2, 0), new Point3d(-5, 0, 0), new Point3d(-3, -2, 0))),
            };
            // The profile rises from 0 to 2 on every piece of the mixed rail, and no runtime
            // messages are raised.
            var c = new Sweep().Set(0, stadium).Set(1, new LineCurve(new Point3d(-1, 0, 0), new Point3d(0, 2, 0))).Solved();
            Assert.Empty(c.RuntimeMessages);
            var b = c.Out<Brep>(0);
            Assert.True(b.IsSolid);
            h = Heights(b);
            Assert.Equal(0, h.Min, 6);
            Assert.Equal(2, h.Max, 6);
        }
    }
}
