/*
 * Unit tests for the library's design components, in three groups: library info and point and size
 * helpers, 2D shapes and text style, and cube, nudge, align and distribute transforms. Each test
 * builds a component, fills inputs by index with Set or links another component's output with
 * Wire, and then reads outputs by index, the message text, menu check states or preview items.
 * Click picks a menu entry and RoundTrip reloads a copy, so the RoundTrip tests check that menu
 * choices survive saving.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace ID_Tools.Tests
{
    public class LibraryAndPointTests
    {
        [Fact]
        public void LibraryInfoDescribesDesignTools()
        {
            var info = new ID_ToolsInfo();
            Assert.Equal("Design Tools", info.Name);
            Assert.Equal("Lanvivia Zaltafen", info.AuthorName);
            // The version is read from the assembly at run time rather than written into the test,
            // so a version bump does not break it.
            Assert.Equal(typeof(ID_ToolsInfo).Assembly.GetName().Version.ToString(), info.AssemblyVersion);
            Assert.Equal(new Guid("2dcf00b3-4596-41d3-8d92-e24ea0fabaea"), info.Id);
        }

        [Fact]
        public void AveragePointIsTheMeanOfThePoints()
        {
            // The midpoint of (0,0,0) and (2,4,6) is (1,2,3), half of each coordinate sum.
            var c = new Avgpoint().Set(0, new Point3d(0, 0, 0), new Point3d(2, 4, 6)).Solved();
            Assert.Equal(new Point3d(1, 2, 3), c.Out<Point3d>(0));
        }

        [Fact]
        public void AveragePointWithoutPointsGivesNothing()
        {
            Assert.Empty(new Avgpoint().Solved().Out(0));
        }

        [Fact]
        public void DimensionsMeasureTheBoxOfAllGeometry()
        {
            // The union box runs from x 0 (line start) to 4 (line end), y 0 to 6 and z 0 to 2, so
            // the spans are 4, 6 and 2 even though the two shapes alone give smaller ones.
            var c = new Dimensions().Set(0, new Line(0, 0, 0, 4, 0, 0), new Box(new BoundingBox(1, 1, 1, 3, 6, 2))).Solved();
            Assert.Equal(new[] { 4.0, 6.0, 2.0 }, new[] { c.Out<double>(0), c.Out<double>(1), c.Out<double>(2) });
            Assert.Equal($"x = 4{Environment.NewLine}y = 6{Environment.NewLine}z = 2", c.Message);
        }

        [Fact]
        public void DimensionsWithoutGeometryLeaveTheOutputsUnset()
        {
            Assert.Empty(new Dimensions().Solved().Out(0));
            // A list holding one null item must behave like no input at all and leave output 0
            // empty.
            Assert.Empty(new Dimensions().Set(0, new object[] { null }).Solved().Out(0));
        }
    }

    public class ShapeTests
    {
        [Fact]
        public void CircleSplitsIntoArcsBetweenItsPoints()
        {
            // Radius 5 with 4 segments puts the points a quarter turn apart, starting at (0,5) and
            // going clockwise.
            var c = new SCir().Set(0, 5.0).Set(1, 4).Solved();
            var pts = c.Outs<Point3d>(1);
            Assert.Equal(new[] { new Point3d(0, 5, 0), new Point3d(5, 0, 0), new Point3d(0, -5, 0), new Point3d(-5, 0, 0) },
                pts.Select(p => new Point3d(Math.Round(p.X, 9), Math.Round(p.Y, 9), 0)));
            var arcs = c.Outs<Curve>(0);
            Assert.Equal(4, arcs.Count);
            // The four arcs together must cover the full circumference 2π·5, with no gaps and no
            // overlap.
            Assert.Equal(2 * Math.PI * 5, arcs.Sum(a => a.GetLength()), 6);
        }

        [Fact]
        public void CircleOfNoSegmentsIsOneWholeCircle()
        {
            // Zero segments yields a single closed curve: radius 2 gives length 4π.
            var arcs = new SCir().Set(0, 2.0).Set(1, 0).Solved().Outs<Curve>(0);
            Assert.True(Assert.Single(arcs).IsClosed);
            Assert.Equal(4 * Math.PI, arcs[0].GetLength(), 6);
        }

        [Fact]
        public void StarAlternatesTipsAndValleys()
        {
            // Seven points give 14 vertices, alternating between the outer radius 6 at even
            // indices and the inner radius 2.5 at odd ones.
            var c = new Star().Set(0, 6.0).Set(1, 2.5).Set(2, 7).Solved();
            var pts = c.Outs<Point3d>(2);
            Assert.Equal(14, pts.Count);
            Assert.All(pts.Where((p, i) => i % 2 == 0), p => Assert.Equal(6, p.DistanceTo(Point3d.Origin), 9));
            Assert.All(pts.Where((p, i) => i % 2 == 1), p => Assert.Equal(2.5, p.DistanceTo(Point3d.Origin), 9));
            Assert.Equal(14, c.Out(0).Count);
            Assert.True(c.Out<Curve>(1).IsClosed);
        }

        [Fact]
        public void TriangleTurnsAQuarterPerOrientStep()
        {
            // Orient 0 puts the first vertex at (3,0,0), and orient 1 turns it a quarter turn
            // counter-clockwise to (0,3,0).
            var up = new Triangle().Set(0, 3.0).Set(1, 0).Solved().Outs<Point3d>(2)[0];
            var left = new Triangle().Set(0, 3.0).Set(1, 1).Solved().Outs<Point3d>(2)[0];
            Assert.Equal(new Point3d(3, 0, 0), up);
            Assert.Equal(0, left.X, 9);
            Assert.Equal(3, left.Y, 9);
            var joined = new Triangle().Solved().Out<Curve>(1);
            Assert.True(joined.IsClosed);
            // The expected length 15√3 is three sides of 5√3, the side of an equilateral triangle
            // with circumradius 5.
            Assert.Equal(3 * 5 * Math.Sqrt(3), joined.GetLength(), 6);
        }

        [Fact]
        public void AsteriskHasThreeSegmentsPerArmAndRoundEndsInTheMenu()
        {
            // Six arms at three segments each give 18 segments, and Flat is the preset end style.
            var c = new Asterisk().Set(0, 8.0).Set(2, 6).Solved();
            Assert.Equal(18, c.Out(0).Count);
            Assert.True(c.Out<Curve>(1).IsClosed);
            Assert.True(c.IsChecked("Flat"));

            c.Click("Round");
            // Each arm's middle segment, index 1 of every 3, is its end; after Round each has
            // length π, a half circle of radius 1.
            var ends = c.Outs<Curve>(0).Where((s, i) => i % 3 == 1).ToList();
            Assert.All(ends, e => Assert.Equal(Math.PI, e.GetLength(), 6));
            // With round ends the first point sits at Y 7, one unit inside the size 8.
            Assert.Equal(7, c.Outs<Point3d>(2)[0].Y, 9);
            Assert.True(c.RoundTrip().IsChecked("Round"));
        }

        [Fact]
        public void AsteriskWithArmsTooWideIsACircle()
        {
            // Width 4 against size 1 makes the arms wider than the shape, so the output collapses
            // to one closed circle of length 2π.
            var c = new Asterisk().Set(0, 1.0).Set(1, 4.0).Solved();
            Assert.True(Assert.Single(c.Outs<Curve>(0)).IsClosed);
            Assert.Equal(2 * Math.PI, c.Out<Curve>(1).GetLength(), 6);
        }

        [Fact]
        public void TextStyleJoinsItsSettingsWithFoldedIndices()
        {
            // The defaults give "Arial,0,5,0,0". In the second case 5 and 4 come out as 1 while 2
            // stays 2, and 2.5 is kept as written.
            Assert.Equal("Arial,0,5,0,0", new Text_style().Solved().Out<string>(0));
            var c = new Text_style().Set(0, "Verdana").Set(1, 5).Set(2, 2.5).Set(3, 4).Set(4, 2).Solved();
            Assert.Equal("Verdana,1,2.5,1,2", c.Out<string>(0));
        }
    }

    public class CubeAndTransformTests
    {
        /// <summary>
        /// Casts to Brep, so it throws if an output is not a Brep; true asks for an accurate box.
        /// </summary>
        static BoundingBox Box(object brep) => ((Brep)brep).GetBoundingBox(true);

        [Fact]
        public void CubeCopiesMissingSidesAndCentresByDefault()
        {
            // Size 4 centred spans ±2; a lone z of 6 gives ±3 with x and y copied from 4; no input
            // gives ±5.
            Assert.Equal(new BoundingBox(-2, -2, -2, 2, 2, 2), Box(new Cube().Set(0, 4.0).Solved().Out(0)[0]));
            Assert.Equal(new BoundingBox(-2, -2, -3, 2, 2, 3), Box(new Cube().Set(0, 4.0).Set(2, 6.0).Solved().Out(0)[0]));
            Assert.Equal(new BoundingBox(-5, -5, -5, 5, 5, 5), Box(new Cube().Solved().Out(0)[0]));
        }

        [Fact]
        public void CubeStandsOnThePlaneWithCentreOffAndKeepsItWhenSaved()
        {
            // Centre starts checked, so this click turns it off: the 4×6×2 cube rests on z 0 and
            // stays centred in x and y.
            var c = new Cube().Set(0, 4.0).Set(1, 6.0).Set(2, 2.0).Click("Centre");
            Assert.Equal(new BoundingBox(-2, -3, 0, 2, 3, 2), Box(c.Out(0)[0]));
            Assert.False(c.RoundTrip().IsChecked("Centre"));
        }

        [Fact]
        public void NudgeMovesAlongTheChosenAxisByTheChosenValue()
        {
            var c = new Nudge().Set(0, new Point3d(1, 1, 1)).Click("Y Axis").Click("0.5");
            Assert.Equal(new Point3d(1, 1.5, 1), c.Out<Point3d>(0));
            Assert.Equal("Move 0.5 in Y", c.Message);
            var copy = c.RoundTrip().Set(0, new Point3d(0, 0, 0)).Solved();
            Assert.Equal(new Point3d(0, 0.5, 0), copy.Out<Point3d>(0));
        }

        [Fact]
        public void NudgeMovesACopyOfTheInputCurve()
        {
            var line = new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 0, 0));
            var c = new Nudge().Set(0, line).Click("X Axis").Click("-1").Solved();
            Assert.Equal(new Point3d(-1, 0, 0), c.Out<Curve>(0).PointAtStart);
            Assert.Equal(new Point3d(0, 0, 0), line.PointAtStart);
        }

        [Fact]
        public void AlignMovesEachItemToTheReferenceSides()
        {
            var a = new Cube().Set(0, 2.0).Solved();
            var b = new Cube().Set(0, 4.0).Solved();
            // Input 2 = 0 snaps left sides to x 10 and input 4 = 3 snaps bottoms to z 0, while y
            // is left as it was.
            var c = new Align().Wire(0, a, 0).Wire(0, b, 0).Set(1, new Box(new BoundingBox(10, 0, 0, 20, 10, 10))).Set(2, 0).Set(4, 3).Solved();
            var boxes = c.Out(0).Select(Box).ToList();
            Assert.Equal(new BoundingBox(10, -1, 0, 12, 1, 2), boxes[0]);
            Assert.Equal(new BoundingBox(10, -2, 0, 14, 2, 4), boxes[1]);
            Assert.Equal("Aligned: X Left\nAligned: Z Bottom", c.Message);
            // Twelve preview lines, as many as one box has edges.
            Assert.Equal(12, c.Preview().Count(d => d.Kind == "line"));
        }

        [Fact]
        public void AlignUnionMovesTheGroupAsOneAndInsetsShrinkTheReference()
        {
            var a = new Cube().Set(0, 2.0).Solved();
            var b = new Cube().Set(0, 4.0).Solved();
            // Union moves both cubes by one shared vector, and inset 1 pulls the reference's right
            // side from 20 to 19.
            var c = new Align().Wire(0, a, 0).Wire(0, b, 0).Set(1, new Box(new BoundingBox(10, 0, 0, 20, 10, 10))).Set(2, 2).Set(5, 1.0).Click("Union");
            var moves = c.Outs<Vector3d>(1);
            Assert.Equal(moves[0], moves[1]);
            Assert.Equal(19, c.Out(0).Select(Box).Max(bb => bb.Max.X), 9);
            // A larger inset of 6 still yields twelve preview lines.
            Assert.Equal(12, c.Set(5, 6.0).Solved().Preview().Count(d => d.Kind == "line"));
        }

        [Fact]
        public void AlignWithCentreAndNoReferenceCentresOnTheOrigin()
        {
            var cube = new Cube().Click("Centre").Solved();
            // The uncentred default cube spans 0..10, and Centre with no reference brings it back
            // to ±5 about the origin.
            var c = new Align().Wire(0, cube, 0).Set(4, 1).Click("Centre");
            Assert.Equal(new BoundingBox(-5, -5, -5, 5, 5, 5), Box(c.Out(0)[0]));
        }

        /// <summary>
        /// Wires cubes of size 2, 4 and 6 into input 0 over a 0..30 reference and passes x, a flag
        /// or a gap size, to input 2.
        /// </summary>
        static Distribute ThreeCubes(params object[] x)
        {
            var cubes = new[] { 2.0, 4.0, 6.0 }.Select(s => new Cube().Set(0, s).Solved()).ToList();
            var d = new Distribute();
            foreach (var cube in cubes) d.Wire(0, cube, 0);
            d.Set(1, new Box(new BoundingBox(0, 0, 0, 30, 10, 10)));
            return d.Set(2, x);
        }

        [Fact]
        public void DistributeLeavesEvenGapsAcrossTheReferenceSpan()
        {
            var d = ThreeCubes(true).Solved();
            var xs = d.Out(0).Select(Box).Select(b => (b.Min.X, b.Max.X)).ToList();
            // Widths 6, 4 and 2 sorted from the left: gaps of (30 - 12) / 2 = 9 from the group's left.
            Assert.Equal(new[] { (25.0, 27.0), (12.0, 16.0), (-3.0, 3.0) }, xs);
            Assert.Equal("Even Gaps", d.Message);
            Assert.Equal(12, d.Preview().Count);
        }

        [Fact]
        public void DistributeGapNumberAndAlignToReference()
        {
            // Gap 1.0 fixes both gaps at 1, and align centres the group on 15, the middle of the
            // 0..30 reference.
            var d = ThreeCubes(1.0).Click("align");
            var boxes = d.Out(0).Select(Box).OrderBy(b => b.Min.X).ToList();
            Assert.Equal(1, boxes[1].Min.X - boxes[0].Max.X, 9);
            Assert.Equal(1, boxes[2].Min.X - boxes[1].Max.X, 9);
            Assert.Equal(15, (boxes[0].Min.X + boxes[2].Max.X) / 2, 9);
            Assert.Equal("Even Gaps\nAligned", d.Message);
        }

        [Fact]
        public void DistributeFromLeftStepsAnchorsAndMatchesTheSpan()
        {
            // From Left spaces the left edges evenly instead of the gaps between boxes.
            var d = ThreeCubes(true).Click("From Left (Min)");
            var mins = d.Out(0).Select(Box).Select(b => b.Min.X).OrderBy(x => x).ToArray();
            Assert.Equal(mins[1] - mins[0], mins[2] - mins[1], 9);
            Assert.Equal("From Left (Min)", d.Message);
            Assert.True(d.RoundTrip().IsChecked("From Left (Min)"));
        }

        [Fact]
        public void DistributeWithFalseLeavesThatAxisAlone()
        {
            // With false, every move vector is zero, so no cube shifts.
            var d = ThreeCubes(false).Solved();
            Assert.All(d.Outs<Vector3d>(1), v => Assert.Equal(Vector3d.Zero, v));
        }
    }
}
