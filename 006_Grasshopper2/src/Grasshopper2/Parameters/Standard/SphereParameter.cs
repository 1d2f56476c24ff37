/*
 * Stores spheres as parameter data, picks them in Rhino one at a time, repeatedly or as a related
 * group, and previews them through the display bag. Each pick first starts a Rhino getter and
 * returns null if that getter or the sphere picker fails.
 */
using System.Collections.Generic;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Grasshopper2.Display;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard
{
  [IoId("00000000-e73f-493f-92fc-121a187d83fb")]
  [Author("PatK")]
  public class SphereParameter : BakeAwareParameter<Sphere>
  {
    #region Construction

    public SphereParameter() : base( new Nomen( "Sphere", "Sphere. An oriented spherical surface in three-dimensional space.", "Params", "Geometric", 4, Rank.Obscure ), Access.Tree ) { }
    public SphereParameter( Nomen nomen, Access access = Access.Tree ) : base( nomen, access ) { }
    public SphereParameter( string name, string userName, string info, Access access = Access.Tree ) : base( name, userName, info, access ) { }
    public SphereParameter( IReader reader ) : base( reader ) { }

    #endregion

    #region Icon

    protected override IIcon IconInternal
    {
      get { return StandardIcons.Parameters.Sphere; }
    }

    #endregion

    #region PickItems

    protected override IPear PickOneItem()
    {
      if( !UI.Editor.BeginRhinoGetter() )
        return null;

      if( StandardPickers.GetSphere( out var sphere ) == Result.Success )
        return Garden.Pear( sphere );

      return null;
    }
    protected override ITree PickManyItems()
    {
      if( !UI.Editor.BeginRhinoGetter() )
        return null;

      // Picks repeat until the sphere picker returns anything but Success. Each accepted sphere is
      // drawn into the custom display so it stays visible during later picks, and the display is
      // disposed when the method returns.
      using var display = new CustomDisplay( true );
      var list = new List<Sphere>();

      while( true )
      {
        var result = StandardPickers.GetSphere( out var sphere );
        if( result != Result.Success )
          break;

        list.Add( sphere );
        display.AddSphere( sphere );
      }

      // With no picks the result is null, not an empty tree.
      return list.Count > 0 ? Garden.TreeFromList( list ) : null;
    }
    protected override ITree PickRelatedItems()
    {
      if( !UI.Editor.BeginRhinoGetter() )
        return null;

      // Replaces the data with the whole collection from GetRelatedSpheres; the menu text comes
      // from PickRelatedItemsNomen.
      if( StandardPickers.GetRelatedSpheres( out var spheres ) == Result.Success )
        return Garden.TreeFromList( spheres );

      return null;
    }
    protected override Nomen PickRelatedItemsNomen
    {
      get { return new Nomen( "Set Related", "Replace all persistent data with a collection of related spheres." ); }
    }
    #endregion

    #region Preview

    public override bool DisplayCapable
    {
      get { return true; }
    }
    protected override void CreateDisplayFromTree( Tree<Sphere> tree, DisplayBag bag, System.Threading.CancellationToken token )
    {
      bag.AddSpheres( tree.AllPears );
    }

    #endregion
  }
}
