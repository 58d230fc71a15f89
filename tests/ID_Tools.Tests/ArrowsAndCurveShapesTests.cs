/*
 * xUnit tests that build shape and curve components (straight and arc arrows, polygons, cogs,
 * hearts, blend and extend curves), set their inputs by index, tick menu options by label, solve
 * them and check the Rhino geometry they give on numbered outputs. Each expected length or point
 * is worked out by hand from the default sizes, so one assertion pins one derived number. Small
 * helpers compare points in the XY plane within a tolerance and check that a list of curves joins
 * end to start. Several tests round-trip a component and confirm that ticked options are still
 * ticked afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace ID_Tools.Tests
{
    /// <summary>
    /// Defaults traced below: a tip at (5, 0), a back at x = -5, a shaft half-width of 1.25, barbs
    /// of 0.75 and a head 2.5 long and 2 to each side.
    /// </summary>
    public class ArrowTests
    {
        /// <summary>
        /// Only x and y are given, so the point is also expected to lie at z = 0; the message shows
        /// both points when the distance reaches 1e-4.
        /// </summary>
        static void Near(double x, double y, Point3d p) => Assert.True(p.DistanceTo(new Point3d(x, y, 0)) < 1e-4, $"({x}, {y}) vs {p}");

        [Fact]
        public void ArrowIsAClosedOutlineOfSevenLinesWithAHatch()
        {
            var c = new Arrow().Solved();
            Assert.Equal(7, c.Out(0).Count);
            var joined = c.Out<Curve>(1);
            Assert.True(joined.IsClosed);
            // Two head sides of √(2.5² + 2²), two barbs of 0.75, two shaft sides of 7.5 and the back of 2.5.
            Assert.Equal(2 * Math.Sqrt(10.25) + 1.5 + 15 + 2.5, joined.GetLength(), 6);
            // Output 3 lists the outline corners in order: index 0 is the tip and index 3 a back
            // corner.
            var pts = c.Outs<Point3d>(3);
            Near(5, 0, pts[0]);
            Near(-5, -1.25, pts[3]);
            // The hatch spans the full head width, so its box runs from y = -2 to 2 although the
            // shaft is only 2.5 wide.
            var hatch = Assert.IsType<Hatch>(c.Out(2).Single());
            var box = hatch.GetBoundingBox(true);
            Near(-5, -2, box.Min);
            Near(5, 2, box.Max);
        }

        [Fact]
        public void ArrowDoubleEndedHasAHeadAtEachEndAndFollowsItsInputs()
        {
            // Clicking the option turns double ends on here, so it starts off; after the round
            // trip it is expected to be ticked.
            var c = new Arrow().Click("Double Ended Arrows");
            Assert.Equal(10, c.Out(0).Count);
            // With a head at each end, each shaft side shrinks to 10 - 2 × 2.5 = 5, giving 10 for
            // both, and there are four barbs of 0.75 = 3 and no flat back.
            Assert.Equal(4 * Math.Sqrt(10.25) + 3 + 10, c.Out<Curve>(1).GetLength(), 6);
            Near(-5, 0, c.Outs<Point3d>(3)[5]);
            Assert.True(c.RoundTrip().IsChecked("Double Ended Arrows"));

            // Input 0 = 20 moves the tip to x = 10; the head base then sits 4 back (x = 6) and 2
            // below the axis, as inputs 1 to 3 set it.
            var pts = new Arrow().Set(0, 20.0).Set(1, 2.0).Set(2, 4.0).Set(3, 1.0).Solved().Outs<Point3d>(3);
            Near(10, 0, pts[0]);
            Near(6, -2, pts[1]);
        }

        [Fact]
        public void ArrowWithNoWidthOrBarbsKeepsItsLinesWithoutAHatch()
        {
            // Zeroing inputs 1 and 3 leaves a flat outline: it still gives 7 lines and no
            // warnings, but output 2 gets no hatch.
            var c = new Arrow().Set(1, 0.0).Set(3, 0.0).Solved();
            Assert.Empty(c.RuntimeMessages);
            Assert.Equal(7, c.Out(0).Count);
            Assert.Null(c.Out(2).SingleOrDefault());
        }

        [Fact]
        public void ArcArrowBendsAlongTheArcWithAHeadAtEachEnd()
        {
            // Defaults: a shaft between radii 9 and 11 round the origin over a quarter turn, with
            // a head 2.38 long and 1.7 to each side of the centre line at radius 10.
            var c = new Arrow_arc().Solved();
            Assert.Equal(10, c.Out(0).Count);
            var joined = c.Out<Curve>(1);
            Assert.True(joined.IsClosed);
            // Head (2 + 0.7 + 0.7) * 0.7 = 2.38 at both ends; the shaft runs between arcs of 9 and 11.
            double head = 4 * Math.Sqrt(2.38 * 2.38 + 1.7 * 1.7) + 4 * 0.7;
            Assert.Equal(head + (9 + 11) * Math.PI / 2, joined.GetLength(), 6);
            var pts = c.Outs<Point3d>(3);
            // The shaft starts on the +Y axis, and the head at that end points along +x, so its
            // tip lands 2.38 past (0, 10); index 5 is where the other end meets the outer arc on
            // -X.
            Near(0, 11, pts[0]);
            Near(2.38, 10, pts[2]);
            Near(0, 9, pts[4]);
            Near(-11, 0, pts[5]);
            var hatch = Assert.IsType<Hatch>(c.Out(2).Single());
            // The hatch boundary is one curve as long as the joined outline, so it follows the
            // whole outline.
            Assert.Equal(joined.GetLength(), Assert.Single(hatch.Get3dCurves(true)).GetLength(), 6);
        }

        [Fact]
        public void ArcArrowSingleEndedHasAFlatEndAndCentreTurnsItBackHalfTheAngle()
        {
            // Unticking double ends keeps one head: 2 sides and 2 barbs, plus a flat end 2 long
            // across the shaft from radius 9 to 11.
            var c = new Arrow_arc().Click("Double Ended Arrows");
            Assert.Equal(7, c.Out(0).Count);
            Assert.Equal(2 * Math.Sqrt(2.38 * 2.38 + 1.7 * 1.7) + 2 * 0.7 + 2 + (9 + 11) * Math.PI / 2, c.Out<Curve>(1).GetLength(), 6);

            // Centre turns the arrow back by half its 90° sweep, so it runs from 45° to 135° and
            // its first point is 11 × √0.5 along each axis.
            var centred = new Arrow_arc().Click("Centre");
            var pts = centred.Outs<Point3d>(3);
            Near(11 * Math.Sqrt(0.5), 11 * Math.Sqrt(0.5), pts[0]);
            Near(-11 * Math.Sqrt(0.5), 11 * Math.Sqrt(0.5), pts[5]);
            var copy = centred.RoundTrip();
            Assert.True(copy.IsChecked("Centre"));
            // Double ends was never clicked on this copy, so it shows the default ticked state.
            Assert.True(copy.IsChecked("Double Ended Arrows"));
        }
    }

    public class CurveShapeTests
    {
        static void Near(double x, double y, Point3d p) => Assert.True(p.DistanceTo(new Point3d(x, y, 0)) < 1e-4, $"({x}, {y}) vs {p}");

        /// <summary>
        /// The index wraps, so the last curve must also meet the first and the set must close.
        /// </summary>
        static void AssertChained(List<Curve> curves)
        {
            for (int i = 0; i < curves.Count; i++)
                Assert.True(curves[i].PointAtEnd.DistanceTo(curves[(i + 1) % curves.Count].PointAtStart) < 1e-6, $"gap after curve {i}");
        }

        /// <summary>
        /// Side5 = 2 × 5 × sin 36° is the side of a regular pentagon on the default radius 5; Tan36
        /// is the length a fillet of 1 trims at each pentagon corner.
        /// </summary>
        static readonly double Tan36 = Math.Tan(Math.PI / 5), Side5 = 10 * Math.Sin(Math.PI / 5);

        [Fact]
        public void PolygonIsEqualSidesBetweenPointsOnTheCircle()
        {
            // Defaults: 5 sides on a circle of radius 5 with the first corner at (0, 5), and with
            // no fillet output 3 stays empty.
            var c = new Polygon().Solved();
            var sides = c.Outs<Curve>(0);
            Assert.Equal(5, sides.Count);
            Assert.All(sides, s => Assert.Equal(Side5, s.GetLength(), 6));
            Assert.True(c.Out<Curve>(1).IsClosed);
            Assert.Equal(5 * Side5, c.Out<Curve>(1).GetLength(), 6);
            Near(0, 5, c.Outs<Point3d>(4)[0]);
            Assert.Empty(c.Out(3));
        }

        [Fact]
        public void PolygonCornersAreArcsOfTheFilletRadiusOrChamfers()
        {
            // A fillet of 1 turns through the 72° exterior angle, so each arc is 2π/5 long and
            // each side loses tan 36° at both ends.
            var c = new Polygon().Set(2, 1.0).Click("Arc Corners");
            var crvs = c.Outs<Curve>(0);
            Assert.Equal(10, crvs.Count);
            Assert.All(crvs.Where((x, i) => i % 2 == 0), a => Assert.Equal(2 * Math.PI / 5, a.GetLength(), 6));
            Assert.All(crvs.Where((x, i) => i % 2 == 1), s => Assert.Equal(Side5 - 2 * Tan36, s.GetLength(), 6));
            AssertChained(crvs);
            // Output 3 holds the fillet centres, each 1 / cos 36° in from its corner along the
            // line to the middle.
            Near(0, 5 - 1 / Math.Cos(Math.PI / 5), c.Outs<Point3d>(3)[0]);
            Assert.True(c.RoundTrip().IsChecked("Arc Corners"));

            // A square on radius 5 has sides 5√2; a fillet of 1 trims tan 45° = 1 from each end,
            // and the side at index 1 is vertical.
            var square = new Polygon().Set(1, 4).Set(2, 1.0).Click("Arc Corners").Outs<Curve>(0);
            Assert.Equal(Math.PI / 2, square[0].GetLength(), 6);
            Assert.Equal(5 * Math.Sqrt(2) - 2, square[1].GetLength(), 6);
            Assert.Equal(square[1].PointAtStart.X, square[1].PointAtEnd.X, 9);

            var chamfered = new Polygon().Set(2, 1.0).Click("Chamfered Corners").Out<Curve>(1);
            // Each chamfer joins two trim points tan 36° from a corner of 108°, so it is 2 × tan
            // 36° × cos 36° long.
            Assert.Equal(5 * (Side5 - 2 * Tan36 + 2 * Tan36 * Math.Cos(Math.PI / 5)), chamfered.GetLength(), 6);
        }

        [Fact]
        public void PolygonC2ArcCornersJoinTheSidesOfASquare()
        {
            // A square gives 4 corner pieces and 4 sides, so 8 curves that join, and the first
            // side stays vertical.
            var crvs = new Polygon().Set(1, 4).Set(2, 1.0).Click("C2 Arc Corners").Outs<Curve>(0);
            Assert.Equal(8, crvs.Count);
            AssertChained(crvs);
            Assert.Equal(crvs[1].PointAtStart.X, crvs[1].PointAtEnd.X, 9);
        }

        [Fact]
        public void PolygonMatchBringsEachCornerOntoTheCircle()
        {
            foreach (var corner in new[] { "C2 Corners", "Arc Corners", "C2 Arc Corners" })
            {
                // With input 4 set, the polygon grows until the middle of each corner curve lies
                // on radius 5 and not inside it.
                var flt = new Polygon().Set(1, 4).Set(2, 1.0).Set(4, true).Click(corner).Solved().Outs<Curve>(0)[0];
                Assert.Equal(5, flt.PointAt(flt.Domain.Mid).DistanceTo(Point3d.Origin), 6);
            }
            // A chamfer is a straight line, so its start point is what lands on the circle.
            var chamfer = new Polygon().Set(1, 4).Set(2, 1.0).Set(4, true).Click("Chamfered Corners").Outs<Curve>(0)[0];
            Assert.Equal(5, chamfer.PointAtStart.DistanceTo(Point3d.Origin), 6);
        }

        [Fact]
        public void PolygonFilletOfHalfASideOrMoreGivesTheCircle()
        {
            // Fillet 5 trims tan 36° * 5 = 3.63 from each end of sides 5.88 long.
            foreach (var fillet in new[] { 5.0, 10.0 })
            {
                // Once the fillets would eat whole sides, output 1 gives a true circle of the
                // polygon's radius 5 and output 0 a single curve.
                var c = new Polygon().Set(2, fillet).Click("Arc Corners");
                Assert.Equal(5, Assert.IsType<Circle>(c.Out(1).Single()).Radius, 9);
                Assert.Single(c.Out(0));
            }
        }

        [Fact]
        public void CogHasFourPiecesPerToothAroundTheCircle()
        {
            // Defaults: 4 teeth, each a radial side, a top arc on radius 12, a second side and a
            // gap arc on radius 10, with the arcs each 45°.
            var c = new Cog().Solved();
            var crvs = c.Outs<Curve>(0);
            Assert.Equal(16, crvs.Count);
            // Radial sides of the offset 2, a top arc on radius 12 and a gap arc on radius 10, each over 45°.
            Assert.Equal(new[] { 2, 12 * Math.PI / 4, 2, 10 * Math.PI / 4 }.Select(x => Math.Round(x, 6)), crvs.Take(4).Select(x => Math.Round(x.GetLength(), 6)));
            AssertChained(crvs);
            Assert.True(c.Out<Curve>(1).IsClosed);
            var pts = c.Outs<Point3d>(2);
            Assert.Equal(16, pts.Count);
            // The first side stands 22.5° clockwise of the +Y axis, half a 45° arc from the axis.
            double s = Math.Sin(Math.PI / 8), k = Math.Cos(Math.PI / 8);
            Near(10 * s, 10 * k, pts[0]);
            Near(12 * s, 12 * k, pts[1]);
        }

        [Fact]
        public void CogToothStylesFromTheMenu()
        {
            double s = Math.Sin(Math.PI / 8), k = Math.Cos(Math.PI / 8);
            var flat = new Cog().Click("Flat sides");
            Assert.Equal(8, flat.Out(0).Count);
            // Flat sides leave 8 curves: four gap arcs of 10π/4 plus four straight pieces, each
            // the chord of radius 10 across 45°, 20 × sin 22.5°.
            Assert.Equal(4 * (10 * Math.PI / 4 + 20 * s), flat.Out<Curve>(1).GetLength(), 6);
            Assert.True(flat.RoundTrip().IsChecked("Flat sides"));

            // Sides parallel to the tooth's axis, from radius 10 up to radius 12.
            var square = new Cog().Click("Square sides").Outs<Curve>(0);
            // The side keeps x = 10 sin 22.5° and rises from y = 10 cos 22.5° until x² + y² = 144.
            Assert.Equal(Math.Sqrt(144 - 100 * s * s) - 10 * k, square[0].GetLength(), 6);
            Assert.Equal(square[0].PointAtStart.X, square[0].PointAtEnd.X, 9);
            AssertChained(square);

            // Sides at 45° to the tooth's axis: from radius 10 at 22.5° to where they meet radius 12.
            var right = new Cog().Click("Right-Angled").Outs<Curve>(0);
            double along = 10 * Math.Cos(3 * Math.PI / 8);
            // Starting from radius 10 at a unit direction d, the length t meets radius 12 when t²
            // + 2t × along + 100 = 144, where along is the dot product of the start point and d;
            // solving gives this root.
            Assert.Equal(Math.Sqrt(along * along + 44) - along, right[0].GetLength(), 6);
            AssertChained(right);
        }

        [Fact]
        public void CogClampsExtendAngleAndSegments()
        {
            // Setting input 4 to 1 leaves 12 curves that still close.
            var full = new Cog().Set(4, 1.0).Solved();
            Assert.Equal(12, full.Out(0).Count);
            Assert.True(full.Out<Curve>(1).IsClosed);
            // Builds a default cog, changes one input and gives the joined outline's length, so
            // two inputs can be compared.
            double Joined(int input, object value) => new Cog().Set(input, value).Solved().Out<Curve>(1).GetLength();
            // Each pair gives the same length, so those inputs are clamped to a limit between the
            // two values.
            Assert.Equal(Joined(2, 0.5), Joined(2, 2.0), 9);
            Assert.Equal(Joined(4, 1.0), Joined(4, 3.0), 9);
            // A value of 1 for input 1 gives the same outline as 2, with 8 curves.
            Assert.Equal(8, new Cog().Set(1, 1).Solved().Out(0).Count);
            Assert.Equal(Joined(1, 2), Joined(1, 1), 9);
        }

        [Fact]
        public void HeartIsAClosedOutlineWithARoundedTip()
        {
            // Width 9, input 1 = 7 and a tip round of 3 give two lobes, two sides and a tip arc.
            var c = new Heart().Set(0, 9.0).Set(1, 7.0).Set(4, 3.0).Solved();
            var crvs = c.Outs<Curve>(0);
            Assert.Equal(5, crvs.Count);
            AssertChained(crvs);
            // Squash 1 halved: the lobes meet on the Y axis at √(2.5² - 2²) and reach x = ±(9 / 2).
            Near(0, 1.5, crvs[0].PointAtStart);
            Near(-4.5, 0, crvs[0].PointAtEnd);
            // The tip arc joins the two points where a circle of radius 3 round (0, -7) cuts the sides.
            Assert.Equal(3, crvs[2].PointAtStart.DistanceTo(new Point3d(0, -7, 0)), 6);
            // The tip arc's ends mirror each other across the Y axis.
            Assert.Equal(-crvs[2].PointAtStart.X, crvs[2].PointAtEnd.X, 9);
            Assert.Equal(3, c.Out(1).Count);
            Assert.True(c.Out<Curve>(2).IsClosed);
        }

        [Fact]
        public void HeartTipIsSharpWithoutRoundAndACapWhenTheRoundMissesTheSides()
        {
            // With no round the tip is one point, so one curve fewer, and the default outline is
            // 10 wide with the tip at y = -7.5.
            var sharp = new Heart().Set(4, 0.0).Solved().Outs<Curve>(0);
            Assert.Equal(4, sharp.Count);
            AssertChained(sharp);
            Near(5, 0, sharp[0].PointAtEnd);
            Near(0, -7.5, sharp[1].PointAtEnd);
            // The smoother outline starts on the right, as it does with a rounded tip.
            var smooth = new Heart().Set(4, 0.0).Solved().Outs<Curve>(1)[0];
            Assert.True(smooth.PointAt(smooth.Domain.Mid).X > 0);

            // A round of 20 misses the sides, so the bottom becomes one half-circle of radius 5
            // spanning the default width.
            var capped = new Heart().Set(4, 20.0).Solved().Outs<Curve>(0);
            Assert.Equal(3, capped.Count);
            AssertChained(capped);
            Assert.Equal(5 * Math.PI, capped[1].GetLength(), 6);
        }
    }

    public class CurveToolTests
    {
        /// <summary>
        /// Every blend starts at (0, 0) and ends at (10, 0); the pairs then change given inputs
        /// before solving.
        /// </summary>
        static Blend_Curve Blend(params (int input, object value)[] inputs)
        {
            var c = new Blend_Curve().Set(0, new Point3d(0, 0, 0)).Set(1, new Point3d(10, 0, 0));
            foreach (var (input, value) in inputs) c.Set(input, value);
            return c.Solved();
        }

        /// <summary>
        /// This tolerance is far tighter than the shape tests', since these curves have exact ends.
        /// </summary>
        static void Near(double x, double y, Point3d p) => Assert.True(p.DistanceTo(new Point3d(x, y, 0)) < 1e-9, $"({x}, {y}) vs {p}");

        /// <summary>
        /// Compares whole vectors, so a tangent must match in length and direction, not only point
        /// the same way.
        /// </summary>
        static void Along(Vector3d expected, Vector3d v) => Assert.True((v - expected).Length < 1e-9, $"{expected} vs {v}");

        [Fact]
        public void BlendCurveRunsBetweenThePointsAlongTheVectors()
        {
            // The given vectors are 2 and 1 long, yet the tangents come out as unit vectors in
            // their directions.
            var c = new Blend_Curve().Set(0, new Point3d(1, 1, 0)).Set(1, new Point3d(7, 4, 0))
                .Set(2, new Vector3d(0, 2, 0)).Set(3, new Vector3d(1, 0, 0)).Solved();
            var crv = c.Out<Curve>(0);
            Assert.Equal(new Point3d(1, 1, 0), crv.PointAtStart);
            Assert.Equal(new Point3d(7, 4, 0), crv.PointAtEnd);
            Along(new Vector3d(0, 1, 0), crv.TangentAtStart);
            Along(new Vector3d(1, 0, 0), crv.TangentAtEnd);
        }

        [Fact]
        public void BlendCurveAnglesCurvesAndMissingPoints()
        {
            // With no vectors, angles or curvature, the blend is the straight 10-long run between
            // the points.
            Assert.Equal(10, Blend().Out<Curve>(0).GetLength(), 9);

            // An angle of 1 turns each end a quarter, the ends in mirrored directions.
            var arch = Blend((4, 1.0), (5, 1.0)).Out<Curve>(0);
            Along(new Vector3d(0, 1, 0), arch.TangentAtStart);
            Along(new Vector3d(0, -1, 0), arch.TangentAtEnd);
            Assert.True(arch.PointAt(arch.Domain.Mid).Y > 0);

            // A curve of v leads in along an arc of radius 1 / v^4, whose curvature the blend matches.
            var curved = Blend((6, 2.0), (7, 1.0)).Out<Curve>(0);
            // Input 6 = 2 leads in along an arc of radius 1/16 (curvature 16), and input 7 = 1
            // along radius 1.
            Assert.Equal(16, curved.CurvatureAt(curved.Domain.T0).Length, 6);
            Assert.Equal(1, curved.CurvatureAt(curved.Domain.T1).Length, 6);

            // Without a second point the component gives nothing.
            Assert.Empty(new Blend_Curve().Set(0, new Point3d(0, 0, 0)).Solved().Out(0));
        }

        [Fact]
        public void ExtendCurveLengthensALineAtItsEnd()
        {
            var line = new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0));
            var crv = new Extend_Curve().Set(0, line).Set(2, 2.0).Solved().Out<Curve>(0);
            // A 10-long line lengthened by 2 at its end ends at (12, 0), and the input line itself
            // is left as it was.
            Assert.Equal(12, crv.GetLength(), 9);
            Assert.Equal(new Point3d(12, 0, 0), crv.PointAtEnd);
            Assert.Equal(new Point3d(10, 0, 0), line.PointAtEnd);
        }

        [Fact]
        public void ExtendCurveTrimsBackOnNegativesAndLeavesClosedCurves()
        {
            var line = new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0));
            // Negative values trim: 2 off the start and 3 off the end, leaving 2 to 7.
            var trimmed = new Extend_Curve().Set(0, line).Set(1, -2.0).Set(2, -3.0).Solved().Out<Curve>(0);
            Near(2, 0, trimmed.PointAtStart);
            Near(7, 0, trimmed.PointAtEnd);

            var bent = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 3, 0) });
            // A polyline of sides 4 and 3 gains 1 before its start and loses 1 from its end, so
            // its length stays 7.
            var smooth = new Extend_Curve().Set(0, bent).Set(1, 1.0).Set(2, -1.0).Solved().Out<Curve>(0);
            Assert.Equal(7, smooth.GetLength(), 6);
            Near(-1, 0, smooth.PointAtStart);
            Near(4, 2, smooth.PointAtEnd);

            var circle = new ArcCurve(new Circle(3));
            // A closed circle comes back as the same object, unchanged.
            Assert.Same(circle, new Extend_Curve().Set(0, circle).Set(1, 1.0).Solved().Out<Curve>(0));
        }

        [Fact]
        public void ExtendCurveProportionalTakesFractionsOfTheLength()
        {
            var line = new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0));
            // With Proportional on, the inputs are fractions of the length.
            var c = new Extend_Curve().Set(0, line).Set(1, 0.5).Set(2, 0.5).Click("Proportional");
            // The start adds 5; the end then adds half of the new length 15.
            var crv = c.Out<Curve>(0);
            Near(-5, 0, crv.PointAtStart);
            Near(17.5, 0, crv.PointAtEnd);
            Assert.Equal("Proportional", c.Message);
            // The round-tripped copy stays proportional: -0.2 of 10 trims 2 from the start.
            var copy = c.RoundTrip().Set(0, line).Set(1, -0.2).Solved();
            Near(2, 0, copy.Out<Curve>(0).PointAtStart);
            // Trimming 1.5 lengths from the start removes more than the whole curve, so no curve
            // comes out.
            Assert.Null(copy.Set(1, -1.5).Solved().Out(0).SingleOrDefault());
        }
    }
}
