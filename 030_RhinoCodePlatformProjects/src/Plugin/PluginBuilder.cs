using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodePlatform.Projects.Exceptions;
using RhinoCodePlatform.Projects.Toolbars;
using RhinoCodePlatform.Projects.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RhinoCodePlatform.Projects.Plugin
{
  internal sealed class PluginBuilder : BaseBuilder
  {
    public PluginBuilder(BuildInfo buildInfo)
      : base(buildInfo) { }

    /// <summary>
    /// Throws NoPluginContentException when the project has no commands. rhp receives the compiled
    /// bytes, named AssemblyName.rhp. rui stays null unless TryGenerateRUI produces a layout.
    /// </summary>
    public void Build(PluginSolution solution, out BuildFile rhp, out BuildFile rui)
    {
      rhp = null;
      rui = null;

      RhinoCode.Logger.Debug("Creating Rhino plugin project");

      var project = m_buildInfo.Project.CreateRhinoProject();

      PriviZaCommand[] commands = m_buildInfo.Project.GetCommands().ToArray();

      if (commands.Length == 0)
      {
        throw new NoPluginContentException("There are no commands in this project");
      }

      RhinoCode.Logger.Debug($"Rhino toolbar commands count: {commands.Length}");

      // build the source code
      RhinoCode.Logger.Debug("Generating Rhino plugin sources");

      bool isLegacyTemplates = PriviZaProject.IsLegacyHost(m_buildInfo.Target.Host);

      // The resource container stays alive until solution.AddProject has received
      // includeResources, which was built from it.
      using (var resources = new PluginResource())
      {
        List<CompileResource> includeResources = new List<CompileResource>();
        // GeneratePluginSource must run before resources.ToCompileResource, because in non-legacy
        // mode it adds the PROJECT-DATA entry to resources.
        List<CompileSource> sources = new List<CompileSource>()
        {
          GenerateAssemblySource(),
          GeneratePluginSource(project, resources, isLegacyTemplates)
        };

        if (isLegacyTemplates)
        {
          RhinoCode.Logger.Debug("Generating source for embedded libraries");

          var projectLibs = GetTemplateSource("ProjectLibs.cs");

          sources.Add(new CompileSource(projectLibs, "ProjectLibs.cs"));
        }
        else
        {
          sources.Add(GeneratePluginInteropSource());
        }

        foreach (var command in commands)
        {
          sources.Add(GenerateCommandSource(command, isLegacyTemplates));
        }

        // The layout is produced from the project's commands and settings alone, so it does not
        // depend on the compile result.
        TryGenerateRUI(isLegacyTemplates, out rui);

        includeResources.Add(resources.ToCompileResource());

        // CompilePlugin also hands back the plugin icon, which is passed on to the solution.
        rhp = new BuildFile(AssemblyName + ".rhp", CompilePlugin(AssemblyName, sources, includeResources, out PluginIcon icon).ToArray());

        // The .csproj is added only after compilation, so it is not a compile input, but it still
        // goes into the solution project.
        sources.Add(GenerateCSProjSource());

        solution.AddProject(sources, includeResources, icon);
      }
    }

    // methods to generate the plugin sources, interop and commands

    private CompileSource GenerateAssemblySource()
    {
      RhinoCode.Logger.Trace("Generating assembly info sources");

      var info = GetTemplateSource("AssemblyInfo.cs");

      PriviZaProjectIdentity id = m_buildInfo.Project.Identity;
      PublisherIdentity pub = id.Publisher;

      // One version string fills the assembly version, file version and semantic version
      // placeholders alike.
      string version = AssemblyVersion.ToString();
      string name = GetSafeString(AssemblyName);
      string company = GetSafeString(pub.Company);
      string copyright = GetSafeString(id.Copyright);

      info = info.Replace("[[DESCRIPTION-ADDRESS]]", GetSafeString(pub.Address));
      info = info.Replace("[[DESCRIPTION-COUNTRY]]", GetSafeString(pub.Country));
      info = info.Replace("[[DESCRIPTION-EMAIL]]", GetSafeString(pub.Email));
      info = info.Replace("[[DESCRIPTION-PHONE]]", GetSafeString(pub.Phone));
      info = info.Replace("[[DESCRIPTION-ORG]]", company);
      // A null publisher or project Url becomes a null string, which is handed to GetSafeString.
      info = info.Replace("[[DESCRIPTION-WEBSITE]]", GetSafeString(pub.Url?.ToString()));
      info = info.Replace("[[PLUGIN-UPDATE-URL]]", GetSafeString(id.Url?.ToString()));
      info = info.Replace("[[PLUGIN-COPYRIGHT]]", copyright);
      info = info.Replace("[[ASSEMBLY-UUID]]", AssemblyId.ToString());
      info = info.Replace("[[ASSEMBLY-NAME]]", name);
      info = info.Replace("[[ASSEMBLY-TITLE]]", name);
      info = info.Replace("[[ASSEMBLY-VERSION]]", version);
      info = info.Replace("[[ASSEMBLY-FILEVERSION]]", version);
      info = info.Replace("[[ASSEMBLY-SEMANTIC-VERSION]]", version);
      info = info.Replace("[[ASSEMBLY-DESCRIPTION]]", GetSafeString(id.Description));
      info = info.Replace("[[ASSEMBLY-PRODUCT]]", GetSafeString(id.Name));
      info = info.Replace("[[ASSEMBLY-COMPANY]]", company);
      info = info.Replace("[[PLUGIN-COPYRIGHT]]", copyright);

      return new CompileSource(info, "AssemblyInfo.cs");
    }

    private CompileSource GeneratePluginInteropSource()
    {
      RhinoCode.Logger.Debug("Generating plugin interop sources");

      var interop = GetTemplateSource("ProjectInterop.cs");

      return new CompileSource(interop, "ProjectInterop.cs");
    }

    private CompileSource GeneratePluginSource(PriviZaProject project, PluginResource resources, bool isLegacyTemplates)
    {
      RhinoCode.Logger.Debug("Generating command sources");

      var source = GetTemplateSource("ProjectPlugin.cs");

      if (isLegacyTemplates)
      {
        source = source.Replace("[[COPYRIGHT_MESSAGE]]", GetSafeString(m_buildInfo.Project.Identity.Copyright));
      }
      else
      {
        source = source.Replace("[[PROJECT-UUID]]", m_buildInfo.Project.Id.ToString());
        source = source.Replace("[[COMMAND-RESULT-PARAM]]", "commandResult");

        // embedding the project into the binary resources to use in the resource manager during plugin runtime initialization stage
        resources.Add("PROJECT-DATA", PriviZaProject.EncryptProject(project));
      }

      return new CompileSource(source, "ProjectPlugin.cs");
    }

    /// <summary>
    /// Non-legacy hosts use a single template for every language. Legacy hosts pick a template by
    /// language: Python 2, RhinoScript or a Grasshopper definition, with the command text copied
    /// in. Any other legacy language throws ProjectBuildException. The chosen file name then gets
    /// the command's short id as a suffix, so every command compiles as its own file and class.
    /// </summary>
    private CompileSource GenerateCommandSource(PriviZaCommand command, bool isLegacyTemplates)
    {
      RhinoCode.Logger.Debug("Generating command source \"" + command.Title + "\"");

      string source;
      string fileName;

      if (isLegacyTemplates == false)
      {
        RhinoCode.Logger.Debug($"Generating Rhino {m_buildInfo.Target.Host.Version.Major} command source \"{command.Title}\"");

        fileName = "ProjectCommand.cs";
        source = GetTemplateSource(fileName);
      }
      else
      if (LanguageSpec.Python2.Matches(command.LanguageSpec))
      {
        RhinoCode.Logger.Debug("Generating Rhino 7 python command source \"" + command.Title + "\"");

        fileName = "ProjectCommand_Python.cs";
        source = GetTemplateSource(fileName);
        source = source.Replace("[[COMMAND-PYTHON-TEXT]]", command.Text);
      }
      else
      if (PriviZaProjectCode.RhinoScriptSpec.Matches(command.LanguageSpec))
      {
        RhinoCode.Logger.Debug("Generating Rhino 7 rhinoscript command source \"" + command.Title + "\"");

        fileName = "ProjectCommand_RhinoScript.cs";
        source = GetTemplateSource(fileName);
        source = source.Replace("[[COMMAND-RHINOSCRIPT-TEXT]]", command.Text);
      }
      else
      if (command.IsGrasshopper1)
      {
        RhinoCode.Logger.Debug("Generating Rhino 7 grasshopper command source \"" + command.Title + "\"");

        fileName = "ProjectCommand_Grasshopper.cs";
        source = GetTemplateSource(fileName);
        // bool.ToString gives "True" or "False". Lowering it yields the C# literal true or false
        // that replaces the commented placeholder.
        source = source.Replace("/*[[COMMAND-GH-BINARY-SOURCE]]*/", command.IsBinarySource.ToString().ToLower());
        source = source.Replace("[[COMMAND-GH-DEFINITION-TEXT]]", command.Text);
      }
      else
      {
        throw new ProjectBuildException(string.Format(Localization.LocalizeString("Unknown command language for command {0}", 5), command.Title));
      }

      // The first 8 characters of the Guid's default format. For example, an id of 3f2a9c1e-...
      // gives the class suffix 3f2a9c1e and the file name ProjectCommand_3f2a9c1e.cs.
      string shortId = command.Id.ToString().Substring(0, 8);
      source = source.Replace("[[COMMAND-ID]]", command.Id.ToString());
      source = source.Replace("/*[[COMMAND-CLASS]]*/", shortId);
      source = source.Replace("[[COMMAND-NAME]]", command.Title);
      source = source.Replace("[[COMMAND-HELPURL]]", GetSafeString(command.HelpURL.Light.ToString()));
      RhinoCode.Logger.Trace($"Command \"{command.Title}\" kind: {command.Kind}");

      // ScriptRunner is always set. Kind adds Hidden and/or Transparent, any other kind adds
      // nothing, and DoNotRepeat is appended on its own. For example, TransparentAndHidden with
      // DoNotRepeat gives "...ScriptRunner | ...Transparent | ...Hidden | ...DoNotRepeat".
      var style = "Rhino.Commands.Style.ScriptRunner";

      switch (command.Kind)
      {
        case PriviZaCommandKind.Hidden:
          style += " | Rhino.Commands.Style.Hidden";
          break;
        case PriviZaCommandKind.Transparent:
          style += " | Rhino.Commands.Style.Transparent";
          break;
        case PriviZaCommandKind.TransparentAndHidden:
          style += " | Rhino.Commands.Style.Transparent | Rhino.Commands.Style.Hidden";
          break;
      }

      if (command.DoNotRepeat)
      {
        style += " | Rhino.Commands.Style.DoNotRepeat";
      }

      source = source.Replace("/*[[COMMAND-STYLE]]*/", style);
      fileName = fileName.Replace(".cs", "_" + shortId + ".cs");
      RhinoCode.Logger.Trace("Command \"" + command.Title + "\" class id: " + fileName);
      return new CompileSource(source, fileName);
    }

    private CompileSource GenerateCSProjSource()
    {
      var source = GetTemplateSource("ProjectPlugin.csproj");

      source = source.Replace("[[ASSEMBLY-NAME]]", AssemblyName);
      source = source.Replace("[[ASSEMBLY-VERSION]]", AssemblyVersion.ToString());
      source = source.Replace("[[RHINO-VERSION]]", m_buildInfo.Target.Host.Version.Major.ToString());

      var file = AssemblyName + ".csproj";

      RhinoCode.Logger.Trace("Rhino plugin project source name: " + file);

      return new CompileSource(source, file);
    }

    /// <summary>
    /// Collects toolbar icons in the two toolbar formats. A true result means an icon was recorded,
    /// so the macro can reference its icon id. A false result leaves the macro with Guid.Empty.
    /// </summary>
    private interface ITryAddImage
    {
      bool TryAddImage(PluginBuilder builder, Guid id, ImageSet image);
      bool TryAddImage(PluginBuilder builder, PriviZaCommand command);
    }

    /// <summary>
    /// Adds one Toolbar.IconItem.xml fragment per image, carrying the light and dark SVG data.
    /// ToString returns all fragments joined, for the [[ICON-ITEMS]] slot.
    /// </summary>
    private sealed class SVGImages : ITryAddImage
    {
      private readonly BuildInfo      _buildInfo;
      private readonly string         _template;
      private readonly StringBuilder  _xml = new StringBuilder();

      public SVGImages(PluginBuilder builder)
      {
        _buildInfo  = builder.m_buildInfo;
        _template   = builder.GetTemplateSource("Toolbar.IconItem.xml");
      }

      public bool TryAddImage(PluginBuilder builder, Guid id, ImageSet image)
      {
        if (image.HasImage)
        {
          var xml = _template;

          xml = xml.Replace("[[TOOLBAR-ICON-ID]]", id.ToString());
          // An image that is not an Svg contributes an empty string for that theme.
          xml = xml.Replace("[[TOOLBAR-ITEM-ICON-LIGHT-SVG]]", (image.Light as Svg)?.SvgData ?? string.Empty);
          xml = xml.Replace("[[TOOLBAR-ITEM-ICON-DARK-SVG]]", (image.Dark as Svg)?.SvgData ?? string.Empty);

          _xml.AppendLine(xml);

          return true;
        }

        return false;
      }

      public bool TryAddImage(PluginBuilder builder, PriviZaCommand command)
      {
        var image = command.Image;

        // A command without its own image falls back to the icon for its language on the target
        // host version. The entry is keyed by the command's Box.ImageId, the id that
        // PrepareToolbarMacro writes for non-legacy macros.
        if (!image.HasImage && PriviZaProject.TryGetLanguageIcon(_buildInfo.Target.Host.Version, command.LanguageSpec, out SvgSet icon))
        {
          image = icon;
        }

        return TryAddImage(builder, command.Box.ImageId, image);
      }

      public override string ToString()
      {
        return _xml.ToString().TrimEnd();
      }
    }

    /// <summary>
    /// Writes index references into the project identity's toolbar bitmap set. The bitmap data in
    /// each Section comes from that set's Light sections, not from per-command images.
    /// </summary>
    private sealed class PNGImages  : ITryAddImage
    {
      private readonly ILegacyBitmapSet _set;

      public Section S { get; }
      public Section N { get; }
      public Section L { get; }

      public PNGImages(PluginBuilder builder)
      {
        _set = builder.m_buildInfo.Project.Identity.Image.ToolbarIcons;

        var image = builder.m_buildInfo.Project.Identity.Image;

        S = new Section(LegacyBitmapGroup<ILegacyBitmapSection>.Size_S, builder, image.ToolbarIcons.Light.S);
        N = new Section(LegacyBitmapGroup<ILegacyBitmapSection>.Size_N, builder, image.ToolbarIcons.Light.N);
        L = new Section(LegacyBitmapGroup<ILegacyBitmapSection>.Size_L, builder, image.ToolbarIcons.Light.L);
      }

      /// <summary>
      /// Whether an entry is added depends only on whether the id has an index in the light bitmap
      /// set. The same id and index go into all three sections.
      /// </summary>
      public bool TryAddImage(PluginBuilder builder, Guid id, ImageSet a)
      {
        if (_set.Light.TryGetIndex(id, out var index))
        {
          S.AddImage(id, index);
          N.AddImage(id, index);
          L.AddImage(id, index);

          return true;
        }

        return false;
      }

      public bool TryAddImage(PluginBuilder builder, PriviZaCommand command)
      {
        // Keyed by command.Id, which matches the icon id that legacy macros write.
        return TryAddImage(builder, command.Id, command.Image);
      }

      /// <summary>
      /// Builds Toolbar.BitmapItem.xml fragments that map an id to an index, and exposes the
      /// section's bitmap bytes as base64 for the RUI.
      /// </summary>
      public sealed class Section
      {
        private readonly int _size;
        private readonly PluginBuilder _builder;
        private readonly ILegacyBitmapSection _section;
        private readonly string _template;
        private readonly StringBuilder _items = new StringBuilder();

        public Section(int size, PluginBuilder builder, ILegacyBitmapSection section)
        {
          _size     = size;
          _builder  = builder;
          _section  = section;
          _template = builder.GetTemplateSource("Toolbar.BitmapItem.xml");
        }

        public void AddImage(Guid id, int index)
        {
          var xml = _template;

          xml = xml.Replace("[[BITMAP-ITEM-ID]]", id.ToString());
          xml = xml.Replace("[[BITMAP-ITEM-INDEX]]", index.ToString());

          _items.AppendLine(xml);
        }

        public string GetItems()
        {
          return _items.ToString().TrimEnd();
        }

        public string GetItemsData()
        {
          // Base64 lets the binary bitmap data sit inside the RUI XML text.
          return Convert.ToBase64String(_section.GetData());
        }
      }
    }

    /// <summary>
    /// An existing layout file is copied byte for byte and takes precedence. Otherwise a layout is
    /// generated only when GenerateLayoutFile is set. In every other case rui is null and the
    /// result is false. total counts the visible commands plus one when the project image is an
    /// Svg: 3 visible commands and an SVG project icon give 4. With no visible commands but an SVG
    /// icon, total is 1, so generation goes on with zero buttons.
    /// </summary>
    private bool TryGenerateRUI(bool isLegacyRUI, out BuildFile rui)
    {
      var fileName = AssemblyName + ".rui";

      RhinoCode.Logger.Trace("RUI file: " + fileName);

      var commands = m_buildInfo.Project.GetVisibleCommands().ToArray();
      var total    = commands.Length;

      if (m_buildInfo.Project.Identity.Image.HasImage)
      {
        if (m_buildInfo.Project.Identity.Image.Light is Svg)
          total++;
      }

      if (m_buildInfo.Project.Settings.HasLayoutFile)
      {
        // The configured layout path is normalized before reading. File.ReadAllBytes throws if the
        // file cannot be read.
        var file = System.IO.File.ReadAllBytes(m_buildInfo.Project.Settings.LayoutFile.ToNormPath());

        rui = new BuildFile(fileName, file);

        return true;
      }

      if (m_buildInfo.Project.Settings.GenerateLayoutFile)
      {
        return isLegacyRUI == false ?
          TryGenerateToolbar(commands, total, fileName, out rui) :
          TryGenerateToolbar_Legacy(commands, total, fileName, out rui);
      }

      rui = null;

      return false;
    }

    private bool TryGenerateToolbar(PriviZaCommand[] commands, int count, string ruiFile, out BuildFile toolbar)
    {
      var commandItems = new StringBuilder();
      var macroItems = new StringBuilder();
      var images = new SVGImages(this);

      RhinoCode.Logger.Debug("Adding project icon to toolbar");

      var project = m_buildInfo.Project;
      var bar = project.Bar;

      // The project icon is registered under the primary tray box's image id, the same id
      // PrepareToolbarBase writes into [[TOOLBAR-ICON-ID]].
      images.TryAddImage(this, bar.PrimaryTray.Box.ImageId, project.Identity.Image);

      if (count <= 0)
      {
        RhinoCode.Logger.Debug("No commands in the toolbar. Skipping command toolbar buttons");

        toolbar = null;

        return false;
      }

      foreach (var command in commands)
      {
        RhinoCode.Logger.Debug("Prepare toolbar button definition for command \"" + command.Title + "\"");

        // Button and macro fragments are appended in command order. The macro step also records
        // each command's icon in images.
        commandItems.Append(PrepareToolbarButton(command, legacy: false));
        macroItems.Append(PrepareToolbarMacro(command, images, legacy: false));
      }

      var output = PrepareToolbarBase(bar);

      output = output.Replace("[[TOOLBAR-ITEMS]]", commandItems.ToString());
      output = output.Replace("[[MACRO-ITEMS]]", macroItems.ToString());
      output = output.Replace("[[ICON-ITEMS]]", images.ToString());

      // Encoding.UTF8.GetBytes writes no byte-order mark.
      toolbar = new BuildFile(ruiFile, Encoding.UTF8.GetBytes(output));

      return true;
    }

    private bool TryGenerateToolbar_Legacy(PriviZaCommand[] commands, int count, string ruiFile, out BuildFile toolbar)
    {
      var commandItems = new StringBuilder();
      var macroItems = new StringBuilder();
      var images = new PNGImages(this);

      RhinoCode.Logger.Debug("Adding project icon to toolbar");

      // The project icon is registered under the project Id, and only if that id has an index in
      // the bitmap set.
      images.TryAddImage(this, m_buildInfo.Project.Id, m_buildInfo.Project.Identity.Image);

      if (count <= 0)
      {
        RhinoCode.Logger.Debug("No commands in the toolbar. Skipping command toolbar buttons");

        toolbar = null;

        return false;
      }

      foreach (var command in commands)
      {
        RhinoCode.Logger.Debug("Prepare toolbar button definition for command \"" + command.Title + "\"");

        commandItems.Append(PrepareToolbarButton(command, legacy: true));
        macroItems.Append(PrepareToolbarMacro(command, images, legacy: true));
      }

      var output = PrepareToolbarBase_Legacy();

      output = output.Replace("[[TOOLBAR-ITEMS]]", commandItems.ToString());
      output = output.Replace("[[MACRO-ITEMS]]", macroItems.ToString());
      output = output.Replace("[[SMALL-BITMAP-ITEMS]]", images.S.GetItems());
      output = output.Replace("[[SMALL-BITMAP-DATA]]", images.S.GetItemsData());
      output = output.Replace("[[NORMAL-BITMAP-ITEMS]]", images.N.GetItems());
      output = output.Replace("[[NORMAL-BITMAP-DATA]]", images.N.GetItemsData());
      output = output.Replace("[[LARGE-BITMAP-ITEMS]]", images.L.GetItems());
      output = output.Replace("[[LARGE-BITMAP-DATA]]", images.L.GetItemsData());

      toolbar = new BuildFile(ruiFile, Encoding.UTF8.GetBytes(output));

      return true;
    }

    /// <summary>
    /// The group, tray and toolbar ids come from the project's UI bar model, and every title is
    /// AssemblyName.
    /// </summary>
    private string PrepareToolbarBase(PriviZaUIBar bar)
    {
      var output = GetTemplateSource("Toolbar.Plugin.xml");

      output = output.Replace("[[RUI-ID]]", AssemblyId.ToString());
      output = output.Replace("[[TOOLBAR-GROUP-ID]]", bar.Id.ToString());
      output = output.Replace("[[TOOLBAR-GROUP-ITEM-ID]]", bar.PrimaryTray.Id.ToString());
      output = output.Replace("[[TOOLBAR-GROUP-TITLE]]", AssemblyName);
      output = output.Replace("[[TOOLBAR-GROUP-ITEM-TITLE]]", AssemblyName);

      var box = bar.PrimaryTray.Box;

      output = output.Replace("[[TOOLBAR-ID]]", box.Id.ToString());
      output = output.Replace("[[TOOLBAR-ICON-ID]]", box.ImageId.ToString());
      output = output.Replace("[[TOOLBAR-TITLE]]", AssemblyName);

      return output;
    }

    /// <summary>
    /// Every id slot, including [[PLUGIN-ID]], gets AssemblyId, so the group, group item, toolbar
    /// and toolbar icon all share one Guid.
    /// </summary>
    private string PrepareToolbarBase_Legacy()
    {
      var id = AssemblyId.ToString();

      var output = GetTemplateSource("Toolbar.Plugin.xml");

      output = output.Replace("[[RUI-ID]]", id);
      output = output.Replace("[[PLUGIN-ID]]", id);
      output = output.Replace("[[TOOLBAR-GROUP-ID]]", id);
      output = output.Replace("[[TOOLBAR-GROUP-TITLE]]", AssemblyName);
      output = output.Replace("[[TOOLBAR-GROUP-ITEM-ID]]", id);
      output = output.Replace("[[TOOLBAR-GROUP-ITEM-TITLE]]", AssemblyName);
      output = output.Replace("[[TOOLBAR-ID]]", id);
      output = output.Replace("[[TOOLBAR-TITLE]]", AssemblyName);
      output = output.Replace("[[TOOLBAR-ICON-ID]]", id);

      return output;
    }

    /// <summary>
    /// The button references its macro by command id in legacy mode and by the command's Box id
    /// otherwise. This must match the [[MACRO-ITEM-ID]] that PrepareToolbarMacro writes for the
    /// same command.
    /// </summary>
    private string PrepareToolbarButton(PriviZaCommand command, bool legacy)
    {
      var id   = command.Id.ToString();
      var macroId = legacy ? id : command.Box.Id.ToString();
      var output = GetTemplateSource("Toolbar.ToolbarItem.xml");

      output = output.Replace("[[TOOLBAR-ITEM-ID]]", id);
      output = output.Replace("[[TOOLBAR-ITEM-TITLE]]", command.Title);
      output = output.Replace("[[TOOLBAR-ITEM-MACRO-ID]]", macroId);

      return output;
    }

    private string PrepareToolbarMacro(PriviZaCommand command, ITryAddImage images, bool legacy)
    {
      var id = command.Id.ToString();
      var box = legacy ? id : command.Box.Id.ToString();
      var output = GetTemplateSource("Toolbar.MacroItem.xml");
      // The description goes through GetXMLSafeString before insertion into the XML, while the
      // title is inserted as is.
      var tooltip = GetXMLSafeString(command.Description);

      output = output.Replace("[[MACRO-ITEM-ID]]", box);
      output = output.Replace("[[MACRO-ITEM-TITLE]]", command.Title);
      output = output.Replace("[[MACRO-ITEM-TOOLTIP]]", tooltip);
      if (legacy)
      {
        output = output.Replace("[[MACRO-ITEM-HELP]]", tooltip);
        output = output.Replace("[[MACRO-ITEM-BUTTON-TEXT]]", command.Title);
        output = output.Replace("[[MACRO-ITEM-MENU-TEXT]]", command.Title);
      }
      // The macro runs the command by its title. For example, a title of MakeBox gives "!
      // _MakeBox".
      output = output.Replace("[[MACRO-ITEM-SCRIPT]]", "! _" + command.Title);

      // Icons are registered here, as each macro is prepared. Commands with no icon recorded get
      // Guid.Empty as their icon id.
      if (images.TryAddImage(this, command))
      {
        var image = legacy ? id : command.Box.ImageId.ToString();

        RhinoCode.Logger.Trace($"Toolbar button icon for command \"{command.Title}\": {command.Id}");

        output = output.Replace("[[MACRO-ITEM-ICON-ID]]", image);
      }
      else
      {
        output = output.Replace("[[MACRO-ITEM-ICON-ID]]", Guid.Empty.ToString());
      }

      return output;
    }
  }
}
