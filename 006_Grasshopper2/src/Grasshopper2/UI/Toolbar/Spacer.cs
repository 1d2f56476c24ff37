using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Eto;
using Grasshopper2.UI.Flex;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Toolbar
{
    /// <summary>
    /// A simple representation of some space. You can chose to also draw a separator here.
    /// </summary>
    public sealed class Spacer : BarItem
    {
        /// <summary>
        /// A simple default spacer, with a width of 5 units.
        /// </summary>
        public static Spacer Default() => new Spacer(Nomen.Empty, 5, 5);

        /// <summary>
        /// A simple default spacer within a section, with a default width of 5 units.
        /// </summary>
        public static Spacer Default(string section, int width = 5) => new Spacer(new Nomen(string.Empty, string.Empty, section: section, sortKey: section), width, width);

        #region Members
        /// <summary>
        /// minimum and maximum are passed on unchanged as the size limits; with both equal the
        /// spacer has a fixed width.
        /// </summary>
        public Spacer(Nomen nomen, int minimum, int maximum, bool separator = false) : base(null, nomen)
        {
            SetSizeLimits(minimum, maximum);
            Separator = separator;
        }
        #endregion

        /// <summary>
        /// Spacers are never reached by keyboard navigation.
        /// </summary>
        internal override bool CanKeySelect => false;

        #region Flex Interface
        /// <inheritdoc/>
        public override bool AdjacentOnLeftSide => false;
        /// <inheritdoc/>
        public override bool AdjacentOnRightSide => false;
        /// <inheritdoc/>
        public override bool ShowTooltipAt(PointF location) => false;
        #endregion

        public bool Separator { get; set; }

        #region Drawing API
        /// <inheritdoc/>
        protected override void DrawNormal(Eto.Drawing.Context context)
        {
            // Without Separator the spacer draws nothing in any state; with it, one vertical line
            // at 50% opacity, or 20% when disabled.
            if (Separator)
                context.Graphics.DrawLine(SystemColors.ControlText.WithA(0.5f), Bounds.MiddleTop, Bounds.MiddleBottom);
        }
        /// <inheritdoc/>
        protected override void DrawFocus(Eto.Drawing.Context context) => DrawNormal(context);
        /// <inheritdoc/>
        protected override void DrawHover(Eto.Drawing.Context context) => DrawNormal(context);
        /// <inheritdoc/>
        protected override void DrawDisabled(Eto.Drawing.Context context)
        {
            if (Separator)
                context.Graphics.DrawLine(SystemColors.ControlText.WithA(0.2f), Bounds.MiddleTop, Bounds.MiddleBottom);
        }
        #endregion
    }
}
