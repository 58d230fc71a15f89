/*
 * Turns a text string into planar outline curves, filled hatches and a layout rectangle for a
 * Grasshopper component. SolveInstance reads a comma-separated style string (font, case, height,
 * horizontal and vertical alignment) and applies the case change. It then calls
 * Get_Text_Outlines_Native twice: once on the full text, and once with the lowercase letters g, j,
 * p, q and y removed, so that the layout box's bottom can sit on the baseline. That box sets an
 * alignment shift, which is combined with a plane mapping and applied to both the curves and the
 * rectangle. Each glyph contour is tidied by merge_straight_lines before joining, and
 * curves_to_surfaces groups contours into planar breps that become the hatches.
 */
using Grasshopper.Kernel;
using ID_Tools_Library;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using static ID_Tools_Library.ID_Tools_Class;

namespace ID_Tools
{
    public class Text : GH_Component
    {

        /// <summary>
        /// The last two base arguments place the component under the "Design" tab in the "Text"
        /// panel, next to the Text Style component that builds its style string.
        /// </summary>
        public Text() : base("Text", "Text", "Create outlines of text and create ", "Design", "Text") { }

        protected override string HelpDescription => "<html><body><h1>Text Help</h1><p>Converts a text string into geometry based on a specified style. It provides three types of output: <b>Curves</b> for character outlines, <b>Hatches</b> (solid surfaces) suitable for exporting to Adobe Illustrator as shapes, and a <b>Bounds</b> rectangle for positioning and layout purposes.</p></body> </html>";

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Input indices 0, 1 and 2 must match the DA.GetData calls in SolveInstance.
            pManager.AddTextParameter("Text", "text", "This is the text to convert", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "plane", "Set a plane to position the text", GH_ParamAccess.item);
            pManager.AddTextParameter("Style", "style", "Use a 'Text Style' node to generate the string to control the text style", GH_ParamAccess.item);

            // Every input is optional, so the component solves with nothing connected and
            // SolveInstance falls back to its defaults.
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Outputs are filled by index at the end of SolveInstance: 0 curves, 1 hatches, 2
            // bounds.
            pManager.AddCurveParameter("Curves", "curves", "Curves from the text", GH_ParamAccess.list);
            pManager.AddGenericParameter("Hatches", "hatches", "Hatches can be exported to Adobe Illustrator as solid shape", GH_ParamAccess.list);
            pManager.AddRectangleParameter("Bounds", "bounds", "A rectangle around the text which is useful for laying out the text", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //inputs
            string text = "give me some text";
            Plane plane = Plane.WorldXY;
            string style = "Arial,0,5,1,1"; // font, case, height, align_H, align_V

            // GetData returns false when nothing usable arrives, and the default is then restored
            // explicitly.
            if (!DA.GetData(0, ref text)) { text = "give me some text"; }
            if (!DA.GetData(1, ref plane)) { plane = Plane.WorldXY; }
            // An empty style string also falls back to the default of Arial, normal case, height
            // 5, centred both ways.
            if (!DA.GetData(2, ref style) || string.IsNullOrEmpty(style)) { style = "Arial,0,5,1,1"; }
            // Passed as the FontStyle value to GraphicsPath.AddString, where 0 means regular; the
            // macOS branch ignores it.
            int font_style = 0; // font style isn't working

            //get style info from the module
            string[] style_fields = style.Split(',');
            string font_name = style_fields[0];
            // A failed TryParse leaves 0. A bad case field therefore means no case change, a bad
            // alignment means alignment 0, and a bad height becomes 0 and is then replaced by 5
            // below.
            int.TryParse(style_fields[1], out int text_case);
            // The height is parsed with the invariant culture, which matches how the Text Style
            // component writes it, so "2.5" reads the same on any machine locale.
            double.TryParse(style_fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double text_height);
            int.TryParse(style_fields[3], out int alignH);
            int.TryParse(style_fields[4], out int alignV);

            // Passing false for useUserOverride keeps the case conversion independent of the
            // user's regional settings. ToTitleCase leaves words that are already all capitals
            // unchanged.
            TextInfo myTI = new CultureInfo("en-GB", false).TextInfo;
            if (text_case == 1) { text = myTI.ToUpper(text); }
            else if (text_case == 2) { text = myTI.ToLower(text); }
            else if (text_case == 3) { text = myTI.ToTitleCase(text); }

            //deal with more dodgy inputs
            if (text_height <= 0) { text_height = 5; }

            //separate lines
            if (text.Contains("\n"))
            {
                // The outline builders already set the first line at the top. Splitting on both
                // "\r\n" and "\n" keeps stray carriage returns out of the glyphs.
                string[] texts = text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                text = string.Join("\n", texts);
            }

            // The first outline pass includes descenders, so bb covers the full extent of the
            // glyphs.
            Curve[] text_curves = Get_Text_Outlines_Native(text, font_name, text_height, font_style);

            GeometryBase[] temp = text_curves.ToArray();
            // The union box of these outlines supplies the left, right and top of the layout box.
            BoundingBox bb = bb_union(temp);

            //remove any hanging stems on letters
            //by generating a second set of curves that only removes top and bottom
            HashSet<char> descenders = new HashSet<char>("gjpqy");
            // A second outline set without descender letters gives the baseline box. Every other
            // character is kept, each newline included, so the box reaches the last line.
            char[] result = text.Where(ch => !descenders.Contains(ch)).ToArray();
            // Only lowercase g, j, p, q and y are dropped, so "jumpy" becomes "um" while an
            // uppercase "J" stays.
            text = new string(result); // this removes the hanging stems by constructing the string

            // The second pass uses the same font and height, so its outlines line up with the
            // first set, and only its bottom Y is used.
            temp = Get_Text_Outlines_Native(text, font_name, text_height, font_style);
            // The following line takes Min.Y from this box only when it is valid, and Z is forced
            // to 0 on both corners.
            BoundingBox bbLetters = bb_union(temp);

            //populate if there are hanging stems; a text of descender letters alone keeps its own bottom
            bb = new Rhino.Geometry.BoundingBox(new Point3d(bb.Min.X, bbLetters.IsValid ? bbLetters.Min.Y : bb.Min.Y, 0), new Point3d(bb.Max.X, bb.Max.Y, 0));

            // Alignment 0 moves the left edge to x = 0, 1 centres the text and 2 moves the right
            // edge there. For a box spanning x 2 to 12, alignH 1 gives dx = -7, so the text spans
            // -5 to 5. Any other value behaves like 0.
            double dx = -bb.Min.X;
            if (alignH == 1) { dx = -bb.Center.X; }
            else if (alignH == 2) { dx = -bb.Max.X; }

            // Alignment 0 puts the baseline box bottom on y = 0 (text above the line), 1 centres
            // it and 2 puts the top on y = 0 (text below the line).
            double dy = -bb.Min.Y;
            if (alignV == 1) { dy = -bb.Center.Y; }
            else if (alignV == 2) { dy = -bb.Max.Y; }

            Transform xAlign = Transform.Translation(dx, dy, 0);
            Transform xPlane = Transform.PlaneToPlane(Plane.WorldXY, plane);
            // The alignment shift applies first in world XY, and the result is then mapped onto
            // the input plane. Reversing the product would shift along world axes after the text
            // had been reoriented.
            Transform xform = xPlane * xAlign;
            ID_Tools_Class.TransformGeos(text_curves, xform);

            // text_height sets the grouping margin used to find the holes that belong to each
            // outline.
            Brep[] text_surfs = curves_to_surfaces(text_curves, text_height);
            int surf_count = text_surfs.Length;

            //turn the breps into hatches
            Hatch[] text_hatches = Array.ConvertAll(text_surfs, b => Hatch.CreateFromBrep(b, 0, 0, 0, 0, Point3d.Origin));

            // bb is still in untransformed world coordinates, so the rectangle is built there and
            // then given the same xform, which makes it line up with the curves.
            Rectangle3d bounds = new Rectangle3d(Plane.WorldXY, bb.Min, bb.Max); // this is used to position the text using the component
            bounds.Transform(xform);            
            
            // Curves and hatches are lists, while bounds is a single rectangle.
            DA.SetDataList(0, text_curves);
            DA.SetDataList(1, text_hatches);
            DA.SetData(2, bounds);
        }

        /// <summary>
        /// Returns closed outline curves in world XY, scaled so a reference glyph (an "A") is
        /// exactly text_height tall with its bottom at y = 0. tol is the tolerance for closing and
        /// joining contour segments in the non-macOS branch.
        /// </summary>
        public Curve[] Get_Text_Outlines_Native(string text_string, string font_family, double text_height, int font_style, double tol = 0.0001)
        {
            // On macOS the outlines come from a Rhino TextEntity instead of a System.Drawing path.
            if (HostUtils.RunningOnOSX)
            {
                var font = null as Rhino.DocObjects.Font;
                var installed_fonts = Rhino.DocObjects.Font.InstalledFonts();
                for (int i = 0; i < installed_fonts.Length; i++)
                {
                    // Three name forms are compared case-insensitively, and the first installed
                    // font that matches any of them wins.
                    if (string.Equals(installed_fonts[i].FamilyPlusFaceName, font_family, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(installed_fonts[i].PostScriptName, font_family, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(installed_fonts[i].EnglishFamilyName + " " + installed_fonts[i].FaceName, font_family, StringComparison.OrdinalIgnoreCase))
                    {
                        font = installed_fonts[i];
                        break;
                    }
                }
                if (font == null)
                {
                    // When no installed font matches, a Font is constructed straight from the
                    // given name.
                    font = new Rhino.DocObjects.Font(font_family);
                }

                var dimstyle = new DimensionStyle();
                dimstyle.Font = font;
                dimstyle.TextHeight = text_height;

                // We need a letter to measure so that text_height is matched.
                // The height of an "A" should be the same as the height of a "永".
                var dummyEntity = TextEntity.Create("A", Plane.WorldXY, dimstyle, false, 0, 0);
                dummyEntity.TextHeight = text_height;
                // These reference-glyph curves are used only to measure the scale and offset.
                var curves = dummyEntity.CreateCurves(dimstyle, false);

                if (curves == null || curves.Length == 0)
                {
                    // maybe the font does not have a 'A' so we try with a different letter
                    dummyEntity = TextEntity.Create("永", Plane.WorldXY, dimstyle, false, 0, 0);
                    dummyEntity.TextHeight = text_height;
                    curves = dummyEntity.CreateCurves(dimstyle, false);
                }
                // bbx is the box of the reference glyph in the entity's own units.
                var bbx = ID_Tools_Library.ID_Tools_Class.bb_union(curves.ToArray());


                double h = (bbx.Max.Y - bbx.Min.Y);
                // s rescales so the reference glyph is exactly text_height tall. For example, with
                // height 5 and an "A" measuring 3.6, s is about 1.389.
                double s = text_height / h;

                var entity = TextEntity.Create(text_string, Plane.WorldXY, dimstyle, false, 0, 0);
                entity.TextHeight = text_height;
                curves = entity.CreateCurves(dimstyle, false);

                var scale = Transform.Scale(Point3d.Origin, s);
                // The scale applies first, then the shift down by bbx.Min.Y * s, so the reference
                // glyph's bottom lands on y = 0.
                var xform = Transform.Translation(0, - bbx.Min.Y * s, 0) * scale;
                ID_Tools_Class.TransformGeos(curves, xform);

                return curves;
            }

            // The name is used as a System.Drawing font family name here, not matched against
            // Rhino's installed list.
            using var fontFamily = new FontFamily(font_family);
            var sf = System.Drawing.StringFormat.GenericTypographic;
            var emSize = 100f;  //=pretty big font (no difference at all if it's 10 or 100, maybe for huge letters?) - use cap height if want to increase accuracy
            using var textpath = new System.Drawing.Drawing2D.GraphicsPath();
            // Measuring "A" at the same emSize gives the reference height used for scaling.
            textpath.AddString("A", fontFamily, font_style, emSize, new PointF(0, 0), sf);
            var bounds = textpath.GetBounds();
            // Both axes share one factor, which keeps glyph proportions. If the "A" is 72 units
            // tall at emSize 100 and the height is 5, the factor is about 0.0694.
            var scalex = (float)(text_height / bounds.Height);
            var scaley = (float)(text_height / bounds.Height);

            using var gpath = new System.Drawing.Drawing2D.GraphicsPath() { FillMode = System.Drawing.Drawing2D.FillMode.Alternate};
            gpath.AddString(text_string, fontFamily, font_style, emSize, new PointF(0, 0), sf);
            using var m = new System.Drawing.Drawing2D.Matrix();
            // With Append order, the translate runs first and puts the bottom of the "A" at y = 0,
            // then the scale applies, so the zero line survives scaling.
            m.Translate(0, -bounds.Bottom, System.Drawing.Drawing2D.MatrixOrder.Append);
            m.Scale(scalex, scaley, System.Drawing.Drawing2D.MatrixOrder.Append);
            gpath.Transform(m);
            // PathData returns parallel arrays: one point and one type byte per entry.
            var pd = gpath.PathData;
            var pts = pd.Points;
            var types = pd.Types;

            var crvs = new List<Curve>(pts.Length / 4);
            Point3d crvStart = Point3d.Origin;
            Point3d crvEnd = Point3d.Origin;
            var crv = new List<Curve>();
            for (int i = 0; i < pts.Length; i++)
            {
                // Lookup table: see https://learn.microsoft.com/en-us/dotnet/api/system.drawing.drawing2d.pathpointtype?view=windowsdesktop-5.0
                var t = types[i];
                // The low three bits give the point kind (start, line or Bezier). The high bits
                // carry flags such as CloseSubpath, which are tested separately below.
                var type = (byte)(t & 0x07);
                var closed = false;
                // GDI+ y runs downward, so y is negated to turn the glyphs upright in Rhino.
                var pt = new Point3d(pts[i].X, -pts[i].Y, 0);
                // A start point begins a new contour and discards any segments left from the
                // previous one.
                if (type == (byte)PathPointType.Start)
                {
                    crv.Clear();
                    crvStart = pt;
                    closed = (t & (byte)PathPointType.CloseSubpath) == (byte)PathPointType.CloseSubpath;
                }
                else if (type == (byte)PathPointType.Line)
                {
                    // Each line point adds a segment from the previous point, which then becomes
                    // the new start.
                    crv.Add(new LineCurve(crvStart, pt));
                    crvStart = pt;
                    closed = (t & (byte)PathPointType.CloseSubpath) == (byte)PathPointType.CloseSubpath;
                }
                else if (type == (byte)PathPointType.Bezier)
                {
                    // GDI+ stores a cubic Bezier as three consecutive points after the current
                    // point. Together with crvStart they form the four control points.
                    var p0 = pt;
                    var p1 = new Point3d(pts[i + 1].X, -pts[i + 1].Y, 0);
                    var p2 = new Point3d(pts[i + 2].X, -pts[i + 2].Y, 0);
                    crv.Add(new BezierCurve(new Point3d[] { crvStart, p0, p1, p2 }).ToNurbsCurve());
                    crvStart = p2;
                    // The close flag sits on the last of the three Bezier points, which is why it
                    // is read from i + 2.
                    closed = (types[i + 2] & (byte)PathPointType.CloseSubpath) == (byte)PathPointType.CloseSubpath;
                    // Skips the two extra control points; the loop's own increment then moves past
                    // the third.
                    i = i + 2;
                }
                // Segments are only turned into a curve once a contour is marked closed.
                if (closed)
                {
                    if (crv.Count > 0)
                    {
                        // joinedCount is incremented before the gap test, so it already holds the
                        // new size if a closing line is appended.
                        int joinedCount = crv.Count;
                        Curve[] crvj = crv.ToArray();
                        ID_Tools_Class.sort_crvs(crvj);
                        Point3d crvjstart = crvj[0].PointAtStart;
                        Point3d crvjend = crvj[joinedCount - 1].PointAtEnd;
                        joinedCount++;

                        // If the contour's ends are farther apart than tol, a straight closing
                        // line bridges the gap from the last end back to the first start.
                        if (!IsClose(crvjstart, crvjend, tol))
                        {
                            Array.Resize(ref crvj, joinedCount);
                            crvj[joinedCount - 1] = new LineCurve(crvjend, crvjstart);
                        }
                        // a clean up step is done to the shapes to remove dodgy messy lines
                        crvj = merge_straight_lines(crvj);
                        // The segments are joined with tol, and directions may flip to make the
                        // join work.
                        var crvsJoinedAll = Curve.JoinCurves(crvj, tol,false);

                        for (int j = 0; j < crvsJoinedAll.Length; j++)
                        {
                            var crvjBB = crvsJoinedAll[j].GetBoundingBox(true);
                            // Joined pieces whose box corners are within 0.1 of each other are
                            // dropped as too small to form a visible shape.
                            if (!ID_Tools_Library.ID_Tools_Class.IsClose(crvjBB.Min, crvjBB.Max, 0.1)){
                                crvs.Add(crvsJoinedAll[j]);
                            }
                            
                        }
                    }
                }
            }

            return crvs.ToArray();
        }

        /// <summary>
        /// Groups outline curves into planar breps so inner contours become holes. Each unused
        /// curve, taken in order, seeds a group, and its box is inflated by 20% of height (1 unit
        /// for height 5). Every still-unused curve whose box passes boxboxinside joins that group.
        /// Because the first unused curve seeds each group, the result depends on curve order.
        /// </summary>
        public static Brep[] curves_to_surfaces(Curve[] curves, double height, double tol = 0.0001)
        {
            BoundingBox[] crv_interiors = bb_each(curves, 0);
            int count = curves.Length;
            Brep[] surfaces = new Brep[count];
            bool[] done = new bool[count];
            for (int i = 0; i < count; i++)
            {
                done[i] = false;
            }

            int index = 0;
            for (int i = 0; i < count; i++)
            {
                if (done[i] == false)
                {
                    var bb = crv_interiors[i];
                    bb.Inflate(height * 0.2);

                    List<Curve> group_crvs = new List<Curve>();
                    group_crvs.Add(curves[i]);
                    // The seed is marked done before the inner loop, so it is never added to its
                    // own group twice.
                    done[i] = true;

                    for (int j = 0; j < count; j++)
                    {
                        if (done[j] == false && boxboxinside(bb, crv_interiors[j], true, true, false))
                        {
                            group_crvs.Add(curves[j]);
                            done[j] = true;
                        }
                    }

                    // Building the breps from the whole group lets the planar brep routine treat
                    // enclosed curves as holes in the outer one.
                    var grouped_surfs = Brep.CreatePlanarBreps(group_crvs, tol);
                    int surfs_count = grouped_surfs.Length;
                    for (int j = 0; j < surfs_count; j++)
                    {
                        surfaces[index++] = grouped_surfs[j];
                    }
                }
            }
            // index counts the breps actually written, and the array is trimmed to that count.
            Array.Resize(ref surfaces, index);

            return surfaces;
        }

        //merge close parallel lines. Useful when joining broken shapes.
        public static Curve[] merge_straight_lines(Curve[] curves, double tol = 0.001)
        {
            // Passes repeat until one finds nothing to merge. Each pass merges at most one pair
            // and then compacts out the null it left.
            bool merged = true;

            while (merged)
            {
                merged = false;
                int count = curves.Length;
                // With fewer than two curves there is no pair to test.
                if (count < 2) { break; }

                for (int i = 0; i < count; i++)
                {
                    if (curves[i] == null) { continue; }
                    int j = -1;
                    // j becomes the next non-null curve after i, wrapping round the end of the
                    // array, so only cyclic neighbours are compared.
                    for (int k = 1; k < count; k++)
                    {
                        int index = (i + k) % count;
                        if (curves[index] != null)
                        {
                            j = index;
                            break;
                        }
                    }

                    if (j < 0 || j == i) continue;

                    // Both curves must be straight within tol before their ends and tangents are
                    // compared.
                    if (!(curves[i].IsLinear(tol) && curves[j].IsLinear(tol))) { continue; }

                        var p0 = curves[i].PointAtStart;
                    var p1 = curves[i].PointAtEnd;
                    var q0 = curves[j].PointAtStart;
                    var q1 = curves[j].PointAtEnd;

                    // pattern records which ends meet: 1 end to start, 2 end to end, 3 start to
                    // start, 4 start to end. They are tested in that order, and the first match
                    // wins.
                    int pattern = 0;
                    if (IsClose(p1, q0, 0.001)) {pattern = 1;}
                    else if (IsClose(p1, q1, 0.001)) {pattern = 2;}
                    else if (IsClose(p0, q0, 0.001)) {pattern = 3;}
                    else if (IsClose(p0, q1, 0.001)) {pattern = 4;}

                    if (pattern == 0) { continue; }
                    Vector3d vi;
                    Vector3d vj;

                    if (pattern == 1)
                    {
                        vi = curves[i].TangentAtEnd;
                        vj = curves[j].TangentAtStart;
                    }
                    else if (pattern == 2)
                    {
                        vi = curves[i].TangentAtEnd;
                        vj = curves[j].TangentAtEnd;
                    }
                    else if (pattern == 3)
                    {
                        vi = curves[i].TangentAtStart;
                        vj = curves[j].TangentAtStart;
                    }
                    else // if (pattern == 4)
                    {
                        vi = curves[i].TangentAtStart;
                        vj = curves[j].TangentAtEnd;
                    }

                    // When the tangents at the shared ends pass IsCloseVec, the two lines are
                    // replaced by one line between their far ends.
                    if (ID_Tools_Library.ID_Tools_Class.IsCloseVec(vi, vj, true, 0.00015))
                    {
                        if (pattern == 1)
                        {
                            // For i from (0,0) to (1,0) and j from (1,0) to (3,0), pattern 1 gives
                            // one line from (0,0) to (3,0).
                            curves[i] = new LineCurve(p0, q1);
                        }
                        else if (pattern == 2)
                        {
                            curves[i] = new LineCurve(p0, q0);
                        }
                        else if (pattern == 3)
                        {
                            curves[i] = new LineCurve(p1, q1);
                        }
                        else // if (pattern == 4)
                        {
                            curves[i] = new LineCurve(p1, q0);
                        }
                        // Nulling j and breaking out ends the pass, so the loop never indexes past
                        // a merged entry before remove_nulls compacts the array.
                        curves[j] = null;
                        merged = true;
                        break;
                    }
                }
                if (merged) { curves = ID_Tools_Library.ID_Tools_Class.remove_nulls(curves);}               
            }
            return curves;
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Text;

        /// <summary>
        /// Each component must have a unique Guid to identify it.
        /// It is vital this Guid doesn't change otherwise old ghx files
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("CCB98EF9-020F-46C1-9CCA-0EF5CC76E56E"); }
        }
    }
}
