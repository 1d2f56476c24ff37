/*
 * Holds the docking and floating layout of one legacy dock bar: its orientation and visibility
 * flags, positions, bounds and sizes, and the identity fields shared by legacy toolbar elements.
 * Apart from Name, every value starts at its type's default.
 */
using System;
using Eto.Drawing;

namespace Rhino.Toolbars.IO.Legacy
{
    internal class LegacyDockBarInfo : ILegacyToolbarElement, ILegacyGuid
    {
        /// <summary>
        /// Each read builds a new instance, so changing one group's default info never changes
        /// another group's.
        /// </summary>
        public static LegacyDockBarInfo None => new LegacyDockBarInfo();

        public LegacyLocaleText Name { get; set; } = LegacyLocaleText.Default;
        public int DpiScale { get; set; }
        public bool DockBar { get; set; }
        public bool Docking { get; set; }
        public bool Horizontal { get; set; }
        public bool Visible { get; set; }
        public bool Floating { get; set; }
        public LegacyMruFloatStyle MruFloatStyle { get; set; }
        public int BarId { get; set; }
        public int MruWidth { get; set; }
        public PointF PointPosition { get; set; }
        public PointF FloatPoint { get; set; }
        public RectangleF MruDockBounds { get; set; }
        public int DockLocationU { get; set; }
        public PointF DockLocation { get; set; }
        public Size FloatSize { get; set; }

        /// <summary>
        /// These setters are public, which goes beyond the internal setters the interfaces require.
        /// </summary>
        public Guid Id { get;  set; }
        public bool Modified { get;  set; }
        public Guid SourceGuid { get;  set; }
    }
}
