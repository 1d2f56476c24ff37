/*
 * The plugin descriptor for the core library itself, with a fixed name, info text, icon and
 * licence. RegisterAllIoIdTypes is a one-shot routine. It reflects over the executing assembly and
 * registers with GrasshopperIO every type that is not a document object and passes storable
 * validation.
 */
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Grasshopper2.UI.Icon;
using System;
using System.ComponentModel;
using System.Linq;

namespace Grasshopper2.Framework
{
  [EditorBrowsable(EditorBrowsableState.Never)]
  public sealed class GrasshopperCorePlugin : Plugin
  {
    /// <summary>
    /// The icon is built once here and held by a get-only property.
    /// </summary>
    public GrasshopperCorePlugin() => Icon = AbstractIcon.FromResource("GrasshopperLibrary", typeof(Folders));

    internal static readonly Guid CoreId = new("00000000-390C-4DF5-8778-ECA7227DC7CB");

    public override string Name => "Grasshopper";
    public override string Info => "The Grasshopper 2.0 core library.";
    public override UI.Icon.IIcon Icon { get; }

    #region Licencing

    public sealed override string LicenceDescription => DefaultLicence;
    public sealed override string LicenceAgreement => "https://www.priviza.com/9/eula";

    #endregion

    private static int _ioidTypesRegistered = 0;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void RegisterAllIoIdTypes()
    {
      // Interlocked.Increment lets only the first call continue. Any later or concurrent call
      // returns at once, possibly before the first call has finished registering.
      if (System.Threading.Interlocked.Increment(ref _ioidTypesRegistered) > 1)
        return;

      System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
      Type[] types = Array.Empty<Type>();

      try
      {
        types = asm.GetTypes();
      }
      catch (System.Reflection.ReflectionTypeLoadException fail)
      {
        // On a partial load failure, the types that did load are kept with their null slots
        // removed, and each loader message is written to the Rhino command line.
        types = fail.Types.RemoveAll(t => t is null);

        Rhino.RhinoApp.WriteLine($@"⚠️ {fail.Types.Count(t => t is null)} Grasshopper loading errors due to an Assembly.GetTypes() invoke:");
        foreach (Exception error in fail.LoaderExceptions)
        {
          if (error != null)
            Rhino.RhinoApp.WriteLine("  → " + error.Message);
        }
      }
      catch (Exception fail)
      {
        // Any other failure leaves types empty, so nothing gets registered.
        Rhino.RhinoApp.WriteLine("⚠️ Grasshopper loading errors due to an Assembly.GetTypes() invoke:");
        Rhino.RhinoApp.WriteLine("  → " + fail.GetType().Name + ": " + fail.Message);
      }

      foreach (Type type in types)
      {
        string reason;
        // Document objects are skipped; other types are registered only if ValidateIStorable
        // accepts them, and its reason is ignored.
        if (!type.IsKindOf(typeof(IDocumentObject)))
        {
          if (GrasshopperIO.IO.ValidateIStorable(type, out reason))
            GrasshopperIO.IO.RegisterRestorableType(type);
        }
      }
    }
  }
}
