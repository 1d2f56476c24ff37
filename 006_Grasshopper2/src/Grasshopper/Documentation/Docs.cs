using DocumentationPlatform;
using DocumentationPlatform.Display;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Components;
using Grasshopper.Diagnostics;
using Grasshopper.DocumentationEditor;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.Parameters;
using Grasshopper.UI;
using Grasshopper.UI.ContentBrowser;
using Grasshopper.UI.Icon;
using MathNet.Symbolics;
using Rhino.UI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using SD = System.Drawing;
using Content = DocumentationPlatform.Content;
namespace Grasshopper.Documentation
{
  /// <summary>
  /// Provides access to the documentation platform.
  /// </summary>
  public static class Docs
  {
    #region [fields]

    /// <summary>
    /// Guards both the creation of the database and the one-time build of the painter table, so
    /// concurrent callers never build either twice.
    /// </summary>
    private static readonly object _lock = new object();
    /// <summary>
    /// Held weakly, so the database can be collected when nothing else references it. The next
    /// Database access then builds a fresh instance and reloads all folders.
    /// </summary>
    private static WeakReference<Database> _database;
    private static readonly Dictionary<Guid, Spec> _autoSpecs = new Dictionary<Guid, Spec>();
    /// <summary>
    /// Holds the content injected by SwapContent, one entry per identifier. The most recent swap
    /// for an identifier replaces any earlier one.
    /// </summary>
    private static readonly Dictionary<ContentIdentifier, Content> _swapped = new Dictionary<ContentIdentifier, Content>();
    /// <summary>
    /// Maps image names to static Painter methods tagged with PainterAttribute. It stays null until
    /// the first PaintImage call that is not a special "key=value" name.
    /// </summary>
    private static Dictionary<string, MethodInfo> _painters;

    #endregion

    #region [properties]

    /// <summary>
    /// Gets the path to where we typically keep our documentation images.
    /// </summary>
    public static string ImageCacheFolder => $"{Folders.RoamingAppDataFolder}Documentation{Path.DirectorySeparatorChar}Images{Path.DirectorySeparatorChar}";

    /// <summary>
    /// Gets an initialized documentation database.
    /// </summary>
    public static Database Database
    {
      get
      {
        // The whole check-and-build runs under the lock, so a collected database is rebuilt
        // exactly once even when several threads ask at the same moment.
        lock (_lock)
        {
          // TryGetTarget fails once the previous database has been garbage collected. Execution
          // then falls through and builds a replacement.
          if (_database != null && _database.TryGetTarget(out var database))
            return database;

          // Handlers and settings are attached before any directory is loaded, so SpecLoaded and
          // SpecsLoaded fire for the very first load as well.
          database = new Database();

          database.SpecLoaded += SpecLoadedHandler;
          database.SpecsLoaded += SpecsLoadedHandler;

          // Registers the .ghz extension with the database and routes image requests through
          // PaintImage.
          database.AddExtension(".ghz");
          database.AddPainter(PaintImage);
          database.CssStyling = StandardCss();
          database.ImageFolder = ImageCacheFolder;

          // These three events let documentation content ask for hot spots on file previews and
          // for preset lists or tables, which are built on demand from live component data.
          database.HotSpotsRequired += HotSpotResolver;
          database.PresetListRequired += PresetListResolver;
          database.PresetTableRequired += PresetTableResolver;

          // The standard folder is loaded before the work-in-progress folder. Either one is
          // skipped when its path is null, empty or whitespace.
          string documentationFolder = GetStandardFolder();
          if (!string.IsNullOrWhiteSpace(documentationFolder))
            database.LoadDirectory(documentationFolder);

          string inDevelopmentFolder = Folders.DocumentationWipFolder(false);
          if (!string.IsNullOrWhiteSpace(inDevelopmentFolder))
            database.LoadDirectory(inDevelopmentFolder);

          // The weak reference is stored only after loading finishes, and the local variable keeps
          // the database alive while it is returned.
          _database = new WeakReference<Database>(database);
          return database;
        }
      }
    }

    #endregion

    #region [extension handlers]

    /// <summary>
    /// Turns the regions found in a file preview into clickable hot spots. Each region i pairs with
    /// ids[i] and captions[i].
    /// </summary>
    private static void HotSpotResolver(object sender, HotSpotsEventArgs e)
    {
      // If no preview data can be produced, the event is left without hot spots.
      if (!Painter.HotSpotFilePreview(e.FilePath, out var regions, out var ids, out var captions))
        return;

      if (!regions.IsNullOrEmpty())
      {
        for (int i = 0; i < regions.Length; ++i)
        {
          var r = new SD.RectangleF(regions[i].X, regions[i].Y, regions[i].Width, regions[i].Height);
          string url = $"spec://{ids[i].ToString().Replace("-", string.Empty)}";
          e.AddHotSpot(new ImageHotSpot(r, ids[i], captions[i], url));
        }
      }
    }

    /// <summary>
    /// Fills the event with a CommonMark bullet list of the presets on the addressed parameter.
    /// When there are no presets, the content is an empty string.
    /// </summary>
    private static void PresetListResolver(object sender, PresetsEventArgs e)
    {
      e.Content = PresetsToCommonMarkList(HarvestPresets(e.ComponentId, e.InputIndex, e.OutputIndex));
    }

    private static void PresetTableResolver(object sender, PresetsEventArgs e)
    {
      e.Content = PresetsToCommonMarkTable(HarvestPresets(e.ComponentId, e.InputIndex, e.OutputIndex));
    }

    /// <summary>
    /// Finds the presets of one parameter by building a throwaway instance of the object with the
    /// given id. A non-negative, in-range input index is used first; otherwise the output index is
    /// tried.
    /// </summary>
    private static IPresets HarvestPresets(Guid id, int input, int output)
    {
      var caster = ObjectProxies.FindById(id)?.Emit(null);
      if (caster is Component c)
      {
        // If the input index is valid, the output index is never looked at. Callers pass a
        // negative input index to address an output instead.
        if (input >= 0 && input < c.Parameters.InputCount)
          return c.Parameters.Input(input).PresetsWeak;
        if (output >= 0 && output < c.Parameters.OutputCount)
          return c.Parameters.Output(output).PresetsWeak;
      }

      // Reached when the id resolves to no Component or both indices are out of range. Both preset
      // formatters turn null into an empty string.
      return null;
    }

    #endregion

    #region [local standard paths]

    /// <summary>
    /// Gets the path to the local documentation folder, or null if no
    /// standard folder configuration can be detected.
    /// </summary>
    private static string GetStandardFolder()
    {
      // Primary method.
      string folder = Folders.DocumentationFolder;
      // The folder lookup tries four sources in order: the configured documentation folder, a
      // Grasshopper2Documentation folder beside or above the assembly, a previously saved user
      // folder, and finally a folder dialog.
      if (Directory.Exists(folder))
        return folder;

      // Binary branching.
      try
      {
        // Climbs from the assembly's folder towards the root, checking each level for a
        // Grasshopper2Documentation subfolder.
        string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        while (!string.IsNullOrEmpty(dir))
        {
          string sub = Path.Combine(dir, "Grasshopper2Documentation");
          if (Directory.Exists(sub))
            return sub;

          // At the filesystem root, GetParent returns null, so the walk ends in an exception that
          // the surrounding empty catch absorbs. The search then moves on to the saved-settings
          // step.
          dir = Directory.GetParent(dir).FullName;
        }
      }
      catch { }

      // Previously specified 'custom' folder.
      SettingsFile settings = SettingsFile.InDefaultFolder("Documentation");
      // UserFolder is written only by the dialog step below, so a folder the user picked once is
      // found here on later runs without prompting again.
      folder = settings.Get("UserFolder", string.Empty);
      if (Directory.Exists(folder))
        return folder;

      // Lastly, ask the user directly!
      var selector = new SelectFolderDialog
      {
        Title = "Select Documentation Folder. It should be called 'Grasshopper2Documentation'…"
      };

      // The dialog starts in the plugin folder when that folder exists.
      if (Directory.Exists(Folders.PluginFolder))
        selector.Directory = Folders.PluginFolder;

      // Cancelling the dialog gives an empty string, which fails the Directory.Exists check, so
      // the method returns null.
      folder = selector.ShowDialog(RhinoEtoApp.MainWindow) == DialogResult.Ok ? 
        selector.Directory : string.Empty;

      // Only a folder that exists is remembered in the settings, and it is also returned at once.
      if (Directory.Exists(folder))
      {
        settings.Set("UserFolder", folder);
        return folder;
      }

      return null;
    }

    #endregion

    #region [database handlers]

    /// <summary>
    /// Fills in a freshly loaded spec from the object proxy with the same id: icon, name, category
    /// and sub-category. It also replaces the "[tooltip]" placeholder in the content.
    /// </summary>
    private static void SpecLoadedHandler(object sender, SpecLoadedEventArgs e)
    {
      // A spec that already carries a name is left untouched, and so are specs whose id matches no
      // proxy.
      if (e.Spec.Name != null)
        return;

      var proxy = ObjectProxies.FindById(e.Spec.Id);
      if (proxy == null)
        return;

      e.Spec.Icon = proxy.Icon;
      e.Spec.Name = proxy.Nomen.Name;
      e.Spec.Category = proxy.Nomen.Chapter;
      e.Spec.SubCategory = proxy.Nomen.Section;

      // Each "[tooltip]" placeholder in the simple or advanced content becomes the proxy's info
      // text, or an empty string when no proxy is found.
      if (e.Spec.ContentSimple.Contains("[tooltip]") || e.Spec.ContentAdvanced.Contains("[tooltip]"))
      {
        var p2 = ObjectProxies.FindById(e.Spec.Id);
        if (p2 == null)
          e.Spec.FindReplaceContent("[tooltip]", string.Empty);
        else
          e.Spec.FindReplaceContent("[tooltip]", p2.Nomen.Info);
      }
    }

    /// <summary>
    /// Runs after a batch of specs has loaded. When the AutomaticDocumentationContent setting is
    /// on, it fills gaps with generated specs.
    /// </summary>
    private static void SpecsLoadedHandler(object sender, SpecsLoadedEventArgs e)
    {
      if (!Settings.AutomaticDocumentationContent.Value)
        return;

      foreach (var proxy in ObjectProxies.Proxies)
      {
        // Hidden objects and objects that already have a loaded spec are skipped. Every other
        // proxy gets the cached or newly generated automatic spec.
        if (proxy.Nomen.Rank != Rank.Hidden && !e.IsLoaded(proxy.Id))
          e.Load(CreateAutomaticSpec(proxy.Id));
      }
    }

    /// <summary>
    /// Builds, or returns from cache, a spec whose content comes from tooltip text. Ids with no
    /// proxy still get a placeholder spec named "Unknown", and that placeholder is cached too.
    /// </summary>
    internal static Spec CreateAutomaticSpec(Guid id)
    {
      // A cache hit returns the earlier instance, even if the proxies have changed since it was
      // built.
      if (_autoSpecs.TryGetValue(id, out var spec))
        return spec;

      var proxy = ObjectProxies.FindById(id);
      // These defaults survive only when the id has no proxy.
      string content = "This is an unknown object which isn't available in Grasshopper at the moment.";
      string name = "Unknown";
      string chapter = "Unknown";
      string section = "Unknown";

      if (proxy != null)
      {
        name = proxy.Nomen.Name;
        chapter = proxy.Nomen.Chapter;
        section = proxy.Nomen.Section;

        var sb = new StringBuilder();
        // The generated content starts with a warning banner, followed by the object's info text
        // and, for components, the parameter lists from ComponentContent.
        sb.AppendLine("⚠\uFE0F _This content is auto-generated from tooltips._ ⚠\uFE0F");
        sb.AppendLine();
        sb.AppendLine(proxy.Nomen.Info);
        sb.AppendLine();

        // Emit(null) creates an instance only to read its parameters. Non-component objects get
        // just the banner and the info text.
        if (proxy.Emit(null) is Component c)
          sb.Append(ComponentContent(c));

        content = sb.ToString();
      }

      // Automatic specs are marked with the Write process state.
      spec = new Spec(id, content, null, null, null, null, null, "[GH] 2.0 Documentation Platform", null, ProcessState.Write)
      {
        Name = name,
        Category = chapter,
        SubCategory = section,
        Icon = proxy?.Icon
      };

      // The empty catch swallows a duplicate-key error if the id was added between the cache check
      // and this point. In that case the spec just built is still returned.
      try
      {
        _autoSpecs.Add(id, spec);
      }
      catch { }

      return spec;
    }

    /// <summary>
    /// Writes numbered CommonMark lists of input and then output parameters, each followed by an
    /// indented list of its presets. For example, a first input named Radius gives "1. *Radius* → "
    /// and then its info text.
    /// </summary>
    internal static string ComponentContent(Component component)
    {
      var sb = new StringBuilder();

      if (component.Parameters.InputCount > 0)
      {
        sb.AppendLine("Input parameters:");
        int i = 1;
        foreach (var p in component.Parameters.Inputs)
        {
          sb.AppendLine($"{i++}. *{p.DisplayName}* → {p.Nomen.Info}");
          // The four-space prefix nests the preset bullets under the numbered parameter item.
          sb.Append(PresetsToCommonMarkList(p.PresetsWeak, "    -"));
        }

        sb.AppendLine();
      }

      if (component.Parameters.OutputCount > 0)
      {
        sb.AppendLine("Output parameters:");
        int i = 1;
        foreach (var p in component.Parameters.Outputs)
        {
          sb.AppendLine($"{i++}. *{p.DisplayName}* → {p.Nomen.Info}");
          sb.Append(PresetsToCommonMarkList(p.PresetsWeak, "    -"));
        }
        sb.AppendLine();
      }

      return sb.ToString();
    }

    #endregion

    #region [GhIO document presets]

    /// <summary>
    /// Formats presets as bullet lines of the form "prefix `value` → name". It returns an empty
    /// string for null or empty preset sets.
    /// </summary>
    private static string PresetsToCommonMarkList(IPresets presets, string listPrefix = " -")
    {
      if (presets == null || presets.Count == 0)
        return string.Empty;

      int nameLength = 0;
      int valueLength = 0;
      // The first pass finds the widest value text, with a null value counting as the four
      // characters "null", so the second pass can pad every value to that width.
      foreach (var preset in presets.AllPresets)
      {
        nameLength = Math.Max(nameLength, preset.Name.Length);
        valueLength = Math.Max(valueLength, (preset.Value?.ToString() ?? "null").Length);
      }

      var sb = new StringBuilder();
      foreach (var preset in presets.AllPresets)
      {
        sb.Append(listPrefix + " ");
        // Values are left-padded with the figure space U+2007, which has the width of a digit, so
        // the arrows line up. For example, with values 1 and 100 the width is 3, and 1 gets two
        // figure spaces before it.
        sb.Append("`" + (preset.Value?.ToString() ?? "null").PadLeft(valueLength, '\u2007') + "`");
        sb.Append(" → ");
        sb.AppendLine(preset.Name);
      }

      return sb.ToString();
    }

    /// <summary>
    /// Formats presets as a three-column CommonMark table: value, name and info.
    /// </summary>
    private static string PresetsToCommonMarkTable(IPresets presets)
    {
      if (presets == null || presets.Count == 0)
        return string.Empty;

      var sb = new StringBuilder();
      sb.AppendLine("| Value | Name | Info |");
      // The colon placement right-aligns the Value column and left-aligns Name and Info.
      sb.AppendLine("|------:|:-----|:-----|");

      foreach (var preset in presets.AllPresets)
      {
        var serial = preset.Value == null ? "null" : preset.Value.ToString();
        // Every cell goes through InjectHtmlEntities. Empty names and empty info get placeholder
        // text, so no cell is ever blank.
        serial = Database.InjectHtmlEntities(serial);

        var pName = preset.Name;
        if (string.IsNullOrWhiteSpace(pName))
          pName = "<unnamed>";
        pName = Database.InjectHtmlEntities(pName);

        var info = preset.Info;
        if (string.IsNullOrWhiteSpace(info))
          info = "No further details available…";
        info = Database.InjectHtmlEntities(info);


        sb.AppendLine($"| `{serial}` | {pName} | {info} |");
      }

      return sb.ToString();
    }

    #endregion

    #region [css]

    /// <summary>
    /// Builds the documentation stylesheet from the current system window and text colours. Viewers
    /// therefore follow the host's light or dark theme.
    /// </summary>
    private static string StandardCss()
    {
      var shapes = new CssShapes();
      var colours = new CssColours();

      // Global page colours.
      var pageBack = SystemColors.WindowBackground;
      var pageText = SystemColors.ControlText;

      colours.Background = pageBack.ToHex(false);
      colours.TextStrong = pageText.ToHex(false);
      // Hushed text, advanced-section label and advanced background are all derived from the page
      // text and background colours, through MoveTo with factors 0.4, 0.2 and 0.05.
      colours.TextHushed = pageText.MoveTo(pageBack, 0.4f).ToHex(false);
      colours.TextCode = OpenColor.Cyan9.ToHex(false);
      colours.AdvancedLabel = pageBack.MoveTo(pageText, 0.2f).ToHex(false);
      colours.AdvancedEdging = pageText.ToHex(false);
      colours.AdvancedBackground = pageBack.MoveTo(pageText, 0.05f).ToHex(false);

      // Glossary terms.
      colours.TermLink = colours.TextStrong;
      // Links for terms, specs and topics share the strong text colour. Only their hover colours
      // tell them apart: yellow for terms, cyan for specs and pink for topics.
      colours.TermHover = OpenColor.Yellow2.ToHex(false);
      colours.TermHoverBox = OpenColor.Yellow9.ToHex(false);

      // Component specifications.
      colours.SpecLink = colours.TextStrong;
      colours.SpecHover = OpenColor.Cyan1.ToHex(false);
      colours.SpecHoverBox = OpenColor.Cyan8.ToHex(false);

      // In-depth topics.
      colours.TopicLink = colours.TextStrong;
      colours.TopicHover = OpenColor.Pink1.ToHex(false);
      colours.TopicHoverBox = OpenColor.Pink8.ToHex(false);

      // The CSS is built once, when the database is created. A theme change afterwards is picked
      // up only by a newly built database.
      return CssBuilder.Standard(colours, shapes).ToString();
    }

    #endregion

    #region [windows]

    /// <summary>
    /// Gets or sets the serving documentation content browser.
    /// </summary>
    private static Form _documentationContentBrowser;

    /// <summary>
    /// Creates and shows a new documentation viewer. A new viewer
    /// will be generated even if there is a pre-existing viewer up already.
    /// </summary>
    public static Form ShowNewWindow(string content)
    {
      // A null argument is treated like an empty string, which shows the home page.
      content = content ?? string.Empty;
      // The lowercased, trimmed tag picks the view. A parseable Guid loads a spec, "word:" or
      // "term:" a term, "topic:" a topic and "search:" a search; empty text, "home", "homepage" or
      // "start" show the home page. Anything else is searched as the original, untrimmed text.
      string tag = content.ToLowerInvariant().Trim();
      // Each call creates a new viewer, owned by the editor window or else the Rhino window.
      var showText = new Viewer { Owner = UI.Editor.ThisOrRhino };

      // View specific id as main content.
      if (Guid.TryParse(tag, out var id))
        showText.LoadSpec(id);

      // View specific term as main content.
      else if (tag.StartsWith("word:") || tag.StartsWith("term:"))
        showText.LoadTerm(tag.Substring(5));

      // View specific topic as main content.
      else if (tag.StartsWith("topic:"))
        showText.LoadTopic(tag.Substring(6));

      // Search for content.
      else if (tag.StartsWith("search:"))
        showText.LoadSearch(tag.Substring(7));

      // Search for nothing = show homepage.
      else if (tag == null || tag == string.Empty || tag == "home" || tag == "homepage" || tag == "start")
      { }

      // Unknown = search.
      else
        showText.LoadSearch(content);

      // Show is not modal, so the viewer is returned while it stays open.
      showText.Show();
      return showText;
    }

    /// <summary>
    /// Displays documentation specific to a given topic.
    /// </summary>
    public static Form ShowTopicInNewWindow(string topicTitle)
    {
      // Like the other ShowXInNewWindow methods, this never reuses an open viewer.
      var showTopic = new Viewer { Owner = UI.Editor.ThisOrRhino };
      showTopic.LoadTopic(topicTitle);
      showTopic.Show();
      return showTopic;
    }

    /// <summary>
    /// Displays documentation specific to a given spec.
    /// </summary>
    public static Form ShowSpecInNewWindow(Guid specIdentifier)
    {
      // A new viewer is created on every call, even when one is already showing this spec.
      var showSpec = new Viewer { Owner = UI.Editor.ThisOrRhino };
      showSpec.LoadSpec(specIdentifier);
      showSpec.Show();
      return showSpec;
    }

    /// <summary>
    /// Displays documentation specific to a given glossary word.
    /// </summary>
    public static Form ShowTermInNewWindow(string termWord)
    {
      // The term is passed as given; only ShowNewWindow lowercases its input.
      var showTerm = new Viewer { Owner = UI.Editor.ThisOrRhino };
      showTerm.LoadTerm(termWord);
      showTerm.Show();
      return showTerm;
    }

    /// <summary>
    /// Creates and shows a new exporter form. A new exporter form will be
    /// generated even if there is a pre-existing form.
    /// </summary>
    public static Form ShowExportWindow()
    {
      // Unlike the viewers, the exporter is created with no owner set.
      var export = new Exporter();
      export.Show();
      return export;
    }

    /// <summary>
    /// This event is raised every time a custom image is being requested
    /// by an <see cref="IDocumentationExtension"/>.
    /// </summary>
    public static event EventHandler<ImageRequestEventArgs> ImageRequest;

    /// <summary>
    /// Painter callback for the database. It writes an image named by the documentation to the
    /// given path and reports whether any source produced it.
    /// </summary>
    private static bool PaintImage(string name, string path)
    {
      // Lookup order: "key=value" special names first, then attribute-tagged Painter methods, then
      // ImageRequest subscribers.
      if (PaintSpecialImage(name, path))
        return true;

      // Double-checked initialisation. The outer null test avoids taking the lock on every call,
      // and the inner test stops a second thread from rebuilding the table.
      if (_painters == null)
      {
        lock (_lock)
        {
          if (_painters == null)
            _painters = FindPainterDelegates();
        }
      }

      // A painter method is called statically with the target path as its single argument, and is
      // assumed to have written the file.
      if (_painters.TryGetValue(name, out var painter))
      {
        painter.Invoke(null, new object[] { path });
        return true;
      }

      // Subscribers are called one by one, so a handler that throws is logged and skipped instead
      // of stopping the rest.
      if (ImageRequest is EventHandler<ImageRequestEventArgs> requests)
      {
        var request = new ImageRequestEventArgs(name);
        var calls = requests.GetInvocationList();

        foreach (var call in calls)
        {
          try
          {
            // The first handler that sets an Image wins. That image is saved to the path and no
            // later handlers run.
            call.DynamicInvoke(new object[] { null, request });
            if (request.Image != null)
            {
              request.Image.Save(path);
              return true;
            }
          }
          catch (Exception ue)
          {
            Logger.Add(ue, "Documentation Image Request event.");
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Handles generated images whose names carry a "key=" prefix. The text after the prefix is
    /// handed to the matching Painter preview method.
    /// </summary>
    private static bool PaintSpecialImage(string name, string path)
    {
      // Names without "=" skip the prefix checks at once and fall through to the painter table.
      if (!name.Contains("="))
        return false;

      if (name.StartsWith("obj=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintObjectPreview(name.Substring("obj=".Length), path);

      if (name.StartsWith("file=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintFilePreview(name.Substring("file=".Length), path);

      if (name.StartsWith("icon=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintIconPreview(name.Substring("icon=".Length), path);

      // Term and topic icons use only the first character after the prefix, drawn in yellow for
      // terms and pink for topics.
      if (name.StartsWith("term=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintCharIcon(name["term=".Length], path, OpenColor.Yellow7, OpenColor.Yellow3);

      if (name.StartsWith("topic=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintCharIcon(name["topic=".Length], path, OpenColor.Pink6, OpenColor.Pink3);

      if (name.StartsWith("func=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintFunctionPreview(name.Substring("func=".Length), path);

      if (name.StartsWith("pdf=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintDistributionPreview(name.Substring("pdf=".Length), path);

      if (name.StartsWith("colour=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintColourPreview(name.Substring("colour=".Length), path);

      if (name.StartsWith("gradient=", StringComparison.OrdinalIgnoreCase))
        return Painter.PaintGradientPreview(name.Substring("gradient=".Length), path);

      return false;
    }

    /// <summary>
    /// Scans Painter's static methods, public and non-public, for PainterAttribute and indexes them
    /// by ImageName.
    /// </summary>
    private static Dictionary<string, MethodInfo> FindPainterDelegates()
    {
      var output = new Dictionary<string, MethodInfo>();

      // Reflection runs only once per process, because the result is stored in _painters.
      var methods = typeof(Painter).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

      foreach (var m in methods)
      {
        var attribute = m.GetCustomAttribute<PainterAttribute>();
        if (attribute == null)
          continue;

        // On a duplicate image name, the first method found keeps the slot and the duplicate is
        // only logged.
        if (output.ContainsKey(attribute.ImageName))
          Logger.Add(Level.Error, $"Duplicate documentation painter target: {attribute.ImageName}");
        else
          output.Add(attribute.ImageName, m);
      }

      return output;
    }

    #endregion

    #region [edit & browse]

    /// <summary>
    /// Gets the editor's default documentation folder structure.
    /// </summary>
    internal static FolderStructure DefaultFolderStructure
    {
      // Returns null after logging when the work-in-progress folder structure cannot be created.
      // Every caller returns early on null.
      get
      {
        try
        {
          // A new FolderStructure is built on every access, so callers always see the current
          // folder state.
          return new FolderStructure(Folders.DocumentationWipFolder(true));
        }
        catch (Exception e)
        {
          Logger.Add(e, $"{nameof(Docs)}.{nameof(DefaultFolderStructure)}" + "{ get; }");
          return null;
        }
      }
    }

    /// <summary>
    /// Pick local documentation content to edit.
    /// </summary>
    public static void EditDocumentationContent()
    {
      // Shows a modal picker over local documentation files. Each item selected when the dialog
      // closes with OK opens in its own editor.
      var structure = DefaultFolderStructure;
      if (structure == null)
        return;
      var settings = SettingsFile.InDefaultFolder("DocumentationEditor");

      // Build content browser contents.
      CreatePickerContent(structure, out var view, out var filter, out var set);
      // Process-state categories and content-kind filters come from CreatePickerContent, so this
      // dialog and the floating browser offer the same choices.
      var (dialog, picker) = Picker.AsDialog(view, filter, set, sortTags: true);
      dialog.Owner = UI.Editor.ThisOrRhino;
      dialog.Title = "Pick one or more files to edit";
      dialog.Width = settings.Get("PickerWidth", 500);
      dialog.Height = settings.Get("PickerHeight", 300);

      // The picker size is tracked through SizeChanged, because RememberPicker runs after the
      // modal dialog has closed.
      Size size = picker.Size;
      picker.SizeChanged += (_, __) => size = picker.Size;
      if (dialog.ShowModal() == DialogResult.Ok)
      {
        // Sizes and filter choices are saved only when the dialog ends with OK.
        RememberPicker(picker, size);

        foreach (var content in picker.SelectedItems)
          OpenDocumentationContent(content, structure);
      }
    }

    /// <summary>
    /// Pick local documentation content to edit.
    /// </summary>
    public static void BrowseDocumentationContent()
    {
      // Only one floating browser may exist at a time. A second request returns while the first
      // one is open.
      if (BrowserVisible)
        return;

      var structure = DefaultFolderStructure;
      if (structure == null)
        return;
      var settings = SettingsFile.InDefaultFolder("DocumentationEditor");

      // Build content browser contents.
      CreatePickerContent(structure, out var view, out var filter, out var set);
      var (form, picker) = Picker.AsFloatingForm(view, filter, set, sortTags: true);
      form.Owner = RhinoEtoApp.MainWindow;
      form.Title = "Unfinished Documentation Content";
      form.Width = settings.Get("PickerWidth", 500);
      form.Height = settings.Get("PickerHeight", 300);

      // Custom event handling.
      picker.ContentGrid.SelectionAccepted += (_, e) =>
      {
        // Accepting a selection in the grid opens each chosen file in an editor. The browser
        // itself stays open.
        foreach (var content in e.Selection)
          OpenDocumentationContent(content, structure);
      };

      // Settings are saved on Closing, while the form and picker still exist. The static reference
      // is cleared only on Closed, which lets a new browser open later.
      form.Closing += (_, __) => RememberPicker(settings, picker, form.Size);
      // Clearing the field makes BrowserVisible false again.
      form.Closed += (_, __) => _documentationContentBrowser = null;

      _documentationContentBrowser = form;
      form.Show();
    }

    /// <summary>
    /// Gets whether the serving documentation content browser is already being shown.
    /// </summary>
    public static bool BrowserVisible => _documentationContentBrowser != null;

    /// <summary>
    /// Opens documentation content in the selected item.
    /// </summary>
    private static void OpenDocumentationContent(UI.ContentBrowser.Content contentItem, FolderStructure structure)
    {
      // Item tags hold file paths, set by CreatePickerContent. Items whose tag is not a string are
      // ignored.
      if (contentItem.Tag is string path)
      {
        try
        {
          // Load content item from file.
          Content content = null;
          // The file extension picks the loader, compared in lowercase. Any extension other than
          // .term, .spec or .topic returns without opening an editor.
          switch (Path.GetExtension(path).ToLowerInvariant())
          {
            case ".term": content = Term.LoadFromFile(path); break;
            case ".spec": content = Spec.LoadFromFile(path); break;
            case ".topic": content = Topic.LoadFromFile(path); break;
            default: return;
          }

          // Create documentation editor.
          new DocumentationEditor.Editor(content, path, Database, structure)
          {
            // Editors are owned by the Rhino main window and share the current Database and folder
            // structure. Load or editor errors are logged, not thrown.
            Owner = RhinoEtoApp.MainWindow
          }.Show();
        }
        catch (Exception e)
        {
          Logger.Add(e, $"{nameof(Docs)}.{nameof(OpenDocumentationContent)}()");
        }
      }
    }

    /// <summary>
    /// Creates the grid and categories for the documentation content pickers.
    /// </summary>
    private static void CreatePickerContent(FolderStructure structure,
      out Options categories, out Options filters, out ContentSet content)
    {
      //
      // create picker categories.
      //
      var settings = SettingsFile.InDefaultFolder("DocumentationEditor");
      // One category per process state. The initial ticks come from settings, with only Create and
      // Proof on by default, and the keys match those written by RememberPicker.
      categories = new Options
      {
        {"Create", "Include newly created content.", StandardIcons.DocumentationState(ProcessState.Create), true, settings.Get("ShowCreate", true) },
        {"Write", "Include content currently being written.", StandardIcons.DocumentationState(ProcessState.Write), true, settings.Get("ShowWrite", false) },
        {"Proof", "Include content in need of proofing.", StandardIcons.DocumentationState(ProcessState.Proof), true, settings.Get("ShowProof", true) },
        {"Review", "Include content requiring review.", StandardIcons.DocumentationState(ProcessState.Review), true, settings.Get("ShowReview", false) },
        {"Finished", "Include finished content.", StandardIcons.DocumentationState(ProcessState.Finished), true, settings.Get("ShowFinished", false) },
        {"Rewrite", "Include content in need of rewriting.", StandardIcons.DocumentationState(ProcessState.Rewrite), true, settings.Get("ShowRewrite", false) },
        {"Postpone", "Include indefinitely postponed content.", StandardIcons.DocumentationState(ProcessState.Postpone), true, settings.Get("ShowPostpone", false) }
      };

      //
      // create picker filters.
      //
      const string termName = "Glossary Terms";
      const string specName = "Component Specifications";
      const string topicName = "In-Depth Topics";

      // One filter per content kind. The display names must match the constants in the AddX
      // helpers and the strings read back in RememberPicker.
      filters = new Options
      {
        {termName, "Include all glossary term files in the browser.", AbstractIcon.FromName("FilterTerm"), true, settings.Get("ShowTerms", true) },
        {specName, "Include all component specification files in the browser.", AbstractIcon.FromName("FilterSpec"), true, settings.Get("ShowSpecs", true) },
        {topicName, "Include all in-depth topic files in the browser.", AbstractIcon.FromName("FilterTopic"), true, settings.Get("ShowTopics", false) }
      };

      //
      // create categories.
      //
      content = new ContentSet(new[] { "Create", "Write", "Proof", "Review", "Finished", "Rewrite", "Postpone" });
      // The out parameter is copied to a local because C# does not let local functions use out
      // parameters; the helpers below add items through this copy.
      var contentInternal = content;
      // Each term item is titled with its file name and placed under its process state as category
      // and "Glossary Terms" as group. The file path is kept as the tag.
      void AddTerms(IEnumerable<string> files, string category, IIcon icon)
      {
        foreach (var file in files)
        {
          var word = Path.GetFileNameWithoutExtension(file);
          string message = $"Glossary file for the word '{word}'.";
          contentInternal.Add(new Nomen(word, message, category, termName, 0, Rank.Normal), icon, file);
        }
      }
      // When a spec file loads and its id matches a proxy, the item takes the proxy's name and
      // icon. Otherwise the file name is used.
      void AddSpecs(IEnumerable<string> files, string category, IIcon icon)
      {
        foreach (var file in files)
        {
          string title = Path.GetFileNameWithoutExtension(file);
          var spec = Spec.LoadFromFile(file);
          if (spec != null)
          {
            // Reading each spec file makes this loop touch the disk once per spec file.
            var proxy = ObjectProxies.FindById(spec.Id);
            if (proxy != null)
            {
              title = proxy.Nomen.Name;
              icon = proxy.Icon;
            }
          }

          string message = $"Component specification file for '{title}'.";
          contentInternal.Add(new Nomen(title, message, category, specName, 0, Rank.Normal), icon, file);
        }
      }
      // A topic's stored title replaces the file name whenever the file loads.
      void AddTopics(IEnumerable<string> files, string category, IIcon icon)
      {
        foreach (var file in files)
        {
          string title = Path.GetFileNameWithoutExtension(file);
          var topic = Topic.LoadFromFile(file);
          if (topic != null)
            title = topic.Title;

          string message = $"In-depth topic file for '{title}'.";
          contentInternal.Add(new Nomen(title, message, category, topicName, 0, Rank.Normal), icon, file);
        }
      }

      var termIcon = AbstractIcon.FromName("TermFile");
      var specIcon = AbstractIcon.FromName("SpecFile");
      var topicIcon = AbstractIcon.FromName("TopicFile");
      // Files are gathered kind by kind, across all seven states, in the same order as the
      // category names given to ContentSet.
      var stateValues = new[] { ProcessState.Create, ProcessState.Write, ProcessState.Proof, ProcessState.Review, ProcessState.Finished, ProcessState.Rewrite, ProcessState.Postpone };

      foreach (var state in stateValues)
        AddTerms(structure.TermFiles(state), state.ToString(), termIcon);
      foreach (var state in stateValues)
        AddSpecs(structure.SpecFiles(state), state.ToString(), specIcon);
      foreach (var state in stateValues)
        AddTopics(structure.TopicFiles(state), state.ToString(), topicIcon);
    }

    /// <summary>
    /// Overload for callers without a settings file: it opens the DocumentationEditor settings and
    /// forwards.
    /// </summary>
    private static void RememberPicker(Picker picker, Size size)
    {
      RememberPicker(SettingsFile.InDefaultFolder("DocumentationEditor"), picker, size);
    }

    /// <summary>
    /// Stores the size and every filter and category tick under the same keys that
    /// CreatePickerContent and the picker windows read, so the next picker opens as this one was
    /// left.
    /// </summary>
    private static void RememberPicker(SettingsFile settings, Picker picker, Size size)
    {
      settings.Set("PickerWidth", size.Width);
      settings.Set("PickerHeight", size.Height);
      // Filters are looked up by display name, so renaming them in CreatePickerContent must be
      // matched here.
      settings.Set("ShowTerms", picker.FilterSelected("Glossary Terms"));
      settings.Set("ShowSpecs", picker.FilterSelected("Component Specifications"));
      settings.Set("ShowTopics", picker.FilterSelected("In-Depth Topics"));
      settings.Set("ShowCreate", picker.CategorySelected("Create"));
      settings.Set("ShowWrite", picker.CategorySelected("Write"));
      settings.Set("ShowProof", picker.CategorySelected("Proof"));
      settings.Set("ShowReview", picker.CategorySelected("Review"));
      settings.Set("ShowFinished", picker.CategorySelected("Finished"));
      settings.Set("ShowRewrite", picker.CategorySelected("Rewrite"));
      settings.Set("ShowPostpone", picker.CategorySelected("Postpone"));
    }

    /// <summary>
    /// Creates a new glossary term in the local documentation folder.
    /// </summary>
    public static void CreateNewTermFile()
    {
      // Ensure folder structure.
      var structure = DefaultFolderStructure;
      // Nothing is created without a folder structure. A cancelled word prompt also stops here.
      if (structure == null)
        return;

      // Gather title.
      if (!Dialogs.ShowEditBox("New Glossary Term", "Specify a new word to add to the glossary.", string.Empty, false, out string title))
        return;

      try
      {
        // Special case where we 'reuse' an existing term (if any).
        var term = new Term(title);
        // If a term file with the suggested name already exists in the Create folder, that file is
        // opened instead of starting a fresh term.
        string dir = structure.GetTermFolder(ProcessState.Create);
        string file = term.SuggestedFilePath(dir);
        // A null file path tells the editor the term has not been saved yet.
        if (File.Exists(file))
          term = Term.LoadFromFile(file);
        else
          file = null;

        new DocumentationEditor.Editor(term, file, Database, structure)
        {
          Owner = UI.Editor.ThisOrRhino
        }.Show();
      }
      catch (Exception e)
      {
        Logger.Add(e, nameof(CreateNewTermFile));
      }
    }

    /// <summary>
    /// Creates a new component specification in the local documentation folder.
    /// </summary>
    public static void CreateNewSpecFile(bool specifyId)
    {
      try
      {
        // Ensure folder structure.
        var structure = new FolderStructure(Folders.DocumentationWipFolder(true));

        // Optionally gather id.
        Guid id = Guid.Empty;
        // Without specifyId the spec keeps Guid.Empty as its id. A cancelled or empty pick also
        // stops here.
        if (specifyId)
        {
          id = PickComponentId(structure);
          if (id == Guid.Empty)
            return;
        }

        // Create default content.
        var spec = new Spec(id);
        // A null path marks the spec as unsaved. The folder structure here is built directly, so a
        // failure is caught and logged by this method's own catch.
        new DocumentationEditor.Editor(spec, null, Database, structure) { Owner = UI.Editor.ThisOrRhino }.Show();
      }
      catch (Exception e)
      {
        Logger.Add(e, nameof(CreateNewSpecFile));
      }
    }

    /// <summary>
    /// Shows a modal picker of objects that are not yet documented and returns the one chosen, or
    /// Guid.Empty on cancel or on any selection other than exactly one item.
    /// </summary>
    private static Guid PickComponentId(FolderStructure structure)
    {
      //
      // Create grid source content.
      //
      var settings = SettingsFile.InDefaultFolder("ComponentPicker");
      var iconC = StandardIcons.Text("C", Vector.Kel.Make(SpecialColour.Foreground), 1f);
      var iconP = StandardIcons.Text("P", Vector.Kel.Make(SpecialColour.Foreground), 1f);
      var iconO = StandardIcons.Text("O", Vector.Kel.Make(SpecialColour.Foreground), 1f);
      var view = new Options
      {
        {"Components", "Include all components in the browser.", iconC, true, settings.Get("ShowComps", true) },
        {"Parameters", "Include all parameters in the browser.", iconP, true, settings.Get("ShowParams", true) },
        {"Other", "Include all other objects in the browser.", iconO, true, settings.Get("ShowOther", true) }
      };

      // Determine which spec ids are already associated.
      var used = new HashSet<Guid>();

      // Ids are marked as used if they appear in the loaded database or in any local spec file, so
      // neither kind of object is offered again.
      foreach (var existing in Database.Specs)
        used.Add(existing.Id);

      // Every local spec file is loaded here just to read its id.
      if (structure != null)
      {
        foreach (var path in structure.SpecFiles())
        {
          var existing = Spec.LoadFromFile(path);
          used.Add(existing.Id);
        }
      }

      // Fill source content.
      var tags = ArrayEx.Convert(ObjectProxies.Chapters.ToArrayUnsafe(), c => c.ChapterTitle);
      // Ribbon chapter titles serve as the tags, and each item's Nomen chapter places it under one
      // of them.
      var set = new ContentSet(tags);
      foreach (var proxy in ObjectProxies.Proxies)
      {
        // Obsolete, hidden and already documented objects are left out.
        if (proxy.Obsolete || proxy.Nomen.Rank == Rank.Hidden || used.Contains(proxy.Id))
          continue; // Skip obsolete, hidden and already documented objects.

        // Select item category.
        string category = "Other";
        // Types deriving from Component count as components and types implementing IParameter as
        // parameters. Everything else is "Other".
        if (typeof(Component).IsAssignableFrom(proxy.Type))
          category = "Components";
        else if (typeof(IParameter).IsAssignableFrom(proxy.Type))
          category = "Parameters";

        // Create content item.
        var nomen = proxy.Nomen;
        set.Add(new Nomen(nomen.Name, nomen.Info, nomen.Chapter, category, 0, Rank.Normal), proxy.Icon, proxy.Id);
      }

      // Create prefix content.
      var filterTitles = tags;
      // One filter per chapter, all ticked and without icons. These are not saved, unlike the kind
      // options.
      var filters = new Options();
      foreach (var title in filterTitles)
        filters.Add(title, $"Include objects in the '{title}' tab.", null, true, true);

      //
      // Execute picker.
      //
      var (dialog, picker) = Picker.AsDialog(filters, view, set, false);
      dialog.Owner = UI.Editor.ThisOrRhino;
      dialog.Title = "Pick a component for a new spec";
      dialog.Width = settings.Get("PickerWidth", 500);
      dialog.Height = settings.Get("PickerHeight", 300);

      // Observe results.
      if (dialog.ShowModal() != DialogResult.Ok)
        return Guid.Empty;

      // Item tags are proxy ids, so the single selected item's tag is unboxed back to a Guid.
      if (picker.SelectedItems.Length == 1)
        return (Guid)picker.SelectedItems[0].Tag;

      return Guid.Empty;
    }

    /// <summary>
    /// Creates a new in-depth topic in the local documentation folder.
    /// </summary>
    public static void CreateNewTopicFile()
    {
      // Ensure folder structure.
      var structure = DefaultFolderStructure;
      if (structure == null)
        return;

      // Gather title.
      if (!Dialogs.ShowEditBox("New In-Depth Topic", "Specify a new topic title and category.", "Title, Category", false, out string value))
        return;

      try
      {
        // Parse topic titles and categories.
        string title, cat;
        // Input is split on commas and only the first two parts are kept. For example, "Meshes,
        // Geometry" gives the title "Meshes" and the category "Geometry", while input without a
        // comma becomes the title with an empty category.
        if (value.Contains(","))
        {
          var split = value.Split(',');
          title = split[0].Trim();
          cat = split[1].Trim();
        }
        else
        {
          title = value;
          cat = string.Empty;
        }

        // Special case where we 'reuse' an existing topic (if any).
        var topic = new Topic(title, cat);
        // As with terms, an existing topic file at the suggested path in the Create folder is
        // reopened instead of being replaced.
        string dir = structure.GetTopicFolder(ProcessState.Create);
        string file = topic.SuggestedFilePath(dir);
        // A null file path tells the editor the topic has no file yet.
        if (File.Exists(file))
          topic = Topic.LoadFromFile(file);
        else
          file = null;

        new DocumentationEditor.Editor(topic, file, Database, structure)
        {
          Owner = UI.Editor.ThisOrRhino
        }.Show();
      }
      catch (Exception e)
      {
        Logger.Add(e, nameof(CreateNewTopicFile));
      }
    }

    #endregion

    #region [content swapping]

    /// <summary>
    /// Raised when <see cref="SwapContent(Content, Content)"/> is called.
    /// </summary>
    public static event EventHandler<ContentSwapEventArgs> ContentSwapped;

    /// <summary>
    /// Acts as its own dispose state.
    /// </summary>
    private sealed class ContentSwapState : IDisposable
    {
      // Represents the content being swapped.
      public ContentSwapState(Content oldContent, Content newContent)
      {
        // The identifier comes from whichever side is not null. When both are given, they must
        // identify the same content or an ArgumentException is thrown.
        OldContent = oldContent;
        NewContent = newContent;

        // Covers a swap that injects content where none existed before.
        if (oldContent == null)
          Id = new ContentIdentifier(newContent);

        else if (newContent == null)
          Id = new ContentIdentifier(oldContent);

        else
        {
          Id = new ContentIdentifier(oldContent);
          if (!Id.Matches(newContent))
            throw new ArgumentException("The Ids of old and new content must match.");
        }
      }

      // Resurrects the old content.
      void IDisposable.Dispose()
      {
        // Repeated Dispose calls do nothing after the first.
        if (IsDisposed)
          return;
        IsDisposed = true;

        // Disposal raises ContentSwapped with new and old reversed, so listeners see a transition
        // back to the original content.
        ContentSwapped?.Invoke(null, new ContentSwapEventArgs(Id, NewContent, OldContent));
      }

      public Content OldContent { get; }
      public Content NewContent { get; }
      public bool IsDisposed { get; private set; }
      public ContentIdentifier Id { get; }
    }

    /// <summary>
    /// Acts as its own dispose state.
    /// </summary>
    private sealed class IdentitySwapState : IDisposable
    {
      // We're not swapping anything.
      public void Dispose() { }
    }

    /// <summary>
    /// Injects new content to be displayed once and every time a matching
    /// content item is requested. This should be used only as a temporary
    /// measure to skirt around potentially large content reloads. Returns
    /// an object which, when disposed, will bring back the old content.
    /// Null can be passed in as the new content element to remove the
    /// last injected content.
    /// </summary>
    public static IDisposable SwapContent(Content oldContent, Content newContent)
    {
      // Equal references, including two nulls, are rejected with an exception before any state
      // changes.
      if (oldContent == newContent)
        throw new ArgumentNullException(nameof(newContent));

      // Content is keyed by the identifier of whichever argument is not null, so the old and new
      // content share one slot.
      var identifier = new ContentIdentifier(oldContent ?? newContent);

      // Find old content.
      if (oldContent == null)
      {
        // When no old content is given, the current content is looked up in the database by the
        // identifier's kind: term, spec or topic.
        if (identifier.IsTermIdentifier)
          oldContent = Database.FindTerm(identifier.Term, true);
        else if (identifier.IsSpecIdentifier)
          oldContent = Database.FindSpec(identifier.Spec);
        else if (identifier.IsTopicIdentifier)
          oldContent = Database.FindTopic(identifier.Topic, true);

        // If the database has nothing, an earlier injected item from _swapped becomes the old
        // content. If the database already returns the new content, nothing changes and a
        // do-nothing disposable is returned.
        if (oldContent == null)
        {
          // Last move would have triggered a dispose.
          _swapped.TryGetValue(identifier, out oldContent);
        }
        else if (oldContent == newContent)
        {
          // No change was necessary.
          return new IdentitySwapState();
        }
      }

      // Clean up any pre-existing swap state.
      _swapped.Remove(identifier);

      // Insert over the top of any pre-existing content item.
      if (newContent != null)
      {
        // Insert new content state.
        _swapped.Add(identifier, newContent);
      }

      // At this point _swapped holds newContent under the identifier, or no entry when newContent
      // is null. The returned state keeps both sides so that disposing it can announce the reverse
      // swap.
      var state = new ContentSwapState(oldContent, newContent);
      // Listeners are told about the forward swap immediately. The returned object raises the
      // reverse notification only when it is disposed.
      ContentSwapped?.Invoke(null, new ContentSwapEventArgs(state.Id, oldContent, newContent));
      return state;
    }

    #endregion
  }
}
