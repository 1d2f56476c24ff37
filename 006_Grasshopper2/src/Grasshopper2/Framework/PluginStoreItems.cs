using System;
using System.Collections.Generic;
using System.IO;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.Framework
{
    internal abstract class PluginStoreAbstractItem : TreeGridItem
    {
        /// <summary>
        /// Ask the item to paint itself in the first column.
        /// </summary>
        public abstract void PaintTypeCell(CellPaintEventArgs e, Color background);

        /// <summary>
        /// Ask the item to paint itself in the last column.
        /// </summary>
        public abstract void PaintStateCell(CellPaintEventArgs e, Color background);

        /// <summary>
        /// Encode the item as a string.
        /// </summary>
        public abstract string AsString();

        /// <summary>
        /// Create a copy of the item in case multiple UIs need their own copy.
        /// </summary>
        public abstract PluginStoreAbstractItem AsIsolated();

        /// <summary>
        /// Draws a 4 pixel wide strip along the right edge of the cell, coloured by the kind of
        /// top-level row.
        /// </summary>
        protected void PaintGradientLine(CellPaintEventArgs e)
        {
            if (e.Item is not ITreeGridItem i)
                return;

            // Walk up the item's tree to find the plugin store item for colours.
            int branch = 0;
            ITreeGridItem root = i;
            // The branch counter records nesting depth, so deeper children get a lighter shade.
            while (root.Parent != null)
            {
                root = root.Parent;
                branch++;
            }

            var color = Colors.White;
            // The shade index drops with depth. A loaded row uses teal 6, its child 4 and a
            // grandchild 2. Failed rows use red 8, 5 and 2. Very deep rows can drive the index
            // below zero.
            if (root is PluginStoreLoadedItem)
                color = OpenColor.Create(OpenColor.Family.Teal, 6 - 2 * branch);
            if (root is PluginStoreFailedItem)
                color = OpenColor.Create(OpenColor.Family.Red, 8 - 3 * branch);
            if (root is PluginStoreScopedItem)
                color = OpenColor.Create(OpenColor.Family.Gray, 6 - 2 * branch);
            if (root is PluginStoreArithmeticItem)
                color = OpenColor.Create(OpenColor.Family.Yellow, 9 - 3 * branch);

            var clip = e.ClipRectangle;
            // The strip extends one pixel above and below the clip so adjacent rows join into a
            // continuous line.
            e.Graphics.FillRectangle(color, clip.Right - 4, clip.Y - 1, 4, clip.Height + 2);
        }
    }

    /// <summary>
    /// Paints an icon, a name and a hint, and a row of buttons in the state cell.
    /// </summary>
    internal abstract class PluginStoreStandardItem : PluginStoreAbstractItem
    {
        private PluginStoreButton[] _buttons;

        /// <summary>
        /// Create the standard item.
        /// </summary>
        protected PluginStoreStandardItem(IIcon icon, string name, string hint)
        {
            Icon = icon;
            Name = name ?? string.Empty;
            Hint = hint;
        }

        /// <summary>
        /// Duplicate implementation to enable <see cref="AsIsolated"/> to not
        /// need to know the inner details of this class.
        /// </summary>
        protected PluginStoreStandardItem(PluginStoreStandardItem source) : this(source.Icon, source.Name, source.Hint)
        {
            // The buttons are duplicated so each copy can set its own button bounds while painting
            // without affecting the other.
            if (source._buttons != null)
                _buttons = source._buttons.Duplicate();
        }

        /// <summary>
        /// The icon to use.
        /// </summary>
        protected IIcon Icon { get; }

        /// <summary>
        /// The name to write in the first column.
        /// </summary>
        protected string Name { get; }

        /// <summary>
        /// The hint to write in the first column on the right.
        /// </summary>
        protected string Hint { get; }

        /// <inheritdoc/>
        public sealed override void PaintTypeCell(CellPaintEventArgs e, Color background)
        {
            var b = e.ClipRectangle;
            // The first 24 pixels of the cell hold the icon and the rest holds the text.
            b.SplitHorizontal(b.X + 24, out RectangleF iconRect, out RectangleF textRect);

            // Pad the rectangle around the icon.
            iconRect = iconRect.AdjustSides(-2, 0);
            textRect = textRect.AdjustSides(-5, 0, -10, 0);

            // Draw the icon.
            if (Icon != null)
            {
                var context = new IconContext(Grasshopper2.Eto.Drawing.Context.CreateFromGraphics(e.Graphics, background), iconRect, background);
                Icon.Draw(context);
            }

            // Then the name & hint.
            Font font = StandardFonts.Sans(FontSize.Normal, FontStyle.None);
            Color colour = background.Contrast(0.9f);
            // The name is anchored left and the hint right within the same text rectangle, so a
            // long name and hint can overlap.
            if (!string.IsNullOrWhiteSpace(Name))
                e.Graphics.DrawAnchoredText(font, colour, Name, TextAnchor.CentreLeft, textRect.MiddleLeft);
            if (!string.IsNullOrWhiteSpace(Hint))
            {
                font = StandardFonts.Sans(FontSize.Normal, FontStyle.Italic);
                colour = background.Contrast(0.9f).WithA(0.6f);
                e.Graphics.DrawAnchoredText(font, colour, Hint, TextAnchor.CentreRight, textRect.MiddleRight);
            }

            // Finally, some style! A gradient line.
            PaintGradientLine(e);
        }

        /// <inheritdoc/>
        public override void PaintStateCell(CellPaintEventArgs e, Color background)
        {
            PaintButtons(e);
        }

        /// <summary>
        /// Paint the buttons that have been added to this item.
        /// </summary>
        private void PaintButtons(CellPaintEventArgs e)
        {
            if (_buttons.IsNullOrEmpty())
                return;

            var cell = e.ClipRectangle;
            cell = cell.AdjustSides(-2, -1);

            // Start from the left.
            float x = cell.X;
            float y = cell.Y;
            float height = cell.Height;
            for (int i = 0; i < _buttons.Length; i++)
            {
                var button = _buttons[i];

                // Each button is as wide as its text plus 10 pixels, but never narrower than the
                // width already in its bounds. A button created with a width of 100 stays at least
                // 100 wide.
                int width = (int)e.Graphics.MeasureString(StandardFonts.Sans(FontSize.Normal, FontStyle.None), button.Text).Width + 10;
                width = Math.Max(width, (int)_buttons[i].Bounds.Width);

                // Bounds are written here during painting, so ButtonAt only finds buttons after
                // the row has been painted at least once.
                button.Bounds = new RectangleF(x, y, width, height);
                var slab = new SlabF(button.Bounds, 2, 2);
                var shade = new Shade(button.Colour);
                e.Graphics.DrawShape(slab, shade);
                e.Graphics.DrawCenteredText(slab.Apex.Center, StandardFonts.Sans(FontSize.Normal, FontStyle.None), shade.Text, button.Text);

                // Buttons are laid out left to right with a 5 pixel gap.
                x += width + 5;
            }
        }

        /// <summary>
        /// Procedurally create buttons to draw on the state cell paint.
        /// </summary>
        protected void CreateButtons(params PluginStoreButton[] buttons)
        {
            if (buttons.IsNullOrEmpty())
                return;
            // Append adds to any existing buttons, so repeated calls extend the row. The failed
            // item relies on this to add Uninstall after its two buttons.
            _buttons = _buttons.Append(buttons);
        }

        /// <summary>
        /// Retrieve the <see cref="PluginStoreButton"/> that pertains to this
        /// location or null if none do.
        /// </summary>
        public PluginStoreButton ButtonAt(PointF location)
        {
            if (_buttons == null)
                return null;
            foreach (var button in _buttons)
            {
                // Only the horizontal position is tested; the caller must already know the point
                // lies within the row. Edges count as hits.
                if (button.Bounds.X > location.X)
                    continue;
                if (button.Bounds.Right >= location.X)
                    return button;
            }

            return null;
        }

        /// <summary>
        /// Enumerate all buttons.
        /// </summary>
        public IEnumerable<PluginStoreButton> Buttons
        {
            get
            {
                if (_buttons == null) yield break;
                for (int i = 0; i < _buttons.Length; i++)
                    yield return _buttons[i];
            }
        }

        /// <inheritdoc/>
        public override string AsString()
        {
            var items = new List<string>();
            items.Add($"[{Name}]");
            items.Add($"[{Hint}]");
            if (_buttons != null)
                foreach (var button in _buttons)
                    items.Add($"[{button.Text}]");
            return string.Join(" ", items);
        }
    }

    /// <summary>
    /// Displays a simple key value item.
    /// </summary>
    internal class PluginStoreKeyValueItem : PluginStoreStandardItem
    {
        /// <summary>
        /// Create a standard key value item.
        /// </summary>
        public PluginStoreKeyValueItem(IIcon icon, string key, string value, bool codeLike = false) : base(icon, key, null)
        {
            // A null value is stored as empty, so painting and AsString never see null from
            // construction. OverrideValue does not apply this rule.
            Value = value ?? string.Empty;
            CodeLike = codeLike;
        }

        /// <summary>
        /// Duplicate constructor that doesn't need to know anything about the
        /// values stored inside.
        /// </summary>
        private PluginStoreKeyValueItem(PluginStoreKeyValueItem source) : base(source)
        {
            Value = source.Value;
            CodeLike = source.CodeLike;
        }

        /// <summary>
        /// The value that this is to display.
        /// </summary>
        protected string Value { get; private set; }

        /// <summary>
        /// Should the value be displayed as code like? (Monospaced)
        /// </summary>
        protected bool CodeLike { get; }

        /// <summary>
        /// Override the value after the constructor.
        /// </summary>
        protected void OverrideValue(string value)
        {
            Value = value;
        }

        /// <inheritdoc/>
        public override void PaintStateCell(CellPaintEventArgs e, Color background)
        {
            var middle = e.ClipRectangle.MiddleLeft.Move(2f, 0);
            var font = CodeLike ? StandardFonts.Mono(FontSize.Normal, FontStyle.None) : StandardFonts.Sans(FontSize.Normal, FontStyle.None);
            var colour = background.Contrast(0.8f);
            e.Graphics.DrawAnchoredText(font, colour, Value, TextAnchor.CentreLeft, middle);
        }

        /// <inheritdoc/>
        public override string AsString()
        {
            return $"{base.AsString()} [{Value}]";
        }

        /// <inheritdoc/>
        public override PluginStoreAbstractItem AsIsolated()
        {
            return new PluginStoreKeyValueItem(this);
        }
    }

    /// <summary>
    /// Created later in the cycle once there's some activity with the plugin
    /// creation procedure.
    /// </summary>
    internal sealed class PluginStoreScopedItem : PluginStoreStandardItem
    {
        /// <summary>
        /// Create a scoped item given a location.
        /// </summary>
        public PluginStoreScopedItem(string location) : base(_scopedIcon, LocationToName(location), null)
        {
            Location = location;
            // The location is exposed through Values so the grid has a cell value for the row.
            Values = new object[] { location };
            Expanded = false;

            CreateButtons(new PluginStoreButton("Scoped", "Scoped", Colors.Gray, location, 100));
        }

        /// <summary>
        /// Get a name for this location gracefully.
        /// </summary>
        internal static string LocationToName(string location)
        {
            // GetFileName throws on invalid path characters in .NET Framework; in that case the
            // full location is shown as the name.
            try { return Path.GetFileName(location); }
            catch { return location; }
        }

        public string Location { get; }

        /// <inheritdoc/>
        public override PluginStoreAbstractItem AsIsolated()
        {
            // The same instance is returned, so every UI shares this row and its button bounds.
            return this;
        }

        /// <summary>
        /// Cache out the icon.
        /// </summary>
        private static readonly IIcon _scopedIcon = AbstractIcon.FromName("ScopedPlugin");
    }

    /// <summary>
    /// Either not yet loaded or failed.
    /// </summary>
    internal sealed class PluginStoreFailedItem : PluginStoreStandardItem
    {
        public string Location { get; }
        public FailureInfo Info { get; }

        /// <summary>
        /// Create a failure item in Eto.Forms.
        /// </summary>
        public PluginStoreFailedItem(string location, FailureInfo info) : base(AbstractIcon.FromName("FailedPlugin"), PluginStoreScopedItem.LocationToName(location), null)
        {
            Info = info;
            Location = location;
            Values = new object[] { location };
            Expanded = false;

            Children.Add(new PluginStoreKeyValueItem(null, "Location", location));
            // Failure reason is read without a null check, so info must not be null. The store
            // passes the empty info when none is found.
            Children.Add(new PluginStoreKeyValueItem(StandardIcons.Delete(SpecialColour.AnalysisEdge), "Failure Reason", info.Reason));

            // The primary exception.
            if (info.Exception != null)
                Children.Add(new PluginStoreExceptionItem("Primary", info.Exception));

            CreateButtons(
                new PluginStoreButton("FailedLocation", "Failed", OpenColor.Red6, Location, 100),
                new PluginStoreButton("FailedInfo", KindToText(Info.Kind), OpenColor.Red6, Info, 120));

            // Only custom plugins get an Uninstall button, added after the two failure buttons.
            if (PluginServer.IsCustomPlugin(location))
                CreateButtons(new PluginStoreButton("Uninstall", "Uninstall", OpenColor.Yellow6, location, 100));
        }

        /// <summary>
        /// Duplicate constructor used for isolation.
        /// </summary>
        private PluginStoreFailedItem(PluginStoreFailedItem source) : base(source)
        {
            // Children are not copied, so an isolated failed item has no detail rows below it.
            Location = source.Location;
            Info = source.Info;
        }

        private static string KindToText(FailureKind kind)
        {
            switch (kind)
            {
                case FailureKind.None: return "Success";
                case FailureKind.NotYetScoped: return "Not Scoped";
                case FailureKind.AlreadyLoaded: return "Already Loaded";
                case FailureKind.AlreadyFailed: return "Already Failed";
                case FailureKind.ConflictingPluginId: return "ID conflict";
                case FailureKind.MissingFile: return "Missing File";
                case FailureKind.NoFileAccess: return "No File Access";
                case FailureKind.AssemblyNull: return "Null Assembly";
                case FailureKind.AssemblyReflectionOnly: return "Reflection Only";
                case FailureKind.MissingAssemblyManifest: return "No Manifest";
                case FailureKind.VersioningMismatch: return "Bad Versioning";
                case FailureKind.WrongRuntime: return "Wrong Runtime";
                case FailureKind.MissingPluginInfo: return "No Plugin Info";
                case FailureKind.NotAGrasshopperPlugin: return "Not A plugin";
                case FailureKind.ExceptedPluginInfo: return "Bad plugin Info";
                case FailureKind.ExceptedTypeHarvest: return "Load Exception";
                case FailureKind.ExpiredLicense: return "Expired License";
                // Any kinds not listed fall back to the enum name, so new kinds still show some
                // text.
                default: return kind.ToString();
            }
        }

        /// <inheritdoc/>
        public override PluginStoreAbstractItem AsIsolated()
        {
            return new PluginStoreFailedItem(this);
        }
    }

    /// <summary>
    /// Displays an exception with its source, help link, stack frames and
    /// inner exception.
    /// </summary>
    internal sealed class PluginStoreExceptionItem : PluginStoreKeyValueItem
    {
        /// <summary>
        /// Create an exception item.
        /// </summary>
        public PluginStoreExceptionItem(string prefix, Exception exception)
            : base(StandardIcons.Delete(Colors.Crimson),
                $"{prefix} exception",
                exception.Message)
        {
            // Source may be null. The key value item stores it as empty.
            Children.Add(new PluginStoreKeyValueItem(null, "Source", exception.Source));
            if (!string.IsNullOrWhiteSpace(exception.HelpLink))
                Children.Add(new PluginStoreKeyValueItem(null, "HelpLink", exception.HelpLink));

            // List the stack frames each under their own numbered key.
            var stack = exception.StackTrace;
            if (!string.IsNullOrWhiteSpace(stack))
            {
                // Each stack trace line becomes a child row keyed by its position, starting at
                // Frame[0].
                var lines = stack.SplitLines();
                for (int i = 0; i < lines.Length; i++)
                    Children.Add(new PluginStoreKeyValueItem(null, $"Frame[{i}]", lines[i], true));
            }

            // Inner exceptions recurse, so each level of the exception chain is nested one row
            // deeper.
            if (exception.InnerException != null)
                Children.Add(new PluginStoreExceptionItem("Inner", exception.InnerException));
        }
    }

    /// <summary>
    /// A simpler way to install a plugin than drag and drop.
    /// </summary>
    internal sealed class PluginStoreInstallItem : PluginStoreStandardItem
    {
        public PluginStoreInstallItem() : base(StandardIcons.Add(null), "Install a plugin manually", null)
        {
            // The value true stands in for a location, since this row has none.
            Values = new object[] { true };
            Expanded = false;

            // The install button carries null as its payload because it is tied to no plugin.
            CreateButtons(new PluginStoreButton("Install", "Install…", OpenColor.Cyan8, null, 100));
        }

        /// <inheritdoc/>
        public override PluginStoreAbstractItem AsIsolated()
        {
            return this;
        }
    }
}
