/*
 * Forms the base class that every plugin derives from: it checks its identity in the constructor
 * and, once HarvestTypes runs, collects the types of its assembly and any satellite assemblies.
 * The collected list is sorted with a comparer and then passed in a fixed sequence to the IO,
 * upgrader, arithmetic, conversion, assistant, function and object registries. Document objects go
 * last, each registered as restorable and then as an ObjectProxy, and types that fail either step
 * are dropped from the plugin's own list. The Owns queries and enumerations read the arrays filled
 * by that harvest, so they expect it to have run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Grasshopper;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Functions;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using Rhino;

namespace Grasshopper.Framework
{
  public abstract class Plugin
  {
    /// <summary>
    /// One static instance serves both as the sort and binary-search comparer and as the lock for
    /// the harvest guard of every plugin.
    /// </summary>
    private static readonly IComparer<Type> _typeComparer = new TypeComparer();
    #region Fields and Properties

    private System.Reflection.Assembly _assembly;

    public Guid Id { get; }
    public Nomen Nomen { get; }
    public Version Version { get; }
    public abstract string Author { get; }

    public virtual IIcon Icon => null;
    public virtual string Contact => string.Empty;
    /// <summary>
    /// The year is read from the clock on each access.
    /// </summary>
    public virtual string Copyright => "Copyright © " + DateTime.Now.Year + @" " + Author;
    public virtual string Website => string.Empty;
    public virtual string LicenceDescription => string.Empty;
    public virtual string LicenceAgreement => string.Empty;

    /// <summary>
    /// Resolved from the runtime type on first use, so a subclass defined in another assembly
    /// reports that assembly.
    /// </summary>
    public System.Reflection.Assembly Assembly => _assembly ?? (_assembly = GetType().Assembly);

    public string Location => Assembly.Location;

    private Type[] _types;
    private Type[] _objects;
    private Type[] _upgraders;

    #endregion

    #region Constructors

    /// <summary>
    /// Rejects an empty id, a missing nomen, a blank name or info, and a missing version or one
    /// with a negative major or minor part.
    /// </summary>
    protected Plugin(Guid id, Nomen nomen, Version version)
    {
      if (id.Equals(Guid.Empty))
        throw new ArgumentException(@"The id may not be empty.");
      if (nomen == null)
        throw new ArgumentNullException(nameof(nomen));
      if (string.IsNullOrWhiteSpace(nomen.Name))
        throw new ArgumentException(@"The name may not be blank.");
      if (string.IsNullOrWhiteSpace(nomen.Info))
        throw new ArgumentException(@"The info may not be blank.");
      if (version == null)
        throw new ArgumentNullException(nameof(version));
      if (version.Major < 0)
        throw new ArgumentException(@"The version major values may not be negative");
      if (version.Minor < 0)
        throw new ArgumentException(@"The version minor values may not be negative");

      Id = id;
      Nomen = nomen;
      Version = version;
    }

    #endregion

    /// <summary>
    /// Enumerates the document object types owned by this Plug-in.
    /// </summary>
    public IEnumerable<Type> PluginDocumentObjectTypes
    {
      get
      {
        for (int i = 0; i < _objects.Length; i++)
          yield return _objects[i];
      }
    }

    /// <summary>
    /// Ascertains whether this Plug-in owns a specific object.
    /// </summary>
    public bool OwnsObject(Type type)
    {
      // A plugin with no recorded objects owns none; otherwise this is a linear exact-type match.
      if (_objects.IsNullOrEmpty())
        return false;

      for (int i = 0; i < _objects.Length; i++)
      {
        if (_objects[i] == type)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Ascertains whether this Plug-in owns a specific type.
    /// </summary>
    public bool OwnsDataType(Type type)
    {
      // Binary search is valid only because HarvestTypes sorted the array with this same comparer,
      // so this must run after harvesting.
      int index = Array.BinarySearch(_types, type, _typeComparer);
      return index >= 0;
    }

    /// <summary>
    /// Ascertains whether this Plug-in owns a specific type assitatant.
    /// </summary>
    public bool OwnsAssistant(Type type)
    {
      int index = Array.BinarySearch(_types, type, _typeComparer);
      return index >= 0;
    }

    /// <summary>
    /// Returns satellite assemblies; these are assemblies that are not referenced up-front, yet whose exported types need to be harvested.
    /// </summary>
    protected virtual System.Reflection.Assembly[] SatelliteAssemblies => new System.Reflection.Assembly[0];

    /// <summary>
    /// Enumerates types exported by this Plug-In.
    /// </summary>
    public IEnumerable<Type> ExportedTypes
    {
      get
      {
        for (int i = 0; i < _types.Length; i++)
          yield return _types[i];
      }
    }

    /// <summary>
    /// The first call swaps the null array for an empty one under the lock, so any later call
    /// returns at once and the harvest runs once per plugin instance.
    /// </summary>
    internal void HarvestTypes()
    {
      lock (_typeComparer)
      {
        if (_types is null)
          _types = Array.Empty<Type>();
        else
          return; // Already harvested
      }

      var list = new List<Type>(100);

      // For the assembly that defines Maths, every defined type is taken, including non-public
      // ones; for other assemblies only exported types are taken.
      if (Assembly.FullName.Equals(System.Reflection.Assembly.GetAssembly(typeof(Maths)).FullName))
      {
        list.AddRange(Assembly.DefinedTypes);
      }
      else
      {
        list.AddRange(Assembly.ExportedTypes);
      }

      var assemblies = SatelliteAssemblies;
      if (assemblies != null)
      {
        foreach (var satelliteAssembly in assemblies)
          list.AddRange(satelliteAssembly.GetExportedTypes());
      }

      _types = list.ToArray();
      // Sorting here sets the order that OwnsDataType and OwnsAssistant rely on for their binary
      // searches.
      Array.Sort(_types, _typeComparer);

      HarvestIoTypes(_types);
      HarvestUpgraders(_types);
      HarvestArithmetic(_types);
      HarvestConversions(_types);
      HarvestAssistants(_types);
      HarvestFunctions(_types);
      HarvestObjects(_types);
    }

    /// <summary>
    /// Walks backwards so that removing index i does not shift the entries still to be visited.
    /// </summary>
    private void HarvestObjects(Type[] types)
    {
      _objects = Harvest<IDocumentObject>(types, requireEmptyConstructor: true);

      for (int i = _objects.Length - 1; i >= 0; i--)
      {
        Type type = _objects[i];

        // A failed restorable registration is reported as a missing unique id and the type is
        // skipped without a proxy.
        if (!IO.RegisterRestorableType(type))
        {
          RhinoApp.WriteLine($"Object of type '{type}' cannot be loaded as it does not have a unique ID.");
          _objects = _objects.RemoveAt(i);
          continue;
        }

        if (!ObjectProxies.RegisterObject(type, this))
          _objects = _objects.RemoveAt(i);
      }
    }

    /// <summary>
    /// Runs one pass per upgrader interface and keeps only the types that RegisterUpgrade accepted.
    /// </summary>
    private void HarvestUpgraders(Type[] types)
    {
      var list = new List<Type>();

      var gh1Objects = Harvest<IUpgradeGh1Object>(types, requireEmptyConstructor: true);
      foreach (var t in gh1Objects)
      {
        if (ObjectProxies.RegisterUpgrade(t))
          list.Add(t);
      }

      var gh1Components = Harvest<IUpgradeGh1Component>(types, requireEmptyConstructor: true);
      foreach (var t in gh1Components)
      {
        if (ObjectProxies.RegisterUpgrade(t))
          list.Add(t);
      }

      var gh1Parameters = Harvest<IUpgradeGh1Parameter>(types, requireEmptyConstructor: true);
      foreach (var t in gh1Parameters)
      {
        if (ObjectProxies.RegisterUpgrade(t))
          list.Add(t);
      }

      _upgraders = list.ToArray();
    }

    private void HarvestFunctions(Type[] types)
    {
      foreach (var type in types)
      {
        if (type.IsKindOf(typeof(Function)))
          FunctionProxies.RegisterObject(type, this);
      }
    }

    /// <summary>
    /// Document objects are skipped here because HarvestObjects registers them itself and treats
    /// failure there differently.
    /// </summary>
    private void HarvestIoTypes(Type[] types)
    {
      for (int i = 0; i < types.Length; i++)
      {
        var type = types[i];
        if (type.IsKindOf(typeof(IDocumentObject))) continue;

        string message;
        if (IO.ValidateIStorable(type, 0, out message))
          IO.RegisterRestorableType(type);
      }
    }

    /// <summary>
    /// Each constructible assistant type is instantiated once and registered with the assistant
    /// server, for the general, curve and surface interfaces in turn.
    /// </summary>
    private void HarvestAssistants(Type[] types)
    {
      var typeAssistants = Harvest<ITypeAssistant>(types, requireEmptyConstructor: true);
      foreach (var a in typeAssistants)
      {
        if (Activator.CreateInstance(a) is ITypeAssistant assistant)
          TypeAssistantServer.Register(assistant);
      }

      var curveAssistants = Harvest<ICurveAssistant>(types, requireEmptyConstructor: true);
      foreach (var a in curveAssistants)
      {
        if (Activator.CreateInstance(a) is ICurveAssistant assistant)
          TypeAssistantServer.Register(assistant);
      }

      var surfaceAssistants = Harvest<ISurfaceAssistant>(types, requireEmptyConstructor: true);
      foreach (var a in surfaceAssistants)
      {
        if (Activator.CreateInstance(a) is ISurfaceAssistant assistant)
          TypeAssistantServer.Register(assistant);
      }
    }

    /// <summary>
    /// The repository type itself, not an instance, is handed to Arithmetic.
    /// </summary>
    private void HarvestArithmetic(Type[] types)
    {
      var repo = typeof(ArithmeticRepository);

      for (int i = 0; i < types.Length; i++)
      {
        var type = types[i];
        if (type.IsKindOf(repo))
          Arithmetic.AddRepository(type);
      }
    }

    /// <summary>
    /// Only constructible repository types with an empty constructor are instantiated, and each
    /// instance registers its own delegates.
    /// </summary>
    private void HarvestConversions(Type[] types)
    {
      var repo = typeof(ConversionRepository);

      for (int i = 0; i < types.Length; i++)
      {
        var type = types[i];
        if (!type.IsConstructible() || !type.IsKindOf(repo) || !type.HasEmptyConstructor())
          continue;

        if (Activator.CreateInstance(type) is ConversionRepository repository)
          repository.RegisterAllDelegates();
      }
    }

    /// <summary>
    /// Fills a buffer as long as the input and then shrinks it to the match count; for example, 100
    /// types with 3 matches give a 3-element array in input order.
    /// </summary>
    private static Type[] Harvest<T>(Type[] types, bool requireEmptyConstructor)
    {
      var harvest = new Type[types.Length];
      int harvestCount = 0;

      for (int i = 0; i < types.Length; i++)
      {
        var type = types[i];
        if (!type.IsKindOf(typeof(T))) continue;
        if (!type.IsConstructible()) continue;

        if (requireEmptyConstructor && !type.HasEmptyConstructor()) continue;
        harvest[harvestCount++] = types[i];
      }

      Array.Resize(ref harvest, harvestCount);
      return harvest;
    }

    /// <summary>
    /// Orders by assembly full name first and then, within the same assembly, by type full name;
    /// the same reference compares equal at once.
    /// </summary>
    private sealed class TypeComparer : IComparer<Type>
    {
      public int Compare(Type x, Type y)
      {
        if (ReferenceEquals(x, y)) return 0;
        if (ReferenceEquals(x.Assembly, y.Assembly)) return x.FullName.CompareTo(y.FullName);
        return x.Assembly.FullName.CompareTo(y.Assembly.FullName);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public class StandardRmaPlugin : Plugin
  {
    public StandardRmaPlugin(Guid id, Nomen nomen, IIcon icon)
      : base(id, nomen, new Version(2, 0, 0, 0))
    {
      Icon = icon;
    }

    public sealed override IIcon Icon { get; }

    public sealed override string Author => @"Robert TelteRa & Associates";
    public sealed override string Copyright => @"Copyright © 2010-" + DateTime.UtcNow.Year + @" Robert TelteRa & Associates";
    public sealed override string Website => @"http://www.teltera.com/";
    public sealed override string Contact => @"http://discourse.teltera.com/";

    public sealed override string LicenceDescription
    {
      get
      {
        // Joins licence kind, validation state, user and organisation from RhinoApp into a single
        // sentence.
        string product = RhinoApp.LicenseExpires ? "Expiring" : "Perpetual";
        string isValid = RhinoApp.IsLicenseValidated ? "validated" : "non-validated";
        string user = RhinoApp.LicenseUserName;
        string company = RhinoApp.LicenseUserOrganization;
        return product + ", " + isValid + " licence assigned to " + user + " on behalf of " + company + ".";
      }
    }

    public sealed override string LicenceAgreement => @"https://www.priviza.com/8/eula";
  }
}
