using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Controls.DataSource;

namespace RhinoWindows
{
  /// <summary>
  /// Base class for WPF collapsible sections
  /// </summary>
  public abstract class WpfCollapsibleSectionHost : RhinoWindows.Controls.WpfElementHost, ICollapsibleSection
  {
    internal EventHandler UnmangedPointerCreated;
    bool disposed = false;
    CollapsibleSectionImpl m_impl;

    /// <summary>
    /// Caption displayed in the section title bar
    /// </summary>
    public abstract LocalizeStringPair Caption { get; }

    /// <summary>
    /// Height of the section
    /// </summary>
    public abstract int SectionHeight { get; }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="control"></param>
    /// <param name="notify"></param>
    public WpfCollapsibleSectionHost(FrameworkElement control, INotifyPropertyChanged notify) : base(control, notify)
    {
      // The implementation is created before UnmangedPointerCreated is raised, so a handler can
      // already read CppPointer. A handler can only be attached after the constructor returns, so
      // this invoke normally finds no subscriber.
      m_impl = new CollapsibleSectionImpl(this);
      UnmangedPointerCreated?.Invoke(this, System.EventArgs.Empty);
    }

    /// <summary>
    /// Dispose
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      if( !disposed )
      {
        // The flag is set before anything is released, so a second Dispose call, even one made
        // from inside impl.Dispose, falls through to nothing.
        disposed = true;
        if( disposing && null!=m_impl )
        {
          // m_impl is cleared before impl is disposed, so ViewModel, CppPointer and the event
          // accessors throw NullReferenceException after disposal instead of reaching a disposed
          // object.
          var impl = m_impl;
          m_impl = null;
          impl.Dispose();
        }
        // The base is disposed only once, guarded by the same flag, including on the finalizer
        // path where disposing is false.
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// InternalUseOnly
    /// </summary>
    /// <param name="callback"></param>
    public void ReplaceCallback(ICollapsibleSection callback)
    {
      m_impl.ReplaceClient(callback);
    }

    /// <summary>
    /// If false, the section will not display a title bar and will ignore Collapsed
    /// </summary>
    public virtual bool Collapsible { get { return true; } }

    /// <summary>
    /// Hidden sections are hidden from the user interface
    /// </summary>
    public virtual bool Hidden { get { return false; } }

    /// <summary>
    /// If true, the section will appear expanded when first presented. Implementations that remember collapse and expand state will only use this value once, when the info has not been persisted.
    /// </summary>
    public virtual bool InitiallyExpanded { get { return true; } }


    /// <summary>
    /// Tag is used for saving expanded state. Used only if Collapsible Section Remembers its State.
    /// </summary>
    public virtual string SettingsTag
    {
      get
      {
        // The type GUID is used as the tag, so all instances of one section class share a single
        // saved expanded state.
        return GetType().GUID.ToString();
      }
    }

    /// <summary>
    /// After initialization, this value is offered to the ViewModel.GetData member so that communication between plug-ins
    /// can take place
    /// </summary>
    public IRdkViewModel ViewModel
    {
      get
      {
        return m_impl.ViewModel;
      }
    }

    /// <summary>
    /// Supplied by the UI framework when data changes.
    /// When the UI framework finds the interface IRdkViewModel, it also provides the interface INotifyPropertyChanged, which
    /// is expected to notify the derived implementation when data changes.
    /// </summary>
    public IRdkViewModel RdkViewModel
    {
      get
      {
        return m_impl.ViewModel;
      }
    }

    /// <summary>
    /// Use this if the WinFormsLegacy framework is supplying the view model
    /// </summary>
    public INotifyPropertyChanged WpfViewModel { get { return FrameworkElement.DataContext as INotifyPropertyChanged; } }

    /// <summary>
    /// Needed by WinFormsLegacy
    /// </summary>
    public IntPtr CppPointer { get { return m_impl.CppPointer; } }

    /// <summary>
    /// Derived classes should provide a unique command name that will appear when HideAllSections is run
    /// </summary>
    public virtual LocalizeStringPair CommandOptionName
    {
      get
      {
        // An empty pair means the section has no command option name unless a derived class
        // overrides this.
        return new LocalizeStringPair("", "");
      }
    }

    /// <summary>
    /// Determines plug-in in which the script for run events will be executed, or Guid.Empty if not plug-in specific
    /// </summary>
    public virtual Guid PlugInId
    {
      get
      {
        return Guid.Empty;
      }
    }

    /// <summary>
    /// Executes implementation-defined functionality
    /// </summary>
    public virtual int RunScript(IRdkViewModel vm)
    {
      // 0xFFFFFF is the value returned when a derived class does not override RunScript.
      return 0xFFFFFF;
    }

    /// <summary>
    /// Unique GUID for the view model the collapsible section works with
    /// </summary>
    public virtual Guid ViewModelId
    {
      get
      {
        return Guid.Empty;
      }
    }

    /// <summary>
    /// Broadcast to requests data changes occur
    /// </summary>
    public event EventHandler<Rhino.UI.Controls.DataSource.EventArgs> DataChanged
    {
      add
      {
        m_impl.DataChanged += value;
      }
      remove
      {
        m_impl.DataChanged -= value;
      }
    }

    /// <summary>
    /// Broadcast when ViewModel should take over the input focus
    /// </summary>
    public event EventHandler ViewModelActivated
    {
      add
      {
        m_impl.ViewModelActivated += value;
      }
      remove
      {
        m_impl.ViewModelActivated -= value;
      }
    }

    #region IWindow Members

    /// <summary>
    /// The repaint flags are ignored; only the location and size are applied.
    /// </summary>
    void IWindow.Move(Rectangle pos, bool bRepaint, bool bRepaintBorder)
    {
      this.Location = pos.Location;
      this.Size = pos.Size;
    }

    // Parent
    IntPtr IWindow.Parent
    {
      get
      {
        // The getter always returns zero, so reading Parent never gives back the handle passed to
        // the setter.
        return IntPtr.Zero;
      }
      set
      {
        UnsafeNativeMethods.Win32_SetParent(Handle, value);
      }
    }

    bool IWindow.Shown
    {
      get
      {
        return Visible;
      }
      set
      {
        Visible = value;
      }
    }

    bool IWindow.Enabled
    {
      get
      {
        return Enabled;
      }
      set
      {
        Enabled = value;
      }
    }

    bool IWindow.Created
    {
      get
      {
        // The section reports that it is created from construction onward, whether or not its
        // handle exists yet.
        return true;
      }
    }

    #endregion
    #region ICollapsibleSection

    int ICollapsibleSection.Height
    {
      get
      {
        return SectionHeight;
      }
    }

    bool ICollapsibleSection.Hidden
    {
      get
      {
        return Hidden;
      }
    }

    LocalizeStringPair IWindow.Caption
    {
      get
      {
        return Caption;
      }
    }

    LocalizeStringPair ICollapsibleSection.CommandOptionName
    {
      get
      {
        return CommandOptionName;
      }
    }

    Guid ICollapsibleSection.Id
    {
      get
      {
        // Id and SettingsTag come from the same type GUID, so two section classes with the same
        // GUID collide on both.
        return GetType().GUID;
      }
    }

    Guid ICollapsibleSection.PlugInId
    {
      get
      {
        return PlugInId;
      }
    }

    int ICollapsibleSection.RunScript(IRdkViewModel vm)
    {
      return RunScript(vm);
    }

    bool ICollapsibleSection.InitiallyExpanded
    {
      get
      {
        return InitiallyExpanded;
      }
    }

    bool ICollapsibleSection.Collapsible
    {
      get
      {
        return Collapsible;
      }
    }

    Color ICollapsibleSection.BackgroundColor
    {
      get
      {
        // Alpha is dropped in both directions, so the colour passed through this interface is
        // always opaque.
        var color = BackColor;
        return Color.FromArgb(color.R, color.G, color.B);
      }
      set
      {
        BackColor = Color.FromArgb(value.R, value.G, value.B);
      }
    }

    // There is no native window handle for a collapsible section. The hosting class will have a window handle and the 
    // two will communicate via delegates.
    IntPtr IWindow.Window
    {
      get
      {
        return IntPtr.Zero;
      }
    }

    Guid ICollapsibleSection.ViewModelId
    {
      get { return ViewModelId; }
    }

    #endregion
  }
}
