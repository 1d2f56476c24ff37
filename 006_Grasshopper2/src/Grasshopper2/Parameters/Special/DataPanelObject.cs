/*
 * Shows the data flowing into a tree-access parameter as a grid of text columns on the canvas.
 * After each solution, ProcessResult passes the result tree to PopulateContent. That method builds
 * DataPanelColumn arrays from one tree per input in multi-column mode, or from the merged result
 * otherwise, then evens out row heights and hands the columns to DataPanelAttributes. The display
 * flags are saved by Store and read back by the reader constructor. Toggles in the input panel
 * change them through ChangeDisplay, which rebuilds the grid from the stored state data. Each cell
 * is an IValueDisplay proxy: path labels, indices, text, or the shared empty, null and none
 * singletons.
 */
using System;
using System.Linq;
using System.Text;

using Eto.Drawing;

using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;

using GrasshopperIO;

namespace Grasshopper2.Parameters.Special
{
    [IoId("00000000-1B2E-45D0-B808-A7806C466338")]
    [Author("JDoe")]
    public sealed class DataPanelObject : Parameter, ISolutionPriority
    {
        /// <summary>
        /// Sets the default view for a new panel: multiple columns, with paths, indices and item
        /// values shown, and types and meta data hidden.
        /// </summary>
        public DataPanelObject() : base(new Nomen("Panel", "A panel for viewing and examining values.", "Params", "Util", 0, Rank.Important, null), Access.Tree)
        {
            Requirement = Requirement.MayBeMissing;
            VerticalOffset = 0;
            ShowColumns = true;
            ShowIndices = true;
            ShowPaths = true;
            ShowTypes = false;
            ShowItems = true;
            ShowMetas = false;
        }
        /// <summary>
        /// ShowColumns, ShowIndices, ShowPaths and ShowTypes are read without a check, so those
        /// keys must be present. VerticalOffset, ShowItems and ShowMetas are checked with HasItem
        /// and fall back to the same defaults as the parameterless constructor.
        /// </summary>
        public DataPanelObject(IReader reader) : base(reader)
        {
            Requirement = Requirement.MayBeMissing;
            ShowColumns = reader.Boolean("ShowColumns");
            ShowIndices = reader.Boolean("ShowIndices");
            ShowPaths = reader.Boolean("ShowPaths");
            ShowTypes = reader.Boolean("ShowTypes");
            VerticalOffset = reader.HasItem("VerticalOffset") ? reader.Number32("VerticalOffset") : 0;
            ShowItems = reader.HasItem("ShowItems") ? reader.Boolean("ShowItems") : true;
            ShowMetas = reader.HasItem("ShowMetas") ? reader.Boolean("ShowMetas") : false;
        }

        /// <summary>
        /// Writes every flag, including the three that the reader constructor treats as optional,
        /// so data written here always carries all seven keys.
        /// </summary>
        public override void Store(IWriter writer)
        {
            base.Store(writer);

            writer.Number32("VerticalOffset", VerticalOffset);
            writer.Boolean("ShowColumns", ShowColumns);
            writer.Boolean("ShowIndices", ShowIndices);
            writer.Boolean("ShowPaths", ShowPaths);
            writer.Boolean("ShowTypes", ShowTypes);
            writer.Boolean("ShowMetas", ShowMetas);
            writer.Boolean("ShowItems", ShowItems);
        }

        #region attributes

        /// <summary>
        /// PopulateContent only does work when the attributes are DataPanelAttributes, so this
        /// override is what lets columns ever be shown.
        /// </summary>
        protected override IAttributes CreateAttributes()
        {
            return new DataPanelAttributes(this);
        }

        #endregion

        #region properties
        public override ITypeAssistant? TypeAssistantWeak => null;

        public float VerticalOffset { get; set; }

        public bool ShowColumns { get; set; }
        public bool ShowPaths { get; set; }
        public bool ShowIndices { get; set; }
        public bool ShowTypes { get; set; }
        public bool ShowItems { get; set; }
        public bool ShowMetas { get; set; }

        #endregion

        #region implementation
        /// <summary>
        /// A null argument keeps the current value of its flag. For example, ChangeDisplay(null,
        /// null, true, null, null, null) only turns ShowIndices on. The grid is then rebuilt from
        /// the last stored data before the layout is invalidated, so the next layout measures the
        /// new columns.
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
            Attributes?.InvalidateLayout();
            OnLayoutChanged();
        }

        public override void AppendToInputPanel(InputPanel panel)
        {
            AppendUserNameInput(panel);

            AppendDisplayModifiers(panel);
        }

        /// <summary>
        /// Builds two toggle bars under a "Display" category. The first picks single or multiple
        /// columns; the second switches paths, indices, types, items and meta data on or off.
        /// </summary>
        private void AppendDisplayModifiers(InputPanel panel)
        {
            Bar bar;
            IIcon singleColumnIcon;
            IIcon multiColumnIcon;
            IIcon typesIcon;
            IIcon itemsIcon;
            IIcon metasIcon;

            using (panel.BeginCategory("Display"))
            {
                //
                //  Columns
                //
                bar = new Bar() { ElementHeight = 48 };
                bar.Style = bar.Style.WithCategories();

                singleColumnIcon = AbstractIcon.FromName("PanelSingleColumns");
                multiColumnIcon = AbstractIcon.FromName("PanelMultiColumns");

                // Both layout callbacks act only when arg is true, so the deselect event of the
                // other radio does not trigger a second rebuild. Here !arg is false, which selects
                // single-column mode.
                bar.AddRadioToggle(singleColumnIcon, "Layout.Layout.Single Column" + "//" + "Display all inputs into a single, merged column.", !ShowColumns, arg =>
                {
                    if (arg)
                    {
                        ChangeDisplay(!arg, null, null, null, null, null);
                    }
                }).OnColour = OpenColor.Cyan1;

                bar.AddRadioToggle(multiColumnIcon, "Layout.Layout.Multiple Columns" + "//" + "Display all inputs into separate, horizontally aligned columns.", ShowColumns, arg =>
                {
                    if (arg)
                    {
                        ChangeDisplay(arg, null, null, null, null, null);
                    }
                }).OnColour = OpenColor.Cyan2;

                panel.Add(new BarControl(bar));

                //
                //  Headers
                //
                singleColumnIcon = AbstractIcon.FromName("PanelIndices");
                // The icon variables named for columns are reused: singleColumnIcon now holds the
                // indices icon and multiColumnIcon the paths icon.
                multiColumnIcon = AbstractIcon.FromName("PanelPaths");
                typesIcon = AbstractIcon.FromName("PanelTypes");
                itemsIcon = AbstractIcon.FromName("PanelItems");
                metasIcon = AbstractIcon.FromName("PanelMetas");

                bar = new Bar();
                bar.Style = bar.Style.WithCategories();

                // Each header toggle passes arg straight through, so switching it off also
                // rebuilds the grid.
                bar.AddRadioToggle(singleColumnIcon, "Display.Show Indices" + "//" + "Display index integers at the start of every entry row.", ShowIndices, arg =>
                {
                    ChangeDisplay(null, null, arg, null, null, null);
                }).OnColour = OpenColor.Yellow9;

                bar.AddRadioToggle(multiColumnIcon, "Display.Show Paths" + "//" + "Insert path entries at the start of every list.", ShowPaths, arg =>
                {
                    ChangeDisplay(null, arg, null, null, null, null);
                }).OnColour = OpenColor.Yellow8;

                // The spacer separates the row-label toggles (indices, paths) from the value-kind
                // toggles (types, items, metas).
                bar.AddSpacer("Display", "Spacer");

                bar.AddRadioToggle(typesIcon, "Display.Show Types" + "//" + "Display the type names of the values in the panel.", ShowTypes, arg =>
                {
                    ChangeDisplay(null, null, null, arg, null, null);
                }).OnColour = OpenColor.Lime8;

                bar.AddRadioToggle(itemsIcon, "Display.Show Items" + "//" + "Display the entry values in the panel.", ShowItems, arg =>
                {
                    ChangeDisplay(null, null, null, null, arg, null);
                }).OnColour = OpenColor.Lime7;

                bar.AddRadioToggle(metasIcon, "Display.Show Metas" + "//" + "Display the meta data of of the values in the panel.", ShowMetas, arg =>
                {
                    ChangeDisplay(null, null, null, null, null, arg);
                }).OnColour = OpenColor.Lime6;

                panel.Add(new BarControl(bar));
            }
        }


        /// <summary>
        /// The base result is returned unchanged. Its tree is only used as the single merged column
        /// when ShowColumns is off.
        /// </summary>
        protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
        {
            var result = base.ProcessResult(solution, intermediateResult);

            PopulateContent(solution, CallStack.Empty, result.Tree());

            return result;
        }

        /// <summary>
        /// Rebuilds outside a solution run: it creates a fresh Solution with the next id and uses
        /// the last stored data tree, or an empty tree when there is no state or data.
        /// </summary>
        private void PopulateContent(CallStack stack)
        {
            var sourceTrees = State?.Data?.Tree();

            PopulateContent(new Solution(Document, SolutionId.Next, SolutionMode.Regular), stack, sourceTrees ?? Garden.ITreeEmpty());
        }

        /// <summary>
        /// Returns without changes when the attributes are not DataPanelAttributes.
        /// </summary>
        private
            void
        PopulateContent(Solution solution, CallStack stack, ITree solutionTree)
        {
            if (Attributes is not DataPanelAttributes att)
                return;

            DataPanelColumn[] columns;

            // In multi-column mode solutionTree is ignored and each input contributes its own
            // tree, so every input gets its own set of columns.
            if (ShowColumns)
            {
                var sourceTrees = GetAllSourceTrees(solution, stack, Inputs.ToArray());
                columns = CreateColumns(ShowPaths, ShowIndices, ShowTypes, ShowItems, ShowMetas, sourceTrees);
            }
            else
            {
                columns = CreateColumns(ShowPaths, ShowIndices, ShowTypes, ShowItems, ShowMetas, new[] { solutionTree });
            }

            // CreateColumns can return null, so heights are matched only for a real array.
            // SetNewColumns may still receive null.
            if (!columns.IsNullOrEmpty())
                MatchRowHeights(columns);

            att.SetNewColumns(columns);
        }

        private static DataPanelColumn[] CreateColumns(bool showPaths, bool showIndex, bool showTypes, bool showItems, bool showMetas, params ITree[] trees)
        {
            // This returns null for no trees, for trees without any paths, or when no value kind
            // is shown. Callers must accept a null array; PopulateContent checks for it before
            // matching heights.
            if (trees.IsNullOrEmpty()) return null;

            // Nothing is shown only when none of the trees has any paths.
            if (MaxPathCount(trees) == 0) return null;

            // Even with indices on, nothing is built when types, items and metas are all hidden.
            if (!showTypes && !showItems && !showMetas) return null;

            //
            //  Allocate all headers.
            //
            DataPanelColumn icol = showIndex ? new DataPanelColumn(ColumnType.Index, -1) : null;
            // Holds the largest index shown on any path; it sets the width string of the index
            // column.
            int longestindex = 0;
            // Each tree owns three slots: t*3 for type, t*3+1 for item and t*3+2 for meta. Hidden
            // kinds stay null and are removed later. For two trees with only items shown, slots 1
            // and 4 are filled and two columns survive, or three with the index column.
            var ncol = new DataPanelColumn[trees.Length * 3];
            for (int t = 0; t < trees.Length; t++)
            {
                if (showTypes)
                {
                    // Seeding with "none" gives AppendDataProxies a non-null string to compare
                    // lengths against, and makes the column at least as wide as a "none" cell.
                    ncol[t * 3] = new DataPanelColumn(ColumnType.Type, t) { LongestString = "none" };
                }
                if (showItems)
                {
                    ncol[t * 3 + 1] = new DataPanelColumn(ColumnType.Item, t);
                }
                if (showMetas)
                {
                    ncol[t * 3 + 2] = new DataPanelColumn(ColumnType.Meta, t) { LongestString = "none" };
                }
            }
            // Trees with fewer paths than the maximum get blank path cells and empty twigs for the
            // missing paths.
            int paths = MaxPathCount(trees);

            // Trees and column headers match up in this array
            for (int p = 0; p < paths; p++)
            {
                // Every column, the index column included, gets exactly one cell for the path row,
                // which keeps all columns the same length as MatchRowHeights expects.
                if (showPaths)
                {
                    // A PathProxy with null text draws nothing, so this cell only pads the index
                    // column beside the path labels.
                    icol?.Add(new PathProxy(null!));
                    for (int t = 0; t < trees.Length; t++)
                    {
                        AppendPathProxy(trees[t], p, ncol[t * 3], ncol[t * 3 + 1], ncol[t * 3 + 2]);
                    }
                }

                // TwigAtIf returns an empty twig past a tree's last path, so each tree supplies a
                // twig for every p.
                var twigs = trees.Convert(t => TwigAtIf(t, p));

                // The row count for this path is the longest twig, and shorter twigs are padded.
                // For twigs of 3 and 5 leaves there are 5 rows, and longestindex becomes at least
                // 4.
                int maxLeaves = MaxLeafCount(twigs);
                // With no leaves on this path, maxLeaves - 1 is -1 and Math.Max keeps the earlier
                // value.
                longestindex = Math.Max(longestindex, maxLeaves - 1);

                for (int i = 0; i < maxLeaves; i++)
                {
                    icol?.Add(new IndexProxy(i));
                    for (int t = 0; t < twigs.Length; t++)
                    {
                        AppendDataProxies(twigs[t], i, ncol[t * 3], ncol[t * 3 + 1], ncol[t * 3 + 2]);
                    }
                }
            }

            //
            //  Remove nulls and add index.
            //
            ncol = ncol.RemoveAll(c => c is null);
            if (icol != null)
            {
                // For a largest index of 12 this is "i12": the digits plus one extra character set
                // the column width.
                icol.LongestString = "i" + longestindex;
                ncol = ncol.Insert(0, icol);
            }

            //
            //  Match row heights
            //
            MatchRowHeights(ncol);

            //
            //  Done!
            //
            return ncol;
        }

        /// <summary>
        /// Append path proxy to given columns. If <paramref name="pathIndex"/> is larger than <paramref name="tree"/>'s
        /// actual path count, appends an empty proxy instead.
        /// </summary>
        private static void AppendPathProxy(ITree tree, int pathIndex, DataPanelColumn type, DataPanelColumn item, DataPanelColumn meta)
        {
            // A single PathProxy instance is shared by all three columns of the tree.
            PathProxy value = null!;
            if (pathIndex >= tree.PathCount)
            {
                value = new PathProxy(null!);
            }
            else
            {
                value = new PathProxy(tree.Paths[pathIndex].ToString());
            }

            type?.Add(value);
            item?.Add(value);
            meta?.Add(value);
        }
        /// <summary>
        /// Append data proxies to given columns. If <paramref name="itemIndex"/> is larger than <paramref name="twig"/>'s
        /// actual leaf count, appends an empty proxy instead, if null <see cref="NullProxy"/>, if empty <see cref="NoneProxy"/>.
        /// All meta or type columns are allowed to be null if not needed.
        /// </summary>
        private static void AppendDataProxies(ITwig twig, int itemIndex, DataPanelColumn type, DataPanelColumn item, DataPanelColumn meta)
        {
            // Past the end of a short twig, each column gets the blank EmptyProxy so rows stay
            // aligned across trees.
            if (itemIndex >= twig.LeafCount)
            {
                type?.Add(EmptyProxy.Instance);
                item?.Add(EmptyProxy.Instance);
                meta?.Add(EmptyProxy.Instance);
                return;
            }

            // A null leaf shows "null" in the item column and "none" in the type and meta columns.
            var leaf = twig[itemIndex];
            if (leaf is null)
            {
                type?.Add(NoneProxy.Instance);
                item?.Add(NullProxy.Instance);
                meta?.Add(NoneProxy.Instance);
                return;
            }


            // Column: Type
            if (type is not null)
            {
                // The Type constructor of TextProxy formats the leaf's type name, so the type
                // column lists readable type names.
                var prox = new TextProxy(leaf.Type);
                type.Add(prox);

                // This relies on the "none" seed from CreateColumns; each longer type name
                // replaces it as the width string.
                if (prox.Text.Length > type.LongestString!.Length)
                {
                    type.LongestString = prox.Text;
                }
            }

            // Column: Item
            if (item is not null)
            {
                item.LongestString = null;
                // A type assistant registered for the leaf's type draws the cell itself; otherwise
                // a plain-text rendering is used.
                var t = TypeAssistantServer.FindByType(leaf.Type);
                if (t is null)
                {
                    // A null ToString result is shown as "unknown". Line feeds are encoded so the
                    // value fits on one row, and the ends are trimmed.
                    string text = leaf.Item.ToString() ?? "unknown";
                    text = text.EncodeWhitespace(WhitespaceType.LineFeed).Trim();

                    // Text longer than 100 characters is cut to 90 plus an ellipsis, so a
                    // 150-character value shows 91 characters. Text of 91 to 100 characters is
                    // kept whole.
                    if (text.Length > 100)
                    {
                        text = text.Substring(0, 90) + "…";
                    }

                    item.Add(new TextProxy(text));
                }
                else
                {
                    item.Add(t.Show(leaf));
                }
            }

            // Column: Meta
            if (meta is not null)
            {
                // Returning early here is harmless because the meta column is filled last and has
                // already received its one cell.
                if (leaf.Meta.IsNullOrEmpty())
                {
                    meta.Add(NoneProxy.Instance);
                    return;
                }

                meta.LongestString = null;
                var metaResolver = TypeAssistantServer.Find<Grasshopper2.Data.Meta.MetaData>();
                if (metaResolver is null)
                {
                    // Without a meta-data assistant, only the count is shown: the English numeral
                    // followed by "meta value" for one entry or "meta values" otherwise.
                    string output = leaf.Meta.Count.ToEnglishNumeral(" ") + " meta " + (leaf.Meta.Count == 1 ? "value" : "values");
                    meta.Add(new TextProxy(output));
                }
                else
                {
                    // The leaf's meta data is wrapped by Garden.Pear with a null second argument
                    // so that the meta-data assistant can draw it.
                    meta.Add(metaResolver.Show(Garden.Pear<Grasshopper2.Data.Meta.MetaData>(leaf.Meta, null)));
                }
            }
        }

        /// <summary>
        /// Returns 0 for an empty array or for trees without paths; CreateColumns treats that as
        /// nothing to show.
        /// </summary>
        private static int MaxPathCount(params ITree[] trees)
        {
            int paths = 0;
            foreach (var t in trees)
                paths = Math.Max(paths, t.PathCount);

            return paths;
        }
        /// <summary>
        /// Null twigs are skipped and an empty array gives 0.
        /// </summary>
        private static int MaxLeafCount(params ITwig?[] twigs)
        {
            int items = 0;
            foreach (var t in twigs)
                if (t != null)
                    items = Math.Max(items, t.LeafCount);

            return items;
        }

        /// <summary>
        /// Out-of-range indices give an empty twig instead of throwing, so shorter trees can be
        /// read at any path index.
        /// </summary>
        private static ITwig TwigAtIf(ITree tree, int index)
        {
            if (index < 0 || index >= tree.PathCount)
                return Garden.ITwigEmpty();

            return tree.Twigs[index];
        }

        /// <summary>
        /// Sets the height of each item in the given set of columns, taking the maximum height
        /// of each item across all columns.
        /// </summary>
        private static void MatchRowHeights(DataPanelColumn[] columns)
        {
            // Runs only with two or more columns. It walks the rows of the first column and
            // indexes every other column at the same row, so all columns must have equal length,
            // which CreateColumns ensures. Each row gets the tallest height found in it, and never
            // less than Compact. For example, one tall item cell raises its whole row in every
            // column.
            if( columns.Length > 1 )
            {
                // Match height of every cell to that of all its peers.
                for( int i = 0 ; i < columns[0]._items.Count ; i++ )
                {
                    // Find max height
                    int maxHeight = DisplayHeight.Compact.Units;
                    for( int j = 0 ; j < columns.Length ; j++ )
                        maxHeight = Math.Max( maxHeight, columns[j]._items[i].Height.Units );
                    var h = DisplayHeight.Custom( maxHeight );

                    // Apply max height to cells
                    for( int j = 0 ; j < columns.Length ; j++ )
                        columns[j]._items[i].Height = h;
                }
            }
        }

        /// <summary>
        /// Draws a path label centred and one unit above centre in a strong contrast colour. Blank
        /// text draws nothing, which turns it into a spacer cell.
        /// </summary>
        internal sealed class PathProxy : IValueDisplay
        {
            private readonly string _text;

            public PathProxy(string text) => _text = text;

            DisplayHeight IValueDisplay.Height => DisplayHeight.Compact;

            void IValueDisplay.Draw(Context context, Font font, Color background, ValueDisplayFrame frame)
            {
                if (string.IsNullOrWhiteSpace(_text))
                    return;

                var color = background.Contrast(0.8f);
                context.Graphics.DrawCenteredText(frame.Outer.Center.Move(0, -1), font, color, _text);
            }
        }

        /// <summary>
        /// Draws plain text anchored left at medium contrast, with the Compact height. The Type
        /// constructor formats a type name in the singular, with no article and in upper case.
        /// </summary>
        internal sealed class TextProxy : IValueDisplay
        {
            public TextProxy(string text)
            {
                Text = text;
                Height = DisplayHeight.Compact;
            }
            public TextProxy(Type type) : this(Naming.Format(type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Upper)) { }

            public string Text { get; }
            public DisplayHeight Height { get; }
            void IValueDisplay.Draw(Context context, Font font, Color background, ValueDisplayFrame frame)
            {
                Color text = background.Contrast(0.5f);
                context.Graphics.DrawAnchoredText(font, text, Text, TextAnchor.CentreLeft, frame.Inner.MiddleLeft);
            }
        }
        /// <summary>
        /// A shared blank cell that pads a shorter list; it draws nothing.
        /// </summary>
        internal sealed class EmptyProxy : IValueDisplay
        {
            public static readonly EmptyProxy Instance = new EmptyProxy();
            private EmptyProxy()
            {
                Height = DisplayHeight.Compact;
            }

            public DisplayHeight Height { get; }

            void IValueDisplay.Draw(Context context, Font font, Color background, ValueDisplayFrame frame) { }
        }
        /// <summary>
        /// A shared cell for a null leaf: it draws a faded "null" at 40% alpha.
        /// </summary>
        internal sealed class NullProxy : IValueDisplay
        {
            public static readonly NullProxy Instance = new NullProxy();
            private NullProxy()
            {
                Height = DisplayHeight.Compact;
            }

            public DisplayHeight Height { get; }

            void IValueDisplay.Draw(Context context, Font font, Color background, ValueDisplayFrame frame)
            {
                context.Graphics.DrawCenteredText(frame.Inner.Center, font, background.Contrast(0.8f).WithA(0.4f), "null");
            }
        }
        /// <summary>
        /// A shared cell for a missing type or meta value: it draws a faded "none".
        /// </summary>
        internal sealed class NoneProxy : IValueDisplay
        {
            public static readonly NoneProxy Instance = new NoneProxy();
            private NoneProxy()
            {
                Height = DisplayHeight.Compact;
            }

            public DisplayHeight Height { get; }

            void IValueDisplay.Draw(Context context, Font font, Color background, ValueDisplayFrame frame)
            {
                context.Graphics.DrawCenteredText(frame.Inner.Center, font, background.Contrast(0.8f).WithA(0.4f), "none");
            }
        }
        /// <summary>
        /// Draws the row index right-aligned at medium contrast. A negative index draws nothing.
        /// </summary>
        internal sealed class IndexProxy : IValueDisplay
        {
            public IndexProxy(int index)
            {
                Index = index;
            }

            public int Index { get; }

            public DisplayHeight Height => DisplayHeight.Compact;

            void IValueDisplay.Draw(Context context, Font font, Color background, ValueDisplayFrame frame)
            {
                if (Index < 0)
                    return;

                Color text = background.Contrast(0.5f);
                context.Graphics.DrawAnchoredText(font, text, Index.ToString(), TextAnchor.CentreRight, frame.Inner.MiddleRight);
            }
        }

        #endregion
    }
}
