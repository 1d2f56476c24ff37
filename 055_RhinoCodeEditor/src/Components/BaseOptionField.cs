/*
 * Abstract table-layout base that exposes two change-notifying properties: the tip card for an
 * option and whether tip dots show. Each setter returns early on an unchanged value, so
 * OnPropertyChanged fires only on a real change. The matching BindableBinding getters hook that
 * notification by property name, so Eto bindings follow both values.
 */
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using System.ComponentModel;

namespace RhinoCodeEditor.Components
{
  public abstract class BaseOptionField : BaseTableLayout,
    INotifyPropertyChanged
  {
    #region Members

    public BindableBinding<BaseOptionField, IEditorTipCard> CardBinding
    {
      get
      {
        // A new binding is built on every get; its add delegate registers for change events
        // filtered on the Card name.
        return new BindableBinding<BaseOptionField, IEditorTipCard>(
          this,
          c => c.Card,
          (c, v) => c.Card = v,
          (c, h) => Binding.AddPropertyEvent(c, nameof(Card), h),
          (c, h) => Binding.RemovePropertyEvent(c, h));
      }
    }
    public IEditorTipCard Card
    {
      get => m_tipCardVM;
      set
      {
        if (m_tipCardVM == value)
          return;

        m_tipCardVM = value;
        OnPropertyChanged();
      }
    }

    public BindableBinding<BaseOptionField, bool> ShowTipDotsBinding
    {
      get
      {
        return new BindableBinding<BaseOptionField, bool>(
          this,
          c => c.ShowTipDots,
          (c, v) => c.ShowTipDots = v,
          (c, h) => Binding.AddPropertyEvent(c, nameof(ShowTipDots), h),
          (c, h) => Binding.RemovePropertyEvent(c, h));
      }
    }
    public bool ShowTipDots
    {
      get => m_showTips;
      set
      {
        if (m_showTips == value)
          return;

        m_showTips = value;
        OnPropertyChanged();
      }
    }

    protected IEditorTipCard m_tipCardVM;
    /// <summary>
    /// Tip dots start visible until a binding or derived field sets this false.
    /// </summary>
    protected bool m_showTips = true;

    #endregion
  }
}
