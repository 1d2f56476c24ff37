using Grasshopper.Interop;
using Grasshopper.Parameters.Pickers;
using Rhino.Input;
using System;
using System.Threading;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Shapes;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Rhino.Geometry;
using GrasshopperIO;

namespace Grasshopper.Parameters.Standard
{
  /// <summary>
  /// Specific instance of a Grasshopper Goo Parameter to handle
  /// curve data.
  /// </summary>
  [IoId("00000000-46A2-4908-8575-16ECFA63D203")]
  public class CurveParameter : BakeAwareParameter
  {
    public CurveParameter() : base(new Nomen("Curve", "Curve. This parameter supports many different curve types, including but not limited to lines, arcs, polylines, rectangles and Nurbs curves.", "Params", "Geometric", 3, Rank.Normal)) { }

    public CurveParameter(Nomen nomen, Access access = Access.Tree)
        : base(nomen, access)
    { }

    public CurveParameter(string name, string userName, string info, Access access = Access.Tree)
        : base(name, userName, info, access)
    { }

    public CurveParameter(IReader reader)
        : base(reader)
    {
      // Older files may lack this key; the property then keeps its default of false.
      if (reader.HasItem("NormaliseDomains"))
        NormaliseDomains = reader.Boolean("NormaliseDomains");
    }

        /// <inheritdoc />
        public override void Store(IWriter writer)
        {
            // Written before the base data so the key sits alongside it; the reader looks it up by
            // name, so order is not relied upon.
            writer.Boolean("NormaliseDomains", NormaliseDomains);
            base.Store(writer);
        }

        /// <inheritdoc />
        protected override IIcon IconInternal => StandardIcons.Parameters.Curve();

    /// <summary>
    /// If set to true the curve will be normalised to a 0 to 1 domain.
    /// </summary>
    public bool NormaliseDomains { get; set; }

    /// <inheritdoc />
    public override ModeIcon[] ModeIcons
    {
      get
      {
        var result = base.ModeIcons;
        if (!NormaliseDomains)
          return result;
        var icon = new ModeIcon(StandardIcons.ModifierNormalise(), "Normalise", "Curve domains are normalised.");
        // Appends the normalise icon after any icons the base class supplies, so it always shows
        // last.
        return result.IsNullOrEmpty() ? new[] { icon } : result.Insert(result.Length, icon);
      }
    }
    
    /// <summary>
    /// Processes the solution in preparation for the new data.
    /// </summary>
    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      // Lines are passed through untouched even when normalising, since the Normaliser also leaves
      // them as they are.
      var tree = intermediateResult.Tree();
      if (tree.ItemCount == 0 || tree is Tree<Line>)
        return base.ProcessResult(solution, intermediateResult);
      // Homogeneous trees of a known shape are converted wholesale; without normalisation they
      // keep their native type and skip the per-item check.
      if (tree is Tree<Polyline> polylineTreeTree)
      {
        if (NormaliseDomains)
        {
          var treeResult1 = polylineTreeTree.Convert<PolylineCurve>(Normalise, solution.Token);
          intermediateResult.SetTree(treeResult1);
        }
      }
      else if (tree is Tree<Circle> treeCircle)
      {
        if (NormaliseDomains)
        {
          var treeResult1 = treeCircle.Convert<ArcCurve>(Normalise, solution.Token);
          intermediateResult.SetTree(treeResult1);
        }
      }
      else if (tree is Tree<Arc> treeArc)
      {
        if (NormaliseDomains)
        {
          var treeResult1 = treeArc.Convert<ArcCurve>(Normalise, solution.Token);
          intermediateResult.SetTree(treeResult1);
        }
      }
      else if (tree is Tree<Triangle> treeTriangle)
      {
        if (NormaliseDomains)
        {
          var treeResult1 = treeTriangle.Convert<PolylineCurve>(Normalise, solution.Token);
          intermediateResult.SetTree(treeResult1);
        }
      }
      else if (tree is Tree<Rectangle3d> treeRectangle3D)
      {
        if (NormaliseDomains)
        {
          var treeResult1 = treeRectangle3D.Convert<PolylineCurve>(Normalise, solution.Token);
          intermediateResult.SetTree(treeResult1);
        }
      }
      else if (tree is Tree<Curve> treeCurve)
      {
        if (NormaliseDomains)
        {
          var treeResult1 = treeCurve.Convert<Curve>(Normalise, solution.Token);
          intermediateResult.SetTree(treeResult1);
        }
      }
      else
      {
        // Mixed or unknown data goes through a per-item check; anything not a curve becomes null
        // and is counted, not thrown.
        var checker = new Checker();
        var treeResult2 = tree.ModifyItems(checker.Convert, null, solution.Token);
        var count = checker.FailedConversionCount;
        if (count > 0)
          intermediateResult.AddMessage(count == 1 ? 
            Message.Error("Non-curve data", "One value was not a kind of curve and has been set to null.") : 
            Message.Error("Non-curve data", $"{checker.FailedConversionCount.ToEnglishNumeral()} values were not kinds of curve and have all been set to null."));

        // Normalisation runs after the check so nulls from failed conversions are never passed to
        // the Normaliser.
        if (NormaliseDomains)
        {
          var normalizer = new Normaliser();
          treeResult2 = treeResult2.ModifyItems(null, normalizer.Predicate, normalizer.Process, null, solution.Token);
        }

        intermediateResult.SetTree(treeResult2);
      }

      return base.ProcessResult(solution, intermediateResult);
    }
    
    /// <summary>
    /// Counts items that could not be recognised as curves; one instance per solution pass keeps
    /// the count local to that pass.
    /// </summary>
    private class Checker
    {
      public int FailedConversionCount;

      public object Convert(IPear pear)
      {
        var result = TypeChecker.Convert(pear.Item);
        if (result == null)
          FailedConversionCount++;
        return result;
      }
    }

    private class Normaliser
    {
      /// <summary>
      /// Returns false for items that need no work, so Process only sees the rest: lines, and
      /// curves already within 1e-12 of 0 to 1.
      /// </summary>
      public bool Predicate(object item)
      {
        if (item is Line)
          return false;
        if (item is Curve curve && curve.Domain.EpsilonEquals(new Interval(0, 1), 1e-12))
          return false;
        return true;
      }

      public object Process(object item)
      {
        // Primitive shapes become new curve objects with a 0 to 1 domain; generic curves are
        // duplicated first so the incoming instance is not changed.
        switch (CurveBroker.Cast(item, out var line, out var triangle, out var rectangle, out var polyline, out var circle, out var arc, out var curve))
        {
          case CurveType.Line:
            return line;
          case CurveType.Triangle:
            return new PolylineCurve(triangle.ToPolyline()) { Domain = new Interval(0, 1) };
          case CurveType.Rectangle:
            return new PolylineCurve(rectangle.ToPolyline()) { Domain = new Interval(0, 1) };
          case CurveType.Polyline:
            return new PolylineCurve(polyline) { Domain = new Interval(0, 1) };
          case CurveType.Circle:
            return new ArcCurve(circle) { Domain = new Interval(0, 1) };
          case CurveType.Arc:
            return new ArcCurve(arc) { Domain = new Interval(0, 1) };
          case CurveType.Curve:
            curve = curve.DuplicateCurve();
            curve.Domain = new Interval(0, 1);
            return curve;
        }

        // Types without a known shape fall back to a curve assistant; without one the item becomes
        // null.
        var cassist = TypeAssistantServer.FindCurveAssistant(item);
        if (cassist == null)
          return null;
        var d = cassist.GetDomain(item);
        if (d.EpsilonEquals(new Interval(0, 1), 1e-12))
          return item;
        return cassist.SetDomain(item, new Interval(0, 1));
      }
    }

    private static Merit Normalise(Polyline p, out PolylineCurve c, out string message)
    {
      message = null;
      c = new PolylineCurve(p) { Domain = new Interval(0, 1) };
      return Merit.Direct;
    }

    private static Merit Normalise(Rectangle3d p, out PolylineCurve c, out string message)
    {
      message = null;
      c = new PolylineCurve(p.ToPolyline()) { Domain = new Interval(0, 1) };
      return Merit.Direct;
    }

    private static Merit Normalise(Triangle t, out PolylineCurve c, out string message)
    {
      message = null;
      c = new PolylineCurve(t.ToPolyline()) { Domain = new Interval(0, 1) };
      return Merit.Direct;
    }

    private static Merit Normalise(Circle a, out ArcCurve c, out string message)
    {
      message = null;
      c = new ArcCurve(a) { Domain = new Interval(0, 1) };
      return Merit.Direct;
    }

    private static Merit Normalise(Arc a, out ArcCurve c, out string message)
    {
      message = null;
      c = new ArcCurve(a) { Domain = new Interval(0, 1) };
      return Merit.Direct;
    }

    private static Merit Normalise(Curve a, out Curve c, out string message)
    {
      message = null;
      // A curve already at 0 to 1 is returned itself, not copied. The tolerances are tighter than
      // the 1e-12 the Normaliser uses.
      if (Math.Abs(a.Domain.T0) < 1.0E-16 && Math.Abs(a.Domain.T1 - 1.0) < 1.0E-14)
        c = a;
      else
      {
        c = a.DuplicateCurve();
        c.Domain = new Interval(0, 1);
      }
      return Merit.Direct;
    }

    /// <summary>
    /// Ask the user to pick a number of Geometry objects, then 
    /// try to convert them into Grasshopper Curves.
    /// </summary>
    public static Tree<object> PickCurves(bool allowMultiple, string prompt = null, CurvePickerTypes types = CurvePickerTypes.All)
    {
      // Returns null if the host is already inside a get operation, since a second picker cannot
      // start then.
      if (RhinoGet.InGet(Rhino.RhinoDoc.ActiveDoc))
        return null;

      using (var gp = new CurvePicker(allowMultiple, types))
      {
        if (!string.IsNullOrWhiteSpace(prompt))
          gp.Prompt = prompt;

        if (!gp.Get())
          return null;
        return gp.ToTree();
      }
    }

    /// <summary>
    /// Method called internally whenever a single item needs to be picked in
    /// the UI. Use this method to pop up an appropriate picker box and fetch
    /// a number of objects from the user.
    /// This method only has to return the newly picked objects, the base
    /// class will take care of clean-up and joining persistent objects.
    /// </summary>
    /// <returns>
    /// The picked item, or null if the user did not pick exactly one object.
    /// </returns>
    protected override IPear PickOneItem()
    {
      var ghcrvs = PickCurves(false);
      // Any result other than exactly one leaf, including a cancelled pick, gives null.
      return ghcrvs != null && ghcrvs.LeafCount == 1 ? ghcrvs.Pears[0] : null;
    }

    /// <summary>
    /// Method called internally whenever multiple items need to be picked in
    /// the UI. Use this method to pop up an appropriate multi-selection box
    /// and fetch a number of objects from the user.
    /// This method only has to return the newly picked objects, the base
    /// class will take care of clean-up and joining persistent objects.
    /// </summary>
    /// <returns>
    /// A tree of selected objects, or null if the picking was aborted.
    /// </returns>
    protected override ITree PickManyItems()
    {
      return PickCurves(true);
    }

    /// <summary>
    /// Determines whether this parameter will make preview information.
    /// </summary>
    /// <returns>Whether this parameter wants to calculate a preview.</returns>
    public override bool PreviewCapable => true;

    /// <summary>
    /// Create a preview based on the parameter's data.
    /// This method must analyse <paramref name="tree"/> and add preview geometries
    /// to <paramref name="bag"/>.
    /// </summary>
    /// <param name="tree">Data to preview.</param>
    /// <param name="bag">Item model to customise.</param>
    /// <param name="token">Cancellation token of the solution.</param>
    protected override void CreatePreviewFromTree(ITree tree, PreviewBag bag, CancellationToken token)
    {
      // Sized for the worst case, then trimmed to the number of items that actually converted.
      var pears = new Pear<Curve>[tree.ItemCount];
      var i = 0;
      foreach (var pear in tree.AllPears)
      {
        // Empty items and data that cannot become a curve are left out of the preview.
        if(pear.IsEmpty || ConvertToCurve(pear.Item, out var c, out var msg) == Merit.Zilch)
          continue;

        pears[i++] = Garden.Pear(c, pear.Meta);
      }
      Array.Resize(ref pears, i);
      bag.AddCurves(pears);
    }

    /// <summary>
    /// Unlike the checker, this builds a real Curve for every shape, so lines and polylines come
    /// back as curve objects.
    /// </summary>
    internal static Merit ConvertToCurve(object data, out Curve curve, out string message)
    {
      curve = null;
      message = null;
      switch (CurveBroker.CastOrConvert(data, out var line, out var triangle, out var rectangle, out var polyline, out var circle, out var arc, out var curvet))
      {
        case (CurveType.Line):
          curve = new LineCurve(line);
          return Merit.Direct;
        case (CurveType.Triangle):
          curve = triangle.ToPolyline().ToPolylineCurve();
          return Merit.Direct;
        case (CurveType.Rectangle):
          curve = rectangle.ToPolyline().ToPolylineCurve();
          return Merit.Direct;
        case (CurveType.Polyline):
          curve = polyline.ToPolylineCurve();
          return Merit.Direct;
        case (CurveType.Circle):
          curve = new ArcCurve(circle);
          return Merit.Direct;
        case (CurveType.Arc):
          curve = new ArcCurve(arc);
          return Merit.Direct;
        case (CurveType.Curve):
          curve = curvet;
          return Merit.Direct;
        default:
          return Merit.Zilch;
      }
    }

    private static class TypeChecker
    {
      public static object Convert(object item)
      {
        switch (CurveBroker.Cast(item, out var line, out var triangle, out var rectangle, out var polyline, out var circle, out var arc, out var curve))
        {
          case CurveType.None:
            // Non-shape items survive as themselves only when a curve assistant exists for them.
            var cassist = TypeAssistantServer.FindCurveAssistant(item);
            return cassist == null ? null : item;
          case CurveType.Line:
            return line;
          case CurveType.Polyline:
            return polyline;
          case CurveType.Triangle:
            return triangle;
          case CurveType.Rectangle:
            return rectangle;
          case CurveType.Circle:
            return circle;
          case CurveType.Arc:
            return arc;
          case CurveType.Curve:
            return curve;
          default:
            // Reached only if the cast returns a kind not listed here.
            throw new ArgumentOutOfRangeException();
        }
      }
    }
  }

  public sealed class CurveParameterUpgrader : IUpgradeGh1Parameter
  {
    /// <summary>
    /// Documents holding a parameter with this identifier are upgraded to a new CurveParameter;
    /// NormaliseDomains starts false.
    /// </summary>
    Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("d5967b9f-e8ee-436b-a8ad-29fdcecf32d5");
    IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper) => new CurveParameter();
  }
}
