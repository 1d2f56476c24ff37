// Stand-in for an Eto.Forms platform package (Eto.Wpf, Eto.Gtk, Eto.Mac): a platform with no screen.
// Every handler interface of Eto and of the loaded assemblies gets a factory; widgets keep their state
// in a Handler proxy and draw nothing. The Application lives on a UI thread of its own, which runs what
// Invoke and AsyncInvoke hand it from other threads, as a platform's message loop does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;

namespace Eto.Headless
{
  public class Platform : Eto.Platform
  {
    static readonly object gate = new object();
    static Platform started;
    internal static readonly BlockingCollection<Action> UIQueue = new BlockingCollection<Action>();
    readonly HashSet<Type> registered = new HashSet<Type>();

    public override string ID => "Headless";

    public override bool IsDesktop => true;

    /// <summary>
    /// Answers file and folder dialogs, message boxes and modal dialogs, as there is no screen to pick on:
    /// given the dialog's title, the path chosen (null or empty cancels), the button or the key named. The
    /// host example answers from its command line.
    /// </summary>
    public static Func<string, string> DialogAnswer { get; set; }

    public Platform()
    {
      AppDomain.CurrentDomain.AssemblyLoad += (sender, e) => Register(e.LoadedAssembly);
      foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        Register(assembly);
    }

    /// <summary>
    /// Creates the Application on a headless platform the first time (on its UI thread), and returns the
    /// one already made after that (from any thread), so that tests and the host example may all call it.
    /// </summary>
    public static Application Start()
    {
      lock (gate)
      {
        if (started == null)
        {
          var platform = started = Eto.Platform.Instance as Platform ?? new Platform();
          using (var made = new ManualResetEventSlim())
          {
            new Thread(() =>
            {
              SynchronizationContext.SetSynchronizationContext(new UISynchronizationContext());
              new Application(platform);
              made.Set();
              foreach (var action in UIQueue.GetConsumingEnumerable())
              {
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine(e); } // an unhandled exception on the UI thread
              }
            }) { IsBackground = true, Name = "UI" }.Start();
            made.Wait();
          }
        }
        if (Eto.Platform.Instance != started)
          Eto.Platform.Initialize(started); // Eto keeps the platform (and so the Application) per thread
        return Application.Instance;
      }
    }

    void Register(Assembly assembly)
    {
      if (assembly.IsDynamic || (assembly != typeof(Widget).Assembly && assembly.GetReferencedAssemblies().All(n => n.Name != "Eto")))
        return;
      Type[] types;
      try { types = assembly.GetTypes(); }
      catch (ReflectionTypeLoadException e) { types = e.Types.Where(type => type != null).ToArray(); } // some references are not here
      lock (registered)
      {
        foreach (var type in types)
        {
          if (type.IsInterface && type.Name.EndsWith("Handler"))
            Register(type);
          var attribute = type.GetCustomAttribute<HandlerAttribute>(false);
          if (attribute != null)
            Register(attribute.Type);
        }
      }
    }

    void Register(Type handler)
    {
      if (!handler.IsInterface || handler.ContainsGenericParameters || !registered.Add(handler))
        return;
      // The factory must really be a Func<handler>: Eto casts it to that type (Matrix, GraphicsPath).
      var factory = typeof(Platform).GetMethod(nameof(Factory), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(handler);
      Add(handler, (Func<object>)factory.Invoke(null, null));
    }

    static Func<T> Factory<T>() where T : class
    {
      var type = typeof(T);
      if (type == typeof(Matrix.IHandler))
        return () => (T)(object)new MatrixHandler();
      if (type == typeof(Font.IHandler))
        return System.Reflection.DispatchProxy.Create<T, FontHandler>;
      if (type == typeof(Graphics.IHandler))
        return System.Reflection.DispatchProxy.Create<T, GraphicsHandler>;
      if (type == typeof(FormattedText.IHandler))
        return System.Reflection.DispatchProxy.Create<T, FormattedTextHandler>;
      if (type == typeof(Bitmap.IHandler))
        return System.Reflection.DispatchProxy.Create<T, BitmapHandler>;
      if (type == typeof(Screen.IScreensHandler))
        return System.Reflection.DispatchProxy.Create<T, ScreensHandler>;
      return System.Reflection.DispatchProxy.Create<T, Handler>;
    }
  }
}
