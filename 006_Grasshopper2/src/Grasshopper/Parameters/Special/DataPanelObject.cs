/*
 * Displays the values arriving at a panel parameter as rows of on-canvas columns, and keeps the
 * panel's display options across save and load. After each solution, ProcessResult rebuilds the
 * columns from the solved tree. ChangeDisplay rebuilds them from the current state when the user
 * toggles an option in the input panel. CreateColumns walks every path and item and fills the
 * type, item and meta columns with display proxies, one cell per row. MatchRowHeights then gives
 * every cell in a row the tallest height, and the finished columns are handed to
 * DataPanelAttributes.
 */
using System;
using System.Linq;
using System.Text;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.Parameters.Special
{
  [IoId("00000000-1B2E-45D0-B808-A7806C466338")]
  public sealed class DataPanelObject : Parameter, ISolutionPriority
  {
    #region construction and serialization

    public DataPanelObject()
      : base("Params.Util.Panel//A panel for viewing and examining values.", Access.Tree)
    {
      // Unconnected panels are allowed, so a missing input is not treated as an error.
      this.Requirement = Requirement.MayBeMissing;
      VerticalScroll = 0;
      ShowColumns = true;
      ShowIndices = true;
      ShowPaths = true;
      ShowTypes = false;
      ShowItems = true;
      ShowMetas = false;
    }

    public DataPanelObject(IReader reader)
      : base(reader)
    {
      this.Requirement = Requirement.MayBeMissing;
      // VerticalScroll is saved as a 32-bit number and read back into a float property.
      VerticalScroll = reader.Number32("VerticalScroll");
      ShowColumns = reader.Boolean("ShowColumns");
      ShowIndices = reader.Boolean("ShowIndices");
      ShowPaths = reader.Boolean("ShowPaths");
      ShowTypes = reader.Boolean("ShowTypes");
      // Files written without ShowItems or ShowMetas still load, falling back to the same defaults
      // as the parameterless constructor (items shown, metas hidden).
      if (reader.HasItem("ShowItems"))
      {
        ShowItems = reader.Boolean("ShowItems");
      }
      else
      {
        ShowItems = true;
      }
      if (reader.HasItem("ShowMetas"))
      {
        ShowMetas = reader.Boolean("ShowMetas");
      }
      else
      {
        ShowMetas = false;
      }
    }

    public override void Store(IWriter writer)
    {
      // Base data is written first, then every display flag, so any later read finds all keys
      // present.
      base.Store(writer);
      writer.Number32("VerticalScroll", VerticalScroll);
      writer.Boolean("ShowColumns", ShowColumns);
      writer.Boolean("ShowIndices", ShowIndices);
      writer.Boolean("ShowPaths", ShowPaths);
      writer.Boolean("ShowTypes", ShowTypes);
      writer.Boolean("ShowMetas", ShowMetas);
      writer.Boolean("ShowItems", ShowItems);
    }

    #endregion

    #region properties

    protected override IAttributes CreateAttributes()
    {
      return new DataPanelAttributes(this);
    }

    public float VerticalScroll
    {
      get;
      set;
    }
    public bool ShowColumns
    {
      get;
      set;
    }
    public bool ShowPaths
    {
      get;
      set;
    }
    public bool ShowIndices
    {
      get;
      set;
    }
    public bool ShowTypes
    {
      get;
      set;
    }
    public bool ShowItems
    {
      get;
      set;
    }
    public bool ShowMetas
    {
      get;
      set;
    }

    #endregion

    #region input panel

    /// <summary>
    /// A null argument keeps the current setting, so each toolbar button passes only its own flag.
    /// The columns are rebuilt before the attributes are invalidated, so the redraw already sees
    /// the new layout.
    /// </summary>
    public void ChangeDisplay(bool? multiColumns, bool? paths, bool? indices, bool? types, bool? items, bool? metas)
    {
      ShowColumns = multiColumns ?? ShowColumns;
      ShowPaths = paths ?? ShowPaths;
      ShowIndices = indices ?? ShowIndices;
      ShowTypes = types ?? ShowTypes;
      ShowItems = items ?? ShowItems;
      ShowMetas = metas ?? ShowMetas;
      PopulateContent(CallStack.Empty);
      Attributes?.Invalidate();
      OnDisplayChanged();
    }

    public override void AppendToInputPanel(UI.InputPanel.InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendDisplayModifiers(panel);
    }

    private void AppendDisplayModifiers(UI.InputPanel.InputPanel panel)
    {
      using (panel.BeginCategory("Display"))
      {
        var firstBar = new UI.Toolbar.Bar
        {
          ElementHeight = 48
        };
        {
          // The two push options act as a radio pair: each callback does something only when its
          // button is switched on. Switching on Single Column passes !arg, which is false, to
          // ShowColumns.
          firstBar.Style = firstBar.Style.WithCategories();

          var icon1 = UI.Icon.AbstractIcon.FromName("PanelSingleColumns");
          var icon2 = UI.Icon.AbstractIcon.FromName("PanelMultiColumns");

          firstBar
            .AddPushOption(icon1, "Layout.Layout.Single Column//Display all inputs into a single, merged column.", !ShowColumns, arg => { if (arg) ChangeDisplay(!arg, paths: null, indices: null, types: null, items: null, metas: null); }).OnColour = Eto.Drawing.OpenColor.Cyan1;
          firstBar
            .AddPushOption(icon2, "Layout.Layout.Multiple Columns//Display all inputs into separate, horizontally aligned columns.", ShowColumns, arg => { if (arg) ChangeDisplay(arg, paths: null, indices: null, types: null, items: null, metas: null); }).OnColour = Eto.Drawing.OpenColor.Cyan2;
        }
        panel.Add(new UI.Toolbar.BarControl(firstBar));

        var icon3 = UI.Icon.AbstractIcon.FromName("PanelIndices");
        var icon4 = UI.Icon.AbstractIcon.FromName("PanelPaths");
        var icon5 = UI.Icon.AbstractIcon.FromName("PanelTypes");
        var icon6 = UI.Icon.AbstractIcon.FromName("PanelItems");
        var icon7 = UI.Icon.AbstractIcon.FromName("PanelMetas");

        var secondBar = new UI.Toolbar.Bar();
        {
          secondBar.Style = secondBar.Style.WithCategories();

          // These toggles pass the new state straight through, so switching one off hides that
          // part of the display.
          secondBar
            .AddPushOption(icon3, "Display.Show Indices//Display index integers at the start of every entry row.", ShowIndices, arg => ChangeDisplay(null, null, arg, null, null, null)).OnColour = Eto.Drawing.OpenColor.Yellow9;
          secondBar
            .AddPushOption(icon4, "Display.Show Paths//Insert path entries at the start of every list.", ShowPaths, arg => ChangeDisplay(null, arg, null, null, null, null)).OnColour = Eto.Drawing.OpenColor.Yellow8;
          
          secondBar.AddSpacer("Display", "Spacer");

          secondBar
            .AddPushOption(icon5, "Display.Show Types//Display the type names of the values in the panel.", ShowTypes, arg => ChangeDisplay(null, null, null, arg, null, null)).OnColour = Eto.Drawing.OpenColor.Lime8;
          secondBar
            .AddPushOption(icon6, "Display.Show Items//Display the entry values in the panel.", ShowItems, arg => ChangeDisplay(null, null, null, null, arg, null)).OnColour = Eto.Drawing.OpenColor.Lime7;
          secondBar
            .AddPushOption(icon7, "Display.Show Metas//Display the meta data of of the values in the panel.", ShowMetas, arg => ChangeDisplay(null, null, null, null, null, arg)).OnColour = Eto.Drawing.OpenColor.Lime6;
        }

        panel.Add(new UI.Toolbar.BarControl(secondBar));
      }
    }

    #endregion

    #region solution

    /// <summary>
    /// The base result is returned unchanged; filling the panel is only a side effect of solving.
    /// </summary>
    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      var result = base.ProcessResult(solution, intermediateResult);

      PopulateContent(solution, CallStack.Empty, result.Tree());

      return result;
    }

    
    private void PopulateContent(CallStack stack)
    {
      // With no solution state yet, an empty tree is displayed, and a fresh Solution is made just
      // to carry the document into column building.
      var data = State?.Data?.Tree();
      PopulateContent(new Solution(Document, SolutionId.Next), stack, data ?? Garden.ITreeEmpty());
    }
    private void PopulateContent(Solution solution, CallStack stack, ITree solutionTree)
    {
      // If the attributes are missing or of another type, there is nowhere to show the columns, so
      // nothing is built.
      if (!(this.Attributes is DataPanelAttributes attr)) { return; }

      DataPanelColumn[] columns;

      if (ShowColumns)
      {
        // In multi-column mode each input's source tree becomes its own set of columns.
        // Single-column mode shows only the merged solution tree.
        var trees = GetAllSourceTrees(solution, stack, this.Inputs.ToArray())
          .ToArray();

        columns = CreateColumns(ShowPaths, ShowIndices, ShowTypes, ShowItems, ShowMetas, trees);
      }
      else
      {
        columns = CreateColumns(ShowPaths, ShowIndices, ShowTypes, ShowItems, ShowMetas, solutionTree);
      }

      // CreateColumns returns null when there is nothing to show, and SetNewColumns then receives
      // that null.
      if (!columns.IsNullOrEmpty())
      {
        MatchRowHeights(columns);
      }

      attr.SetNewColumns(columns);
    }

    #region Column construction

    /// <summary>
    /// Each tree owns three slots: type at i*3, item at i*3+1 and meta at i*3+2. Slots for hidden
    /// parts stay null and are purged at the end. For example, two trees with only items shown fill
    /// slots 1 and 4; after purging that gives 2 columns, or 3 with the index column in front.
    /// </summary>
    private static DataPanelColumn[] CreateColumns(bool showPaths, bool showIndex, bool showTypes, bool showItems, bool showMetas, params ITree[] trees)
    {
      if (trees.IsNullOrEmpty())
      {
        return null;
      }

      // Nothing is shown only when none of the trees has any branches.
      if (MaxPathCount(trees) == 0)
      {
        return null;
      }

      // With types, items and metas all hidden, nothing remains to draw, even if indices or paths
      // are on.
      if (!showTypes && !showItems && !showMetas)
      {
        return null;
      }

      // The index column uses -1 where the data columns use their tree's position.
      var indexCol = showIndex ? new DataPanelColumn(ColumnType.Index, -1) : null;
      int maxIndex = 0;
      var cols = new DataPanelColumn[3 * trees.Length];

      // Create and populate output columns
      {
        for (int i = 0; i < trees.Length; i++)
        {
          // Type and meta columns start with "none" as their longest string and grow it as longer
          // texts arrive.
          if (showTypes) { cols[i * 3] = new DataPanelColumn(ColumnType.Type, i) { LongestString = "none" }; }
          if (showItems) { cols[i * 3 + 1] = new DataPanelColumn(ColumnType.Item, i); }
          if (showMetas) { cols[i * 3 + 2] = new DataPanelColumn(ColumnType.Meta, i) { LongestString = "none" }; }
        }

        // Find out maximum number of branches inside a tree
        int maxPaths = MaxPathCount(trees);

        // Process each path in order
        for (int p = 0; p < maxPaths; p++)
        {
          // Every column, the index column included, receives exactly one path row per path. Trees
          // with fewer paths get a blank PathProxy, which keeps all columns the same length for
          // MatchRowHeights.
          if (showPaths)
          {
            // add path proxy to every column
            indexCol?.Add(new PathProxy(null));
            for (int i = 0; i < trees.Length; i++)
            {
              AppendPathProxy(trees[i], p, cols[i * 3], cols[i * 3 + 1], cols[i * 3 + 2]);
            }
          }

          // Gather all twigs in one collection
          var twigs = trees.Convert(t => TwigAtIf(t, p));

          // Find out maximum number of items inside a twig.
          var maxItems = MaxLeafCount(twigs);

          // Keep track of max item count over all branches
          maxIndex = Math.Max(maxIndex, maxItems - 1);

          // Process each item in current branch.
          for (int i = 0; i < maxItems; i++)
          {
            // add index proxy to every column
            indexCol?.Add(new IndexProxy(i));

            // Gather all item proxies in the columns
            for (int j = 0; j < twigs.Length; j++)
            {
              // A tree lacking this path yields an empty twig, so its cells become EmptyProxy
              // fillers and the rows stay aligned.
              AppendDataProxies(twigs[j], i, cols[j * 3], cols[j * 3 + 1], cols[j * 3 + 2]);
            }
          }
        }
      }

      // purge null columns, and insert indices column if necessary
      {
        // maxIndex stays 0 even when every branch is empty, because maxItems - 1 is then -1. For a
        // longest branch of 12 items the index column's longest string becomes "i11".
        cols = cols.RemoveAll(c => c == null);

        if (indexCol != null)
        {
          indexCol.LongestString = $"i{maxIndex}";
          cols = cols.Insert(0, indexCol);
        }
      }

      MatchRowHeights(cols);

      return cols;
    }

    private static void AppendPathProxy(ITree tree, int pathIndex, DataPanelColumn type, DataPanelColumn item, DataPanelColumn meta)
    {
      PathProxy path = null;
      // Paths beyond this tree's count get a blank proxy instead of a label, so row counts match
      // across trees.
      if (pathIndex >= tree.PathCount)
      {
        path = new PathProxy(null);
      }
      else
      {
        path = new PathProxy(tree.Paths[pathIndex].ToString());
      }
      type?.Add(path);
      item?.Add(path);
      meta?.Add(path);
    }
    private static void AppendDataProxies(ITwig twig, int itemIndex, DataPanelColumn type, DataPanelColumn item, DataPanelColumn meta)
    {
      // Check if we need to display anything at this location
      if (itemIndex >= twig.LeafCount)
      {
        type?.Add(EmptyProxy.Instance);
        item?.Add(EmptyProxy.Instance);
        meta?.Add(EmptyProxy.Instance);
        return;
      }

      var pear = twig[itemIndex];

      if (pear.IsEmpty)
      {
        type?.Add(NoneProxy.Instance);
        item?.Add(NullProxy.Instance);
        meta?.Add(NoneProxy.Instance);
        return;
      }

      if (type != null)
      {
        var typeProxy = new TextProxy(pear.Type);
        type.Add(typeProxy);
        // Only the longest type name is kept, judged by string length.
        if (typeProxy.Text.Length > type.LongestString.Length)
        { type.LongestString = typeProxy.Text; }
      }

      if (item != null)
      {
        // Item cells clear LongestString as soon as any value is added.
        item.LongestString = null;
        // A type assistant, when one exists for the value's type, builds the proxy; otherwise the
        // value's ToString text is shown.
        var assistant = Types.Assistant.TypeAssistantServer.FindByType(pear.Type);
        if (assistant == null)
        { item.Add(new TextProxy(pear.Item.ToString())); }
        else
        { item.Add(assistant.Show(pear)); }
      }

      if (meta != null)
      {
        if (pear.Meta.IsNullOrEmpty())
        {
          meta.Add(NoneProxy.Instance);
        }
        else
        {
          meta.LongestString = null;
          var assistant = Types.Assistant.TypeAssistantServer.Find<Grasshopper.Data.Meta.MetaData>();
          if (assistant == null)
          {
            // Without a metadata assistant, the cell shows the count as an English numeral
            // followed by "meta value", or "meta values" for any count other than one.
            var s = pear.Meta.Count.ToEnglishNumeral(" ") + " meta " + (pear.Meta.Count == 1 ? "value" : "values");
            meta.Add(new TextProxy(s));
          }
          else
          {
            // The whole metadata collection is wrapped in a pear with no path so the assistant can
            // show it like any other value.
            meta.Add(assistant.Show(Garden.Pear(pear.Meta, null)));
          }
        }
      }
    }

    /// <summary>
    /// Returns 0 for an empty array, and CreateColumns uses that to treat the input as having
    /// nothing to show.
    /// </summary>
    private static int MaxPathCount(params ITree[] trees)
    {
      int max = 0;

      foreach (var tree in trees)
      {
        max = Math.Max(max, tree.PathCount);
      }

      return max;
    }
    private static int MaxLeafCount(params ITwig[] twigs)
    {
      int max = 0;

      foreach (var twig in twigs)
      {
        // Null twigs are skipped rather than counted as zero-length.
        if (twig != null)
          max = Math.Max(max, twig.LeafCount);
      }

      return max;
    }

    /// <summary>
    /// Out-of-range indices give an empty twig instead of throwing, which lets trees with different
    /// path counts be walked together.
    /// </summary>
    private static ITwig TwigAtIf(ITree tree, int index)
    {
      if (index < 0 || index >= tree.PathCount)
        return Garden.ITwigEmpty();

      return tree.Twigs[index];
    }

    #endregion

    /// <summary>
    /// All columns must hold the same number of cells, since row i is read from every column. The
    /// height starts at Compact, so no row ends up shorter than that. A single column is left as it
    /// is.
    /// </summary>
    private static void MatchRowHeights(DataPanelColumn[] columns)
    {
      if (columns.Length > 1)
      {
        for (int i = 0; i < columns[0]._items.Count; i++)
        {
          var max = Display.Height.Compact.Units;

          for (int j = 0; j < columns.Length; j++)
          {
            max = Math.Max(max, columns[j]._items[i].Height.Units);
          }

          var height = Display.Height.Custom(max);

          for (int j = 0; j < columns.Length; j++)
          {
            columns[j]._items[i].Height = height;
          }
        }
      }
    }

    #region proxy classes

    /// <summary>
    /// A null or whitespace path text draws nothing, which is how the filler path rows stay blank.
    /// </summary>
    internal class PathProxy : Grasshopper.Display.IDisplayProxy
    {
      private readonly string _text;

      public PathProxy(string text)
      {
        _text = text;
      }

      Display.Height Display.IDisplayProxy.Height { get => Display.Height.Compact; }
      void Display.IDisplayProxy.Draw(Eto.Drawing.Context context, Eto.Drawing.Font font, Eto.Drawing.Color background, Display.DisplayFrame frame)
      {
        if (!string.IsNullOrWhiteSpace(_text))
        {
          var cl = Extensions.ColourExtensionMethods.Contrast(background, 0.8f);
          context.Graphics.DrawCenteredText(frame.Outer.Center.Move(0, -1), font, cl, _text);
        }
      }
    }
    internal class TextProxy : Grasshopper.Display.IDisplayProxy
    {
      /// <summary>
      /// Type names are formatted singular, without an article and in upper casing.
      /// </summary>
      public TextProxy(System.Type type) : this(Types.Naming.Format(type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Upper))
      {
      }
      public TextProxy(string text)
      {
        Text = text;
        Height = Display.Height.Compact;
      }

      public string Text { get; }

      public Display.Height Height { get; }
      void Display.IDisplayProxy.Draw(Eto.Drawing.Context context, Eto.Drawing.Font font, Eto.Drawing.Color background, Display.DisplayFrame frame)
      {
        var cl = Extensions.ColourExtensionMethods.Contrast(background, 0.5f);
        context.Graphics.DrawAnchoredText(font, cl, Text, Extensions.TextAnchor.CentreLeft, frame.Inner.MiddleLeft);
      }
    }
    /// <summary>
    /// Draws nothing; it fills cells past the end of a shorter branch so the rows stay aligned.
    /// </summary>
    internal class EmptyProxy : Grasshopper.Display.IDisplayProxy
    {
      EmptyProxy()
      {
        Height = Display.Height.Compact;
      }
      public Display.Height Height { get; }
      void Display.IDisplayProxy.Draw(Eto.Drawing.Context context, Eto.Drawing.Font font, Eto.Drawing.Color background, Display.DisplayFrame frame)
      { }

      /// <summary>
      /// EmptyProxy, NullProxy and NoneProxy are shared singletons with private constructors, so
      /// one instance is added to every matching cell.
      /// </summary>
      public readonly static EmptyProxy Instance = new EmptyProxy();
    }
    internal class NullProxy : Grasshopper.Display.IDisplayProxy
    {
      NullProxy()
      {
        Height = Display.Height.Compact;
      }
      public Display.Height Height { get; }
      void Display.IDisplayProxy.Draw(Eto.Drawing.Context context, Eto.Drawing.Font font, Eto.Drawing.Color background, Display.DisplayFrame frame)
      {
        // The text is drawn at 40% opacity so placeholder cells stand out from real values.
        context.Graphics.DrawCenteredText(frame.Inner.Center, font, Extensions.ColourExtensionMethods.Contrast(background, 0.8f).WithA(0.4f), "null");
      }

      public readonly static NullProxy Instance = new NullProxy();
    }
    internal class NoneProxy : Grasshopper.Display.IDisplayProxy
    {
      NoneProxy()
      {
        Height = Display.Height.Compact;
      }
      public Display.Height Height { get; }
      void Display.IDisplayProxy.Draw(Eto.Drawing.Context context, Eto.Drawing.Font font, Eto.Drawing.Color background, Display.DisplayFrame frame)
      {
        context.Graphics.DrawCenteredText(frame.Inner.Center, font, Extensions.ColourExtensionMethods.Contrast(background, 0.8f).WithA(0.4f), "none");
      }

      public readonly static NoneProxy Instance = new NoneProxy();
    }
    internal class IndexProxy : Grasshopper.Display.IDisplayProxy
    {
      public IndexProxy(int index)
      {
        Index = index;
      }
      public int Index { get; }

      public Display.Height Height { get => Grasshopper.Display.Height.Compact; }
      void Display.IDisplayProxy.Draw(Eto.Drawing.Context context, Eto.Drawing.Font font, Eto.Drawing.Color background, Display.DisplayFrame frame)
      {
        // A negative index draws nothing.
        if (Index >= 0)
        {
          var cl = Extensions.ColourExtensionMethods.Contrast(background, 0.5f);
          context.Graphics.DrawAnchoredText(font, cl, Index.ToString(), Extensions.TextAnchor.CentreRight, frame.Inner.MiddleRight);
        }
      }
    }

    #endregion

    #endregion
  }
}
