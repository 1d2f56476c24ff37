/*
 * Defines the parameter that holds planes. The user can pick one plane or a run of planes in
 * Rhino, and the parameter draws its planes in the viewport. Picking only starts once
 * Editor.BeginRhinoGetter returns true. During a multi-pick, a local list shared with a display
 * handler shows each plane picked so far until picking ends. A separate migrator turns a
 * Grasshopper 1 parameter with a fixed id into a new default instance of this class.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard
{
  [IoId("00000000-E464-4017-848d-6af9795f5ceb")]
  [Author("ObleDor")]
  public class PlaneParameter : BakeAwareParameter<Plane>
  {
    /// <summary>
    /// Default identity: tree access under Params/Geometric with obscure rank, which the other
    /// constructors let callers override.
    /// </summary>
    public PlaneParameter()
      : base(new Nomen("Plane", "Infinite plane. An infinite, flat plane in three-dimensional space, defined by an origin point and axis vectors.", "Params", "Geometric", 0, Rank.Obscure), Access.Tree) { }

    public PlaneParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access) { }

    public PlaneParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access) { }

    public PlaneParameter(IReader reader) : base(reader) { }

    protected override IIcon IconInternal => StandardIcons.Parameters.Plane;

    /// <summary>
    /// Returns default both when the Rhino getter cannot start and when GetPlane does not return
    /// Success, so callers treat a null result as "nothing picked".
    /// </summary>
    protected override IPear PickOneItem()
    {
      if (Editor.BeginRhinoGetter())
      {
        if (StandardPickers.GetPlane(out var plane) == Result.Success)
          return Garden.Pear(plane);
      }
      return default;
    }

    protected override ITree PickManyItems()
    {
      if (Editor.BeginRhinoGetter())
      {
        var list = new List<Plane>();

        // A local function, so it closes over the list; each redraw paints every plane added so
        // far. Despite its name, it is hooked to PostDrawObjects.
        void RhinoDoc_BeforeTransformObjects(object sender, DrawEventArgs e)
        {
          foreach (var plane in list)
            e.Display.DrawPlane(plane, OpenColor.Red8, 2, OpenColor.Green8, 2, OpenColor.Flat6, 1, 3);
        }

        // The subscription must be paired with the removal in finally, or the handler would keep
        // drawing stale planes after picking ends.
        DisplayPipeline.PostDrawObjects += RhinoDoc_BeforeTransformObjects;
        try
        {
          // Keeps picking until GetPlane returns anything other than Success, for example when the
          // user cancels.
          while (StandardPickers.GetPlane(out var plane) == Result.Success)
          {
            list.Add(plane);
            // Redraws at once so the plane just added appears before the next prompt.
            RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
          }

          // With no planes picked, this returns default rather than an empty tree.
          if (list.Count > 0)
            return Garden.TreeFromList(list);
        }
        finally
        {
          DisplayPipeline.PostDrawObjects -= RhinoDoc_BeforeTransformObjects;
          // A final redraw after unhooking clears the preview planes from the viewport.
          RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
        }
      }

      return default;
    }

    #region Display capabilities and geometry generation

    public override bool DisplayCapable => true;

    protected override void CreateDisplayFromTree(Tree<Plane> tree, DisplayBag bag, CancellationToken token)
      => bag.AddPlanes(tree.AllPears);

    #endregion
  }

  public sealed class PlaneParameterMigrator : IMigrateParameter
  {
    /// <summary>
    /// The Grasshopper 1 id this migrator answers to. Migrate ignores the wrapper, so no settings
    /// or data come across, only a default PlaneParameter.
    /// </summary>
    Guid IMigrateBase.Grasshopper1Id => new Guid("4f8984c4-7c7a-4d69-b0a2-183cbb330d20");

    IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper)
      => new PlaneParameter();
  }
}
