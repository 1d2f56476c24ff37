/*
 * Draws an on-screen keyboard for building a key combination and lets the mouse edit the keys that
 * KeysCatcher has captured. OnPaint passes the view model to DrawKeyboard, which lays out the
 * modifier keys, a main-key slot, a cancel key and a commit key, and stores each drawn rectangle
 * as a hitbox for the mouse handlers to test. Clicking a modifier toggles its bit in
 * m_preferredModifs, which is then merged with the captured main key. Hovering the main-key slot
 * and scrolling turns it into a wheel that steps the main key through the model's list. After
 * every edit the model rechecks the combination, and m_hasGoodKeys swaps the pressed colors for
 * the bad-key colors.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;
public class KeysAssign : KeysCatcher
{
#region Members

  protected const int BTN_GAP = 8;
  protected const int BTN_PRESS = 8;
  protected const int BTN_CAP_OFFSET = 16;
  protected const int BTN_SIZE = 48;
  protected const int BTN_RADIUS = 12;
  /// <summary>
  /// Two rows tall: 48 + 8 + 48 = 104, so wide keys line up with two small keys and the gap between
  /// them.
  /// </summary>
  protected const int BTN_TWO_SIZE = 104;
  protected const int WHEEL_SIZE = 72;
  protected const int WHEEL_RADIUS = 18;
  protected const int WHEEL_NOTCH_COUNT = 2;
  protected const int WHEEL_NOTCH_SIZE = 16;
  /// <summary>
  /// Accumulated scroll units per wheel notch; the main key moves one position per whole notch.
  /// </summary>
  protected const int WHEEL_SPEED = 16;
  protected const int WHEEL_GAP = 16;

  protected readonly int m_wheelFont;
  protected readonly int m_btnFont;

  protected bool m_showWheel;
  /// <summary>
  /// m_wheelOffset keeps the running scroll total and m_wheelNotch the last whole notch count, so
  /// only the change since the previous event rotates the key.
  /// </summary>
  protected int m_wheelOffset;
  protected int m_wheelNotch;

  protected string m_prompt = string.Empty;

  /// <summary>
  /// The draw methods rewrite these on every paint and the mouse handlers read them, so a click is
  /// tested against the layout of the last paint; they stay empty until the first paint.
  /// </summary>
  protected Rectangle m_whlHitbox = Rectangle.Empty;
  protected Rectangle m_shfHitbox = Rectangle.Empty;
  protected Rectangle m_ctlHitbox = Rectangle.Empty;
  protected Rectangle m_k01Hitbox = Rectangle.Empty;
  protected Rectangle m_k02Hitbox = Rectangle.Empty;
  protected Rectangle m_delHitbox = Rectangle.Empty;
  protected Rectangle m_entHitbox = Rectangle.Empty;

  /// <summary>
  /// Point.Empty (0,0) falls outside every key, because all keys start at least 8 from the top and
  /// left edges.
  /// </summary>
  protected Point m_mouse = Point.Empty;
  protected bool m_hasGoodKeys = true;
  /// <summary>
  /// Cleared when a click hides the wheel, so hovering does not reopen it until the pointer leaves
  /// the slot or a scroll over the slot turns it back on.
  /// </summary>
  protected bool m_canShowWheel = true;

#endregion

  public KeysAssign()
  {
    // On Mac, button labels use size 18 and the wheel uses 24; elsewhere they use 12 and 18,
    // reusing the radius constants as font sizes.
    m_btnFont = (TargetOS.Mac == RhinoCode.TargetOS) ? WHEEL_RADIUS : BTN_RADIUS;
    m_wheelFont = (TargetOS.Mac == RhinoCode.TargetOS) ? 24 : WHEEL_RADIUS;

    KeysBinding.BindDataContext((KeysAssignVM m) =>
      m.Keys, DualBindingMode.TwoWay);
  }

  protected override bool IsCommit(Keys keys)
  {
    return GetModel()?.KeysAspect.IsCommitKey(keys) ?? false;
  }

  protected override bool IsCancel(Keys keys)
  {
    // With no model, every key counts as cancel.
    return GetModel()?.KeysAspect.IsCancelKey(keys) ?? true;
  }

  protected override bool CanCommit()
  {
    return GetModel()?.CanAssign ?? false;
  }

  protected KeysAssignVM GetModel()
  {
    return DataContext as KeysAssignVM;
  }

  protected override void OnPaint(PaintEventArgs e)
  {
    base.OnPaint(e);

    if (null == Theme) { return; }

    var vm = GetModel();

    if (null == vm) { return; }

    DrawKeyboard(vm, e.Graphics);
  }

  protected void DrawKeyboard(KeysAssignVM vm, Graphics g)
  {
    // Splits the caught keys into modifier bits and the main key; the main key picks the label and
    // pressed state of the slot.
    var mods = m_caughtKeys & Keys.ModifierMask;
    var key = m_caughtKeys & Keys.KeyMask;
    var mac = TargetOS.Mac == RhinoCode.TargetOS;

    int x;
    var y = BTN_GAP;

    // Left side
    x = BTN_GAP;
    // Hover is tested against the previous paint's hitbox before the out argument replaces it.
    DrawKey(g, x, y, BTN_TWO_SIZE, BTN_SIZE, BTN_RADIUS, m_btnFont, vm.GetName(Keys.Shift),
      (mods & Keys.Shift) > 0, m_shfHitbox.Contains(m_mouse), out m_shfHitbox);
    y += BTN_SIZE + BTN_GAP;

    DrawKey(g, x, y, BTN_SIZE, BTN_SIZE, BTN_RADIUS, m_btnFont, vm.GetName(Keys.Control),
       (mods & Keys.Control) > 0, m_ctlHitbox.Contains(m_mouse), out m_ctlHitbox);

    // On Mac the third key is Alt and the fourth is Application; elsewhere the two are swapped.
    // OnMouseDown toggles the same bits.
    var k01M = mac ? Keys.Alt : Keys.Application;
    var k02M = mac ? Keys.Application : Keys.Alt;
    x += BTN_SIZE + BTN_GAP;
    DrawKey(g, x, y, BTN_SIZE, BTN_SIZE, BTN_RADIUS, m_btnFont, vm.GetName(k01M),
      (mods & k01M) > 0, m_k01Hitbox.Contains(m_mouse), out m_k01Hitbox);

    x += BTN_SIZE + BTN_GAP;
    DrawKey(g, x, y, BTN_SIZE, BTN_SIZE, BTN_RADIUS, m_btnFont, vm.GetName(k02M),
      (mods & k02M) > 0, m_k02Hitbox.Contains(m_mouse), out m_k02Hitbox);

    // Wheel button background
    x += BTN_SIZE + BTN_GAP;
    // The slot outline is inset by one pixel on each side and spans the full two-row height, 104.
    var wheelHitbox = new Rectangle(x + 1, BTN_GAP + 1, WHEEL_SIZE - 2, BTN_TWO_SIZE - 2);
    using var wheelBrush = new SolidBrush(Theme.KeysNotchColor);
    using var wheelNotchP = new Pen(wheelBrush, 2f);
    using var wheelNotchPath = wheelHitbox.CreateRoundedRectanglePath(WHEEL_RADIUS);
    g.DrawPath(wheelNotchP, wheelNotchPath);

    if (m_showWheel)
    {
      DrawWheel(vm, g, x, BTN_GAP, WHEEL_SIZE, BTN_TWO_SIZE, WHEEL_RADIUS, m_wheelFont, key, out m_whlHitbox);
    }
    else
    {
      // Here y is the second row (64), so the 72-tall key starts at 40 and its bottom (112) meets
      // the bottom of the slot that begins at 8.
      DrawKey(g, x, y - 24, WHEEL_SIZE, WHEEL_SIZE, WHEEL_RADIUS, m_wheelFont, vm.GetName(key), key > 0,
        m_whlHitbox.Contains(m_mouse), out m_whlHitbox);
    }

    // Cancel sits on the top row to the right of the wide Shift key: 8 + 104 + 8 = 120.
    x = BTN_GAP + BTN_TWO_SIZE + BTN_GAP;
    y = BTN_GAP;

    DrawKey(g, x, y, BTN_SIZE, BTN_SIZE, BTN_RADIUS, m_btnFont, vm.CancelKey,
      m_cancelPressed, Theme.KeysClearBodyColor, Theme.KeysClearCapColor, Theme.KeysNamePressedColor,
      out m_delHitbox);

    // Commit sits past cancel and the wheel column, at 120 + 48 + 8 + 72 + 8 = 256, and is two
    // rows tall.
    x += BTN_SIZE + BTN_GAP + WHEEL_SIZE + BTN_GAP;
    DrawKey(g, x, y, BTN_SIZE, BTN_TWO_SIZE, BTN_RADIUS, m_btnFont, vm.CommitKey,
      m_commitPressed, Theme.KeysAssignBodyColor, Theme.KeysAssignCapColor, Theme.KeysNamePressedColor,
      out m_entHitbox);
  }

  /// <summary>
  /// Fills the slot body, then a cap band one row tall centered vertically in it. It then writes
  /// four key names taken from the model around the current key's position, the current name at
  /// full color and the others at half alpha.
  /// </summary>
  protected void DrawWheel(KeysAssignVM vm, Graphics g, int x, int y, int width, int height, int radius, int font,
    Keys key, out Rectangle hitbox)
  {
    var totHeight = BTN_SIZE + BTN_GAP;

    // With height 104 the cap is 56 tall, so capY = y + (104 - 56) / 2 = y + 24.
    var capY = y + Convert.ToInt32((height - totHeight) / 2f);

    hitbox = new Rectangle(x, y, width, height);
    using var bodyBrush = new SolidBrush(m_hasGoodKeys ? Theme.KeysBodyPressedColor : Theme.KeysBadBodyColor);
    using var bodyPath = hitbox.CreateRoundedRectanglePath(radius);
    g.FillPath(bodyBrush, bodyPath);

    var capRect = new Rectangle(x, capY, width, totHeight);
    using var capBrush = new SolidBrush(m_hasGoodKeys ? Theme.KeysCapPressedColor : Theme.KeysBadCapColor);
    using var capPath = capRect.CreateRoundedRectanglePath(radius);
    g.FillPath(capBrush, capPath);

    using var fontBrush = new SolidBrush(Theme.KeysNamePressedColor);
    using var fontSemiBrush = new SolidBrush(Theme.KeysNamePressedColor.WithAlpha(0.5f));

    var textFont = SystemFonts.Default(font);
    // Measuring a fixed "X" keeps the row height the same whatever names are shown.
    var textSize = g.MeasureString(textFont, "X");

    var textHeight = Convert.ToInt32(textSize.Height);
    var textY = Convert.ToInt32((capRect.Height - textHeight) / 2f);

    var notchHt = 2 * WHEEL_NOTCH_SIZE;
    // The loop starts at i = -2 and moves down 2 × 32 before reaching i = 0, so the current key
    // lands at capY + textY, centered in the cap.
    var textYI = capY + textY - 2 * notchHt;

    var offset = vm.GetPositionOfKey(key);
    for (var i = -WHEEL_NOTCH_COUNT; i < WHEEL_NOTCH_COUNT; i++)
    {
      vm.GetKeyOfPosition(offset + i, out var keyName);
      var keyNameSize = g.MeasureString(textFont, keyName);
      var keyNameX = (width - keyNameSize.Width) / 2;
      g.DrawText(textFont, i == 0 ? fontBrush : fontSemiBrush, x + keyNameX, textYI, keyName);
      textYI += notchHt;
    }
  }

  /// <summary>
  /// Pressed keys use the pressed or bad colors according to m_hasGoodKeys. Hovering swaps the name
  /// color each state would otherwise use: pressed keys show NamePressed and unpressed keys show
  /// Name unless hovered.
  /// </summary>
  protected void DrawKey(Graphics g, int x, int y, int width, int height, int radius, int fontSize, string name,
    bool pressed, bool hover, out Rectangle hitbox)
  {
    var bodyC = pressed ? (m_hasGoodKeys ? Theme.KeysBodyPressedColor : Theme.KeysBadBodyColor) : Theme.KeysBodyColor;
    var capC = pressed ? (m_hasGoodKeys ? Theme.KeysCapPressedColor : Theme.KeysBadCapColor) : Theme.KeysCapColor;
    var textC = hover ? Theme.KeysNameColor : Theme.KeysNamePressedColor;
    var textCP = pressed ? textC : (hover ? Theme.KeysNamePressedColor : Theme.KeysNameColor);

    DrawKey(g, x, y, width, height, radius, fontSize, name, pressed, bodyC, capC, textCP, out hitbox);
  }

  /// <summary>
  /// After the base class catches the keys, the model snaps them and then decides whether the
  /// combination is good.
  /// </summary>
  protected override void OnKeyDown(KeyEventArgs e)
  {
    base.OnKeyDown(e);

    var model = GetModel();

    if (null == model) { return; }

    // Snap and reevaluate good keys
    m_caughtKeys = model.GetSnappedKey(m_caughtKeys);
    m_hasGoodKeys = model.CheckKeys(m_caughtKeys);
  }

  /// <summary>
  /// Any move may close the wheel, and the repaint refreshes hover colors.
  /// </summary>
  protected override void OnMouseMove(MouseEventArgs e)
  {
    base.OnMouseMove(e);
    
    m_mouse = (Point)e.Location;
    MaybeCommitWheel();

    Invalidate();
  }

  protected override void OnMouseLeave(MouseEventArgs e)
  {
    base.OnMouseLeave(e);
    
    m_mouse = Point.Empty;
    MaybeCommitWheel();

    Invalidate();
  }

  protected override void OnMouseWheel(MouseEventArgs e)
  {
    base.OnMouseWheel(e);

    var model = GetModel();

    if (null == model) { return; }

    // A scroll over the slot reopens the wheel after a click has hidden it.
    if (!m_canShowWheel && m_whlHitbox.Contains((Point)e.Location))
    {
      m_canShowWheel = true;
      m_showWheel = true;
    }

    if (!m_showWheel) { return; }

    m_wheelOffset += e.Delta.GetWheelOffset(WHEEL_SPEED, false);
    // Integer division gives whole notches. For example, a total of 40 gives notch 2; if the last
    // was 1, delta is 1 and the key rotates by -1.
    var wheelNotch = m_wheelOffset / WHEEL_SPEED;

    var delta = wheelNotch - m_wheelNotch;
    m_wheelNotch = wheelNotch;

    var pos = -delta;

    model.GetRotatedKey(m_caughtKeys, pos, out m_caughtKeys, out _);

    // Reevaluate good keys
    m_hasGoodKeys = model.CheckKeys(m_caughtKeys);

    Invalidate();
  }

  /// <summary>
  /// Clicking the slot resets the rotation and toggles the wheel. Each modifier hitbox XORs its
  /// bit, and the cancel and commit keys fire before the keys are rebuilt.
  /// </summary>
  protected override void OnMouseDown(MouseEventArgs e)
  {
    base.OnMouseDown(e);

    m_mouse = (Point)e.Location;
    ResetPreferredModifs();

    var model = GetModel();

    if (null == model) { return; }

    if (m_whlHitbox.Contains(m_mouse))
    {
      // Reset the wheel
      model.GetRotatedKey(m_caughtKeys, 0, out m_caughtKeys, out _);
      m_canShowWheel = !m_canShowWheel;
      m_showWheel = !m_showWheel;
    }

    var loc = (Point)e.Location;
    var mac = TargetOS.Mac == RhinoCode.TargetOS;

    if (m_shfHitbox.Contains(loc))
    {
      m_preferredModifs ^= Keys.Shift;
    }

    if (m_ctlHitbox.Contains(loc))
    {
      m_preferredModifs ^= Keys.Control;
    }

    if (m_k01Hitbox.Contains(loc))
    {
      m_preferredModifs ^= mac ? Keys.Alt : Keys.Application;
    }

    if (m_k02Hitbox.Contains(loc))
    {
      m_preferredModifs ^= mac ? Keys.Application : Keys.Alt;
    }

    if (m_delHitbox.Contains(loc))
    {
      OnCancelPressed();
    }

    if (m_entHitbox.Contains(loc))
    {
      OnCommitPressed();
    }

    // & binds before |, so the result is the preferred modifiers plus only the caught main key;
    // earlier modifiers are dropped.
    m_caughtKeys = m_preferredModifs | m_caughtKeys & Keys.KeyMask;

    // Reevaluate state

    m_hasGoodKeys = model.CheckKeys(m_caughtKeys);

    Invalidate();
  }

  protected override void OnMouseUp(MouseEventArgs e)
  {
    base.OnMouseUp(e);
    SetKeysMaybeCommitCancel();
  }

  /// <summary>
  /// Over the slot, the wheel shows only if allowed. On leaving an open wheel, the base class
  /// applies the keys first, then all wheel state and notch counters reset.
  /// </summary>
  protected void MaybeCommitWheel()
  {
    if (m_whlHitbox.Contains(m_mouse))
    {
      m_showWheel = m_canShowWheel;
    }
    else
    {
      if (m_showWheel)
      {
        SetKeysMaybeCommitCancel();
      }
      m_canShowWheel = true;
      m_showWheel = false;
      m_wheelOffset = 0;
      m_wheelNotch = 0;
    }
  }

  /// <summary>
  /// A pressed key sinks 8 and shrinks 8, so its bottom stays fixed. The cap is the height minus 8
  /// when pressed or minus 16 when not; for a 48 key both cases give a 32-tall cap, 16 above the
  /// bottom unpressed and 8 above it pressed. The name is centered in the cap.
  /// </summary>
  protected static void DrawKey(Graphics g, int x, int y, int width, int height, int radius, int fontSize, string name,
    bool pressed, Color bodyC, Color capC, Color nameC, out Rectangle hitbox)
  {
    y += pressed ? BTN_PRESS : 0;
    height -= pressed ? BTN_PRESS : 0;

    hitbox = new Rectangle(x, y, width, height);
    using var bodyBrush = new SolidBrush(bodyC);
    using var bodyPath = hitbox.CreateRoundedRectanglePath(radius);
    g.FillPath(bodyBrush, bodyPath);

    var capRect = new Rectangle(x, y, width, height - (pressed ? BTN_PRESS : BTN_CAP_OFFSET));
    using var capBrush = new SolidBrush(capC);
    using var capPath = capRect.CreateRoundedRectanglePath(radius);
    g.FillPath(capBrush, capPath);

    using var fontBrush = new SolidBrush(nameC);
    var textFont = SystemFonts.Default(fontSize);
    var textSize = g.MeasureString(textFont, name);

    var textX = (capRect.Width - textSize.Width) / 2;
    var textY = (capRect.Height - textSize.Height) / 2;
    g.DrawText(textFont, fontBrush, x + textX, y + textY, name);
  }
}
