using System;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// Container for a relative tolerance pin.
  /// </summary>
  [IoId("00000000-353f-495f-ab6b-b4d638cb291b")]
  [Author("PatK")]
  public sealed class RelativeTolerancePin : Pin<double>
  {
    #region Identity

    /// <summary>
    /// Read from the IoId attribute, so this value always matches the serialised type id.
    /// </summary>
    public static readonly Guid Id = GrasshopperIO.IO.GetIoId( typeof( RelativeTolerancePin ) );

    /// <summary>
    /// Pin type id.
    /// </summary>
    public override Guid PinTypeId
    {
      get { return Id; }
    }

    #endregion

    #region Construction

    /// <summary>
    /// Initialises a new instance of the <see cref="RelativeTolerancePin"/> class.
    /// </summary>
    public RelativeTolerancePin() : base( new Nomen( "Relative Tolerance", "A relative tolerance override for approximate or fuzzy calculations.", "Params", "Util", 100, Rank.Obscure ) )
    {
      // A short display name, as opposed to the full name given in the Nomen.
      UserName = "rel";
    }

    /// <summary>
    /// Read constructor.
    /// </summary>
    public RelativeTolerancePin( IReader reader ) : base( reader ) { }

    #endregion
  }
}
