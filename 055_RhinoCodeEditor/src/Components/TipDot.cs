/*
 * Provides hover-driven icons that pop up a message card. MessageDot tracks whether the mouse is
 * inside a one-pixel inset of the control. It asks a subclass to show the card just past its
 * bottom-right corner and to hide it when the mouse leaves. TipDot binds a tip and a card model
 * and paints the tip's icon. It subscribes to the current tip's PropertyChanged, so that changes
 * repaint the dot and hide the card when it may no longer show. A click opens the tip's link when
 * there is one.
 */
using System;
using System.ComponentModel;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public abstract class MessageDot<TCard> : BaseDrawable
    where TCard : class, IEditorCard
{
    protected TCard m_cardVM;
    protected bool m_isHover;

    public BindableBinding<MessageDot<TCard>, TCard> CardBinding
        => new BindableBinding<MessageDot<TCard>, TCard>(this, Binding.Property<TCard>(nameof(Card)));

    public TCard Card
    {
        get => m_cardVM;
        set
        {
            if (m_cardVM == value)
                return;
            m_cardVM = value;
            OnPropertyChanged(nameof(Card));
        }
    }

    protected MessageDot()
    {
        Size = Ruler.IconCompact;
    }

    protected MessageDot(TCard card)
    {
        m_cardVM = card;
        Size = Ruler.IconCompact;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        // The card is re-shown on every move over the hit area, but the hover repaint only happens
        // on the first such move.
        if (Enabled && IsHit(e.Location))
        {
            // Control coordinates are turned into a screen point 5 pixels right of and below the
            // dot's bottom-right corner.
            var point = (Point)PointToScreen(new Point(Size.Width + 5, Size.Height + 5));
            ShowCard(point);
            if (!m_isHover)
            {
                m_isHover = true;
                Invalidate();
            }
        }
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        HideCard();
        if (m_isHover)
        {
            m_isHover = false;
            Invalidate();
        }
    }

    protected bool IsHit(PointF mouseLocation)
    {
        if (Width <= 0 || Height <= 0)
            return false;
        // A one-pixel border is excluded, so a 16 by 16 dot only registers hits from 1 to 15 on
        // each axis.
        var rect = new RectangleF(1, 1, Width - 2, Height - 2);
        return rect.Contains(mouseLocation);
    }

    protected abstract void ShowCard(Point position);

    protected abstract void HideCard();
}

public class TipDot : MessageDot<IEditorTipCard>
{
    protected ITipAspect m_tip;

    public BindableBinding<TipDot, ITipAspect> TipBinding
        => new BindableBinding<TipDot, ITipAspect>(this, Binding.Property<ITipAspect>(nameof(Tip)));

    public ITipAspect Tip
    {
        get => m_tip;
        set
        {
            if (m_tip == value)
                return;
            // The old tip is unsubscribed before the new one is subscribed, so only the current
            // tip's changes reach OnTipPropertyChanged.
            EndTip(m_tip);
            m_tip = value;
            BeginTip(m_tip);
            OnPropertyChanged(nameof(Tip));
            OnTipChanged();
        }
    }

    public BindableBinding<TipDot, bool> ShowDotBinding
        => new BindableBinding<TipDot, bool>(this, Binding.Property<bool>(nameof(ShowDot)));

    public bool ShowDot
    {
        get => m_showDot;
        set
        {
            if (m_showDot == value)
                return;
            m_showDot = value;
            OnPropertyChanged(nameof(ShowDot));
            Invalidate();
        }
    }

    protected bool m_showDot = true;

    public TipDot() : base() { }

    public TipDot(IEditorTipCard card) : base(card) { }

    protected override void ShowCard(Point position)
    {
        if (!CanBeVisible())
            return;

        m_cardVM?.Show(position, m_tip);
    }

    protected override void HideCard() =>
        m_cardVM?.Hide();

    protected override void OnPaint(PaintEventArgs e)
    {
        if (Theme is null)
            return;

        IconStyle style = m_isHover ? IconStyle.Hover : IconStyle.Default;
        // A tip that is showing its message takes precedence and is drawn with the Toggled icon
        // style, even when ShowDot is off.
        if (m_tip is IMessageTipAspect messageTip && messageTip.IsShowingMessage
            && Theme.TryGetIcon(messageTip.TipKind, out var icon, style | IconStyle.Toggled))
        {
            // Icons are centered vertically; a 24-high control with a 16-high icon draws it at y
            // 4.
            int iy = Convert.ToInt32((Size.Height - icon.Height) / 2f);
            e.Graphics.DrawImage(icon, 0, iy);
            return;
        }

        if (ShowDot)
        {
            var kind = m_tip?.TipKind ?? MessageKind.Information;
            if (Theme.TryGetIcon(kind, out icon, style))
            {
                int iy = Convert.ToInt32((Size.Height - icon.Height) / 2f);
                e.Graphics.DrawImage(icon, 0, iy);
            }
        }
    }

    protected virtual void OnTipChanged() =>
        CheckVisibility();

    protected bool CanBeVisible()
    {
        if (m_tip is null || m_cardVM is null)
            return false;
        // A tip that is showing its message can open its card even when the dot is hidden.
        if (m_tip is IMessageTipAspect messageTip && messageTip.IsShowingMessage)
            return true;
        return ShowDot;
    }

    protected void CheckVisibility()
    {
        // This only hides the card; it is shown again on the next hover over the hit area.
        if (Visible && !CanBeVisible())
            HideCard();
    }

    protected void OnTipPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        CheckVisibility();
        Invalidate();
    }

    protected void BeginTip(ITipAspect tip)
    {
        if (tip is not null)
            tip.PropertyChanged += OnTipPropertyChanged;
    }

    protected void EndTip(ITipAspect tip)
    {
        if (tip is not null)
            tip.PropertyChanged -= OnTipPropertyChanged;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        // The pointer cursor shows that clicking opens the tip's link, and leaving the dot
        // restores the arrow cursor.
        if (Tip?.HasLink ?? false)
            Cursor = Cursors.Pointer;
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);

        var uri = Tip?.TipLinkUri;
        // Without a link target the click does nothing.
        if (uri is null)
            return;
        UI.Extensions.OpenUrl(uri.ToString());
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        if (Tip?.HasLink ?? false)
            Cursor = Cursors.Arrow;
    }

    protected override void Dispose(bool disposing)
    {
        // Setting Tip to null runs EndTip, which detaches the handler from the last tip.
        if (disposing)
            Tip = null;
        base.Dispose(disposing);
    }
}
