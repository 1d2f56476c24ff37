/*
 * Pushes eight integer inputs into the ribbon Layout settings each time the component solves, and
 * produces no outputs. Tab, panel and item sizes, gaps and bars are read by input index and
 * written straight across, so changing an input restyles the ribbon on the next solution.
 */
using GrasshopperIO;

using Rhino.Geometry;
using Grasshopper.UI;
using Grasshopper.UI.TabbedPanel;
using Grasshopper.Parameters.Standard;
using Grasshopper.Parameters;

namespace Grasshopper.Components.Standard
{
  /// <summary>
  /// An advanced component for changing ribbon layout.
  /// </summary>
  [IoId("00000000-c0a6-43a4-a68a-47ac90a159c0")]
  public sealed class CustomiseRibbon : Component
  {
    #region Constructors
    /// <summary>
    /// Initialises a new instance of the Grasshopper.Components.Standard.CustomiseRibbon class.
    /// </summary>
    public CustomiseRibbon() : base(new Nomen("Customise Ribbon", "Customise the ribbon layout.", "Params", "Util", 1, Rank.Hidden))
    {
    }

    /// <summary>
    /// Initialises a new instance of the Grasshopper.Components.Standard.CustomiseRibbon class.
    /// </summary>
    /// <param name="reader"></param>
    public CustomiseRibbon(IReader reader) : base(reader)
    {
    }
    #endregion

    #region Input - Output
    /// <summary>
    /// The defaults give the starting layout: tabs 26 high with 6 gaps, radius 2 and a bar of 3;
    /// panels 4 apart with 16-high bars; icons 24 with 4 padding. These input indices 0 to 7 are
    /// the ones Process reads.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddInteger("Tab Size", "TSiz", "Height of tab labels.").Set(26);
      inputs.AddInteger("Tab Gap", "TGap", "Gap between tab labels.").Set(6);
      inputs.AddInteger("Tab Radius", "TRad", "Rounding of tab frames.").Set(2);
      inputs.AddInteger("Tab Bar", "TBar", "Height of tab colour bar.").Set(3);

      inputs.AddInteger("Panel Gap", "PGap", "Spacing between adjacent panels.").Set(4);
      inputs.AddIndex("Panel Bar", "PBar", "Height of panel label bars.").Set(16);

      inputs.AddInteger("Item Size", "ISiz", "Size of item icons.").Set(24);
      inputs.AddInteger("Item Gap", "IGap", "Padding between icons and panels.").Set(4);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
    }
    #endregion

    protected override void Process(IDataAccess access)
    {
      // Return values are ignored, so whatever value each call yields is written to Layout without
      // a check.
      _ = access.GetItem(0, out int tSiz);
      _ = access.GetItem(1, out int tGap);
      _ = access.GetItem(2, out int tRad);
      _ = access.GetItem(3, out int tBar);
      _ = access.GetItem(4, out int pGap);
      _ = access.GetItem(5, out int pBar);
      _ = access.GetItem(6, out int iSiz);
      _ = access.GetItem(7, out int iGap);

      Layout.TabHeight = tSiz;
      Layout.TabPadding = tGap;
      Layout.TabRadius = tRad;
      // The Tab Bar input sets TabColour.
      Layout.TabColour = tBar;
      Layout.PanelGap = pGap;
      Layout.PanelBar = pBar;
      Layout.ItemSize = iSiz;
      Layout.ItemGap = iGap;
    }
  }
}
