/*
 * Sorts one input geometry, or the faces or edges of a brep or surface, by whether they lie above
 * or on a plane. Two menu-driven fields pick the test and the level, and both are saved with the
 * document; changing either records an undo step and re-solves. The solve maps the geometry into
 * the plane's frame, where above the plane means Z at or above zero, and tests bounding boxes
 * there. It then maps the parts back and writes them to the inside and outside lists, plus the
 * indices of the inside parts.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;

using Rhino.Geometry;

using ID_Tools_Library;

namespace ID_Tools
{
  public class Plane_Select : GH_Component
  {
    /// <summary>
    /// Test rule, indexing labels: 0 keeps any part reaching the plane or above, 1 keeps only parts
    /// wholly on or above it.
    /// </summary>
    int setting = 0;
    /// <summary>
    /// Selection level, indexing selection_type: 0 whole geometry, 1 brep faces, 2 brep edges.
    /// </summary>
    int mode = 0;

    private readonly string[] labels = { "Overlapping", "Strictly Inside" };
    private readonly string[] selection_type = { "Geometry", "Faces", "Edges" };

    public Plane_Select() : base(
      "Plane Select", 
      "Select", 
      "Use a Plane to select geometry",
      "Design", 
      "Select")
    { }

    protected override string HelpDescription { get {
        return @"<html><body><h1>Plane Select Help</h1><p>Splits geometry into two groups—those situated above/on a reference plane and those below it.</p>" +
               "<p><b>Selection Levels:</b></p><ul><li>Geometry</li><li>Faces</li><li>Edges</li></ul>" +
               "<p><b>Selection Rules:</b></p><ul><li>Overlapping: Includes any part of the object that is above or on the plane.</li>" +
               "<li>Strictly Inside: Only includes objects entirely above the plane.</li></ul></body></html>";
      } }
    public override GH_Exposure Exposure => GH_Exposure.primary;
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddGenericParameter("Geometry", "geos", "The main geometry", GH_ParamAccess.item);
      pManager.AddPlaneParameter("Plane", "plane", "The selection plane", GH_ParamAccess.item);
      for (int i = 0; i < pManager.ParamCount; i++)
      {
        pManager[i].Optional = true;
      }
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGenericParameter("Geometry Inside", "geo_in", "The geometry inside the boxes", GH_ParamAccess.list);
      pManager.AddGenericParameter("Geometry Outside", "geo_out", "The geometry outside the boxes", GH_ParamAccess.list);
      pManager.AddIntegerParameter("Pattern", "pattern", "The index values for all the included geometry", GH_ParamAccess.list);

      pManager.HideParameter(1);
    }

    protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
    {
      base.AppendAdditionalComponentMenuItems(menu);
      for (int i = 0; i < labels.Length; i++)
      {
        // Each handler captures its own copy of the index. The for-loop variable is shared across
        // iterations, so capturing it directly would leave every item setting the final value.
        int idx = i;
        Menu_AppendItem(menu, labels[idx], (s, e) =>
        {

          // Picking the already checked item returns early, so no empty undo step is recorded.
          if (setting == idx) return;
          RecordUndoEvent("Setting Change");
          setting = idx;
          ExpireSolution(true);

        }, true, setting == idx);
      }
      Menu_AppendSeparator(menu);
      for (int i = 0; i < selection_type.Length; i++)
      {
        int idx = i;
        Menu_AppendItem(menu, selection_type[idx], (s, e) =>
        {

          if (mode == idx) return;
          RecordUndoEvent("Selection Change");
          mode = idx;
          ExpireSolution(true);

        }, true, mode == idx);
      }
    }

    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
      writer.SetInt32("s", setting);
      writer.SetInt32("mode", mode);
      return base.Write(writer);
    }

    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
      // TryGetInt32 leaves a field unchanged when its key is absent, so files without these keys
      // keep the current values.
      reader.TryGetInt32("s", ref setting);
      reader.TryGetInt32("mode", ref mode);
      return base.Read(reader);
    }


    protected override void SolveInstance(IGH_DataAccess DA)
    {
      
      Message = "Plane Select";
      bool strictly_inside = (setting == 1);
      object geo = null;
      Plane pl = Plane.Unset;
      if (!DA.GetData(0, ref geo) || !DA.GetData(1, ref pl)) { return; }

      GeometryBase geo_c = ID_Tools_Library.ID_Tools_Class.unwrap_geometry(new List<object>() { geo })[0];
      // Faces and edges only exist on breps and surfaces. For any other type this solve uses
      // Geometry; the stored mode is kept for when a brep returns.
      int md = mode;
      if((geo_c as Brep == null) && (geo_c as Surface == null) ) { md = 0; }
      string mode_message = md == 0 ? "Geometry Select" : md == 1 ? "Faces Select" : "Edges Select";
      string message = strictly_inside ? "Strictly Inside" : "Overlapping";
      Message = message + "\n" + mode_message;

      // tp0 maps the plane onto world XY, turning the plane's normal into the Z axis and its
      // origin into Z zero. tp1 is the reverse and puts the results back where they were.
      Transform tp0 = Transform.PlaneToPlane(pl, Plane.WorldXY);
      Transform tp1 = Transform.PlaneToPlane(Plane.WorldXY, pl);

      geo_c.Transform(tp0);


      if (md == 0)
      {
        BoundingBox bb_0 = geo_c.GetBoundingBox(true);

        geo_c.Transform(tp1);

        // Example: a box spanning Z from -1 to 2 in the plane frame is inside under Overlapping
        // (Max.Z 2 ≥ 0) and outside under Strictly Inside (Min.Z -1 < 0).
        bool is_in = strictly_inside ? bb_0.Min.Z >= 0 : bb_0.Max.Z >= 0;

        if (is_in) { DA.SetDataList(0, new List<GeometryBase> { geo_c }); }
        else { DA.SetDataList(1, new List<GeometryBase> { geo_c }); }

        // The pattern is the single index 0 when the whole object is inside, otherwise empty.
        DA.SetDataList(2, is_in ? new List<int> { 0 } : new List<int>());
      }else if(md == 1)
      {
        // A surface is converted to a brep here so that its faces can be extracted by index.
        Brep brp = geo_c as Brep ?? ((Surface)geo_c).ToBrep();
        int facecount = brp.Faces.Count;
        BoundingBox[] bb_array = new BoundingBox[facecount];
        for(int i = 0; i < facecount; i++)
        {
          // Each face is copied out as a one-face brep to get a bounding box for that face alone.
          bb_array[i] = brp.DuplicateSubBrep(new int[] { i }).GetBoundingBox(true);
        }

        int[] inc = new int[facecount];
        int[] dec = new int[facecount];

        int ic = 0;
        int dc = 0;

        

        for (int i = 0; i < facecount; i++)
        {
          BoundingBox b = bb_array[i];
          bool condition = strictly_inside ? b.Min.Z >= 0 : b.Max.Z >= 0;
          if (condition) { inc[ic++] = i; }
          else { dec[dc++] = i; }
        }

        // inc and dec were sized for every face. Trimming them to the counts drops the unfilled
        // slots, leaving inc in ascending face order for the pattern output.
        Array.Resize(ref inc, ic);
        Array.Resize(ref dec, dc);

        Brep[] inb = new Brep[] { brp.DuplicateSubBrep(inc) };
        Brep[] dcb = new Brep[] { brp.DuplicateSubBrep(dec) };

        if (ic > 0) { ID_Tools_Library.ID_Tools_Class.TransformGeos(inb, tp1); }
        if (dc > 0) { ID_Tools_Library.ID_Tools_Class.TransformGeos(dcb, tp1); }

        DA.SetDataList(0, inb);
        DA.SetDataList(1, dcb);
        DA.SetDataList(2, inc);

      }else
      {

        Brep brp = geo_c as Brep ?? ((Surface)geo_c).ToBrep();
        // An edge's index is its position in the array returned here.
        Curve[] edges = brp.DuplicateEdgeCurves();
        int edgecount = edges.Length;

        int[] inc = new int[edgecount];
        int[] dec = new int[edgecount];
        Curve[] cinc = new Curve[edgecount];
        Curve[] cdec = new Curve[edgecount];

        int i_ = 0;
        int d_ = 0;

        for(int i = 0; i < edgecount; i++)
        {
          BoundingBox b = edges[i].GetBoundingBox(true);
          bool condition = strictly_inside ? b.Min.Z >= 0 : b.Max.Z >= 0;
          if (condition) { inc[i_] = i; cinc[i_++] = edges[i]; } else { cdec[d_++] = edges[i]; }
        }

        Array.Resize(ref inc, i_);

        // The oversized collector arrays are copied into arrays of exact length, so the outputs
        // carry no unfilled entries.
        Curve[] insert = new Curve[i_];
        Curve[] decline = new Curve[d_];
        
        for(int i = 0; i < i_; i++) { insert[i] = cinc[i]; }
        for(int i = 0; i < d_; i++) { decline[i] = cdec[i]; }

        if (i_ > 0)
        {
          for (int i = 0; i < i_; i++) { insert[i] = cinc[i]; }
          ID_Tools_Library.ID_Tools_Class.TransformGeos(insert, tp1);
        }
        if (d_ > 0)
        {
          for (int i = 0; i < d_; i++) { decline[i] = cdec[i]; }
          ID_Tools_Library.ID_Tools_Class.TransformGeos(decline, tp1);
        }

        DA.SetDataList(0, insert);
        DA.SetDataList(1, decline);
        DA.SetDataList(2, inc);


      }
      
    }

    protected override System.Drawing.Bitmap Icon => Properties.Resources.Plane_Select;

    public override Guid ComponentGuid => new Guid("8E5B98AD-CAED-46F1-A53B-0F11A66985B9");
  }
}
