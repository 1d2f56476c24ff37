/*
 * Builds, caches and serves the process-wide documentation database, and supplies the callbacks
 * that produce generated content, hot spots, captions, preset listings, CSS and preview images.
 * The Database getter creates the database lazily under a lock, registers the documentation
 * folders and plug-in folders, and stores it in a shared field. Several handlers set that field
 * back to null so the next access rebuilds it: a change to the automatic-content setting or the
 * authoring folder, and the closing of the last viewer window. Image names are resolved in a fixed
 * order: prefixed special previews, then reflected Painter methods, then ImageRequest subscribers.
 * The authoring section lists .term, .spec and .topic files by process state in pickers, watches
 * those folders, opens editors, and swaps new content into the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Eto.Drawing;
using Eto.Forms;

using Rhino;

using DocumentationPlatform;
using DocumentationPlatform.Display;

using GrasshopperIO;

using Grasshopper2.Components;
using Grasshopper2.Diagnostics;
using Grasshopper2.DocumentationEditor;
using Grasshopper2.Eto;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Conversion;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.ContentBrowser;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Doc;

using Rhino.UI;

namespace Grasshopper2.Documentation
{
  /// <summary>
  /// Defines a global documentation content factory.
  /// A number of I/O operations are defined herein.
  /// </summary>
  public static class Docs
  {
    /// <summary>
    /// Shared by the lazy creation of _database in the Database getter and of _painters in
    /// PaintImage.
    /// </summary>
    static readonly object _lock = new object();
    /// <summary>
    /// Null means no database exists yet or it has expired; the Database getter then builds a new
    /// one. Event handlers and the viewer close logic set it to null outside the lock.
    /// </summary>
    static Database _database;

    /// <summary>
    /// Subscriptions are made once, when the class is first used, and are never removed.
    /// </summary>
    static Docs()
    {
      // A skin change keeps the database but discards cached renderings of .ghz file previews,
      // object previews and icons, so they are painted again with the new skin.
      SkinServer.CurrentChanged += (_, __) =>
      {
        _database?.WipeImageCaches("file=", ".ghz");
        _database?.WipeImageCaches("obj=");
        _database?.WipeImageCaches("icon=");
      };

      // Dropping the database means the next access rebuilds it, and AutoSpecHandler is asked
      // again with the new setting value.
      Grasshopper2.Settings.AutomaticDocumentationContent.Changed += (_, __) => _database = null;

      // Besides dropping the database, this is the only place DatabaseExpired is raised, so
      // listeners can reload against the new authoring folder.
      Folders.DocumentationAuthoringFolderChanged += (_, __) =>
      {
        _database = null;
        DatabaseExpired?.Invoke(null!, EventArgs.Empty);
      };
    }

    /// <summary>
    /// Raised with a null sender when the authoring folder changes.
    /// </summary>
    internal static event EventHandler DatabaseExpired;

    /// <summary>
    /// Does nothing when no database has been built, and does not cause one to be built.
    /// </summary>
    internal static void WipeImageCaches(params string[] nameFragments)
    {
      _database?.WipeImageCaches(nameFragments);
    }

    /// <summary>
    /// Gets access to the current documentation database.
    /// </summary>
    public static Database Database
    {
      // Every call builds nothing when a database is cached; otherwise the first caller builds and
      // stores it while holding the lock, so concurrent callers wait and then get the same
      // instance.
      get
      {
        // Full path plus SanitizeFolder gives one spelling per folder, so the same folder reached
        // through different relative forms or separators collapses to one key.
        static string Key(string directory) => Folders.SanitizeFolder(Path.GetFullPath(directory));
        lock (_lock)
        {
          // Returning this local, not the field, guarantees the caller gets the instance built or
          // found here even if a handler nulls the field meanwhile.
          var database = _database;
          if (database is null)
          {
            database = new Database();
            ConfigureDatabase(database);

            // Case-insensitive set of folder keys. It both removes duplicates and holds folders
            // that must be skipped, since anything already present is rejected by Register.
            var filter = new HashSet<string>(System.StringComparer.InvariantCultureIgnoreCase);
            // Returns true only when the folder was added. Blank, missing, already-seen, excluded
            // and unreadable folders return false; the callers below ignore the result.
            bool Register(string directory)
            {
              if (string.IsNullOrWhiteSpace(directory)) return false;
              if (!Directory.Exists(directory)) return false;
              // Also rejects the staged folders seeded into the filter below, because HashSet.Add
              // returns false for keys already present.
              if (!filter.Add(Key(directory))) return false; // duplicate

              // Probe readability (e.g. extended-length path of an unmounted network 
              // share): a non-empty enumeration throws if the directory cannot be read.
              try
              {
                // Asking for the first entry forces an actual read of the directory, so an
                // existing but inaccessible folder fails here and not later inside the database.
                using var enumerator = Directory.EnumerateFileSystemEntries(directory).GetEnumerator();
                enumerator.MoveNext();
              }
              catch (Exception ex)
              {
                // The same warning goes to the Grasshopper log and the Rhino command line, and the
                // folder is skipped without stopping the other registrations.
                var message = $"The documentation folder '{directory}' exists but cannot be read, its content will not " +
                              $"be available. ({ex.Message})";
                Logger.Add(Level.Warning, message);            // “View > Log”
                RhinoApp.WriteLine(message);                //  Rhino command line
                return false;
              }

              // Reached only after the name, existence, duplicate and read checks all pass.
              database.AddDirectory(directory);
              return true;
            }

            // Exclude the staged documentation folder and its English subdirectory from registration.
            var stagedFolder = Folders.StagedDocumentationFolder;
            // The "English" name is formed by plain concatenation, so it names a subfolder only
            // when the staged path ends with a separator.
            if (stagedFolder is not null)
            {
              filter.Add(Key(stagedFolder));
              filter.Add(Key(stagedFolder + "English"));
            }

            // Registration order is main folder, authoring folder, custom folders, then plug-ins;
            // when two sources resolve to the same key, only the first one is registered.
            Register(Folders.DocumentationFolder);
            Register(Folders.DocumentationAuthoringFolder);
            foreach (var folder in Folders.DocumentationCustomFolders) Register(folder);

            // Plug-in documentation last. An (optional) 'English' subdirectory
            // is preferred over the plug-in folder itself.
            foreach (var plugin in PluginServer.State.LoadedPlugins)
            {
              // The plug-in folder is sanitized before "English" is appended; a blank result skips
              // the plug-in entirely.
              var base_ = Folders.SanitizeFolder(plugin.DocumentationFolder);
              if (string.IsNullOrWhiteSpace(base_)) continue;
              var english = base_ + "English";
              // When the English subfolder exists, only it is offered to Register and the plug-in
              // folder itself is not; Register may still reject it.
              if (Directory.Exists(english)) Register(english);
              else Register(base_);
            }

            // The field is set only after all folders are registered, so other threads never see a
            // half-filled database through it.
            _database = database;
          }
          return database;
        }
      }
    }

    /// <summary>
    /// Configures the common settings of a documentation database: supported
    /// extensions, painters, CSS, image folders and the event handlers driving
    /// hot-spots, captions, presets and automatic content.
    /// </summary>
    static void ConfigureDatabase(Database database)
    {
      // Only .ghz and .txt files are added beyond whatever the database handles by default.
      database.AddExtension(".ghz");
      database.AddExtension(".txt");
      // All image names the database needs are resolved through PaintImage, in the order special
      // prefix, Painter attribute, ImageRequest event.
      database.AddPainter(PaintImage);
      database.CssStyling = StandardCss();
      // Rendered images are written to the documentation cache folder, so they outlive the
      // database instance.
      database.ImageFolder = Folders.DocumentationCacheFolder;
      database.ImageRoot = DocumentationServer.Instance.ImageRoot;

      // Each new database discards cached .ghz file previews and object previews, while icons and
      // other cached images are kept and reused.
      database.WipeImageCaches("file=", ".ghz");
      database.WipeImageCaches("obj=");

      // These subscriptions point at static handlers, so every configured database, including
      // export databases, shares the same behaviour.
      database.ContentModified       += ContentModifiedHandler;
      database.ContentRemoved        += ContentRemovedHandler;
      database.SpecFieldsRequired    += SpecLoadedHandler;
      database.AutoGeneratedSpecsRequired  += AutoSpecHandler;
      database.AutoGeneratedTopicsRequired += AutoTopicHandler;
      database.HotSpotsRequired          += HotSpotResolver;
      database.ParameterHotSpotsRequired += ParameterHotSpotResolver;
      database.ExampleCaptionRequired    += ExampleCaptionResolver;
      database.PresetListRequired        += PresetListResolver;
      database.PresetTableRequired       += PresetTableResolver;
    }

    /// <summary>
    /// Creates a database configured the same way as <see cref="Database"/>
    /// but without any registered directories.
    /// </summary>
    internal static Database CreateExportDatabase()
    {
      // The returned database is not stored in _database and has no folders, so the caller adds
      // its own content and owns its lifetime.
      var database = new Database();
      ConfigureDatabase(database);
      return database;
    }

    /// <summary>
    /// Replaces all image and foreign content with up-to-date versions.
    /// </summary>
    public static void UpdateDatabase()
    {
      // Does nothing when no database is cached; it does not trigger a build.
      _database?.UpdateFiles();
    }

    /// <summary>
    /// Uses a spec file to determine hot-spots for a central GHZ file preview.
    /// </summary>
    static void HotSpotResolver(object sender, DocumentationPlatform.HotSpotsEventArgs e)
    {
      // Painter supplies parallel arrays: boxes[i], ids[i] and infos[i] describe the same hot
      // spot.
      if (!Painter.HotSpotFilePreview(e.FilePath, out var boxes, out var ids, out var infos)) return;
      if (boxes.IsNullOrEmpty()) return;

      for (int i = 0; i < boxes.Length; i++)
      {
        var rectangle = new System.Drawing.RectangleF(boxes[i].X, boxes[i].Y, boxes[i].Width, boxes[i].Height);
        var spec = "spec://" + ids[i].ToString().Replace("-", string.Empty);
        // Only the file name, not the full path, is encrypted into the query, for example
        // "file=Example.ghz", so the link refers back to the same preview file.
        spec = spec + "?" + Database.EncryptUri("file=" + Path.GetFileName(e.FilePath));
        e.AddHotSpot(new ImageHotSpot(rectangle, ids[i], infos[i], spec));
      }
    }

    /// <summary>
    /// Uses a spec file to determine parameter hot-spots for preview images.
    /// </summary>
    static void ParameterHotSpotResolver(object sender, ParameterHotSpotsEventArgs e)
    {
      // A null result means the spec has no parameter hot spots, and the event args are left
      // untouched.
      var hotSpots = Painter.ObjectPreviewHotSpots(e.SpecId);

      if (hotSpots is null)
        return;

      foreach (var hotSpot in hotSpots)
        e.AddHotSpot(hotSpot);
    }

    /// <summary>
    /// Tries to find representative example image captions via scribbles.
    /// </summary>
    static void ExampleCaptionResolver(object sender, ExampleCaptionEventArgs e)
    {
      // Only the first scribble text becomes the caption; when the file has no scribbles the
      // caption is not set.
      var file = Database.FindFile(e.FilePath);
      var texts = DocumentIO.FindScribbleTexts(file);

      if (!texts.IsNullOrEmpty())
      {
        string caption = texts[0];
        caption = caption.Replace('\n', ' ');
        caption = caption.Replace('\r', ' ');
        // Line breaks become spaces first, then double spaces are collapsed until none remain,
        // e.g. "Step one\r\nStep two" becomes "Step one  Step two" and then "Step one Step two".
        caption = caption.ReplaceRepeatedly("  ", " ");
        e.Caption = caption;
      }
    }

    /// <summary>
    /// Resolves a preset list as a Common Mark list.
    /// </summary>
    static void PresetListResolver(object sender, PresetsEventArgs e)
    {
      // An empty string is assigned when no presets are found, because the formatter returns
      // string.Empty for null or empty presets.
      e.Content = PresetsToCommonMarkList(HarvestPresets(e));
    }

    /// <summary>
    /// Resolves a preset table as a Common Mark table.
    /// </summary>
    static void PresetTableResolver(object sender, PresetsEventArgs e)
    {
      // Same lookup as the list resolver, rendered as a table with value, name and info columns.
      e.Content = PresetsToCommonMarkTable(HarvestPresets(e));
    }

    static IPresets? HarvestPresets(PresetsEventArgs e)
    {
      // A non-blank type name takes priority; the component id and parameter indices are used only
      // when no type name is given.
      if (!string.IsNullOrWhiteSpace(e.TypeName))
        return HarvestPresets(e.TypeName!);

      return HarvestPresets(e.ComponentId, e.InputIndex, e.OutputIndex);
    }

    static IPresets? HarvestPresets(string typeName)
    {
      try
      {
        // Lookup does not throw when the type is missing and ignores case; any other failure in
        // this block is swallowed and yields null.
        var type = Type.GetType(typeName, false, true);

        if (type is null)
          return null;

        // Only enum types produce presets; any other resolved type gives null.
        if (!type.IsEnum)
          return null;

        // Presets are stored as int, and null is returned when the enum contributed no entries.
        var presets = new Presets<int>();
        presets.AddEnumByType(type);

        if (presets.Count > 0)
          return presets;
      }
      catch
      {
      }

      return null;
    }

    /// <summary>
    /// Returns null when the id does not emit a Component or neither index is in range.
    /// </summary>
    static IPresets? HarvestPresets(Guid id, int input, int output)
    {
      var obj = ObjectProxies.TryEmit<Component>(id);

      if (obj is not null)
      {
        // The input index is checked first, so when both indices are valid the input parameter's
        // presets are returned; a negative index counts as absent.
        if (input >= 0 && input < obj.Parameters.InputCount)
          return obj.Parameters.Input(input).PresetsWeak;

        if (output >= 0 && output < obj.Parameters.OutputCount)
          return obj.Parameters.Output(output).PresetsWeak;
      }

      return null;
    }

    #region CONTENT

    /// <summary>
    /// A resource has been modified.
    /// </summary>
    static void ContentModifiedHandler(object sender, ContentEventArgs e)
    {
      // The content is looked up again by id so subscribers receive the current object together
      // with the id; the event is raised with a null sender.
      var content = Database.FindContent(e.Id);
      ContentModified?.Invoke(null!, new ContentModifiedEventArgs(e.Id, content));
    }

    /// <summary>
    /// Raised when a resource has been modified.
    /// </summary>
    public static event EventHandler<ContentModifiedEventArgs> ContentModified;

    /// <summary>
    /// A resource has been removed.
    /// </summary>
    static void ContentRemovedHandler(object sender, ContentEventArgs e)
    {
      // The platform's event args are forwarded unchanged, with a null sender.
      ContentRemoved?.Invoke(null!, e);
    }

    /// <summary>
    /// Raised when a resource has been removed.
    /// </summary>
    public static event EventHandler<ContentEventArgs> ContentRemoved;
    #endregion

    #region FIELDS

    static void SpecLoadedHandler(object sender, SpecFieldsEventArgs e)
    {
      // Fields are filled from the registered object proxy, so specs show the live icon, name,
      // description, chapter and section; for unknown ids the args are left untouched.
      if (ObjectProxies.FindById(e.SpecId) is ObjectProxy proxy)
      {
        e.AssignFields
        (
          icon: proxy.Icon,
          name: proxy.Nomen.Name,
          info: proxy.Nomen.Info,
          category: proxy.Nomen.Chapter,
          subcategory: proxy.Nomen.Section
        );
      }
    }
    #endregion

    #region AUTOGEN

    #region SPEC

    static void AutoSpecHandler(object sender, AutoGeneratedSpecsEventArgs e)
    {
      // No specs are added when automatic content is turned off.
      if (Grasshopper2.Settings.AutomaticDocumentationContent.Value)
      {
        foreach (var proxy in ObjectProxies.Proxies)
        {
          // Hidden objects and objects that already have a spec in the database are skipped, so
          // generated specs only fill gaps.
          if (proxy.Nomen.Rank != Rank.Hidden && !e.IsKnown(proxy.Id))
            e.AddSpec(CreateAutomaticSpec(proxy.Id));
        }
      }
    }

    /// <summary>
    /// Generated specs keyed by object id; entries are added by CreateAutomaticSpec and are not
    /// removed anywhere in this class.
    /// </summary>
    static readonly Dictionary<Guid, Spec> _autoSpecs = new Dictionary<Guid, Spec>();

    internal static Spec CreateAutomaticSpec(Guid id)
    {
      // A cached spec is returned as is, including an "Unknown" placeholder cached when the proxy
      // was missing on the first call.
      if (_autoSpecs.TryGetValue(id, out Spec spec))
        return spec;

      var proxy = ObjectProxies.FindById(id);

      // These placeholder values are used only when no proxy exists for the id.
      string content = "This is an unknown object which isn't available in Grasshopper at the moment.";
      string name = "Unknown";
      string chapter = "Unknown";
      string section = "Unknown";

      if (proxy is not null)
      {
        name = proxy.Nomen.Name;
        chapter = proxy.Nomen.Chapter;
        section = proxy.Nomen.Section;

        var builder = new StringBuilder();

        builder.AppendLine("⚠️ _This content is auto-generated._");
        builder.AppendLine();

        builder.AppendLine(proxy.Nomen.Info);
        builder.AppendLine();

        // A throw-away instance is emitted only to read its parameters; objects that are not
        // components get the description alone.
        if (proxy.Emit(null) is Component component)
          builder.Append(ComponentContent(component));

        content = builder.ToString();
      }

      spec = new Spec(id, content, null, null, null, null, null, "[GH] 2.0 Documentation Platform")
      {
        Name = name,
        Category = chapter,
        SubCategory = section,
        Icon = proxy?.Icon,
      };

      // Adding an id that is already present throws, and the exception is swallowed, leaving the
      // existing entry; the freshly built spec is still returned.
      try { _autoSpecs.Add(id, spec); }
      catch { }

      return spec;
    }

    /// <summary>
    /// Returns an empty string for a component with no inputs and no outputs.
    /// </summary>
    internal static string ComponentContent(Component component)
    {
      var builder = new StringBuilder();

      // Each section is a numbered list, e.g. "1. *Curve* → Curve to divide", followed by that
      // parameter's presets as an indented sublist and a blank line after the section.
      if (component.Parameters.InputCount > 0)
      {
        builder.AppendLine("Input parameters:");

        int index = 1;
        foreach (var input in component.Parameters.Inputs)
        {
          // index++ numbers the inputs from 1 in the order Parameters.Inputs yields them.
          builder.AppendLine(string.Format("{0}. *{1}* → {2}", index++, input.DisplayName, input.Nomen.Info));
          builder.Append(PresetsToCommonMarkList(input.PresetsWeak, listPrefix: "    -"));
        }

        builder.AppendLine();
      }

      if (component.Parameters.OutputCount > 0)
      {
        builder.AppendLine("Output parameters:");

        int index = 1;
        foreach (var input in component.Parameters.Outputs)
        {
          builder.AppendLine(string.Format("{0}. *{1}* → {2}", index++, input.DisplayName, input.Nomen.Info));
          builder.Append(PresetsToCommonMarkList(input.PresetsWeak, listPrefix: "    -"));
        }

        builder.AppendLine();
      }

      return builder.ToString();
    }

    /// <summary>
    /// Returns an empty string for null or empty presets, so callers can append the result
    /// unconditionally.
    /// </summary>
    static string PresetsToCommonMarkList(IPresets? presets, string listPrefix = " -")
    {
      if (presets is null || presets.Count == 0)
        return string.Empty;

      int nameLength = 0;
      int valueLength = 0;

      // A first pass finds the longest value text so every value can be padded to the same width
      // in the second pass.
      foreach (var preset in presets.AllPresets)
      {
        nameLength = Math.Max(nameLength, preset.Name.Length);
        valueLength = Math.Max(valueLength, (preset.Value?.ToString() ?? "null").Length);
      }

      var builder = new StringBuilder();

      foreach (var preset in presets.AllPresets)
      {
        builder.Append(listPrefix + " ");
        // Values are padded on the left with U+2007 figure spaces, which match digit width, so
        // numbers right-align: with values 1 and 10 the width is 2 and "1" becomes a figure space
        // followed by "1". Null values print as "null".
        builder.Append("`" + (preset.Value?.ToString() ?? "null").PadLeft(valueLength, '\u2007') + "`");
        builder.Append(" → ");
        builder.AppendLine(preset.Name);
      }

      return builder.ToString();
    }

    static string CommonMarkEscape(string text)
    {
      // Only asterisks are escaped, e.g. "a*b" becomes "a\*b"; other markup characters pass
      // through unchanged.
      return text.Replace("*", "\\*");
    }

    static string PresetsToCommonMarkTable(IPresets? presets)
    {
      if (presets is null || presets.Count == 0)
        return string.Empty;

      var builder = new StringBuilder();

      // Header
      builder.AppendLine("| Value | Name | Info |");
      // The colon placement right-aligns the value column and left-aligns name and info.
      builder.AppendLine("|------:|:-----|:-----|");

      foreach (var preset in presets.AllPresets)
      {
        // Value cell (keep code formatting)
        string value = preset.Value is null ? "null" : preset.Value.ToString()!;
        // Pipes inside the value would otherwise end the table cell early.
        value = value.Replace("|", "\\|"); // escape pipes

        // Name cell
        string name = preset.Name;
        // Blank names get a placeholder; non-blank names have asterisks escaped before HTML
        // entities are injected.
        if (string.IsNullOrWhiteSpace(name))
          name = "<unnamed>";
        else
          name = CommonMarkEscape(name);

        name = Database.InjectHtmlEntities(name);

        // Info cell
        string info = preset.Info;
        // Blank info gets a fixed placeholder text so every row has three filled cells.
        if (string.IsNullOrWhiteSpace(info))
          info = "No further details available…";

        info = Database.InjectHtmlEntities(info);

        builder.AppendLine($"| `{value}` | {name} | {info} |");
      }

      return builder.ToString();
    }
    #endregion

    #region TOPIC

    /// <summary>
    /// Both kinds of topics are generated on every request, independent of the automatic content
    /// setting.
    /// </summary>
    static void AutoTopicHandler(object sender, AutoGeneratedTopicsEventArgs e)
    {
      CreatePinReferenceTopics(e);
      CreateConversionReferenceTopics(e);
    }

    static void CreatePinReferenceTopics(AutoGeneratedTopicsEventArgs e)
    {
      // Find all non-obsolete, visible IPinCushions.
      var cushions = new List<IPinCushion>();
      // Every visible, non-obsolete proxy whose type implements IPinCushion is emitted once, and
      // those instances are reused for all pins below.
      foreach (var proxy in ObjectProxies.Proxies)
      {
        if (!proxy.Obsolete && proxy.Nomen.Rank != Rank.Hidden)
        {
          // The type test runs before Emit, so only candidate types are instantiated.
          if (typeof(IPinCushion).IsAssignableFrom(proxy.Type))
          {
            if (proxy.Emit(null) is IPinCushion cushion)
              cushions.Add(cushion);
          }
        }
      }

      // Loop over all Pin/PinProvider pairs.
      // Find all objects that can accept a certain IPin type.
      foreach (var kv in ObjectProxies.Pins)
      {
        // Each pair holds the pin's object id and the provider id that cushions list in
        // SupportedPins.
        var pinId = kv.Item1;
        var providerId = kv.Item2;

        var usages = new List<IDocumentObject>();
        foreach (var cushion in cushions)
        {
          // The break after the first match means a cushion appears at most once per pin, even if
          // it lists the provider id twice.
          foreach (var id in cushion.SupportedPins)
          {
            if (id == providerId)
            {
              usages.Add(cushion as IDocumentObject);
              break;
            }
          }
        }

        // A topic is produced only when the pin id emits an IPin; a pin without compatible objects
        // still gets a topic with an empty table.
        if (ObjectProxies.FindById(pinId)?.Emit(null) is IPin pin)
          e.AddTopic(CreateAutomaticPinTopic(pin, usages));
      }
    }

    static Topic CreateAutomaticPinTopic(IPin pin, List<IDocumentObject> objects)
    {
      var doc = pin as IDocumentObject;

      // Create basic topic info.
      var category = "Pin Reference";
      // The title is the pin's display name plus " Pin", under the "Pin Reference" category.
      var title = $"{doc!.Nomen.Name} Pin";

      var builder = new StringBuilder();

      // Create topic intro sentence.
      {
        var name = doc.Nomen.Name.ToLowerInvariant();
        // The lower-cased name becomes a spec link built from the pin type's IO id.
        name = string.Format("[{0}](spec://{1})", name, GrasshopperIO.IO.GetIoId(pin.GetType(), false));

        var deed = doc.Nomen.Info;

        // The description is turned into a sentence fragment: "A colour gradient" becomes "a
        // colour gradient", then "colour gradient", then "colour gradient.", giving "This pin
        // controls the colour gradient."
        deed = Char.ToLowerInvariant(deed[0]) + deed.Substring(startIndex: 1);
        if (deed.StartsWith("a "))
          deed = deed.Substring(2);

        if (deed.StartsWith("an "))
          deed = deed.Substring(3);

        if (deed.StartsWith("the "))
          deed = deed.Substring(4);

        if (!deed.EndsWith("."))
          deed += ".";

        builder.Append($"This topic provides a reference table for all objects which are compatible with the {name} pin. ");
        builder.AppendLine($"This pin controls the {deed}");
        builder.AppendLine();
      }

      // Sort objects by location.
      {
        // Objects are ordered by chapter, then section, then rank, then name, so the table groups
        // objects by location.
        objects.Sort((a, b) =>
        {
          int comparison = 0;

          comparison = a.Nomen.Chapter.CompareTo(b.Nomen.Chapter);
          if (comparison != 0) return comparison;

          comparison = a.Nomen.Section.CompareTo(b.Nomen.Section);
          if (comparison != 0) return comparison;

          comparison = a.Nomen.Rank.CompareTo(b.Nomen.Rank);
          if (comparison != 0) return comparison;

          comparison = a.Nomen.Name.CompareTo(b.Nomen.Name);
          if (comparison != 0) return comparison;

          return 0;
        });
      }

      // Add object table.
      {
        // Two blank lines separate the intro sentence from the table.
        builder.AppendLine();
        builder.AppendLine();
        builder.AppendLine("| Location | Object | Icon |");
        builder.AppendLine("|:----|:----|:----:|");

        foreach (var obj in objects)
        {
          var id = GrasshopperIO.IO.GetIoId(obj.GetType(), false);

          // The object cell links the name to its spec and appends the object's description.
          var link = string.Format("[{0}](spec://{1}). {2}", obj.Nomen.Name, id, obj.Nomen.Info);
          var location = obj.Nomen.Chapter + "." + obj.Nomen.Section;
          // The image name "icon=<io id>" is later served by PaintSpecialImage through its icon
          // prefix, with the link text as the alt text.
          var icon = string.Format("![{0}](icon={1})", link, GrasshopperIO.IO.GetIoId(obj.GetType(), false));

          builder.AppendLine($"| {location} | {link} | {icon} |");
        }
      }

      // Create and return pin reference topics.
      return new Topic(title, category, builder.ToString(), null, null, null, null, "Autogenerated Content", null, ProcessState.Finished);
    }

    static void CreateConversionReferenceTopics(AutoGeneratedTopicsEventArgs e)
    {
      // Find all actions to include.
      var actions = new List<ConversionAction>(ConversionServer.Actions);
      // Derived conversions are excluded from all topics.
      actions.RemoveAll(a => a.Derived);

      // Sort actions by target type and merit.
      actions.Sort((a, b) =>
      {
        int comparison = 0;
        comparison = a.Merit.CompareTo(b.Merit);
        if (comparison != 0) return comparison;

        // Within one merit, actions are ordered by the lower-case singular source type name, so
        // each merit section lists sources alphabetically.
        string typeA = Naming.Format(a.SourceType, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);
        string typeB = Naming.Format(b.SourceType, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);
        comparison = typeA.CompareTo(typeB);
        if (comparison != 0) return comparison;

        return 0;
      });

      // Create topic pages for every target type.
      while (actions.Count > 0)
      {
        // Each topic is built for the target type of the first remaining action, and
        // CreateConversionTopic removes the actions it uses from the shared list before the count
        // is checked again.
        var topic = CreateConversionTopic(actions[0].TargetType, actions);
        e.AddTopic(topic);
      }
    }

    static Topic CreateConversionTopic(Type targetType, List<ConversionAction> actions)
    {
      // Create basic topic info.
      var category = "Type Reference";
      // The title reads "X → " plus the capitalised target type name plus " Conversions", under
      // the "Type Reference" category.
      var title = "X → " + Naming.Format(targetType, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Upper) + " Conversions";

      var builder = new StringBuilder();
      builder.Append($"This topic provides a reference table for all automatic type conversions to {Naming.Format(targetType, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}, ");
      builder.AppendLine("sorted by merit.");
      builder.AppendLine();

      // Append conversions sorted by merit, with headings.
      var merits = new Merit[5]
      {
        Merit.Direct,
        Merit.Fair,
        Merit.Plausible,
        Merit.Strange,
        Merit.Weird
      };

      // Sections follow this fixed merit order; merits with no matching actions produce no
      // section.
      foreach (var merit in merits)
      {
        // Gather all conversions, sorted by type name.
        var meritList = new List<ConversionAction>();
        // Actions are consumed from the caller's list, so each action is written into exactly one
        // section.
        for (int i = 0; i < actions.Count; i++)
        {
          // Earlier merit passes null out the actions they take, and those entries are skipped
          // here.
          if (actions[i] is null) continue;

          if (actions[i].Derived) continue;
          if (actions[i].Merit != merit) continue;
          if (actions[i].TargetType != targetType) continue;

          meritList.Add(actions[i]);
          // Nulling instead of removing keeps the indices of this loop valid; the nulls are
          // removed after all merits are processed.
          actions[i] = null!;
        }

        if (meritList.Count == 0)
          continue;

        // Write the topic pane for this merit list.
        string meritTitle = merit.UiName(false);
        // The icon name is "Conversion" followed by the merit's enum name, e.g.
        // "ConversionDirect".
        string meritIcon = $"![{merit}](icon=Conversion{merit})";

        builder.AppendLine($"### {merit.UiName(true)} Conversions");
        builder.Append($"This section lists all {meritTitle} {meritIcon} conversions to the {Naming.Format(targetType, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)} type. ");
        builder.AppendLine(merit.UiInfo());
        builder.AppendLine();

        builder.AppendLine("| From | Explanation |");
        builder.AppendLine("|:----|:----|");

        foreach (var action in meritList)
        {
          var name = ConversionDiagram.ResolveName(action.SourceType);
          var explanation = action.Explanation;
          // Instructions embedded in the explanation are stripped before it is placed into the
          // table cell.
          explanation = Database.StripInstructions(explanation);
          builder.AppendLine($"| {name} | {explanation} |");
        }

        builder.AppendLine();
      }

      // Shrinks the shared list, which is what moves the caller's loop on to the next target type.
      actions.RemoveAll(a => a is null);

      // Create and return the conversion reference topic.
      return new Topic(title, category, builder.ToString(), null, null, null, null, "Autogenerated Content", null, ProcessState.Finished);
    }
    #endregion

    #endregion

    #region CSS

    /// <summary>
    /// Gets the default docs CSS for the database.
    /// </summary>
    static string StandardCss()
    {
      // OS window and control text colours are read once, when the database is configured, so the
      // CSS reflects the colours at that time.
      var back = Eto.Drawing.OsColours.WindowBackground;
      var fore = global::Eto.Drawing.SystemColors.ControlText;

      return CreateCss(back, fore, false);
    }

    /// <summary>
    /// Gets the CRW/print monochrome docs CSS for the database.
    /// </summary>
    internal static string PrintCss()
    {
      // Plain white background and black text, with code, math and hushed text forced to the text
      // colour.
      return CreateCss(Colors.White, Colors.Black, monochrome: true);
    }

    static string CreateCss(global::Eto.Drawing.Color back, global::Eto.Drawing.Color fore, bool monochrome)
    {
      var shapes = new CssShapes();

      var colours                = new CssColours();
      colours.Background         = back.ToHex(false);

      colours.TextStrong         = fore.ToHex(false);
      // Hushed text is derived from the foreground blended toward the background, and math text
      // from the foreground blended toward lime.
      colours.TextHushed         = fore.MoveTo(back, factor: 0.85f).ToHex(false);

      colours.TextCode           = Eto.Drawing.OpenColor.Cyan9.ToHex(false);
      colours.TextMath           = fore.MoveTo(Eto.Drawing.OpenColor.Lime9, factor: 0.85f).ToHex(false);

      // In monochrome mode every text colour equals the strong text colour; because the link
      // colours below copy TextStrong afterwards, links match it too.
      if (monochrome)
      {
        colours.TextHushed = colours.TextStrong;
        colours.TextCode   = colours.TextStrong;
        colours.TextMath   = colours.TextStrong;
      }

      // Advanced-block colours are mixes of background and foreground, so they follow the chosen
      // pair in both modes.
      colours.AdvancedLabel      = back.MoveTo(fore, factor: 0.2f).ToHex(false);
      colours.AdvancedEdging     = fore.ToHex(false);
      colours.AdvancedBackground = back.MoveTo(fore, factor: 0.05f).ToHex(false);

      // Link text takes the strong text colour, while hover colours stay fixed yellow, cyan and
      // pink even in monochrome mode.
      colours.TermLink           = colours.TextStrong;
      colours.TermHover          = Eto.Drawing.OpenColor.Yellow2.ToHex(false);
      colours.TermHoverBox       = Eto.Drawing.OpenColor.Yellow9.ToHex(false);

      colours.SpecLink           = colours.TextStrong;
      colours.SpecHover          = Eto.Drawing.OpenColor.Cyan1.ToHex(false);
      colours.SpecHoverBox       = Eto.Drawing.OpenColor.Cyan8.ToHex(false);

      colours.TopicLink          = colours.TextStrong;
      colours.TopicHover         = Eto.Drawing.OpenColor.Pink1.ToHex(false);
      colours.TopicHoverBox      = Eto.Drawing.OpenColor.Pink8.ToHex(false);

      // The standard builder turns the colour and shape settings into the CSS string.
      var builder = CssBuilder.Standard(colours, shapes);
      return builder.ToString()!;
    }
    #endregion

    #region VIEW

    static int _viewerCount = 0;

    /// <summary>
    /// Shows and returns a new viewer window which displays a specific document
    /// or searches the document database for it.
    /// </summary>
    public static Form ShowNewWindow(string content)
    {
      // Null input behaves like an empty string, which opens the viewer on its default page.
      content ??= string.Empty;
      // Prefix matching uses a lower-cased, trimmed copy, so "Topic: Data Trees" loads topic "
      // data trees" with the original case lost; only the fallback search uses the original text.
      var input = content.ToLowerInvariant().Trim();

      var viewer = new Viewer();

      // A bare GUID loads that spec directly.
      if (Guid.TryParse(input, out var id))
        viewer.LoadSpec(id);

      else if (input.StartsWith("word:") || input.StartsWith("term:"))
        viewer.LoadTerm(input.Substring(5));

      else if (input.StartsWith("spec:"))
      {
        // A "spec:" argument that is not a valid GUID loads nothing and leaves the viewer on its
        // default page.
        if (Guid.TryParse(input.Substring(5).Trim(), out id))
          viewer.LoadSpec(id);
      }

      else if (input.StartsWith("topic:"))
        viewer.LoadTopic(input.Substring(6));
      
      else if (input.StartsWith("search:"))
        viewer.LoadSearch(input.Substring(7));

      else
      {
        switch (input)
        {
          // These keywords and the empty string leave the viewer on its default page.
          case "":
          case "home":
          case "homepage":
          case "start":
            break;

          default:
            // Any other text becomes a search on the untrimmed, original-case input.
            viewer.LoadSearch(content);
            break;
        }
      }

      // Counts open viewers, and together with the close handler decides when the database is
      // dropped.
      Interlocked.Increment(ref _viewerCount);
      viewer.Closed += (_, __) =>
      {
        // The decrement runs only when the ten-second delay has passed, so a viewer opened in that
        // window raises the count first and the database survives; only a count of zero clears
        // _database.
        new DelayedMethod(() =>
        {
          // Only wipe caches if there are no viewers still open.
          if (Interlocked.Decrement(ref _viewerCount) == 0)
          {
            RhinoApp.WriteLine("Grasshopper 2.0 Documentation caches cleared.");
            _database = null;
          }
        }, TimeSpan.FromSeconds(10), int.MaxValue, true);
      };

      // The window is shown without a modal loop and returned to the caller.
      viewer.Show();
      return viewer;
    }

    /// <summary>
    /// Shows and returns a new viewer window which displays a specific topic
    /// or searches the topic database for it.
    /// </summary>
    public static Form ShowTopicInNewWindow(string topicTitle)
    {
      // Goes through the "topic:" prefix, so the title reaches the viewer lower-cased and trimmed.
      return ShowNewWindow("topic:" + topicTitle);
    }

    /// <summary>
    /// Shows and returns a new viewer window which displays a specific component.
    /// </summary>
    public static Form ShowSpecInNewWindow(Guid specIdentifier)
    {
      // Guid.ToString() produces the hyphenated form that the "spec:" branch parses back.
      return ShowNewWindow("spec:" + specIdentifier);
    }

    /// <summary>
    /// Shows and returns a new viewer window which displays a specific term.
    /// </summary>
    public static Form ShowTermInNewWindow(string word)
    {
      // The word is passed through the "term:" prefix, so the viewer receives it lower-cased.
      return ShowNewWindow("term:" + word);
    }

    /// <summary>
    /// Shows and returns a new export configuration dialog.
    /// </summary>
    public static Form ShowExportWindow()
    {
      // Each call creates a separate export window; there is no singleton check.
      var exporter = new Exporter();
      exporter.Show();
      return exporter;
    }
    #endregion

    #region IMAGES

    /// <summary>
    /// Maps image names to Painter methods; built once on first use and then only read.
    /// </summary>
    static Dictionary<string, MethodInfo> _painters;

    static bool PaintImage(string name, string path)
    {
      // Prefixed special images are tried before any reflected painter or external handler.
      if (PaintSpecialImage(name, path))
        return true;

      // Double-checked creation: the second null test inside the lock stops two threads from both
      // building the map.
      if (_painters is null)
      {
        lock (_lock)
        {
          if (_painters is null)
          {
            _painters = FindPainterDelegates();
          }
        }
      }

      // Prioritise Painter methods.
      if (_painters.TryGetValue(name, out var methodInfo))
      {
        // The painter is called with the output path only; its return value is ignored and the
        // request counts as painted.
        methodInfo!.Invoke(null, new object[] { path });
        return true;
      }

      // Lastly, check for external image requests.
      var imageRequest = ImageRequest;
      if (imageRequest is not null)
      {
        var args = new ImageRequestEventArgs(name);
        // Subscribers are invoked one by one so an exception in one is logged and the next one is
        // still tried; the first to set Image wins and later ones are not called.
        var invocations = imageRequest.GetInvocationList();

        foreach (var invocation in invocations)
        {
          try
          {
            invocation.DynamicInvoke(null, args);

            // All subscribers share the same args object, so one that sets Image ends the search.
            if (args.Image is not null)
            {
              // Saving to disk like this is fine because painters are
              // called on a background thread.
              args.Image.Save(path);
              return true;
            }
          }
          catch (Exception ex)
          {
            Logger.Add(ex, "Documentation Image Request event.");
          }
        }
      }

      // False means no source could produce the image.
      return false;
    }

    /// <summary>
    /// Tries to paint special image previews.
    /// </summary>
    static bool PaintSpecialImage(string name, string path)
    {
      // Names without "=" cannot carry a special prefix and fall through to the reflected
      // painters.
      if (!name.Contains("="))
        return false;

      // Prefixes match case-insensitively; the remainder after the prefix is passed on unchanged.
      if (name.StartsWith("obj=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintObjectPreview(name.Substring("obj=".Length), path);

      if (name.StartsWith("file=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintFilePreview(name.Substring("file=".Length), path, Colors.Transparent, dropShadows: true);

      if (name.StartsWith("icon=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintIconPreview(name.Substring("icon=".Length), path);

      if (name.StartsWith("term=", StringComparison.OrdinalIgnoreCase))
      {
        // Only the single character right after the prefix is used, e.g. "term=A" paints an "A"
        // icon in yellow, and "topic=" does the same in pink.
        char symbol = name["term=".Length];
        return Painter.PaintCharIcon(symbol, path, Eto.Drawing.OpenColor.Yellow7, Eto.Drawing.OpenColor.Yellow3);
      }

      if (name.StartsWith("topic=", StringComparison.OrdinalIgnoreCase))
      {
        char symbol = name["topic=".Length];
        return Painter.PaintCharIcon(symbol, path, Eto.Drawing.OpenColor.Pink6, Eto.Drawing.OpenColor.Pink3);
      }

      if (name.StartsWith("func=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintFunctionPreview(name.Substring("func=".Length), path);

      if (name.StartsWith("pdf=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintDistributionPreview(name.Substring("pdf=".Length), path);

      if (name.StartsWith("colour=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintColourPreview(name.Substring("colour=".Length), path);

      if (name.StartsWith("gradient=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintGradientPreview(name.Substring("gradient=".Length), path);

      // The text after "table=" is not used; every table anchor paints the same image.
      if (name.StartsWith("table=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintTableCaptionAnchor(path);

      if (name.StartsWith("tree=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintTreeDiagram(name.Substring("tree=".Length), path);

      if (name.StartsWith("sketch=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintSketchFigure(name.Substring("sketch=".Length), path);

      return false;
    }

    /// <summary>
    /// Event handler for image requests.
    /// </summary>
    public static event EventHandler<ImageRequestEventArgs> ImageRequest;

    /// <summary>
    /// Collects all static Painter methods tagged with a painter attribute, keyed by image name.
    /// </summary>
    static Dictionary<string, MethodInfo> FindPainterDelegates()
    {
      var painters = new Dictionary<string, MethodInfo>();

      // Public and non-public static Painter methods are scanned, and only those carrying a
      // PainterAttribute are kept.
      foreach (var method in typeof(Painter).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
      {
        var attribute = method.GetCustomAttribute<PainterAttribute>();
        if (attribute is null)
          continue;

        // The first method registered for an image name wins; later duplicates are logged as
        // errors and ignored. Keys use the default case-sensitive comparison.
        if (painters.ContainsKey(attribute.ImageName))
          Logger.Add(Level.Error, "Duplicate documentation painter target: " + attribute.ImageName);
        else
          painters.Add(attribute.ImageName, method);
      }

      return painters;
    }
    #endregion

    #region AUTHORING

    /// <summary>
    /// Whether or not the singleton content browser form is open.
    /// </summary>
    public static bool BrowserVisible => _documentationContentBrowser is not null;

    /// <summary>
    /// Gets the folder structure at the documentation authoring location, or
    /// <c>null</c> if none has been set.
    /// </summary>
    internal static FolderStructure? DefaultFolderStructure
    {
      // A new structure is created on each access; null is returned when no authoring folder is
      // set, it does not exist, or construction throws, and exceptions are logged.
      get
      {
        try
        {
          // Each access reads the current authoring folder, so callers that need a stable
          // structure keep the returned object.
          var path = Folders.DocumentationAuthoringFolder;
          if (!string.IsNullOrWhiteSpace(path) && Directory.Exists(path))
            return new FolderStructure(path);
        }
        catch (Exception ex)
        {
          Logger.Add(ex, "Docs.DefaultFolderStructure{ get; }");
        }

        return null;
      }
    }

    /// <summary>
    /// Shows a dialog to edit a bunch of files, which are selected from a picker.
    /// </summary>
    public static void EditDocumentationContent()
    {
      // Without an authoring folder the command silently does nothing.
      var structure = DefaultFolderStructure;
      if (structure is null) return;

      // The picker reads its stored options from the "DocumentationContentPicker" settings file,
      // the same file the content browser uses.
      var settings = SettingsFile.InDefaultFolder("DocumentationContentPicker");

      CreatePickerContent
      (
        structure: structure,
        settings: settings,
        categories: out var categories,
        filters: out var filters,
        content: out var items
      );

      // A modal dialog with multi-select, owned by the Grasshopper editor or Rhino.
      var (dialog, picker) = Picker.AsDialog(categories, filters, items, multiSelect: true, settings: settings);
      dialog.Owner = Grasshopper2.UI.Editor.ThisOrRhino;
      dialog.Title = "Pick one or more files to edit";

      // The size is captured on every resize and stored only after OK; cancelling stores nothing.
      Size latestPickerSize = picker.Size;

      picker.SizeChanged += (_, __) =>
      {
        latestPickerSize = picker.Size;
      };

      if (dialog.ShowModal() == DialogResult.Ok)
      {
        // This two-argument overload writes to the "DocumentationEditor" settings file.
        RememberPicker(picker, latestPickerSize);

        // Each selected file opens in its own editor window.
        foreach (var item in picker.SelectedItems)
          OpenDocumentationContent(item, structure);
      }
    }

    /// <summary>
    /// Shows the singleton content browser form.
    /// </summary>
    public static void BrowseDocumentationContent()
    {
      // Only one browser form may exist; a second call while it is open does nothing.
      if (BrowserVisible)
        return;

      var structure = DefaultFolderStructure;
      if (structure is null) return;

      var settings = SettingsFile.InDefaultFolder("DocumentationContentPicker");
      CreatePickerContent(structure, settings, out var categories, out var filters, out var content);

      // Unlike EditDocumentationContent this is a floating, non-modal form, which is why it
      // watches the file system to stay current.
      var (form, picker) = Picker.AsFloatingForm(categories, filters, content, multiSelect: true, settings: settings);

      var pickerPanel = picker;
      var bar = new ProjectBar();
      form.Content = ProjectBar.Layout(pickerPanel, bar);

      form.Owner = Rhino.UI.RhinoEtoApp.MainWindow;
      form.Title = "Unfinished Documentation Content";
      // Width and height come from the same settings keys that the Closing handler writes,
      // defaulting to 500 by 300.
      form.Width = settings.Get("PickerWidth", 500);
      form.Height = settings.Get("PickerHeight", 300);

      // WATCH: All folders that contain unfinished content, and keep the picker in sync.
      // A managed FileSystemWatcher raises its events off-thread, so the reload is marshalled onto the Eto UI thread.
      // Simple interrupt-driven approach: Refresh is called whenever any of the folders has a change.

      int generation = 0;
      // generation is bumped only when the authoring project switches. Each refresh records it at
      // start and discards its result if it changed, so a scan of the old project cannot overwrite
      // the new list.
      var refresh = new DelayedMethod(() =>
      {
        // The structure is read when the refresh runs, since FoldersChanged may have replaced the
        // captured variable.
        var current = structure;
        int started = generation;

        // File scanning and spec and topic parsing happen on a thread-pool thread; exceptions are
        // logged and the list keeps its previous items.
        Task.Run(() =>
        {
          try
          {
            var items = current is null
              ? new List<Grasshopper2.UI.ContentBrowser.Content>()
              : BuildPickerContentItems(current);

            // The list is only modified on the UI thread.
            Application.Instance.AsyncInvoke(() =>
            {
              // Dialog closed in the meantime.
              if (_documentationContentBrowser is null)
                return;

              // Kicked off again in the meantime, the next invocation applies the result.
              if (started != generation)
                return;

              content.Replace(items);
            });
          }
          catch (Exception ex)
          {
            Logger.Add(ex, "Docs.BrowseDocumentationContent() refresh");
          }
        });

      }, TimeSpan.FromMilliseconds(250), consecutiveKickLimit: 40, startImmediately: false);

      // Watchers owned by this form; WatchOff disposes them and empties the list.
      var watchers = new List<FileSystemWatcher>();
      // Missing folders are skipped, and a watcher that fails to start is logged and skipped
      // without affecting the others.
      void Watch(string? folder, string filter)
      {
        if (string.IsNullOrEmpty(folder)) return;
        if (!Directory.Exists(folder)) return;

        try
        {
          var watcher = new FileSystemWatcher(folder, filter)
          {
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite,
            IncludeSubdirectories = true, // Always descend into nested folders.
          };

          // Every kind of change, including renames and deletes made from the context menu, kicks
          // the delayed refresh, which batches bursts of events into one rebuild.
          watcher.Created += (_, __) => refresh.Kick();
          watcher.Deleted += (_, __) => refresh.Kick();
          watcher.Renamed += (_, __) => refresh.Kick();
          watcher.Changed += (_, __) => refresh.Kick();

          watcher.EnableRaisingEvents = true;
          watchers.Add(watcher);
        }
        catch (Exception ex)
        {
          Logger.Add(ex, $"Docs.BrowseDocumentationContent() watcher for '{folder}'");
        }
      }

      // Disposal errors are ignored so every watcher is still disposed; clearing the list lets
      // WatchOn start fresh.
      void WatchOff()
      {
        foreach (var watcher in watchers)
        {
          try { watcher.EnableRaisingEvents = false; watcher.Dispose(); }
          catch { }
        }
        watchers.Clear();
      }

      // One watcher per content kind, each limited to its extension and including nested folders.
      void WatchOn()
      {
        if (structure is null) return;

        Watch(structure.TermsFolder, "*.term");
        Watch(structure.SpecsFolder, "*.spec");
        Watch(structure.TopicsFolder, "*.topic");
      }

      // Watchers start before the form opens so no changes are missed.
      WatchOn();

      // React when the authoring project changes by switching the watched file systems.
      void FoldersChanged(object? sender, EventArgs _)
      {
        // Runs on the UI thread. The order matters: stop the old watchers, load the new structure,
        // bump generation so in-flight scans are discarded, then watch the new folders.
        Application.Instance.AsyncInvoke(() =>
        {
          if (_documentationContentBrowser is null) return;

          // Without this the old project's watchers would keep kicking refreshes.
          WatchOff();
          structure = DefaultFolderStructure;
          // Only the increment matters; the discarded value is not used.
          int _ = generation++;

          WatchOn();

          // Drop the previous project's entries instantly, then repopulate.
          if (structure is null)
          {
            content.Replace(new List<Grasshopper2.UI.ContentBrowser.Content>());
            return;
          }

          refresh.Kick();
        });
      }
      // Removed again in the Closed handler, so a closed browser no longer reacts to folder
      // changes.
      Folders.DocumentationAuthoringFolderChanged += FoldersChanged;

      // Honour the Enter key.
      picker.ContentGrid.SelectionAccepted += (_, e) =>
      {
        // Enter opens every selected file, using the structure that is current at that moment.
        foreach (var content in e.Selection)
          OpenDocumentationContent(content, structure);
      };

      // Context menu at icons.
      picker.ContentGrid.ItemContextMenu += (_, e) =>
      {
        // Rename and delete are offered only for items whose tag is a file path; the list itself
        // updates through the watchers.
        object? tag = e.Content.Tag;

        if (tag is string filePath)
        {
          e.Menu.AddItem(Eto.Forms.Cmd.Create
          (
            "Rename…",
            "Rename this file on disk. Its current workflow state is preserved.",
            (_, __) => RenameDocumentationFile(filePath)
          ));

          e.Menu.AddItem(Eto.Forms.Cmd.Create
          (
            "Delete…",
            "Permanently delete this file from disk. This cannot be undone.",
            (_, __) => DeleteDocumentationFile(filePath)
          ));
        }
      };

      // Size and filter states are saved into the same settings object the form read them from.
      form.Closing += (_, __) => RememberPicker(settings, picker, form.Size);
      // After cleanup the field is nulled, which makes any queued refresh or folder-change
      // callback return without touching the closed form.
      form.Closed += (_, __) =>
      {
        Folders.DocumentationAuthoringFolderChanged -= FoldersChanged;
        refresh.Stop();
        WatchOff();
        _documentationContentBrowser = null;
      };
      
      // The field is set before Show, so BrowserVisible is true from here until Closed resets it.
      _documentationContentBrowser = form;
      form.Show();
    }

    /// <summary>
    /// Holds a reference to the singleton picker form while it is open.
    /// </summary>
    static Form _documentationContentBrowser = null!;

    /// <summary>
    /// Creates a new full-blown editor form for a content file.
    /// </summary>
    static void OpenDocumentationContent(Grasshopper2.UI.ContentBrowser.Content contentItem, FolderStructure structure)
    {
      // Only items tagged with a file path are handled; the extension, compared in lower case,
      // picks the loader, and any other extension opens nothing.
      if (contentItem.Tag is string filePath)
      {
        try
        {
          DocumentationPlatform.Content content = null!;
          switch (System.IO.Path.GetExtension(filePath).ToLowerInvariant())
          {
            case ".term":  content = Term.LoadFromFile(filePath);  break;
            case ".spec":  content = Spec.LoadFromFile(filePath);  break;
            case ".topic": content = Topic.LoadFromFile(filePath); break;
            default: return;
          }

          // Passing Database here builds the database if it has expired; load or editor failures
          // are logged instead of shown.
          var editor = new Grasshopper2.DocumentationEditor.Editor(content, filePath, Database, structure);
          editor.Owner = Grasshopper2.UI.Editor.ThisOrRhino;
          editor.Show();
        }
        catch (Exception ex)
        {
          Logger.Add(ex, "Docs.OpenDocumentationContent()");
        }
      }
    }

    /// <summary>
    /// Asks for a new name, preserving its extension, and renames it on disk.
    /// </summary>
    static void RenameDocumentationFile(string filePath)
    {
      try
      {
        if (!File.Exists(filePath))
        {
          Dialogs.ShowMessage("The file no longer exists:" + Environment.NewLine + filePath,
            "Rename Failed", ShowMessageButton.OK, ShowMessageIcon.Warning);
          return;
        }

        // The user edits only the name without extension; the extension is reattached, e.g.
        // "Divide.spec" renamed to "Segment" becomes "Segment.spec" in the same folder.
        var baseName = Path.GetFileNameWithoutExtension(filePath);
        if (!Dialogs.ShowEditBox("Rename Documentation File",
              $"Specify a new name for '{baseName}'.", baseName, false, out var entered))
          return;

        // Cancelled, blank or whitespace-only input ends the rename without a message.
        entered = entered?.Trim();
        if (string.IsNullOrEmpty(entered)) return;
        // The comparison is ordinal, so an unchanged name is a no-op while a change in letter case
        // continues.
        if (string.Equals(entered, baseName, StringComparison.Ordinal)) return;

        // Characters the platform rejects in file names are reported before any file operation.
        if (entered!.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
          Dialogs.ShowMessage($"'{entered}' contains characters that are not allowed in a file name.",
            "Rename Failed", ShowMessageButton.OK, ShowMessageIcon.Warning);
          return;
        }

        var directory = Path.GetDirectoryName(filePath)!;
        var extension = Path.GetExtension(filePath);              // e.g.“.term”, “.spec”, “.topic”
        var newPath = Path.Combine(directory, entered + extension);

        // An existing target is reported instead of being overwritten.
        if (File.Exists(newPath))
        {
          Dialogs.ShowMessage($"A file named '{entered}{extension}' already exists in this folder.",
            "Rename Failed", ShowMessageButton.OK, ShowMessageIcon.Warning);
          return;
        }

        // Any IO failure, including a target created after the check, lands in the catch, which
        // logs it and shows the message.
        File.Move(filePath, newPath);
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "Docs.RenameDocumentationFile()");
        Dialogs.ShowMessage("Failed to rename the file:" + Environment.NewLine + ex.Message,
          "Rename Failed", ShowMessageButton.OK, ShowMessageIcon.Error);
      }
    }

    /// <summary>
    /// Confirms intent, then permanently deletes a content file from disk.
    /// </summary>
    static void DeleteDocumentationFile(string filePath)
    {
      try
      {
        // A file that has already gone is ignored without a message.
        if (!File.Exists(filePath)) return;

        var name = Path.GetFileName(filePath);
        var result = Dialogs.ShowMessage($"Permanently delete '{name}'?{Environment.NewLine}This action cannot be undone.",
          "Delete Documentation File", ShowMessageButton.YesNo, ShowMessageIcon.Warning);

        // Anything other than Yes cancels the delete.
        if (result != ShowMessageResult.Yes) return;

        File.Delete(filePath);
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "Docs.DeleteDocumentationFile()");
        Dialogs.ShowMessage("Failed to delete the file:" + Environment.NewLine + ex.Message,
          "Delete Failed", ShowMessageButton.OK, ShowMessageIcon.Error);
      }
    }

    /// <summary>
    /// Creates the structured picker form and populates its content.
    /// </summary>
    static void CreatePickerContent(FolderStructure structure, SettingsFile settings, out Options categories, out Options filters, out ContentSet content)
    {
      // Create filter options.
      {
        // Category names must equal the ProcessState names, because BuildPickerContentItems uses
        // state.ToString() as each item's chapter and RememberPicker queries these names.
        categories = new Options(settings, "Category")
        {
          { "Create", "Include newly created content.", StandardIcons.DocumentationState(ProcessState.Create), true },
          { "Write", "Include content currently being written.", StandardIcons.DocumentationState(ProcessState.Write), true },
          { "Proof", "Include content in need of proofing.", StandardIcons.DocumentationState(ProcessState.Proof), true },
          { "Review", "Include content requiring review.", StandardIcons.DocumentationState(ProcessState.Review), true },
          { "Finished", "Include finished content.", StandardIcons.DocumentationState(ProcessState.Finished), true },
          { "Rewrite", "Include content in need of rewriting.", StandardIcons.DocumentationState(ProcessState.Rewrite), true },
          { "Postpone", "Include indefinitely postponed content.", StandardIcons.DocumentationState(ProcessState.Postpone), true },
        };

        // These strings must match TermName, SpecName and TopicName, which are the section names
        // given to the items and the filters RememberPicker reads.
        const string n1 = "Glossary Terms";
        const string n2 = "Component Specifications";
        const string n3 = "In-Depth Topics";
        // All three content kinds are enabled by default, before stored settings apply.
        filters = new Options(settings, "Filter")
        {
          { n1, "Include all glossary term files in the browser.",  AbstractIcon.FromName("FilterTerm"),  true },
          { n2, "Include all component specification files in the browser.", AbstractIcon.FromName("FilterSpec"),  true },
          { n3, "Include all in-depth topic files in the browser.", AbstractIcon.FromName("FilterTopic"), true },
        };
      }

      // Create content picker populated with items.
      content = new ContentSet(new string[] { "Create", "Write", "Proof", "Review", "Finished", "Rewrite", "Postpone" });
      // The initial fill runs on the calling thread; later refreshes in the browser build the list
      // in the background.
      PopulatePickerContent(structure, content);
    }

    /// <summary>
    /// Section names shared by the picker items and RememberPicker; they must equal the filter
    /// names in CreatePickerContent.
    /// </summary>
    static readonly string TermName = "Glossary Terms";
    static readonly string SpecName = "Component Specifications";
    static readonly string TopicName = "In-Depth Topics";

    /// <summary>
    /// Fills a picker with all content files in a specific structured folder.
    /// </summary>
    static void PopulatePickerContent(FolderStructure structure, ContentSet content)
    {
      // Replaces all items at once with a fresh scan of the structure.
      content.Replace(BuildPickerContentItems(structure));
    }

    /// <summary>
    /// Gathers all content items found in a structured documentation folder.
    /// Pure file system work, safe to run on a background thread.
    /// </summary>
    static List<Grasshopper2.UI.ContentBrowser.Content> BuildPickerContentItems(FolderStructure structure)
    {
      // Items are grouped by kind and, within each kind, by process state in the order listed
      // below.
      var items = new List<Grasshopper2.UI.ContentBrowser.Content>();

      var termFileIcon = AbstractIcon.FromName("TermFile");
      var specFileIcon = AbstractIcon.FromName("SpecFile");
      var topicFileIcon = AbstractIcon.FromName("TopicFile");

      // This order matches the chapter order given to the ContentSet in CreatePickerContent.
      var states = new ProcessState[]
      {
        ProcessState.Create,
        ProcessState.Write,
        ProcessState.Proof,
        ProcessState.Review,
        ProcessState.Finished,
        ProcessState.Rewrite,
        ProcessState.Postpone
      };

      // Gather all terms.
      foreach (var state in states)
      {
        // The state's enum name becomes the item's chapter, which the category filters match.
        var chapter = state.ToString();

        foreach (var path in structure.TermFiles(state))
        {
          var name = Path.GetFileNameWithoutExtension(path);
          var info = $"Glossary file for the word '{name}'.";

          items.Add(new Grasshopper2.UI.ContentBrowser.Content
          (
            nomen: new Nomen
            (
              name: name,
              info: info,
              chapter: chapter,
              section: TermName,
              slot: 0,
              rank: Rank.Normal
            ),
            icon: termFileIcon,
            tag: path
          ));
        }
      }

      // Gather all specs.
      foreach (var state in states)
      {
        var chapter = state.ToString();

        foreach (var path in structure.SpecFiles(state))
        {
          var name = Path.GetFileNameWithoutExtension(path);
          var icon = specFileIcon;

          // Each spec file is parsed so that specs of known objects show the object's name and
          // icon instead of the file name.
          var spec = Spec.LoadFromFile(path);
          if (spec is not null)
          {
            // Specs whose id has no registered proxy keep the file name and the generic spec file
            // icon.
            if (ObjectProxies.FindById(spec.Id) is ObjectProxy proxy)
            {
              name = proxy.Nomen.Name;
              icon = proxy.Icon;
            }
          }

          var info = $"Component specification file for '{name}'.";

          items.Add(new Grasshopper2.UI.ContentBrowser.Content
          (
            nomen: new Nomen
            (
              name: name,
              info: info,
              chapter: chapter,
              section: SpecName,
              slot: 0,
              rank: Rank.Normal
            ),
            icon: icon,
            tag: path
          ));
        }
      }

      // Gather all topics.
      foreach (var state in states)
      {
        var chapter = state.ToString();

        foreach (var path in structure.TopicFiles(state))
        {
          var name = Path.GetFileNameWithoutExtension(path);

          // Topics are listed by their title when the file loads, otherwise by file name.
          var topic = Topic.LoadFromFile(path);
          if (topic is not null)
          {
            name = topic.Title;
          }

          var info = $"In-depth topic file for '{name}'.";

          items.Add
          (
            new Grasshopper2.UI.ContentBrowser.Content
            (
              nomen: new Nomen
              (
                name: name,
                info: info,
                chapter: chapter,
                section: TopicName,
                slot: 0,
                rank: Rank.Normal
              ),
              icon: topicFileIcon,
              tag: path
          ));
        }
      }

      return items;
    }

    static void RememberPicker(Picker picker, Size size)
    {
      // Stores into the "DocumentationEditor" settings file; the browser passes its own settings
      // file to the overload below instead.
      var file = SettingsFile.InDefaultFolder("DocumentationEditor");
      RememberPicker(file, picker, size);
    }

    /// <summary>
    /// Saves the size under PickerWidth and PickerHeight plus one flag per content kind and per
    /// process state.
    /// </summary>
    static void RememberPicker(SettingsFile file, Picker picker, Size size)
    {
      file.Set("PickerWidth", size.Width);
      file.Set("PickerHeight", size.Height);

      // Filter names must match the ones created in CreatePickerContent, otherwise the flags read
      // the wrong options.
      file.Set("ShowTerms", picker.FilterSelected(TermName));
      file.Set("ShowSpecs", picker.FilterSelected(SpecName));
      file.Set("ShowTopics", picker.FilterSelected(TopicName));

      file.Set("ShowCreate", picker.CategorySelected("Create"));
      file.Set("ShowWrite", picker.CategorySelected("Write"));
      file.Set("ShowProof", picker.CategorySelected("Proof"));
      file.Set("ShowReview", picker.CategorySelected("Review"));
      file.Set("ShowFinished", picker.CategorySelected("Finished"));
      file.Set("ShowRewrite", picker.CategorySelected("Rewrite"));
      file.Set("ShowPostpone", picker.CategorySelected("Postpone"));
    }

    /// <summary>
    /// Creates a new, empty glossary term file.
    /// </summary>
    public static void CreateNewTermFile()
    {
      // Without an authoring folder the prompt is never shown.
      if (DefaultFolderStructure is null) return;

      var name = NewContentDialog.Ask
      (
        owner: Grasshopper2.UI.Editor.ThisOrRhino,
        title: "New Glossary Term",
        prompt: "Specify a new word to add to the glossary.",
        text: string.Empty
      );

      if (name is not null)
      {
        try
        {
          // The folder is read again because it may have changed while the dialog was open.
          var structure = DefaultFolderStructure;
          if (structure is null) return;

          var term = new Term(word: name, definition: null);

          // New terms belong in the folder for the Create state; the term suggests its own file
          // path there.
          var root = structure.GetTermFolder(ProcessState.Create);
          var path = term.SuggestedFilePath(root);

          // An existing file with that path is loaded and edited instead; a null path tells the
          // editor the content has no file yet.
          if (File.Exists(path)) term = Term.LoadFromFile(path);
          else path = null; // Start new file.

          new Grasshopper2.DocumentationEditor.Editor(term, path, Database, structure)
          {
            Owner = Grasshopper2.UI.Editor.ThisOrRhino
          }.Show();

          // The term is placed in the database so viewers show it while it is being written.
          SwapContent(term);
        }
        catch (Exception ex)
        {
          Logger.Add(ex, "CreateNewTermFile");
        }
      }
    }

    /// <summary>
    /// Creates a new, empty component specification file.
    /// </summary>
    public static void CreateNewSpecFile(bool specifyId)
    {
      try
      {
        // Guid.Empty is used for the spec unless an id is picked; a cancelled pick ends the
        // command.
        var id = Guid.Empty;

        if (specifyId)
        {
          id = PickComponentId();
          if (id == Guid.Empty) return;
        }

        // Unlike the term and topic commands, the structure is created directly without the
        // existence check; a failing constructor is caught and logged.
        var structure = new FolderStructure(Folders.DocumentationAuthoringFolder);

        // The editor receives a null path, so the spec starts as unsaved content.
        var spec = new Spec(id);
        var editor = new Grasshopper2.DocumentationEditor.Editor(spec, null, Database, structure);
        editor.Owner = Grasshopper2.UI.Editor.ThisOrRhino;
        editor.Show();

        // The new spec is placed in the database so viewers show it while it is being written.
        SwapContent(spec);
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "CreateNewSpecFile");
      }
    }

    /// <summary>
    /// Invokes a dialog to pick a component from a chapter tree.
    /// </summary>
    static Guid PickComponentId()
    {
      // Options and dialog size for this picker come from the "ComponentPicker" settings file.
      var settings = SettingsFile.InDefaultFolder("ComponentPicker");

      var iconComponent = StandardIcons.Text("C", UI.Icon.Vector.Kel.Make(SpecialColour.Foreground), 0.9f);
      var iconParameter = StandardIcons.Text("P", UI.Icon.Vector.Kel.Make(SpecialColour.Foreground), 0.9f);
      var iconOther = StandardIcons.Text("O", UI.Icon.Vector.Kel.Make(SpecialColour.Foreground), 0.9f);

      // These filter names match the section names assigned in UnspecifiedObjects.
      var filters = new Options(settings, "Filters")
      {
        { "Components", "Include all components in the browser.", iconComponent, true },
        { "Parameters", "Include all parameters in the browser.", iconParameter, true },
        { "Other", "Include all other objects in the browser.", iconOther, true },
      };

      // Chapter titles serve both as the content set's chapters and as one tab option each.
      var chapterList = ObjectProxies.Chapters.ToArrayUnsafe().Convert(c => c.ChapterTitle);

      var content = new ContentSet(chapterList);

      // Collect only objects that are not documented already.
      content.Replace(UnspecifiedObjects());

      // Every chapter tab starts enabled, with no icon.
      var tabs = new Options(settings, "Chapter");
      foreach (var t in chapterList)
        tabs.Add(t, "Include objects in the '" + t + "' tab.", null, true);

      var (dialog, picker) = Picker.AsDialog(tabs, filters, content, multiSelect: false, settings: settings);

      // Overwrite bottom panel with a project bar so that one can manage the content of the content set.
      {
        // Switching projects in the bar rebuilds the object list, since the set of existing spec
        // files changes.
        var bar = new ProjectBar();
        bar.ProjectSwitched += (_, __) => content.Replace(UnspecifiedObjects());

        var ok = dialog.DefaultButton;
        var cancel = dialog.AbortButton;

        // The dialog's own OK and Cancel buttons are moved into the custom layout, so they are
        // cleared here to avoid showing them twice.
        dialog.PositiveButtons.Clear();
        dialog.NegativeButtons.Clear();

        dialog.Content = ProjectBar.Layout(picker, bar, ok, cancel);
      }

      dialog.Owner = Grasshopper2.UI.Editor.ThisOrRhino;
      dialog.Title = "Pick a component for a new spec";
      dialog.Width = settings.Get("PickerWidth", 500);
      dialog.Height = settings.Get("PickerHeight", 300);

      var result = dialog.ShowModal();
      if (result != DialogResult.Ok) return Guid.Empty;

      // With multiSelect off at most one item is selected; its tag is the object id set in
      // UnspecifiedObjects. Cancel or no selection returns Guid.Empty.
      if (picker.SelectedItems.Length == 1)
        return (Guid)picker.SelectedItems[0].Tag!;

      return Guid.Empty;
    }

    /// <summary>
    /// Gathers all objects that don't have documentation yet.
    /// </summary>
    static List<Grasshopper2.UI.ContentBrowser.Content> UnspecifiedObjects()
    {
      // Collect the ids of all specs that are not auto-generated,
      // as well as all specs present in the authoring folder.
      var unspecifiedObjectIds = new HashSet<Guid>();
      // The set gathers ids that already have a spec not produced by CreateAutomaticSpec.
      foreach (var spec in Database.Specs)
      {
        // This marker string is part of the text written by CreateAutomaticSpec, so specs
        // generated there do not count as documented.
        if (!spec.ContentSimple.Contains("This content is auto-generated"))
          unspecifiedObjectIds.Add(spec.Id);
      }

      // Spec files in the authoring folder count as well, across all process states, even if they
      // are not loaded in the database.
      var structure = DefaultFolderStructure;
      if (structure is not null)
      {
        // Every spec file is parsed just to read its id.
        foreach (var path in structure.SpecFiles())
        {
          var spec = Spec.LoadFromFile(path);
          if (spec is not null)
            unspecifiedObjectIds.Add(spec.Id);
        }
      }
      
      // Collect all objects that have no spec yet.
      var content = new List<Grasshopper2.UI.ContentBrowser.Content>();
      foreach (var proxy in ObjectProxies.Proxies)
      {
        if (!proxy.Obsolete && proxy.Nomen.Rank != Rank.Hidden)
        {
          if (!unspecifiedObjectIds.Contains(proxy.Id))
          {
            // Objects are grouped into Components, Parameters or Other by type, which the picker's
            // filters rely on.
            string section = "Other";
            if (typeof(Component).IsAssignableFrom(proxy.Type))
              section = "Components";
            else if (typeof(IParameter).IsAssignableFrom(proxy.Type))
              section = "Parameters";

            var nomen = proxy.Nomen;

            content.Add(new Grasshopper2.UI.ContentBrowser.Content
            (
              nomen: new Nomen(nomen.Name, nomen.Info, nomen.Chapter, section, 0, Rank.Normal),
              icon: proxy.Icon,
              tag: proxy.Id
            ));
          }
        }
      }

      return content;
    }

    /// <summary>
    /// Creates a new, empty in-depth topic file.
    /// </summary>
    public static void CreateNewTopicFile()
    {
      // Without an authoring folder the prompt is never shown.
      if (DefaultFolderStructure is null) return;

      // The prompt starts with the sample text "Title, Category" to show the expected format.
      var text = NewContentDialog.Ask
      (
        owner: Grasshopper2.UI.Editor.ThisOrRhino,
        title: "New In-Depth Topic",
        prompt: "Specify a new topic title and category.",
        text: "Title, Category"
      );

      if (text is not null)
      {
        try
        {
          var structure = DefaultFolderStructure;
          if (structure is null) return;
          
          // Split by common category separator.
          string category = string.Empty;
          // Text is split at commas: "Data Trees, Basics, Extra" gives title "Data Trees" and
          // category "Basics", and anything after the second comma is dropped. Without a comma the
          // whole text is the title and the category is empty.
          if (text.Contains(","))
          {
            var split = text.Split(',');
            text = split[0].Trim();
            category = split[1].Trim();
          }

          // The topic suggests its own file path in the Create-state folder, as terms do.
          var topic = new Topic(title: text, category: category);

          var root = structure.GetTopicFolder(ProcessState.Create);
          var path = topic.SuggestedFilePath(root);

          // An existing file at that path is opened instead of a new topic; a null path means the
          // topic has no file yet.
          if (File.Exists(path)) topic = Topic.LoadFromFile(path);
          else path = null; // Start new file.

          new Grasshopper2.DocumentationEditor.Editor(topic, path, Database, structure)
          {
            Owner = Grasshopper2.UI.Editor.ThisOrRhino
          }.Show();

          SwapContent(topic);
        }
        catch (Exception ex)
        {
          Logger.Add(ex, "CreateNewTopicFile");
        }
      }
    }

    /// <summary>
    /// Replaces a content item in the current database.
    /// </summary>
    public static void SwapContent(DocumentationPlatform.Content content)
    {
      // Goes through the Database property, so an expired database is rebuilt first.
      Database.SwapInContent(content);
    }

    /// <summary>
    /// Restores a content item in the current database.
    /// </summary>
    public static void RestoreContent(DocumentationPlatform.Content content)
    {
      // Also goes through the Database property and undoes a swap made by SwapContent.
      Database.SwapOutContent(content);
    }
    #endregion
  }
}
