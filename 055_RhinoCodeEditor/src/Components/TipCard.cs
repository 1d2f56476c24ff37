/*
 * Renders a tip as a floating card: a header, word-wrapped text, optional extra text and an
 * optional link row, framed by a border and a corner arrow in the tip's message color. A change to
 * any bound tip property calls OnCardChanged, which rebuilds the formatted texts. ComputeSize and
 * LayoutTipCard then stack those texts with the same padding and spacing, and DrawContents paints
 * them at the laid-out points. The link row is not part of the layout; it is placed from the
 * bottom edge of the control.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public abstract class TipCard<TModel, TLayout> : MessageCard<TModel, TLayout>
    where TModel : class, IEditorTipCard
    where TLayout : TipCardLayout, new()
{
    protected int m_arrowSize = 15;
    protected int m_border = 1;
    protected FormattedText m_headerFmt = new FormattedText();
    protected FormattedText m_textFmt = new FormattedText();
    protected FormattedText m_moreFmt = new FormattedText();
    protected MessageKind m_kind = MessageKind.Information;
    protected Font m_headerFont = SystemFonts.Default();
    protected Font m_textFont = SystemFonts.Default();
    protected Font m_moreFont = SystemFonts.Default();

    public TipCard(Window owner)
        : base(owner)
    {
        // Each delegate binding ignores the value and only calls OnCardChanged, so a change to the
        // kind, any text or the link target rebuilds the card. One text binding is shared by the
        // four string properties.
        var kindBinding = Binding.Delegate<TipCard<TModel, TLayout>, MessageKind>(null, (_, _) => OnCardChanged());
        this.BindDataContext(
            kindBinding,
            Binding.Property<TModel, MessageKind>(m => m.Tip.TipKind),
            DualBindingMode.TwoWay
        );
        var textBinding = Binding.Delegate<TipCard<TModel, TLayout>, string>(null, (_, _) => OnCardChanged());
        this.BindDataContext(
            textBinding,
            Binding.Property<TModel, string>(m => m.Tip.TipHeader),
            DualBindingMode.TwoWay
        );
        this.BindDataContext(
            textBinding,
            Binding.Property<TModel, string>(m => m.Tip.TipText),
            DualBindingMode.TwoWay
        );
        this.BindDataContext(
            textBinding,
            Binding.Property<TModel, string>(m => m.Tip.TipMoreText),
            DualBindingMode.TwoWay
        );
        this.BindDataContext(
            textBinding,
            Binding.Property<TModel, string>(m => m.Tip.TipLinkText),
            DualBindingMode.TwoWay
        );
        var uriBinding = Binding.Delegate<TipCard<TModel, TLayout>, Uri>(null, (_, _) => OnCardChanged());
        this.BindDataContext(
            uriBinding,
            Binding.Property<TModel, Uri>(m => m.Tip.TipLinkUri),
            DualBindingMode.TwoWay
        );
    }

    protected override void OnThemeChanged()
    {
        base.OnThemeChanged();
        m_headerFont = Theme.FontPrimary.WithStyle(FontStyle.Bold);
        m_textFont = Theme.FontMedium;
        m_moreFont = Theme.FontSmall;
    }

    protected override void OnCardChanged()
    {
        // Each rebuild creates new formatted texts, so the old ones are disposed first.
        m_headerFmt?.Dispose();
        m_textFmt?.Dispose();
        m_moreFmt?.Dispose();

        ITipAspect tip = GetModel()?.Tip;
        if (tip is null)
        {
            // With no tip, empty texts are kept so that later measuring still has objects to work
            // on; the base OnCardChanged is skipped in this case.
            m_headerFmt = new FormattedText();
            m_textFmt = new FormattedText();
            m_moreFmt = new FormattedText();
            return;
        }

        m_kind = tip?.TipKind ?? MessageKind.Information;
        // The header stays on one line, while body text wraps at word boundaries to the width that
        // FormatText derives.
        m_headerFmt = FormatText(tip?.TipHeader ?? string.Empty, m_headerFont, FormattedTextWrapMode.None);
        m_textFmt = FormatText(tip?.TipText ?? string.Empty, m_textFont, FormattedTextWrapMode.Word);
        if (tip?.HasMore ?? false)
            m_moreFmt = FormatText(tip?.TipMoreText ?? string.Empty, m_textFont, FormattedTextWrapMode.Word);

        base.OnCardChanged();
    }

    /// <summary>
    /// The card keeps its width; its height holds the padding, the header, the text, the extra text
    /// when there is one and the link row when there is a link, as DrawContents places them.
    /// </summary>
    protected override Size ComputeSize()
    {
        ITipAspect tip = GetModel()?.Tip;
        // For example, a vertical padding of 20, a header of 16, a spacing of 4 and text of 30
        // give 70. Extra text 20 high adds 24, for 94, and a 14-high link adds 4 + 14 + 4, for
        // 116.
        int height = m_padding.Vertical + ((Size)m_headerFmt.Measure()).Height + m_spacing.Height + ((Size)m_textFmt.Measure()).Height;
        if (tip?.HasMore ?? false)
            height += m_spacing.Height + ((Size)m_moreFmt.Measure()).Height;
        if (tip?.HasLink ?? false)
            height += m_spacing.Height + ((Size)m_textFont.MeasureString(tip.TipLinkText)).Height + m_spacing.Height;
        return new Size(ClientSize.Width, height);
    }

    protected override void DrawCard(Graphics g, TLayout layout)
    {
        // Contents go first because they fill the background; the border and arrow are drawn on
        // top of it.
        DrawContents(g, layout);
        DrawBorder(g, layout);
        DrawArrow(g, layout);
    }

    protected virtual void DrawContents(Graphics g, TLayout layout)
    {
        IEditorTipCard vm = GetModel();
        // Without a tip nothing is drawn, not even the background fill.
        if (vm?.Tip is null)
            return;

        using var solidBrush = new SolidBrush(Theme.TipCardTextColor);
        g.FillRectangle(Theme.TipCardFieldColor, layout.Bounds);

        m_headerFmt.ForegroundBrush = solidBrush;
        g.DrawText(m_headerFmt, layout.HeaderPoint);

        m_textFmt.ForegroundBrush = solidBrush;
        g.DrawText(m_textFmt, layout.TextPoint);

        if (vm.Tip!.HasMore)
        {
            using var moreBrush = new SolidBrush(Theme.TipCardMoreColor);
            m_moreFmt.ForegroundBrush = moreBrush;
            g.DrawText(m_moreFmt, layout.MorePoint);
        }

        if (vm.Tip.HasLink)
        {
            int x = m_spacing.Width;
            var size = (Size)m_textFont.MeasureString(vm.Tip.TipLinkText);
            // The link row is measured up from the control's bottom edge with the same spacing
            // ComputeSize reserves. With a height of 116, a spacing of 4 and a 14-high link, the
            // separator line sits at y 94 and the text at y 98.
            int cardHeigth = m_spacing.Height + size.Height + m_spacing.Height;
            int y = Size.Height - cardHeigth;
            using var linkPen = new Pen(Theme.TipCardBorderColor, m_border);
            using var linkBrush = new SolidBrush(Theme.TipCardTextColor);
            g.DrawLine(linkPen, 0, y, layout.Bounds.Width, y);
            y += m_spacing.Height;
            g.DrawText(m_textFont, linkBrush, x, y, vm.Tip!.TipLinkText);
        }
    }

    protected virtual void DrawArrow(Graphics g, TLayout layout)
    {
        using var solidBrush = new SolidBrush(Theme.GetMessageColor(m_kind));
        using var graphicsPath = new GraphicsPath();
        // Three segments trace a right triangle whose legs run along the top and left edges from
        // the origin, filling the top-left corner.
        graphicsPath.AddLine(0, 0, 0, m_arrowSize);
        graphicsPath.AddLine(0, m_arrowSize, m_arrowSize, 0);
        graphicsPath.AddLine(m_arrowSize, 0, 0, 0);
        g.FillPath(solidBrush, graphicsPath);
    }

    protected virtual void DrawBorder(Graphics g, TLayout layout)
    {
        using var solidBrush = new SolidBrush(Theme.GetMessageColor(m_kind));
        // Only the brush color is used, and the bottom-right corner is moved in by 2 on each axis.
        g.DrawRectangle(solidBrush.Color, new Rectangle(layout.Bounds.TopLeft, layout.Bounds.BottomRight - 2));
    }

    protected TipCardLayout LayoutTipCard(Rectangle bounds)
    {
        var headerSize = (Size)m_headerFmt.Measure();
        // Header, text and extra text are stacked at the left padding, each followed by one
        // spacing. With a top padding of 10, a header of 16 and a spacing of 4, the text starts at
        // y 30; text 30 high then puts the extra text at y 64.
        int y = m_padding.Top;
        var headerPoint = new Point(m_padding.Left, y);
        var textSize = (Size)m_textFmt.Measure();
        y += headerSize.Height + m_spacing.Height;
        var textPoint = new Point(m_padding.Left, y);
        y += textSize.Height + m_spacing.Height;
        var morePoint = new Point(m_padding.Left, y);
        return new TipCardLayout(bounds, headerPoint, textPoint, morePoint);
    }

    protected FormattedText FormatText(string text, Font font, FormattedTextWrapMode wrap)
    {
        // Text wraps to the control width less the horizontal padding, clamped to zero when the
        // control is narrower than its padding.
        int width = Size.Width - m_padding.Horizontal;
        width = width < 0 ? 0 : width;
        return new FormattedText
        {
            Text = text,
            MaximumWidth = width,
            Wrap = wrap,
            Font = font
        };
    }
}

public class TipCard : TipCard<IEditorTipCard, TipCardLayout>
{
    public TipCard(Window owner) : base(owner) { }
    /// <summary>
    /// Supplies the base class's layout step with the stacked positions from LayoutTipCard.
    /// </summary>
    protected override TipCardLayout LayoutCard(Rectangle bounds) => LayoutTipCard(bounds);
}

public class TipCardLayout : MessageCardLayout
{
    /// <summary>
    /// These text origins are filled in by LayoutTipCard; the parameterless constructor leaves all
    /// three at Point.Empty.
    /// </summary>
    public Point HeaderPoint { get; } = Point.Empty;

    public Point TextPoint { get; } = Point.Empty;

    public Point MorePoint { get; } = Point.Empty;

    public TipCardLayout() { }

    public TipCardLayout(Rectangle bounds, Point headerPoint, Point textPoint, Point morePoint)
        : base(bounds)
    {
        HeaderPoint = headerPoint;
        TextPoint = textPoint;
        MorePoint = morePoint;
    }

    /// <summary>
    /// Hides the base Empty with an instance of this type, so code typed against TipCardLayout gets
    /// the derived layout.
    /// </summary>
    public static new TipCardLayout Empty { get; } = new TipCardLayout();
}
