using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Rhino.Render;
using Rhino.UI;
using Rhino.UI.Controls;

namespace RhinoWindows.Controls
{
  /// <summary>
  /// Basic ICollapsibleSection implementation, hosting a Windows Forms user control.
  /// </summary>
  public abstract class UserControlCollapsibleSection : System.Windows.Forms.UserControl, ICollapsibleSection, IWindow, IHasCppImplementation, IDisposable
  {
    /// <summary>
    /// The default constructor will create CollapsibleSectionImpl instance
    /// </summary>
    public UserControlCollapsibleSection()
    {
      // Outside design time every section gets its own implementation object; at design time none
      // is created, so nothing that forwards to it may run in the designer.
      if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
        m_impl = new CollapsibleSectionImpl(this);
    }

    /// <summary>
    /// Every forwarding member (ReplaceCallback, ViewModel, CppPointer and both events)
    /// dereferences this field. They only work between construction outside design time and
    /// disposal, since the field is null at design time and after Dispose.
    /// </summary>
    private Rhino.UI.Controls.CollapsibleSectionImpl m_impl;
    private bool disposed = false;
    /// <summary>
    /// Repeated calls do nothing after the first. The implementation is released only on explicit
    /// disposal, not from the finalizer path.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (!disposed)
      {
        // The flag is set before any release work, so a Dispose call made again while releasing
        // finds the flag set and returns at once.
        this.disposed = true;

        if (disposing)
        {
          if (null != m_impl)
          {
            // The field is cleared before the implementation is disposed, so any callback made
            // during that disposal sees no implementation and cannot reach a half-released one.
            var impl = m_impl;
            m_impl = null;
            impl.Dispose();
          }
        }
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// Replaces the callback, typically for changing the parent shell.
    /// </summary>
    public void ReplaceCallback(Rhino.UI.Controls.ICollapsibleSection callback)
    {
      m_impl.ReplaceClient(callback);
    }

    /// <summary>If <b>true</b>, this section can be collapsed by the user.</summary>
    public virtual bool Collapsible
    {
      get { return true; }
    }

    /// <summary>If <b>true</b>, this section will be an empty line placeholder. (It is not an option to have it show and disable interaction.)</summary>
    public virtual bool Hidden
    {
      get { return false; }
    }

    /// <summary>If <b>true</b>, this section will be expanded the first time shown.</summary>
    public virtual bool InitiallyExpanded
    {
      get { return true; }
    }

    /// <summary>
    /// This is derived from the concrete runtime type, so each section subclass gets its own tag.
    /// The same GUID is returned as ICollapsibleSection.Id.
    /// </summary>
    public virtual string SettingsTag
    {
      get { return GetType().GUID.ToString();  }
    }

    /// <summary>
    /// A view model to work with.
    /// It contains the sources that supply the end data and receives the data modified by the UI. 
    /// In most cases, e.g. if you want to change the appearance of basic sliders and buttons, 
    /// you would get what you need from it as it is and work with it, just as Rhino provides it.
    /// You can think of a view model as a data record relevant for processing: 
    /// It contains various lists of data (live data shared with the engine) 
    /// and UI settings (how the data are displayed and edited by the user). 
    /// DataSources are generic access points to the various data within the RdkViewModel. 
    /// </summary>
    public Rhino.UI.Controls.IRdkViewModel ViewModel
    {
      get { return m_impl.ViewModel; }
    }

    /// <summary>Raised when data source wants new view model.</summary>
    public event EventHandler<global::Rhino.UI.Controls.DataSource.EventArgs> DataChanged
    {
      add { m_impl.DataChanged += value; }
      remove { m_impl.DataChanged -= value; }
    }

    /// <summary>Raised when data source wants to notify about a change in the active view model.</summary>
    public event EventHandler ViewModelActivated
    {
      add { m_impl.ViewModelActivated += value; }
      remove { m_impl.ViewModelActivated -= value; }
    }

    /// <summary>
    /// Underlying implementation C++ pointer.
    /// </summary>
    public IntPtr CppPointer
    {
      get { return m_impl.CppPointer; }
    }

    /// <summary>
    /// Application-wide unique id for the option that expands this section when a matching command-line option is typed.
    /// </summary>
    public virtual Rhino.UI.LocalizeStringPair CommandOptionName
    {
      get { return new Rhino.UI.LocalizeStringPair("",""); }
    }

    /// <summary>Guid of the plug-in that owns or provides the section.</summary>
    virtual public System.Guid PlugInId
    {
      get { return Guid.Empty;  } 
    }

    /// <summary>Run after a view model has been activated.</summary>
    /// <param name="vm">Active view model.</param>
    public virtual int RunScript(Rhino.UI.Controls.IRdkViewModel vm)
    {
      return 16777215;
    }

    /// <summary>Guid of the view model that the section is designed for.</summary>
    public virtual System.Guid ViewModelId
    {
      get { return Guid.Empty; }
    }

    #region ICollapsibleSection

    /// <summary>
    /// The repaint flags are ignored. Setting Location and Size is enough because Windows Forms
    /// invalidates the control on its own.
    /// </summary>
    void IWindow.Move(System.Drawing.Rectangle pos, bool bRepaint, bool bRepaintBorder)
    {
      this.Location = pos.Location;
      this.Size = pos.Size;
    }

    IntPtr IWindow.Parent
    {
      get { return IntPtr.Zero;}
      // This reparents the native window directly instead of through the Windows Forms Parent
      // property, so the Controls collection of any managed parent is left unchanged. Reading
      // Handle creates the window handle if it does not exist yet.
      set { UnsafeNativeMethods.Win32_SetParent(Handle, value);}
    }

    bool IWindow.Shown
    {
      get { return Visible; }
      set { Visible = value; }
    }

    bool IWindow.Enabled
    {
      get { return Enabled; }
      set { Enabled = value; }
    }

    bool IWindow.Created
    {
      get { return true; }
    }

    int ICollapsibleSection.Height
    {
      get { return SectionHeight; }
    }

    bool ICollapsibleSection.Hidden
    {
      get { return Hidden; }
    }

    LocalizeStringPair IWindow.Caption
    {
      get { return Caption; }
    }

    LocalizeStringPair ICollapsibleSection.CommandOptionName
    {
      get { return CommandOptionName; }
    }

    Guid ICollapsibleSection.Id 
    {
      // This comes from the runtime type, not the instance, so two instances of one section class
      // share the same id.
      get { return this.GetType().GUID; }
    }

    Guid ICollapsibleSection.PlugInId
    {
      get { return this.PlugInId; }
    }

    int ICollapsibleSection.RunScript(Rhino.UI.Controls.IRdkViewModel vm)
    {
      return RunScript(vm);
    }

    bool ICollapsibleSection.InitiallyExpanded
    {
      get { return InitiallyExpanded; }
    }

    bool ICollapsibleSection.Collapsible
    {
      get { return Collapsible; }
    }

    /// <summary>
    /// Alpha is dropped in both directions and the colour is always reported and stored as opaque.
    /// For example, ARGB (128, 10, 20, 30) becomes (255, 10, 20, 30), which avoids the exception
    /// Windows Forms raises for a transparent BackColor on a control without transparent-colour
    /// support.
    /// </summary>
    System.Drawing.Color ICollapsibleSection.BackgroundColor
    {
      get
      {
        var c= base.BackColor;
        return System.Drawing.Color.FromArgb(c.R, c.G, c.B);
      }
      set
      {
        base.BackColor = System.Drawing.Color.FromArgb(value.R, value.G, value.B);
      }
    }

    IntPtr IWindow.Window
    {
      get { return IntPtr.Zero; }
    }

    Guid ICollapsibleSection.ViewModelId 
    { 
      get { return ViewModelId; } 
    }
    #endregion //ICollapsibleSection


    public abstract Rhino.UI.LocalizeStringPair Caption { get; }
    public abstract int SectionHeight { get; }
    #region Nested interop class

    /// <summary>Utilities for unmanaged code interop.</summary>
    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
    static class UnsafeNativeMethods
    {
      /// <summary>Call accessible to managed code for setting the parent window of the specified window.</summary>
      [DllImport("user32.dll", EntryPoint = "SetParent")]
      public static extern uint Win32_SetParent(IntPtr hwnd, IntPtr parent);
    }

    #endregion //Nested interop class
  }

  /// <summary>
  /// Basic version of a class providing implementation for a CollapsibleSection
  /// with a native Rhino UI.
  /// </summary>
  /// <remarks>
  /// Derive from it and override Caption and SectionHeight to match measurements to
  /// the sizing of your native window. This is an abstract class, so you cannot declare
  /// a variable of type <b>RenderContentUserControlCollapsibleSection</b>.
  /// 
  /// In case you need to respond to changes of the render content selection in the Property Panel 
  /// you can always access it through the <see cref="SelectedRenderContent"/> property.
  /// </remarks>
  [System.ComponentModel.TypeDescriptionProvider(typeof(ConcreteRenderContentUserControlCollapsibleSectionProvider))]
  public abstract class RenderContentUserControlCollapsibleSection : UserControlCollapsibleSection
  {
    /// <summary>
    /// Gets which render content is selected in the Content Panel tree.
    /// </summary>
    /// <value>Null if there is no active collection, otherwise a collection.</value>
    public RenderContentCollection SelectedRenderContent
    {
      // The result is null both when no data is returned and when the data is not a
      // RenderContentCollection.
      get { return  ViewModel.GetData(global::Rhino.UI.Controls.DataSource.ProviderIds.ContentSelection, false, false) as RenderContentCollection; }
    }
  }

  /// <summary>
  /// This maps the abstract section type to a concrete subclass for reflection and instance
  /// creation. Tools that build instances through TypeDescriptor, such as the Windows Forms
  /// designer, can then create a RenderContentUserControlCollapsibleSection. All other types go to
  /// the default provider.
  /// </summary>
  class ConcreteRenderContentUserControlCollapsibleSectionProvider : System.ComponentModel.TypeDescriptionProvider
  {
    public ConcreteRenderContentUserControlCollapsibleSectionProvider()
      : base(System.ComponentModel.TypeDescriptor.GetProvider(typeof(RenderContentUserControlCollapsibleSection))) { }

    public override Type GetReflectionType(Type objectType, object instance)
    {
      if (objectType == typeof(RenderContentUserControlCollapsibleSection))
        return typeof(ConcreteRenderContentUserControlCollapsibleSection);
      return base.GetReflectionType(objectType, instance);
    }

    public override object CreateInstance(IServiceProvider provider, Type objectType, Type[] argTypes, object[] args)
    {
      if (objectType == typeof(RenderContentUserControlCollapsibleSection))
        objectType = typeof(ConcreteRenderContentUserControlCollapsibleSection);
      return base.CreateInstance(provider, objectType, argTypes, args);
    }
  }

  /// <summary>
  /// This exists only to be created through the provider above. Its Caption and SectionHeight
  /// throw, so it cannot serve as a real section.
  /// </summary>
  class ConcreteRenderContentUserControlCollapsibleSection : RenderContentUserControlCollapsibleSection
  {
    public override Rhino.UI.LocalizeStringPair Caption { get { throw new NotImplementedException(); } }
    public override int SectionHeight { get { throw new NotImplementedException();  } }
  }

  /// <summary>
  /// This uses the same mapping scheme as the first section class, with a provider and concrete
  /// subclass of its own, because a provider registered on the base type would not redirect this
  /// derived abstract type.
  /// </summary>
  [global::System.ComponentModel.TypeDescriptionProviderAttribute(typeof(ConcreteRenderContentUserControlCollapsibleSectionProvider2))]
  public abstract class RenderContentUserControlCollapsibleSection2 : global::RhinoWindows.Controls.RenderContentUserControlCollapsibleSection, global::Rhino.UI.Controls.ICollapsibleSection2
  {
    public virtual void OnAttachedToHolder(Rhino.UI.Controls.ICollapsibleSectionHolder2 holder) { }
    public virtual bool EnableHeaderButton(int index, bool bEnable) { throw new NotImplementedException(); }
    public virtual Rhino.UI.Controls.IHeaderButtonHandler NewHeaderButtonHandler() { return null; }
    public virtual void OnAttachingToHolder(Rhino.UI.Controls.ICollapsibleSectionHolder2 holder) { throw new NotImplementedException(); }
    public virtual void OnDetachedFromHolder(Rhino.UI.Controls.ICollapsibleSectionHolder2 holder) { throw new NotImplementedException(); }
    public virtual void OnDetachingFromHolder(Rhino.UI.Controls.ICollapsibleSectionHolder2 holder) { throw new NotImplementedException(); }
    public virtual bool ShowHeaderButton(int index, bool bShow) { throw new NotImplementedException(); }
  }

  internal class ConcreteRenderContentUserControlCollapsibleSectionProvider2 : System.ComponentModel.TypeDescriptionProvider
  {
    public ConcreteRenderContentUserControlCollapsibleSectionProvider2() : base(System.ComponentModel.TypeDescriptor.GetProvider(typeof(RenderContentUserControlCollapsibleSection2))) { }

    public override Type GetReflectionType(Type objectType, object instance)
    {
      if (objectType == typeof(RenderContentUserControlCollapsibleSection2))
        return typeof(ConcreteRenderContentUserControlCollapsibleSection2);
      return base.GetReflectionType(objectType, instance);
    }

    public override object CreateInstance(IServiceProvider provider, Type objectType, Type[] argTypes, object[] args)
    {
      if (objectType == typeof(RenderContentUserControlCollapsibleSection2))
        objectType = typeof(ConcreteRenderContentUserControlCollapsibleSection2);
      return base.CreateInstance(provider, objectType, argTypes, args);
    }
  }

  class ConcreteRenderContentUserControlCollapsibleSection2 : RenderContentUserControlCollapsibleSection2
  {
    public override global::Rhino.UI.LocalizeStringPair Caption { get { throw new NotImplementedException(); } }
    public override int SectionHeight { get { throw new NotImplementedException();  } }
  }

  
  /// <summary>
  /// This host treats the view model it receives as owned. The view model lives in the element's
  /// DataContext and is disposed together with the host.
  /// </summary>
  public class WpfElementHost : WpfElementHostBase
  {
    public WpfElementHost(System.Windows.FrameworkElement control, INotifyPropertyChanged viewModel) 
      : base (control, viewModel, true){ }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The view model is disposed before base disposal, while the hosted element and its
        // DataContext can still be reached. A view model that does not implement IDisposable is
        // left alone.
        var vmd = this.ViewModel as IDisposable;
        vmd?.Dispose();
      }
      base.Dispose(disposing);
    }

    public override INotifyPropertyChanged ViewModel
    {
      get
      {
        // This reads whatever DataContext currently holds, including a value inherited from a
        // parent element. A DataContext that does not implement INotifyPropertyChanged reads as
        // null.
        return this.FrameworkElement.DataContext as INotifyPropertyChanged;
      }
      set
      {
        // Reference comparison skips the DataContext reassignment and Refresh when the same view
        // model is set again.
        if (this.ViewModel == value) return;
        this.FrameworkElement.DataContext = value;
        this.Refresh();
      }
    }
  }
}
