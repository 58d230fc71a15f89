/*
 * Wraps a chain of Rhino Brep cleanup operations as a Grasshopper component. An incoming Brep is
 * copied, passed through whichever operations are switched on in the context menu, and sent to the
 * single output. The five switches are private fields used in three places: the menu handlers flip
 * them, Write/Read store them in the document, and SolveInstance reads them on each solve.
 * Toggling a switch records an undo step and expires the solution, so the output is rebuilt with
 * the new setting.
 */
using Grasshopper.Kernel;
using System;
using System.Windows.Forms;

namespace ID_Tools;
public class Optimize : GH_Component
{
    /// <summary>
    /// Operation switches, all off by default, each saved under a key spelled like its field.
    /// </summary>
    private bool shrink_face = false;
    private bool merge_edges = false;
    private bool merge_faces = false;
    private bool solid_orient = false;
    private bool compact = false;

    public Optimize()
        : base("Optimize", "Optimize", "Optimize a brep", "Design", "3D Tools")
    {
    }

    protected override string HelpDescription => @"<html><body><h1>Optimize Help</h1><p>Cleans and simplifies Brep geometry. It provides options to:</p><ul><li>Merge coplanar faces and redundant edges</li><li>Fix inward-facing solid orientations</li><li>Shrink faces and compact internal structures</li></ul></body></html>";

    public override GH_Exposure Exposure => GH_Exposure.secondary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddBrepParameter("Brep", "brep", "The main brep", GH_ParamAccess.item);

        // The loop covers the one Brep input. When that input is unconnected, GetData returns
        // false and SolveInstance exits without setting the output.
        for (int i = 0; i < pManager.ParamCount; i++)
        {
            pManager[i].Optional = true;
        }
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddBrepParameter("Brep", "brep", "The optimized brep", GH_ParamAccess.item);
    }

    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
    {
        base.AppendAdditionalComponentMenuItems(menu);
        // The undo event is recorded before the field changes, so undo restores the earlier
        // setting. ExpireSolution(true) then triggers a new solve, and the last argument shows the
        // item checked while the switch is on.
        Menu_AppendItem(menu, "Shrink Face", (s, e) => { RecordUndoEvent("Shrink Face Toggle"); shrink_face = !shrink_face; ExpireSolution(true); }, true, shrink_face);
        Menu_AppendItem(menu, "Merge Edges", (s, e) => { RecordUndoEvent("Merge Edges Toggle"); merge_edges = !merge_edges; ExpireSolution(true); }, true, merge_edges);
        Menu_AppendItem(menu, "Merge Faces", (s, e) => { RecordUndoEvent("Merge Faces Toggle"); merge_faces = !merge_faces; ExpireSolution(true); }, true, merge_faces);
        Menu_AppendItem(menu, "Solid Orient", (s, e) => { RecordUndoEvent("Solid Orient Toggle"); solid_orient = !solid_orient; ExpireSolution(true); }, true, solid_orient);
        Menu_AppendItem(menu, "Compact", (s, e) => { RecordUndoEvent("Compact Toggle"); compact = !compact; ExpireSolution(true); }, true, compact);
    }

    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
        writer.SetBoolean("shrink_face", shrink_face);
        writer.SetBoolean("merge_edges", merge_edges);
        writer.SetBoolean("merge_faces", merge_faces);
        writer.SetBoolean("solid_orient", solid_orient);
        writer.SetBoolean("compact", compact);
        return base.Write(writer);
    }

    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
        // TryGetBoolean leaves the field as it is when the key is absent, so a file saved without
        // a flag keeps its default of false.
        reader.TryGetBoolean("shrink_face", ref shrink_face);
        reader.TryGetBoolean("merge_edges", ref merge_edges);
        reader.TryGetBoolean("merge_faces", ref merge_faces);
        reader.TryGetBoolean("solid_orient", ref solid_orient);
        reader.TryGetBoolean("compact", ref compact);
        return base.Read(reader);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        Rhino.Geometry.Brep? brep = null;
        if (!DA.GetData(0, ref brep)) return;
        // Working on a duplicate keeps the steps below from altering the Brep held upstream.
        brep = brep.DuplicateBrep();

        // Fixed absolute tolerance in model units, used for both edge and face merging.
        double tolerance = 0.001;

        // Faces are shrunk and edges merged before coplanar faces are merged, and the orientation
        // check sees the merged result.
        if (shrink_face) brep.Faces.ShrinkFaces();
        if (merge_edges) brep.Edges.MergeAllEdges(tolerance);
        if (merge_faces) brep.MergeCoplanarFaces(tolerance);

        // Only closed solids whose orientation is inward are flipped; open Breps and outward
        // solids pass unchanged.
        if (solid_orient && brep.IsSolid && brep.SolidOrientation == Rhino.Geometry.BrepSolidOrientation.Inward)
        {
            brep.Flip();
        }

        // Standardize runs on every solve whatever the switches say, ahead of the optional
        // Compact.
        brep.Standardize();
        if (compact) brep.Compact();

        DA.SetData(0, brep);
    }

    protected override System.Drawing.Bitmap Icon => Properties.Resources.Optimize;
    public override Guid ComponentGuid => new Guid("5213C399-5840-4866-B5C3-F3CB77829D0C");
}
