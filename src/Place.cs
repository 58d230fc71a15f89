/*
 * Places one input geometry by mapping the world XY frame onto a target plane, so anything
 * positioned relative to the world origin and axes ends up at the same offsets relative to the
 * plane's origin and axes. The geometry is unwrapped by the library helper and transformed in
 * place. It is then output together with the transform, which can be reused on other objects.
 */
using System;
using System.Collections.Generic;

using Grasshopper;
using Grasshopper.Kernel;

using Rhino.Geometry;

using ID_Tools_Library;

namespace ID_Tools
{
  public class Place : GH_Component
  {

    public Place() : base(
      "Place", 
      "Place", 
      "Place geometry on a plane",
      "Design", 
      "Transform")
    { }

    protected override string HelpDescription { get {
        return @"<html><body><h1>Place Help</h1><p>Moves geometry from its current location onto a target plane, matching the orientation and position of that plane.</p></body></html>";
      } }
    public override GH_Exposure Exposure => GH_Exposure.primary;
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddGenericParameter("Geometry", "geos", "Description", GH_ParamAccess.item);
      pManager.AddPlaneParameter("Plane", "plane", "Plane to move geometry to", GH_ParamAccess.item);
      for (int i = 0; i < pManager.ParamCount; i++)
      {
        pManager[i].Optional = true;
      }
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGeometryParameter("geometry", "geo", "Moved Geometry", GH_ParamAccess.item);
      pManager.AddTransformParameter("Transform", "move", "Vector Movbe", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      List<object> raw = new List<object>();
      Plane target_pl = Plane.Unset;
      object geo = null;

      // Both inputs are optional, so a missing geometry or plane ends the solve with no output
      // rather than an error.
      if (!DA.GetData(0, ref geo) || !DA.GetData(1, ref target_pl)) { return; }


      raw.Add(geo);

      // The helper takes a list, so the single item is wrapped in one and the first result is read
      // back.
      GeometryBase geo_c = ID_Tools_Class.unwrap_geometry(raw)[0];
      Transform xrot = new Transform(Transform.PlaneToPlane(Plane.WorldXY, target_pl));

      geo_c.Transform(xrot);
      DA.SetData(0, geo_c);
      DA.SetData(1, xrot);

    }

    protected override System.Drawing.Bitmap Icon => Properties.Resources.Place;

    public override Guid ComponentGuid => new Guid("81174DBE-6CB1-4563-AACC-A9FD22F5BB4B");
  }
}
