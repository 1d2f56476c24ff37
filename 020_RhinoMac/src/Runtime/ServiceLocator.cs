/*
 * Resolves platform services for the host by requested type. Each call walks a fixed list of
 * RhinoMac implementations and returns a new instance of the first whose class can be assigned to
 * the requested type, or null when none fits. The Zoo client implementation is found instead by
 * loading ZooClient.dll from the folder of this assembly.
 */
using System;
using System.IO;
using System.Reflection;
using RhinoMac.Localization;
using Rhino.Runtime;
using Rhino.UI;

namespace RhinoMac.Runtime
{
  public class ServiceLocator: IPlatformServiceLocator
  {
    public T GetService<T>() where T : class
    {
      var type = typeof(T);

      // The test is "requested type is assignable from the implementation", so interfaces and base
      // types match too and order decides ties; for example, asking for object returns a
      // LocalizationUtils.
      if (type.IsAssignableFrom(typeof(LocalizationUtils)))
        return new LocalizationUtils() as T;
      if (type.IsAssignableFrom(typeof(DialogServices)))
        return new DialogServices() as T;
      if (type.IsAssignableFrom(typeof(PanelsServices)))
        return new PanelsServices() as T;
      if (type.IsAssignableFrom(typeof(StackedDialogPageService)))
        return new StackedDialogPageService() as T;
      if (type.IsAssignableFrom(typeof(IZooClientUtilities)))
        return GetZooClientInterface() as T;
      if (type.IsAssignableFrom(typeof(ISettingsService)))
        return new SettingsService() as T;
      if (type.IsAssignableFrom(typeof(MacOperatingSystemInformation)))
        return new MacOperatingSystemInformation() as T;
      if (type.IsAssignableFrom(typeof(EtoStylePageService)))
        return new EtoStylePageService() as T;

      return null;
    }

    private static IZooClientUtilities GetZooClientInterface()
    {
      var locatorType = typeof(IZooClientUtilities);
      string classesDir = Path.GetDirectoryName(
        typeof(ServiceLocator).Assembly.Location
      );
      // The first non-abstract exported type implementing the interface is created through its
      // parameterless constructor; null if the assembly has none.
      var asm = HostUtils.LoadAssemblyFrom(Path.Combine(classesDir, "ZooClient.dll"));
      Type[] exportedTypes = asm.GetExportedTypes();
      foreach (Type type in exportedTypes)
      {
        if (!type.IsAbstract && locatorType.IsAssignableFrom(type))
          return Activator.CreateInstance(type) as IZooClientUtilities;
      }
      return null;
    }
  }
}
