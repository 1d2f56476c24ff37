/*
 * Keeps a process-wide registry of document object proxies keyed by their IO id, together with
 * Grasshopper 1 upgrader instances and the pin type ids of pin parameters. Plugins fill it during
 * type harvesting by calling RegisterObject and RegisterUpgrade; RegisterObject builds one
 * instance of each type under a lock and wraps it in an ObjectProxy. The other members read that
 * registry: lookup by id or type, readable descriptions, a scored text search, and a chapter,
 * section and proxy hierarchy sorted for display. RemoveUninstalledObjects prunes proxies whose
 * owning plugin is no longer among the loaded plugins.
 */
using Grasshopper.Components;
using Grasshopper.Diagnostics;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Parallel;
using Grasshopper.Parameters;
using Grasshopper.Types.Functions;
using Grasshopper.UI;
using Grasshopper.UI.TabbedPanel;
using GrasshopperIO;
using Rhino;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

namespace Grasshopper.Framework
{
  static public class ObjectProxies
  {
    /// <summary>
    /// Taken by registration and by removal of uninstalled objects, so that the duplicate-id check
    /// and the insertions happen as one step.
    /// </summary>
    static private readonly Object _lock = new Object();
    static private readonly Dictionary<Guid, ObjectProxy> _proxies = new Dictionary<Guid, ObjectProxy>();
    /// <summary>
    /// Holds constructed upgrader instances rather than types, keyed by the Grasshopper 1 id read
    /// from each instance.
    /// </summary>
    static internal readonly Dictionary<Guid, object> _upgrade = new Dictionary<Guid, object>();
    /// <summary>
    /// Maps an object id to the PinTypeId of that object; entries exist only for registered objects
    /// that implement IPin.
    /// </summary>
    static private readonly Dictionary<Guid, Guid> _pins = new Dictionary<Guid, Guid>();

    static public int Count => _proxies.Count;

    static public bool IsKnownId(Guid id)
    {
      return _proxies.ContainsKey(id);
    }

    static public ObjectProxy FindById(Guid id)
    {
      return _proxies.TryGetValue(id, out ObjectProxy proxy) ? proxy : null;
    }

    /// <summary>
    /// Linear scan that matches the exact type only, not subclasses, and returns the first match in
    /// dictionary enumeration order, or null when none matches.
    /// </summary>
    static public ObjectProxy FindByType(Type type)
    {
      var proxies = _proxies.Values;
      foreach (var proxy in proxies)
      {
        if (proxy.Type == type)
          return proxy;
      }

      return null;
    }

    /// <summary>
    /// Builds an optional name part and an optional type part, with a space only when both are
    /// present. For example, a component named "Curve Length" with QuotedLowerCase and
    /// NormalLowerCase gives "'curve length' component". An unknown id returns the fallback, and an
    /// enum value not handled by a switch adds nothing.
    /// </summary>
    static public string Describe(Guid id, NameDescription name, TypeDescription type, string fallback = null)
    {
      var proxy = FindById(id);
      if (proxy is null)
        return fallback;

      var desc = new StringBuilder();

      switch (name)
      {
        case NameDescription.NormalLowerCase:
          desc.Append(proxy.Nomen.Name.ToLowerInvariant());
          break;
        case NameDescription.NormalWordCase:
          desc.Append(Prose.ToWordCase(proxy.Nomen.Name));
          break;
        case NameDescription.QuotedLowerCase:
          desc.Append("'" + proxy.Nomen.Name.ToLowerInvariant() + "'");
          break;
        case NameDescription.QuotedWordCase:
          desc.Append("'" + Prose.ToWordCase(proxy.Nomen.Name) + "'");
          break;
      }

      switch (type)
      {
        case TypeDescription.NormalLowerCase:
          if (desc.Length > 0) desc.Append(" ");
          desc.Append(DescribeType(proxy.Type).ToLowerInvariant());
          break;
        case TypeDescription.NormalUpperCase:
          if (desc.Length > 0) desc.Append(" ");
          desc.Append(Prose.ToWordCase(DescribeType(proxy.Type)));
          break;
      }

      return desc.ToString();
    }

    /// <summary>
    /// The namespace test comes first, so a type under a "Parameters.Special" namespace reads as
    /// "object" even when it implements IParameter.
    /// </summary>
    static private string DescribeType(Type type)
    {
      if (type.Namespace.Contains("Parameters.Special"))
        return "object";

      if (typeof(IParameter).IsAssignableFrom(type))
        return "parameter";

      if (typeof(Component).IsAssignableFrom(type))
        return "component";

      return "object";
    }

    /// <summary>
    /// Returns an array snapshot, so callers can enumerate while registrations or removals change
    /// the dictionary.
    /// </summary>
    static public IEnumerable<ObjectProxy> Proxies
    {
      get
      {
        var proxies = _proxies.Values;
        return proxies.ToArray(); // Making a copy.
      }
    }

    static public IEnumerable<Guid> Pins
    {
      get
      {
        var pins = _pins.Values;
        return pins.ToArray(); // Making a copy.
      }
    }

    /// <summary>
    /// Looks up and parses the layout resource again on every access; the second output of the
    /// parse is discarded.
    /// </summary>
    static public Rules DefaultRules
    {
      get
      {
        var uri = Folders.TryFindResourceUri(null, "DefaultComponentLayout.txt");
        var contents = Folders.GetResourceAsString(null, uri);
        return Rules.FromString(contents, out _);
      }
    }

    /// <summary>
    /// Returns false when the type has no IO id or when anything throws, including the
    /// conflicting-id exception thrown inside the try, which is caught, logged and turned into
    /// false.
    /// </summary>
    static public bool RegisterObject(Type objectType, Plugin plugin)
    {
      bool optimised = false;

      try
      {
        Guid objectId;
        if (!IO.TryGetIoId(objectType, out objectId, false))
          return false;

        lock (_lock)
        {
          if (_proxies.ContainsKey(objectId))
            throw new Exception($"Object '{objectType.Name}' cannot be loaded since it has a conflicting id: {objectId}");

          var elapsed = Stopwatch.StartNew();

          // Components are built with the static optimised-constructor flag set unless they carry
          // DoNotOptimiseConstructor; the flag is cleared right after construction and again in
          // the catch, so a throwing constructor cannot leave it set for later types.
          if (typeof(Component).IsAssignableFrom(objectType) &&
              !DoNotOptimiseConstructorAttribute.IsAttached(objectType))
          {
            optimised = true;
            Component._optimiseConstuctor = true;
          }

          var created = Activator.CreateInstance(objectType);
          Component._optimiseConstuctor = false;

          var time = elapsed.Elapsed;
          // Only constructions slower than 20 milliseconds are logged to the timer level.
          if (time.TotalMilliseconds > 20)
            Logger.Add(Level.Timer, $"Initial construction of '{objectType}' took {time.TotalMilliseconds:0} milliseconds.");

          // Only instances that are document objects become proxies; pins are additionally
          // recorded in the pin table under the same id.
          if (created is IDocumentObject documentObject)
          {
            var proxy = new ObjectProxy(documentObject, plugin);
            _proxies.Add(objectId, proxy);

            if (created is IPin pinParameter)
              _pins.Add(objectId, pinParameter.PinTypeId);
          }
        }

        return true;
      }
      catch (Exception e)
      {
        Component._optimiseConstuctor = false;
        Logger.Add(e, "ObjectProxies.RegisterObject()");

        // Activator.CreateInstance wraps an exception thrown by the constructor in a
        // TargetInvocationException, so the inner exception carries the constructor's own error.
        var innermost = e.InnerException ?? e;
        // The console explanation is printed only when the optimised construction path was active
        // for this type.
        if (optimised)
        {
          RhinoApp.WriteLine("------------------------------------------------------------------------------------------------------");
          RhinoApp.WriteLine($"The component of type '{objectType.Name}' from assembly '{plugin.Assembly.GetName().Name}' threw an exception during loading.");
          RhinoApp.WriteLine($"Exception type: {innermost.GetType().Name}");
          RhinoApp.WriteLine($"Exception info: {innermost.Message}");
          RhinoApp.WriteLine("It is possible that this is caused by the component not correctly handling optimised initialisation,");
          RhinoApp.WriteLine("which is used only during plug-in loading, and which omits the input and output parameters in order");
          RhinoApp.WriteLine("to speed up the loading process.");
          RhinoApp.WriteLine("If this is the case, you can amend your constructor code to take into account the fact that the 'Parameters'");
          RhinoApp.WriteLine("field will be null sometimes, or you can attach the 'DoNotOptimiseConstructor' attribute to your component,");
          RhinoApp.WriteLine("which will prevent optimised loading.");
          RhinoApp.WriteLine("");
        }

        return false;
      }
    }

    /// <summary>
    /// Requires an accessible parameterless constructor and one of the three upgrader interfaces,
    /// checked in order component, parameter, object. It stores the instance under its Grasshopper
    /// 1 id; a duplicate id is logged and rejected, and any exception yields false.
    /// </summary>
    static public bool RegisterUpgrade(Type upgradeType)
    {
      if (!upgradeType.HasEmptyAccessibleConstructor()) return false;

      try
      {
        if (typeof(IUpgradeGh1Component).IsAssignableFrom(upgradeType) ||
            typeof(IUpgradeGh1Parameter).IsAssignableFrom(upgradeType) ||
            typeof(IUpgradeGh1Object).IsAssignableFrom(upgradeType))
        {
          var upgrade = Activator.CreateInstance(upgradeType);

          var gh1Id = Guid.Empty;
          if (upgrade is IUpgradeGh1Component comp)
            gh1Id = comp.Grasshopper1Id;
          else if (upgrade is IUpgradeGh1Parameter param)
            gh1Id = param.Grasshopper1Id;
          else if (upgrade is IUpgradeGh1Object obj)
            gh1Id = obj.Grasshopper1Id;
          else
            return false;

          if (_upgrade.ContainsKey(gh1Id))
          {
            Logger.Add(Level.Error, $"An upgrader for this id '{gh1Id}' has already been registered.");
            return false;
          }

          _upgrade.Add(gh1Id, upgrade);
          return true;
        }

        return false;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Enumerates a snapshot of the entries so they can be removed from the dictionary inside the
    /// loop. Plugin ids already seen as installed or uninstalled are cached in the two sets, so
    /// each plugin is looked up in LoadedPlugins at most once. Returns the number of proxies
    /// removed.
    /// </summary>
    static internal int RemoveUninstalledObjects()
    {
      var installed = new HashSet<Guid>();
      var uninstalled = new HashSet<Guid>();
      int nCount = 0;

      lock (_lock)
      {
        var entries = _proxies.ToArray();
        foreach (var entry in entries)
        {
          var plugId = entry.Value.Plugin.Id;
          if (installed.Contains(plugId))
            continue;

          if (uninstalled.Contains(plugId))
          {
            _proxies.Remove(entry.Key);
            ++nCount;
            continue;
          }

          bool alive = false;
          var plugins = PluginServer.State.LoadedPlugins;
          foreach (Plugin plugin in plugins)
          {
            if (plugin.Id == plugId)
            {
              alive = true;
              installed.Add(plugId);
              break;
            }
          }

          if (!alive)
          {
            uninstalled.Add(plugId);
            _proxies.Remove(entry.Key);
            ++nCount;
          }
        }
      }

      return nCount;
    }

    /// <summary>
    /// Empty or whitespace queries give an empty result; a non-positive maxResults throws.
    /// </summary>
    static public SearchResult<ObjectProxy>[] Search(string query, int maxResults)
    {
      if (string.IsNullOrWhiteSpace(query))
        return new SearchResult<ObjectProxy>[0];
      if (maxResults <= 0)
        throw new ArgumentException("'maxResults' parameter must be strictly positive.");

      query = query.Trim();

      bool hidden = false;
      bool obsolete = false;
      // Prefixes are stripped only from queries longer than one character, so a lone "#" or "!" is
      // searched literally. The checks run in sequence: "#!box" enables hidden, then obsolete, and
      // searches "box", while "!#box" enables both but leaves "#box" as the term.
      if (query.Length > 1)
      {
        if (query.StartsWith("#"))
        {
          hidden = true;
          query = query.Substring(1);
        }

        if (query.StartsWith("!"))
        {
          hidden = true;
          obsolete = true;
          query = query.Substring(1);
        }
      }

      // Whitespace of any kind separates query terms, and empty pieces from repeated separators
      // are dropped.
      var parts = query.Split(new[]
      {
        ' ', '\t', '\n', '\r'
      }, StringSplitOptions.RemoveEmptyEntries);

      parts.Convert(k => Query.Create(k));

      var proxies = _proxies.Values.ToArray();
      if (!hidden)
        proxies = proxies.RemoveAll(p => p.Nomen.Rank == Rank.Hidden);
      if (!obsolete)
        proxies = proxies.RemoveAll(p => p.Obsolete);

      // If filtering removes every proxy, the search process is skipped.
      if (proxies.IsNullOrEmpty())
        return new SearchResult<ObjectProxy>[0];

      var process = new ProxySearchProcess(parts);
      var results = process.Perform(proxies);
      // Sorts the results by their valence in ascending order, and the reverse makes it descending
      // before truncation. For example, valences 0.2, 0.9 and 0.5 with maxResults 2 leave the
      // results scored 0.9 and 0.5.
      Array.Sort(results.Convert(r => r.Valence), results);
      Array.Reverse(results);

      if (results.Length > maxResults)
        Array.Resize(ref results, maxResults);

      return results;
    }

    /// <summary>
    /// Scores one proxy against the query terms from its name, cleaned info and rank; the base
    /// process applies this to each proxy passed to Perform.
    /// </summary>
    private sealed class ProxySearchProcess : ParallelProcess<SearchResult<ObjectProxy>, ObjectProxy>
    {
      readonly string[] _query;

      public ProxySearchProcess(string[] query)
      {
        _query = query;
      }

      protected override SearchResult<ObjectProxy> Process(ObjectProxy proxy, CancellationToken token)
      {
        return SearchResult<ObjectProxy>.Compute(_query, proxy, proxy.Nomen.Name, proxy.CleanedInfo, proxy.Nomen.Rank);
      }
    }

    /// <summary>
    /// Gathers distinct chapter names and yields them sorted with the default string comparer; each
    /// Chapter reads the live registry again when its sections are enumerated.
    /// </summary>
    static public IEnumerable<Chapter> Chapters
    {
      get
      {
        var chapterNameHash = new HashSet<string>();
        var proxies = _proxies.Values;
        foreach (ObjectProxy proxy in proxies)
          chapterNameHash.Add(proxy.Nomen.Chapter);
        string[] chapterNames = chapterNameHash.ToArray();

        Array.Sort(chapterNames);

        foreach (string chapterName in chapterNames)
          yield return new Chapter(chapterName);
      }
    }

    public class Chapter
    {
      internal Chapter(string title)
      {
        ChapterTitle = title;
      }

      public string ChapterTitle { get; }

      /// <summary>
      /// Keeps the first occurrence of each section name of this chapter, matched ordinally, then
      /// sorts the names. The work runs each time the sequence is enumerated.
      /// </summary>
      public IEnumerable<Section> Sections
      {
        get
        {
          var sectionNameHash = new HashSet<string>();
          var sectionNames = new List<string>();
          foreach (ObjectProxy proxy in ObjectProxies._proxies.Values)
          {
            if (!string.Equals(ChapterTitle, proxy.Nomen.Chapter, StringComparison.Ordinal))
              continue;

            bool added = sectionNameHash.Add(proxy.Nomen.Section);
            if (added) sectionNames.Add(proxy.Nomen.Section);
          }

          sectionNames.Sort();

          foreach (string sectionName in sectionNames)
            yield return new Section(ChapterTitle, sectionName);
        }
      }
    }

    public class Section
    {
      internal Section(string chapter, string section)
      {
        ChapterTitle = chapter;
        SectionName = section;
      }

      public string ChapterTitle { get; }
      public string SectionName { get; }

      /// <summary>
      /// Collects proxies whose chapter and section both match ordinally, then sorts them by
      /// SortKey by using a parallel key array with Array.Sort, so ties keep no defined order.
      /// </summary>
      public IEnumerable<ObjectProxy> Proxies
      {
        get
        {
          var group = new List<ObjectProxy>();
          var tags = new List<string>();
          foreach (ObjectProxy proxy in ObjectProxies._proxies.Values)
          {
            if (!string.Equals(ChapterTitle, proxy.Nomen.Chapter, StringComparison.Ordinal) || !string.Equals(SectionName, proxy.Nomen.Section, StringComparison.Ordinal))
              continue;

            group.Add(proxy);
            tags.Add(proxy.Nomen.SortKey);
          }

          var array = group.ToArray();
          Array.Sort(tags.ToArray(), array);

          foreach (ObjectProxy proxy in array)
            yield return proxy;
        }
      }
    }
  }
}
