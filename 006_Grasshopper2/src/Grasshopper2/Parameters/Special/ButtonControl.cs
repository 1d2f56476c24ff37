using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Display;
using Grasshopper2.Types;
using System;
using Grasshopper2.UI;
using Eto.Drawing;
using Grasshopper2.Data;

namespace Grasshopper2.Parameters.Special
{
  /// <summary>
  /// Implemented by attributes that host child widgets inside the object.
  /// </summary>
  internal interface IUserInputAttributes
  {
    /// <summary>
    /// The minimum width for hosting child components, widgets, etc
    /// </summary>
    int MinimumHostingWidth { get; }
  }

  /// <summary>
  /// The desired input action for the button
  /// </summary>
  public enum ButtonAction
  {
    /// <summary>
    /// Clicking cycles between True and False
    /// </summary>
    Single,
    /// <summary>
    /// A single gesture expresses True and False
    /// </summary>
    Double,
  }
}
