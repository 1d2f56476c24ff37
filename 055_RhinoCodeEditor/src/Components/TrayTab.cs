/*
 * Draws one clickable tray tab: an optional icon, a title in horizontal orientation, edge
 * separators, a highlight marker while the bound toggle command's Mode is on, and a snake-style
 * progress animation while busy. Most property setters store the value, raise a change
 * notification, then call RecomputeLayout and Invalidate, so the tab's length along its
 * orientation axis follows its content before the next paint. The constructor binds the command's
 * Id, Description, CanExecute and Mode, so the tab repaints, updates its tooltip or enables itself
 * as the command changes. Painting draws the progress background first, then hands off to DrawV or
 * DrawH.
 */
using Eto;
using RhinoCodeEditor.UI;
using System;
using System.Linq.Expressions;
using System.Threading;
using RC = Rhino.Runtime.Code;
using GH = Rhino.Runtime.Code.Editor;

namespace RhinoCodeEditor.Components
{
    public class TrayTab : BaseDrawable, GH.UI.IPicture
    {
        /// <summary>
        /// Fraction of the tab's perimeter covered by the moving snake; 0.25 of a 240-pixel
        /// perimeter gives a 60-pixel snake.
        /// </summary>
        protected const float SNAKE_LNGTH_RATIO = 0.25f;
        protected const int SNAKE_THICK = 2;
        protected const int BORDER_WIDTH = 1;
        /// <summary>
        /// Duration handed to the busy Loop each time ShowBusy turns on.
        /// </summary>
        protected const ulong BUSY_ANIM_DURATION = 1500;

        /// <summary>
        /// Fixed at construction. It selects DrawV or DrawH and decides whether RecomputeLayout
        /// sets Height or Width.
        /// </summary>
        protected readonly Eto.Forms.Orientation m_orientation;
        /// <summary>
        /// When set, this icon takes precedence over the command's icon in TryGetIcon, and command
        /// Id changes no longer trigger a repaint.
        /// </summary>
        protected readonly Icons? m_icon;
        protected bool m_drawSeparator;
        protected int m_spacing = 5;
        /// <summary>
        /// Assigned in OnThemeChanged. Until then it is null, which RecomputeLayout tolerates by
        /// measuring an empty size.
        /// </summary>
        protected Eto.Drawing.Font m_font;
        protected string m_title = string.Empty;
        protected GH.Commands.IToggleCommand m_command;
        protected TabStyle m_style;
        protected bool m_highlightMarker = true;
        protected Eto.Drawing.Color? m_highlightColor;
        protected GH.Models.ProgressMessageKind m_busyKind;
        /// <summary>
        /// Exists only while ShowBusy is true; HasFrames and DrawProgress read it.
        /// </summary>
        protected GH.UI.Loop m_busyAnim;
        protected bool m_busy;
        protected bool m_endEdge;
        protected bool m_toggled;
        protected bool m_errored;
        protected bool m_hover;

        public Eto.Forms.BindableBinding<TrayTab, GH.Commands.IToggleCommand> CommandBinding => new(this, Eto.Forms.Binding.Property<GH.Commands.IToggleCommand>(nameof(Command)));
        public virtual GH.Commands.IToggleCommand Command
        {
            get => m_command;
            set
            {
                if (m_command == value)
                { return; }

                m_command = value;
                OnPropertyChanged(nameof(Command));

                // A new command can resolve to a different icon in TryGetIcon, so the size is
                // recomputed.
                RecomputeLayout();
                Invalidate();
            }
        }

        public Eto.Forms.BindableBinding<TrayTab, TabStyle> TabStyleBinding => new(this, Eto.Forms.Binding.Property<TabStyle>(nameof(TabStyle)));
        public virtual TabStyle TabStyle
        {
            get => m_style;
            set
            {
                if (m_style != value)
                {
                    m_style = value;
                    OnPropertyChanged(nameof(TabStyle));

                    RecomputeLayout();
                    Invalidate();
                }
            }
        }

        public Eto.Forms.BindableBinding<TrayTab, string> TitleBinding => new(this, Eto.Forms.Binding.Property<string>(nameof(Title)));
        public virtual string Title
        {
            get => m_title;
            set
            {
                // Null is stored as an empty string, so the comparison and the IsNullOrEmpty
                // checks in layout and drawing behave the same for null and empty titles.
                string newTitle = value ?? string.Empty;
                if (m_title != newTitle)
                {
                    m_title = newTitle;
                    OnPropertyChanged(nameof(Title));

                    RecomputeLayout();
                    Invalidate();
                }
            }
        }

        public Eto.Forms.BindableBinding<TrayTab, bool> DrawSeparatorBinding => new(this, Eto.Forms.Binding.Property<bool>(nameof(DrawSeparator)));
        public bool DrawSeparator
        {
            get => m_drawSeparator;
            set
            {
                if (m_drawSeparator != value)
                {
                    m_drawSeparator = value;
                    OnPropertyChanged(nameof(DrawSeparator));
                    Invalidate();
                }
            }
        }

        public Eto.Forms.BindableBinding<TrayTab, bool> ToggledBinding => new(this, Eto.Forms.Binding.Property<bool>(nameof(Toggled)));
        public bool Toggled
        {
            get => m_toggled;
            set
            {
                if (m_toggled != value)
                {
                    m_toggled = value;
                    OnPropertyChanged(nameof(Toggled));

                    // Toggled changes the IconStyle that GetIconStyle returns, so the icon lookup
                    // and the size it drives are redone.
                    RecomputeLayout();
                    Invalidate();
                }
            }
        }

        public Eto.Forms.BindableBinding<TrayTab, bool> ErroredBinding => new(this, Eto.Forms.Binding.Property<bool>(nameof(Errored)));
        public bool Errored
        {
            get => m_errored;
            set
            {
                if (m_errored != value)
                {
                    m_errored = value;
                    OnPropertyChanged(nameof(Errored));

                    // Errored takes precedence over Toggled in GetIconStyle, so the icon can
                    // change.
                    RecomputeLayout();
                    Invalidate();
                }
            }
        }

        public Eto.Drawing.Color? HighlightColor
        {
            get => m_highlightColor;
            set
            {
                if (m_highlightColor != value)
                {
                    m_highlightColor = value;
                    OnPropertyChanged(nameof(HighlightColor));

                    Invalidate();
                }
            }
        }

        public bool ShowHighlightMarker
        {
            get => m_highlightMarker;
            set
            {
                if (m_highlightMarker != value)
                {
                    m_highlightMarker = value;
                    OnPropertyChanged(nameof(ShowHighlightMarker));

                    RecomputeLayout();
                    Invalidate();
                }
            }
        }

        public bool ShowEndEdge
        {
            get => m_endEdge;
            set
            {
                if (m_endEdge != value)
                {
                    m_endEdge = value;
                    OnPropertyChanged(nameof(ShowEndEdge));

                    RecomputeLayout();
                    Invalidate();
                }
            }
        }

        public int Spacing
        {
            get => m_spacing;
            set
            {
                if (m_spacing != value)
                {
                    m_spacing = value;
                    OnPropertyChanged(nameof(Spacing));

                    RecomputeLayout();
                    Invalidate();
                }
            }
        }

        public Eto.Forms.BindableBinding<TrayTab, bool> ShowBusyBinding => new(this, Eto.Forms.Binding.Property<bool>(nameof(ShowBusy)));
        public bool ShowBusy
        {
            get => m_busy;
            set
            {
                if (m_busy != value)
                {
                    m_busy = value;
                    if (m_busy)
                    {
                        // A fresh Loop is created on every switch to busy, so the snake restarts
                        // from the beginning, and the tab is handed to the picture processor as an
                        // IPicture.
                        m_busyAnim = new(BUSY_ANIM_DURATION);
                        PictureProcessor.Instance.Draw(this);
                    }
                    else
                    {
                        // Dropping the loop makes HasFrames false and DrawProgress fall back to
                        // step 0.
                        m_busyAnim = null;
                    }

                    OnPropertyChanged(nameof(ShowBusy));

                    Invalidate();
                }
            }
        }

        public Eto.Forms.BindableBinding<TrayTab, GH.Models.ProgressMessageKind> BusyKindBinding => new(this, Eto.Forms.Binding.Property<GH.Models.ProgressMessageKind>(nameof(BusyKind)));
        public GH.Models.ProgressMessageKind BusyKind
        {
            get => m_busyKind;
            set
            {
                if (m_busyKind != value)
                {
                    m_busyKind = value;
                    OnPropertyChanged(nameof(BusyKind));

                    Invalidate();
                }
            }
        }

        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                base.Enabled = value;

                // GetIconStyle returns Off while disabled, so the icon lookup and the size are
                // redone on every assignment, even when the value is unchanged.
                RecomputeLayout();
            }
        }

        /// <summary>
        /// Frames are available only while a busy loop exists and reports remaining steps.
        /// </summary>
        public virtual bool HasFrames => m_busyAnim?.HasSteps ?? false;

        public virtual void NextFrame()
        {
            // A frame only repaints; the animation advances when DrawProgress calls NextStep
            // during that paint.
            Invalidate();
        }

        public TrayTab(Eto.Forms.Orientation orientation)
        {
            // Each binding listens on the Command property path, so the handlers run both when the
            // command is replaced and when the named member changes; no initial value is pushed
            // back because the setter delegate is null.
            Eto.Forms.BindableExtensions.Bind(this, Eto.Forms.Binding.Delegate<TrayTab, string>(null, (c, id) => c.OnCommandIdChanged(id)), this, Eto.Forms.Binding.Property<TrayTab, string>(m => m.Command.Id));
            Eto.Forms.BindableExtensions.Bind(this, Eto.Forms.Binding.Delegate<TrayTab, string>(null, (c, desc) => c.OnCommandDescriptionChanged(desc)), this, Eto.Forms.Binding.Property<TrayTab, string>(m => m.Command.Description));
            Eto.Forms.BindableExtensions.Bind(this, Eto.Forms.Binding.Delegate<TrayTab, bool>(null, (c, ce) => c.OnCommandCanExecuteChanged(ce)), this, Eto.Forms.Binding.Property<TrayTab, bool>(m => m.Command.CanExecute));
            // Mode only affects the highlight fill and marker in DrawV and DrawH, so a repaint is
            // enough.
            Eto.Forms.BindableExtensions.Bind(this, Eto.Forms.Binding.Delegate<TrayTab, bool>(null, (c, m) => c.Invalidate()), this, Eto.Forms.Binding.Property<TrayTab, bool>(m => m.Command.Mode));

            m_orientation = orientation;
        }

        public TrayTab(Eto.Forms.Orientation orientation, RhinoCodeEditor.UI.Icons icon) : this(orientation)
        {
            m_icon = icon;
        }

        #region Events Handling
        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();

            // The font comes from the theme and is needed by RecomputeLayout to measure the title,
            // so the layout is redone right after.
            m_font = Theme.FontSmall;

            RecomputeLayout();
        }

        /// <summary>
        /// Without an explicit icon, TryGetIcon looks the icon up from the command, so a new Id may
        /// need a different picture.
        /// </summary>
        protected virtual void OnCommandIdChanged(string id)
        {
            // Skip if an icon is set
            if (m_icon != null)
            { return; }

            Invalidate();
        }

        protected virtual void OnCommandDescriptionChanged(string description)
        {
            ToolTip = description;
        }

        protected virtual void OnCommandCanExecuteChanged(bool canExec)
        {
            // Goes through the Enabled override, so the layout is also recomputed for the Off icon
            // style.
            Enabled = canExec;
            Invalidate();
        }

        protected override void OnPaint(Eto.Forms.PaintEventArgs e)
        {
            // All colors, icons and fonts come from the theme, so nothing is painted without one.
            if (Theme == null)
            { return; }

            var g = e.Graphics;
            var bounds = e.ClipRectangle;

            // Draw background
            if (m_busy)
            {
                // Drawn before the orientation-specific pass, so icon, separators and marker sit
                // on top; DrawV and DrawH skip their highlight fill while busy so it does not
                // cover this.
                DrawProgress(g, (Eto.Drawing.Rectangle)bounds);
            }

            switch (m_orientation)
            {
                case Eto.Forms.Orientation.Vertical:
                    DrawV(g, (Eto.Drawing.Rectangle)bounds);
                    break;
                default:
                    DrawH(g, (Eto.Drawing.Rectangle)bounds);
                    break;
            }
        }

        /// <summary>
        /// Paints the busy background in the message color, then a snake that runs around the
        /// perimeter starting at the top-left corner. Each edge is drawn along the local x axis,
        /// and the transform is turned 90 degrees at every corner.
        /// </summary>
        protected virtual void DrawProgress(Eto.Drawing.Graphics g, Eto.Drawing.Rectangle bounds)
        {
            g.SaveTransform();

            // When the highlight marker is shown, one BORDER_WIDTH strip is left out: from the
            // width in vertical mode (right-edge marker) and from the height in horizontal mode
            // (top-edge marker).
            bool hl = (m_command?.Mode ?? false) && m_highlightMarker;
            var w = Eto.Forms.Orientation.Vertical == m_orientation && hl ? bounds.Width - BORDER_WIDTH : bounds.Width;
            var h = Eto.Forms.Orientation.Horizontal == m_orientation && hl ? bounds.Height - BORDER_WIDTH : bounds.Height;
            // p is the perimeter in pixels, l the snake length, c its head position and s its
            // tail, all measured along the perimeter. Example: w=100, h=20 gives p=240 and l=60; a
            // step of 0.5 gives c=120 and s=60.
            int p = w * 2 + h * 2;

            int l = Convert.ToInt32(p * SNAKE_LNGTH_RATIO);
            float step = m_busyAnim?.NextStep() ?? 0;
            int c = Convert.ToInt32(p * step);
            int s = c - l;
            // A negative tail means the snake has wrapped past the starting corner, so part of it
            // belongs at the end of the perimeter.
            var ls = s < 0;

            var messageColor = Theme.GetMessageColor(m_busyKind);
            using var bg = new Eto.Drawing.SolidBrush(messageColor);
            g.FillRectangle(bg, bounds);

            int lt = 0;
            using var fg = new Eto.Drawing.SolidBrush(messageColor.AdjustByTheme(Theme.Appearance, 0.7f));
            // Edges alternate width, height, width, height. Each pass clips the snake's range [ss,
            // ee) to that edge's range [rs, re) and fills the overlap as a SNAKE_THICK strip at
            // local x = ssp.
            for (int i = 0; i < 4; i++)
            {
                var length = i % 2 == 0 ? w : h;

                var rs = lt;
                var re = lt + length;

                // Only on the fourth edge, when wrapped, both ends are shifted by p. Example: c=24
                // and s=-36 become ss=204 and ee=264; on the last edge, 220 to 240, eep is clipped
                // to its full 20 pixels.
                var state = 3 == i && ls;
                var ss = state ? p + s : s;
                var ee = state ? p + c : c;

                var ssp = ss < rs ? 0 : ss - rs;
                // With the earlier trace, edge 0 (0 to 100) gets ssp=60 and eep=40; edge 1 (100 to
                // 120) gets ssp=0 and eep=20; edge 2 gets eep=0 and is skipped.
                var eep = (ee > re ? length : ee - rs) - ssp;
                if (eep > 0)
                {
                    g.FillRectangle(fg, new Eto.Drawing.Rectangle(ssp, 0, eep, SNAKE_THICK));
                }

                // Rotate on y
                g.TranslateTransform(length, 0);
                // Moving to the edge's end and turning 90 degrees puts the next edge on the local
                // x axis, so the same FillRectangle call serves all four sides.
                g.RotateTransform(90);
                lt = re;

                // Break for performance
                if (lt > c && !ls)
                {
                    // Without a wrap, no edge beyond the head can hold any snake. In the trace, lt
                    // reaches 220 > 120 after edge 2 and the loop stops.
                    break;
                }
            }

            // Restores the transform so the rotations do not leak into DrawV or DrawH, which paint
            // next with the same Graphics.
            g.RestoreTransform();
        }

        /// <summary>
        /// Draw method for Vertical orientation.
        /// </summary>
        protected virtual void DrawV(Eto.Drawing.Graphics g, Eto.Drawing.Rectangle bounds)
        {
            using var borderBrush = new Eto.Drawing.SolidBrush(Theme.BorderColor);
            using var border = new Eto.Drawing.Pen(borderBrush, BORDER_WIDTH);

            // The highlight fill is skipped while busy so it does not cover the progress
            // background; with no HighlightColor it fills transparent.
            if ((m_command?.Mode ?? false) && !m_busy)
            {
                g.FillRectangle(m_highlightColor ?? Eto.Drawing.Colors.Transparent, bounds);
            }

            // Mouse hover
            if (m_hover)
            {
                g.FillRectangle(Theme.TabHoverColor, bounds);
            }

            // Draw icon
            bool hasIcon = false;
            // origin tracks the running vertical offset and mirrors the sum RecomputeLayout uses
            // for Height.
            int origin = Padding.Top;
            if (TabStyle.TextOnly != m_style && TryGetIcon(out var icon))
            {
                hasIcon = true;
                var x = Convert.ToInt32((bounds.Width - icon.Width) / 2f);

                g.DrawImage(icon, x, origin);

                origin += icon.Height;
            }

            // Draw title
            bool hasTitle = !string.IsNullOrEmpty(Title);
            // In vertical mode the title adds only the spacing after an icon; no title text is
            // drawn here.
            if (TabStyle.IconOnly < m_style && hasTitle)
            {
                origin += hasIcon ? m_spacing : 0;
            }

            // Draw separator
            if (m_endEdge)
            {
                // The end edge line sits just below the bottom padding, matching the BORDER_WIDTH
                // that RecomputeLayout adds.
                origin += Padding.Bottom;
                g.DrawLine(border, 0, origin, bounds.Width, origin);
            }

            // Draw highlight
            if (m_command?.Mode ?? false)
            {
                if (m_highlightMarker)
                {
                    // The marker runs down the right edge, in the column that DrawProgress leaves
                    // out of its width.
                    var x = bounds.Width - BORDER_WIDTH;

                    using var brush = new Eto.Drawing.SolidBrush(Theme.TrayTextColor);
                    using var pen = new Eto.Drawing.Pen(brush, 1);

                    g.DrawLine(pen, x, 0, x, bounds.Height);
                }
            }
            else if (m_drawSeparator)
            {
                // The separator uses the same column as the marker and is drawn only when the
                // command's Mode is off.
                var x = bounds.Width - BORDER_WIDTH;
                g.DrawLine(border, x, 0, x, bounds.Height);
            }
        }

        /// <summary>
        /// Draw method for Horizontal orientation.
        /// </summary>
        protected virtual void DrawH(Eto.Drawing.Graphics g, Eto.Drawing.Rectangle bounds)
        {
            using var fg = new Eto.Drawing.SolidBrush(Theme.TextActiveColor);
            using var borderBrush = new Eto.Drawing.SolidBrush(Theme.BorderColor);
            using var border = new Eto.Drawing.Pen(borderBrush, BORDER_WIDTH);

            if ((m_command?.Mode ?? false) && !m_busy)
            {
                g.FillRectangle(m_highlightColor ?? Eto.Drawing.Colors.Transparent, bounds);
            }

            // Mouse hover
            if (m_hover)
            {
                g.FillRectangle(Theme.TabHoverColor, bounds);
            }

            // Draw icon
            bool hasIcon = false;
            // origin tracks the running horizontal offset and matches the sum RecomputeLayout uses
            // for Width.
            int origin = Padding.Left;
            if (TabStyle.TextOnly != m_style && TryGetIcon(out var icon))
            {
                hasIcon = true;
                // Centers the icon vertically; for example, a 16-pixel icon in a 24-pixel tab sits
                // at y = 4.
                var y = Convert.ToInt32((bounds.Height - icon.Height) / 2f);

                g.DrawImage(icon, origin, y);

                origin += icon.Width;
            }

            // Draw title
            bool hasTitle = !string.IsNullOrEmpty(Title);
            if (TabStyle.IconOnly < m_style && hasTitle)
            {
                origin += hasIcon ? m_spacing : 0;
                // Relies on m_font, which OnThemeChanged has set by the time OnPaint gets past its
                // Theme check.
                var size = (Eto.Drawing.Size)m_font.MeasureString(Title);
                var y = Convert.ToInt32((bounds.Height - size.Height) / 2f);

                g.DrawText(m_font, fg, origin, y, Title);

                origin += size.Width;
            }

            // Draw separator
            if (m_endEdge)
            {
                // The end edge is a vertical line just past the right padding, matching the
                // BORDER_WIDTH that RecomputeLayout adds.
                origin += Padding.Right;
                g.DrawLine(border, origin, 0, origin, bounds.Height);
            }

            // Draw highlight
            if (m_command?.Mode ?? false)
            {
                if (m_highlightMarker)
                {
                    using var brush = new Eto.Drawing.SolidBrush(Theme.TrayTextColor);
                    using var pen = new Eto.Drawing.Pen(brush, 1);

                    // The marker lies along the top edge, in the row that DrawProgress leaves out
                    // of its height.
                    g.DrawLine(pen, 0, 0, bounds.Width, 0);
                }
            }
            else if (m_drawSeparator)
            {
                g.DrawLine(border, 0, 0, bounds.Width, 0);
            }
        }

        protected override void OnMouseMove(Eto.Forms.MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Hover is set only while enabled, so disabled tabs show no hover fill. Leaving always
            // clears it.
            if (Enabled)
            {
                m_hover = true;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(Eto.Forms.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            m_hover = false;
            Invalidate();
        }

        /// <summary>
        /// async void handler with nothing awaiting it, so any failure from Toggle is caught and
        /// logged here instead of escaping to the UI loop.
        /// </summary>
        protected override async void OnMouseDown(Eto.Forms.MouseEventArgs e)
        {
            base.OnMouseDown(e);

            try
            {
                await Command.Toggle(CancellationToken.None);
            }
            catch (Exception ex)
            {
                RC::RhinoCode.Logger.Error(ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Sets only the length along the orientation axis: the cross-axis size is stretched by
        /// TrayTabs. Example (horizontal): padding 10 + icon 16 + spacing 5 + title 40 + end edge 1
        /// gives Width = 72.
        /// </summary>
        protected void RecomputeLayout()
        {
            switch (m_orientation)
            {
                case Eto.Forms.Orientation.Vertical:
                    bool hasIcon = false;
                    int porigin = Padding.Vertical;
                    if (TabStyle.TextOnly != m_style && TryGetIcon(out var icon))
                    {
                        hasIcon = true;
                        porigin += icon.Height;
                    }
                    // Vertical tabs add only the spacing for a title and never its text height,
                    // which matches DrawV.
                    if (TabStyle.IconOnly < m_style && !string.IsNullOrEmpty(Title))
                    {
                        porigin += hasIcon ? m_spacing : 0;
                    }
                    Height = porigin + (m_endEdge ? BORDER_WIDTH : 0);
                    break;

                default:
                    bool hasIcon2 = false;
                    int horigin = Padding.Horizontal;
                    if (TabStyle.TextOnly != m_style && TryGetIcon(out var icon2))
                    {
                        hasIcon2 = true;
                        horigin += icon2.Width;
                    }
                    if (TabStyle.IconOnly < m_style && !string.IsNullOrEmpty(Title))
                    {
                        // Before the theme supplies a font, the title measures as an empty size
                        // and adds no width.
                        var size = (Eto.Drawing.Size)(m_font?.MeasureString(Title) ?? Eto.Drawing.Size.Empty);
                        horigin += (hasIcon2 ? m_spacing : 0) + size.Width;
                    }
                    Width = horigin + (m_endEdge ? BORDER_WIDTH : 0);
                    break;
            }
        }

        /// <summary>
        /// Returns false with a null icon when there is no theme. Otherwise the explicit icon is
        /// looked up if one is set, else the command's icon at compact size, both in the current
        /// IconStyle.
        /// </summary>
        protected bool TryGetIcon(out Eto.Drawing.Icon icon)
        {
            if (Theme == null)
            {
                icon = null;
                return false;
            }

            if (m_icon != null)
            {
                return Theme.TryGetIcon(m_icon.Value, out icon, GetIconStyle());
            }

            return Theme.TryGetIcon(m_command, out icon, GetIconStyle(), IconSize.Compact);
        }

        /// <summary>
        /// Disabled always yields Off, even when errored. When enabled, Errored takes precedence
        /// over Toggled, and Default is used when neither is set.
        /// </summary>
        protected IconStyle GetIconStyle()
        {
            if (Enabled)
            {
                if (m_errored)
                {
                    return IconStyle.Errored;
                }

                return m_toggled ? IconStyle.Toggled : IconStyle.Default;
            }

            return IconStyle.Off;
        }
    }
}
