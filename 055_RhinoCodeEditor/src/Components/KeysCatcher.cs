using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Captures a key combination in a focusable drawable, and subclasses decide which keys commit,
  /// which cancel and whether a commit is allowed. Key-down either records the combination or marks
  /// a commit or cancel press. Key-up then publishes the caught keys as Keys and raises Committed
  /// or Cancelled, so both events wait until the key is released.
  /// </summary>
  public abstract class KeysCatcher : BaseDrawable
  {
    protected abstract bool IsCommit(Keys keys);
    protected abstract bool IsCancel(Keys keys);
    protected abstract bool CanCommit();

    protected Keys m_preferredModifs;
    protected Keys m_caughtKeys;
    protected Keys m_keys;
    protected bool m_cancelPressed;
    protected bool m_commitPressed;

    public BindableBinding<KeysCatcher, Keys> KeysBinding
    { get { return new BindableBinding<KeysCatcher, Keys>(this, Binding.Property((KeysCatcher r) => r.Keys)); } }

    /// <summary>
    /// Setting Keys also sets the caught keys, so a later key-up publishes the same value unless
    /// new keys were caught.
    /// </summary>
    public Keys Keys { get => m_keys; set {if (m_keys != value) { m_caughtKeys = m_keys = value; OnPropertyChanged(nameof(Keys)); } } }

    public delegate void KeysCatcherHandler();
    public event KeysCatcherHandler Committed;
    public event KeysCatcherHandler Cancelled;

    protected KeysCatcher() { CanFocus = true; }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);
      // Every key press is marked handled, whatever it is.
      e.Handled = true;
      Keys keys = e.KeyData.CleanModifierScanCodes();

      // Any modifier in the press clears the preferred modifiers, so those are added only to bare
      // keys: with Control preferred, A is caught as Control|A, but Shift+A is caught as Shift|A.
      if ((keys & Keys.ModifierMask) > Keys.None) { m_preferredModifs = Keys.None; }

      if (IsCommit(keys)) { OnCommitPressed(); }
      else if (IsCancel(keys)) { OnCancelPressed(); }
      else m_caughtKeys = m_preferredModifs | keys;

      Invalidate();
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
      base.OnKeyUp(e);
      SetKeysMaybeCommitCancel();
    }

    protected virtual void SetKeysMaybeCommitCancel()
    {
      var prev = m_keys;

      // Keys is published and notified on every key-up, even when it has not changed.
      m_keys = m_caughtKeys;
      OnPropertyChanged(nameof(Keys));

      if (m_commitPressed)
      {
        m_commitPressed = false;
        if (CanCommit()) { Committed?.Invoke(); }
      }
      else if (m_cancelPressed)
      {
        m_cancelPressed = false;
        // A cancel press has already cleared the caught keys, so the first cancel empties a set
        // combination, and only a cancel made while Keys is already empty raises Cancelled.
        if (prev == Keys.None) { Cancelled?.Invoke(); }
      }

      Invalidate();
    }

    protected void ResetPreferredModifs()
    {
      // The modifiers of the caught keys are added to the preferred set, so later bare keys get
      // them.
      m_preferredModifs |= m_caughtKeys & Keys.ModifierMask;
    }

    protected void OnCommitPressed() { m_commitPressed = true; }

    protected void OnCancelPressed() { m_cancelPressed = true; m_preferredModifs = m_caughtKeys = Keys.None; }
  }
}
