/*
 * Takes eight integer inputs and writes them into static Layout settings each time it solves, so
 * its effect is a global change to the ribbon rather than output data. Process reads the inputs by
 * index in the order AddInputs declares them, so reordering or inserting inputs changes which
 * setting each value reaches.
 */
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Documentation;
using Grasshopper2.UI;
using Grasshopper2.UI.TabbedPanel;
using GrasshopperIO;
using Layout = Grasshopper2.UI.TabbedPanel.Layout;

namespace Grasshopper2.Components.Standard {

/// <summary>Customiser of the ribbon layout.</summary>
[IoId("00000000-c0a6-43a4-a68a-47ac90a159c0")]
[Author("RobinT")]
public sealed class CustomiseRibbon: Component {

    /// <summary>
    /// Rank.Hidden, with a sort index of 1 in the Params Util group.
    /// </summary>
    public CustomiseRibbon() : base(new Nomen(
        "Customise Ribbon",
        "Customise the ribbon layout.",
        "Params",
        "Util",
        1,
        Rank.Hidden
    )) {
    }

    public CustomiseRibbon(IReader reader) : base(reader) {
    }

    /// <summary>
    /// Every input is required and carries a default through Set, and the defaults are the values
    /// written on a solve with no other input.
    /// </summary>
    protected override void AddInputs(InputAdder inputs) {
        inputs.AddInteger(
            "Tab Size",
            "TSiz",
            "Height of tab labels.",
            Grasshopper2.Parameters.Access.Item,
            Grasshopper2.Parameters.Requirement.MustExist
        ).Set(26);
        
        inputs.AddInteger(
            "Tab Gap",
            "TGap",
            "Gap between tab labels.",
            Grasshopper2.Parameters.Access.Item,
            Grasshopper2.Parameters.Requirement.MustExist
        ).Set(6);
        
        inputs.AddInteger(
            "Tab Radius",
            "TRad",
            "Rounding of tab frames.",
            Grasshopper2.Parameters.Access.Item,
            Grasshopper2.Parameters.Requirement.MustExist
        ).Set(2);
        
        inputs.AddInteger(
            "Tab Bar",
            "TBar",
            "Height of tab colour bar.",
            Grasshopper2.Parameters.Access.Item,
            Grasshopper2.Parameters.Requirement.MustExist
        ).Set(3);
        
        inputs.AddInteger(
            "Panel Gap",
            "PGap",
            "Spacing between adjacent panels.",
            Grasshopper2.Parameters.Access.Item,
            Grasshopper2.Parameters.Requirement.MustExist
        ).Set(4);
        
        inputs.AddIndex(
            "Panel Bar",
            "PBar",
            "Height of panel label bars.",
            Grasshopper2.Parameters.Access.Item,
            Grasshopper2.Parameters.Requirement.MustExist
        ).Set(16);
        
        inputs.AddInteger(
            "Item Size",
            "ISiz",
            "Size of item icons.",
            Grasshopper2.Parameters.Access.Item,
            Grasshopper2.Parameters.Requirement.MustExist
        ).Set(24);
        
        inputs.AddInteger(
            "Item Gap",
            "IGap",
            "Padding between icons and panels.",
            Grasshopper2.Parameters.Access.Item,
            Grasshopper2.Parameters.Requirement.MustExist
        ).Set(4);
    }

    protected override void AddOutputs(OutputAdder outputs) {
    }

    protected override void Process(IDataAccess access) {
        // Indices 0 to 7 follow the declaration order above, and the bool results of GetItem are
        // not checked.
        access.GetItem(0, out int tabSize);
        access.GetItem(1, out int tabGap);
        access.GetItem(2, out int tabRadius);
        access.GetItem(3, out int tabColour);
        access.GetItem(4, out int panelGap);
        access.GetItem(5, out int panelBar);
        access.GetItem(6, out int itemSize);
        access.GetItem(7, out int itemGap);

        // The names differ between inputs and settings: Tab Size sets TabHeight, Tab Gap sets
        // TabPadding, and Tab Bar (index 3) sets TabColour.
        Layout.TabHeight = tabSize;
        Layout.TabPadding = tabGap;
        Layout.TabRadius = tabRadius;
        Layout.TabColour = tabColour;
        // Panel Gap, Panel Bar, Item Size and Item Gap set the fields of the same names.
        Layout.PanelGap = panelGap;
        Layout.PanelBar = panelBar;
        Layout.ItemSize = itemSize;
        Layout.ItemGap = itemGap;
    }
}
}
