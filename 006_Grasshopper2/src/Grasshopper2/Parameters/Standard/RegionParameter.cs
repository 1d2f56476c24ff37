/*
 * Holds planar regions as parameter data, picks them from Rhino curves and previews them.
 * PickCurves is the shared picking path: PickOneItem keeps its result only when it has exactly one
 * leaf, and PickManyItems returns it whole. The picked tree is typed Tree<object> and holds what
 * CurvePicker produced.
 */
using System.Threading;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Grasshopper2.Display;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard
{
  [IoId("00000000-9f63-4b35-845f-50a023b2f584")]
  [Author("PatK")]
  public class RegionParameter : BakeAwareParameter<Region>
  {
    #region Construction

    public RegionParameter()
      : base( new Nomen( "Region", "A planar region consisting of one or more outer boundaries and optional holes.", "Params", "Geometric", 3, Rank.Obscure ), Access.Tree ) { }
    public RegionParameter( Nomen nomen, Access access = Access.Tree ) : base( nomen, access ) { }
    public RegionParameter( string name, string userName, string info, Access access = Access.Tree ) : base( name, userName, info, access ) { }
    public RegionParameter( IReader reader ) : base( reader ) { }

    #endregion

    #region Icon

    protected override IIcon IconInternal
    {
      get { return StandardIcons.Parameters.Region; }
    }

    #endregion

    #region PickItems

    /// <summary>
    /// Pick a region by curves.
    /// </summary>
    /// <param name="allowMultiple">Pick multiple regions or single region?</param>
    /// <param name="prompt">Optional prompt.</param>
    /// <param name="types">Preferred but not enforced curve types.</param>
    /// <returns>Picked curves in tree shape or null on error.</returns>
    public static Tree<object> PickCurves( bool allowMultiple, string prompt = null, CurvePickerTypes types = CurvePickerTypes.All )
    {
      // Returns null while Rhino is already inside a get, so no second picker starts on top of a
      // running one.
      if( RhinoGet.InGet( RhinoDoc.ActiveDoc ) )
        return null;

      // The picker is disposed when the method returns, whether or not Get succeeds; types only
      // guides the selection.
      using var picker = new CurvePicker( allowMultiple, types );
      if( !string.IsNullOrWhiteSpace( prompt ) )
        picker.Prompt = prompt;

      return picker.Get() ? picker.ToTree() : null;
    }

    protected override IPear PickOneItem()
    {
      if( !UI.Editor.BeginRhinoGetter() )
        return null;

      var generated = PickCurves( false );
      // Any result other than a single leaf, including several picked regions, counts as no pick.
      if( generated is not null && generated.LeafCount == 1 )
        return generated.Pears[0];

      return null;
    }
    protected override ITree PickManyItems()
    {
      if( !UI.Editor.BeginRhinoGetter() )
        return null;

      return PickCurves( true );
    }

    #endregion

    #region Preview

    public override bool DisplayCapable
    {
      get { return true; }
    }
    protected override void CreateDisplayFromTree( Tree<Region> tree, DisplayBag bag, CancellationToken token )
    {
      // Null pears are skipped, and a cancellation request stops the loop early, leaving the bag
      // partly filled.
      foreach( var each in tree.AllPears )
      {
        if( each is null )
          continue;
        if( token.IsCancellationRequested )
          break;

        Region.AddToDisplayBag( bag, each, true );
      }
    }

    #endregion
  }
}
