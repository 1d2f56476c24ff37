/*
 * Builds the Grasshopper plugin assembly (.gha) for a project. It first collects the non-excluded
 * script archives from every component source, rejecting cases the target host cannot load. It
 * then fills text templates with project identity and per-component values. All generated sources
 * share one PluginResource, which receives the project and per-component data through Add calls,
 * so every source must be generated before the resource is turned into a compile resource. After
 * compiling, a .csproj source is appended and the whole set is handed to the solution. Legacy
 * hosts use a Python-only component template with parameters written inline, while other hosts
 * look up each component's data in the resource by its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Extensions;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH1;
using RhinoCodePlatform.GH1.IO;
using Bitmap = Rhino.Runtime.Code.Display.Bitmap;
using RhinoCodePlatform.GH1.Exceptions;
using Rhino.Runtime.Code.Environments;
using Localization = RhinoCodePlatform.Projects.UI.Localization;

namespace RhinoCodePlatform.Projects.Plugin
{
  internal sealed class PluginBuilder_Grasshopper1 : BaseBuilder
  {
    public PluginBuilder_Grasshopper1(BuildInfo buildInfo) : base(buildInfo)
    {
      // Suffix added to the name inherited from BaseBuilder, so a project assembly "Foo" becomes
      // "Foo.Components", which names both the .gha and the .csproj.
      AssemblyName += ".Components";
    }

    public void Build(PluginSolution solution, out BuildFile gha)
    {
      // Stays null unless compilation below returns; every earlier failure throws.
      gha = null;

      RhinoCode.Logger.Debug("Creating Grasshopper plugin project");
      // The project object is only consumed by GeneratePluginSource, which stores it in the
      // resource for non-legacy hosts.
      var project = m_buildInfo.Project.CreateGrasshopper1Project();
      
      // Create Grasshopper server objects list
      var gh1Server = new List<IScriptArchive>();

      // True only for hosts 8.0 to 8.10: 8.10 gives true, while 8.11 and 7.x give false.
      bool isRhino8_10 = m_buildInfo.Target.Host.Version.Major == 8 && m_buildInfo.Target.Host.Version.Minor < 11;

      // Get GH 1 components of each grasshopper document to the Project
      foreach (var source in m_buildInfo.Project.GetComponentSources())
      {
        RhinoCode.Logger.Debug($"Extracting components from grasshopper document @ {source.Uri}");

        // Checked before any scripts are read, so the first source with legacy group params aborts
        // the whole build on those hosts.
        if (isRhino8_10 && source.HasLegacyGroupParams)
        {
          throw new ProjectBuildException(
            string.Format(
              Localization.LocalizeString(
                "Grasshopper legacy RH_IN/RH_OUT params are only supported on Rhino 8.11 or above (\"{0}\")", 6),
              source.Title));
        }

        try
        {
          var supportedLanguages = m_buildInfo.Project.GetSupportedComponentSpecs();
          // Scripts whose exposure is Excluded never reach the plugin; only languages in the
          // supported specs are returned.
          var archives = source.GetScripts(supportedLanguages).Where(s => s.Exposure != ScriptExposure.Excluded);
          foreach (var archive in archives)
          {
            RhinoCode.Logger.Debug("Adding grasshopper component \"" + archive.Name + "\"");
            gh1Server.Add(archive);
          }
        }
        catch (Exception e) when (e is InvalidScriptParameterVersion or InvalidScriptComponentVersion)
        {
          throw new ProjectBuildException(
            string.Format(
              Localization.LocalizeString(
                "Grasshopper file is saved on Rhino 8.9 or earlier. Please re-save the file in Rhino 8.11 or above (\"{0}\")",
                7), source.Title));
        }
      }

      // throw if nothing is added to the project
      if (gh1Server.Count == 0)
      {
        // Also reached when every script in every source was excluded or unsupported.
        throw new Exceptions.NoPluginContentException("There are no components in this project");
      }

      RhinoCode.Logger.Debug("Generating Grasshopper plugin sources");

      // Chooses the whole template family: the legacy Rhino 7 proxy/Python templates versus the
      // interop-based templates.
      bool isLegacyTemplates = PriviZaProject.IsLegacyHost(m_buildInfo.Target.Host);

      //
      // Start plugin build
      //

      using var resource = new PluginResource();
      // The resource is disposed when Build returns, after ToCompileResource has copied its bytes.
      var resources = new List<CompileResource>();
      // Assembly info and the plugin class are the first two sources in both template families.
      var sources = new List<CompileSource>()
      {
        GenerateAssemblySource(),
        GeneratePluginSource(project, resource, isLegacyTemplates),
      };

      if (isLegacyTemplates)
      {
        // Legacy hosts get the proxy sources and the embedded-library source instead of the
        // interop source.
        sources.AddRange(GenerateLegacySources());
        RhinoCode.Logger.Debug("Generating source for embedded libraries");
        sources.Add(new CompileSource(GetTemplateSource("ProjectLibs.cs"), "ProjectLibs.cs"));
      }
      else
      {
        sources.Add(GeneratePluginInteropSource());
      }

      // Base component template shared by every generated component class, added once.
      sources.Add(new CompileSource(GetTemplateSource("ProjectComponent_Base.cs"), "ProjectComponent_Base.cs"));

      // Components
      foreach (var archive in gh1Server)
      {
        // On Rhino 7 Skip non-python components
        if (isLegacyTemplates && LanguageSpec.Python2.Matches(archive.LanguageSpec) == false)
          continue;

        // Each remaining archive yields one source file; in modern mode it also adds that
        // archive's data to the shared resource.
        sources.Add(GenerateComponentSource(archive, resource, isLegacyTemplates));
      }

      // Must follow every resource.Add call; after Generate the ResourceWriter accepts no more
      // resources.
      resources.Add(resource.ToCompileResource());

      PluginIcon icon;
      // CompilePlugin also produces the icon, which is later passed to the solution project.
      gha = new BuildFile(
        AssemblyName + ".gha",
        CompilePlugin(AssemblyName, sources, resources, out icon).ToArray());

      // The .csproj is added after compiling, so it is not compiler input but is included in the
      // solution sources.
      sources.Add(GenerateCSProjSource());
      solution.AddProject(sources, resources, icon);
    }

    /// <summary>
    /// Replaces each AssemblyInfo.cs placeholder with publisher and identity values passed through
    /// GetSafeString. Null URLs reach GetSafeString as null through the null-conditional ToString.
    /// </summary>
    private CompileSource GenerateAssemblySource()
    {
      RhinoCode.Logger.Trace("Generating assembly info sources");
      string source = GetTemplateSource("AssemblyInfo.cs");

      var projectIdentity = m_buildInfo.Project.Identity;
      var projectOrganization = projectIdentity.Publisher;

      // AssemblyDescriptionAttributes
      source = source
        .Replace("[[DESCRIPTION-ADDRESS]]", GetSafeString(projectOrganization.Address))
        .Replace("[[DESCRIPTION-COUNTRY]]", GetSafeString(projectOrganization.Country))
        .Replace("[[DESCRIPTION-EMAIL]]", GetSafeString(projectOrganization.Email))
        .Replace("[[DESCRIPTION-PHONE]]", GetSafeString(projectOrganization.Phone))
        .Replace("[[DESCRIPTION-ORG]]", GetSafeString(projectOrganization.Company))
        .Replace("[[DESCRIPTION-WEBSITE]]", GetSafeString(projectOrganization.Url?.ToString()))
        .Replace("[[PLUGIN-UPDATE-URL]]", GetSafeString(projectIdentity.Url?.ToString()))
        .Replace("[[PLUGIN-COPYRIGHT]]", GetSafeString(projectIdentity.Copyright))
        .Replace("[[ASSEMBLY-UUID]]", AssemblyId.ToString())
        .Replace("[[ASSEMBLY-NAME]]", AssemblyName)
        .Replace("[[ASSEMBLY-TITLE]]", AssemblyName);

      // The same version string fills the assembly, file and semantic version placeholders.
      string version = AssemblyVersion.ToString();
      return new CompileSource(
        source
          .Replace("[[ASSEMBLY-VERSION]]", version)
          .Replace("[[ASSEMBLY-FILEVERSION]]", version)
          .Replace("[[ASSEMBLY-SEMANTIC-VERSION]]", version)
          .Replace("[[ASSEMBLY-DESCRIPTION]]", GetSafeString(projectIdentity.Description))
          .Replace("[[ASSEMBLY-PRODUCT]]", GetSafeString(projectIdentity.Name))
          .Replace("[[ASSEMBLY-COMPANY]]", GetSafeString(projectIdentity.Publisher.Company))
          .Replace("[[PLUGIN-COPYRIGHT]]", GetSafeString(projectIdentity.Copyright)),
        "AssemblyInfo.cs");
    }

    /// <summary>
    /// The interop template is used as-is, with no placeholders replaced.
    /// </summary>
    private CompileSource GeneratePluginInteropSource()
    {
      RhinoCode.Logger.Debug("Generating plugin interop sources");
      return new CompileSource(GetTemplateSource("ProjectInterop.cs"), "ProjectInterop.cs");
    }

    /// <summary>
    /// Fills the plugin class template with assembly identity and icon data. In modern mode it also
    /// records the whole project in the shared resource under "PROJECT-DATA".
    /// </summary>
    private CompileSource GeneratePluginSource(
      PriviZaProject project, PluginResource resource, bool isLegacyTemplates)
    {
      RhinoCode.Logger.Debug("Generating Grasshopper plugin source");
      string code = GetTemplateSource("ProjectPlugin_Grasshopper.cs");

      var projectIdentity = m_buildInfo.Project.Identity;
      code = code.Replace("[[ASSEMBLY-UUID]]", AssemblyId.ToString());
      code = code.Replace("[[ASSEMBLY-NAME]]", AssemblyName);
      code = code.Replace("[[ASSEMBLY-VERSION]]", AssemblyVersion.ToString());
      code = code.Replace("[[ASSEMBLY-DESCRIPTION]]", GetSafeString(projectIdentity.Description));
      code = code.Replace("[[ASSEMBLY-AUTHOR-NAME]]", GetSafeString(projectIdentity.Publisher.Name));
      code = code.Replace("[[ASSEMBLY-AUTHOR-EMAIL]]", GetSafeString(projectIdentity.Publisher.Email));
      // The category is the project name, matching COMPONENT-CATEGORY in each component, so all
      // components appear under one tab named after the project.
      code = code.Replace("[[ASSEMBLY-CATEGORY]]", GetSafeString(projectIdentity.Name));
      
      // Legacy templates get no project id or project data; their components carry their script
      // text inline instead.
      if (isLegacyTemplates == false)
      {
        code = code.Replace("[[PROJECT-UUID]]", m_buildInfo.Project.Id.ToString());
        resource.Add("PROJECT-DATA", PriviZaProject.EncryptProject(project));
      }
      
      var componentIcon = projectIdentity.Image.ProjectIcon;
      // An icon placeholder is replaced only when an image exists and has a light variant;
      // otherwise the template text is left untouched.
      if (componentIcon.HasImage)
      {
        var bitmap = componentIcon.Light;
        if (bitmap != null)
          code = code.Replace("[[ASSEMBLY-ICON]]", PriviZaProject.EncryptData(bitmap.Bytes));
      }

      var gh1Icon = projectIdentity.Image.GH1Icon;
      if (gh1Icon.HasImage)
      {
        var bitmap = gh1Icon.Light;
        if (bitmap != null)
          code = code.Replace("[[ASSEMBLY-CATEGORY-ICON]]", PriviZaProject.EncryptData(bitmap.Bytes));
      }
      
      return new CompileSource(code, "ProjectPlugin_Grasshopper.cs");
    }

    /// <summary>
    /// Iterator; the AddRange call in Build enumerates it immediately, loading each legacy template
    /// in listed order.
    /// </summary>
    private IEnumerable<CompileSource> GenerateLegacySources()
    {
      RhinoCode.Logger.Debug("Generating legacy source for Rhino 7 Grasshopper plugin");
      string[] sources = new[]
      {
        "Legacy.NotSupportedInGHException.cs",
        "Legacy.ProxyDocument.cs",
        "Legacy.ProxyObjectTable.cs",
        "Legacy.ProxyRhinoObject.cs",
        "Legacy.ProxyViewTable.cs",
        "Legacy.ScriptEnv.cs"
      };

      foreach (var sourceFile in sources)
      {
        RhinoCode.Logger.Trace("Generating legacy source \"" + sourceFile + "\"");
        string code = GetTemplateSource(sourceFile); 
        // Strips the prefix into a folder: "Legacy.ProxyDocument.cs" becomes
        // "Legacy/ProxyDocument.cs".
        yield return new CompileSource(code, "Legacy/" + sourceFile.Replace("Legacy.", string.Empty));
      }
    }

    private CompileSource GenerateComponentSource(IScriptArchive script, PluginResource resource, bool isLegacyTemplates)
    {
      RhinoCode.Logger.Debug($"Generating Rhino {m_buildInfo.Target.Host.Version.Major} component source \"{script.Name}\"");
      var classId = script.Id;
      var classIdStr = classId.ToString();
      // First eight characters of the id string, e.g. "1a2b3c4d" for an id starting "1a2b3c4d-",
      // used in the class name and the file name.
      var classGuid = script.Id.ToString().Substring(0, 8);

      string code; 
      string sourceFileName;

      if (isLegacyTemplates == false)
      {
        // Contextual components and plain script components use different templates, but both look
        // up their data by component id.
        if (script.IsContextual)
        {
          // Grasshopper contextual project component.
          RhinoCode.Logger.Debug($"Component \"{script.Name}\" is contextual");
          sourceFileName = "ProjectComponentCTX.cs";
        }
        else
        {
          // Grasshopper modern data based component.
          RhinoCode.Logger.Debug($"Component \"{script.Name}\" is script");
          sourceFileName = "ProjectComponent.cs";
        }
        
        code = GetTemplateSource(sourceFileName);

        code = code.Replace("[[COMPONENT-DATA-ID]]", classIdStr);
        // Resource entries are keyed by the component id, so two archives with the same id would
        // make AddResource throw.
        resource.Add(classIdStr, PriviZaProject.EncryptProject(script));
      }
      else
      {
        // Grasshopper legacy python component.
        sourceFileName = "ProjectComponent_Python.cs";
        // Legacy components embed the script text and parameter declarations directly in the
        // generated code, not in the resource.
        code = GetTemplateSource(sourceFileName);

        // 0. Replace code
        code = code.Replace("[[COMPONENT-DATA]]", PriviZaProject.Encrypt(script.Text));

        // 1. Replace inputs
        var inputs = new System.Text.StringBuilder();
        foreach (var param in script.Inputs)
        {
          appendParam(inputs, param);
        }

        // TrimEnd drops the final line break so the generated block fits the placeholder's
        // position.
        code = code.Replace("/*[[COMPONENT-INPUTS]]*/", inputs.ToString().TrimEnd());

        // 2. Replace outputs
        var outputs = new System.Text.StringBuilder();
        foreach (var param in script.Outputs)
        {
          appendParam(outputs, param);
        }

        code = code.Replace("/*[[COMPONENT-OUTPUTS]]*/", outputs.ToString().TrimEnd());


        // Local function that appends one pm.AddParameter statement per parameter. For a parameter
        // with no converter it writes, e.g., pm.AddParameter(new Param_GenericObject(), "x", "X",
        // "desc", (GH_ParamAccess)0);
        void appendParam(System.Text.StringBuilder buffer, IScriptParameter param)
        {
          // Parameters without a converter get Guid.Empty, which skips the Rhino 7 check and falls
          // back to a generic object parameter.
          var typeHint = param.Converter?.Id.Id ?? Guid.Empty;
          // Any type hint that Rhino 7 does not know aborts the build for the whole plugin, naming
          // the parameter and the script.
          if (typeHint != Guid.Empty && GH_ArchiveIO.IsRhino7Hint(typeHint) == false)
          {
            RhinoCode.Logger.Error($"Parameter {param.VariableName} input type is not supported for " +
              $"\"{script.Name}\" in Rhino 7");
            throw new ProjectBuildException(
              string.Format(
                Localization.LocalizeString(
                  "Input \"{0}\" of \"{1}\" is not supported in Rhino 7", 8),
                param.VariableName, script.Name));
          }
          
          buffer.Append("\t\t\tpm.AddParameter(");
          // A converter whose id is in the "any" set is written as a generic object; any other
          // converter is created from its Guid by Grasshopper's component server at runtime.
          if (param.Converter != null &&
            GH_ArchiveIO.InAnyConverter(typeHint) == false)
          {
            buffer.Append("(IGH_Param)Grasshopper.Instances.ComponentServer.EmitObject(new Guid(\"");
            buffer.Append(typeHint);
            buffer.Append("\")), \"");
          }
          else
          {
            buffer.Append("new Param_GenericObject(), \"");
          }

          // These names and descriptions are placed inside C# string literals through GetSafeString.
          buffer.Append(GetSafeString(param.VariableName));
          buffer.Append("\", \"");
          buffer.Append(GetSafeString(param.PrettyName));
          buffer.Append("\", \"");
          buffer.Append(GetSafeString(param.Description));
          buffer.Append("\", (GH_ParamAccess)");
          // Access is written as its integer value and cast back to GH_ParamAccess in the
          // generated code.
          buffer.Append((int)param.Access);
          buffer.Append(");");
          buffer.AppendLine();
        }
      }

      var projectIdentity = m_buildInfo.Project.Identity;

      // Get image icon from the component or fall back to project or language icon
      var projectIcon = projectIdentity.Image.ProjectIcon;
      // Icon fallback order: the component's own rendered image, then the project icon, then the
      // language icon for the host version. If none exists, the placeholder is left untouched.
      var componentIcon = script.Image.Rendered; 
      if (componentIcon.HasImage && componentIcon.Light != null)
      {
        code = code.Replace("[[COMPONENT-ICON]]", PriviZaProject.EncryptData(componentIcon.Light.Bytes));
      }
      else if (projectIcon.HasImage && projectIcon.Light != null)
      {
        code = code.Replace("[[COMPONENT-ICON]]", PriviZaProject.EncryptData(projectIcon.Light.Bytes));
      }
      else if (PriviZaProject.TryGetLanguageIcon(
        m_buildInfo.Target.Host.Version, script.LanguageSpec, out Bitmap languageIcon))
      {
        code = code.Replace("[[COMPONENT-ICON]]", PriviZaProject.EncryptData(languageIcon.Bytes));
      }

      // Excluded or Legacy exposure marks the generated component obsolete.
      string obsoleteBool = script.Exposure == ScriptExposure.Excluded ||
        script.Exposure == ScriptExposure.Legacy ? "true" : "false";
      code = code.Replace("[[COMPONENT-ID]]", classIdStr);
      code = code.Replace("/*[[COMPONENT-CLASS]]*/", classGuid);
      code = code.Replace("/*[[COMPONENT-EXPOSURE]]*/", ConvertToGHExposure(script.Exposure));
      code = code.Replace("/*[[COMPONENT-OBSOLETE]]*/", obsoleteBool);
      code = code.Replace("[[COMPONENT-NAME]]", GetSafeString(script.Name));
      code = code.Replace("[[COMPONENT-NICKNAME]]", GetSafeString(script.NickName));
      code = code.Replace("[[COMPONENT-DESCRIPTION]]", GetSafeString(script.Description));
      code = code.Replace("[[COMPONENT-CATEGORY]]", GetSafeString(projectIdentity.Name));
      code = code.Replace("[[COMPONENT-SUBCATEGORY]]", GetSafeString(script.SubCategory));

      // "ProjectComponent.cs" becomes "ProjectComponent_1a2b3c4d.cs"; file names stay distinct
      // only while component ids differ in their first eight characters.
      sourceFileName = sourceFileName.Replace(".cs", "_" + classGuid + ".cs");
      RhinoCode.Logger.Trace("Command \"" + script.Name + "\" class id: " + sourceFileName);
      return new CompileSource(code, sourceFileName);
    }

    /// <summary>
    /// The Rhino and Grasshopper placeholders both receive the host major version, e.g. "8", and
    /// the C# version placeholder gets a fixed value.
    /// </summary>
    private CompileSource GenerateCSProjSource()
    {
      var source = GetTemplateSource("ProjectPlugin_Grasshopper.csproj")
        .Replace("[[ASSEMBLY-NAME]]", AssemblyName)
        .Replace("[[ASSEMBLY-VERSION]]", AssemblyVersion.ToString())
        .Replace("[[CSHARP-VERSION]]", "4.7.0")
        .Replace("[[RHINO-VERSION]]", m_buildInfo.Target.Host.Version.Major.ToString())
        .Replace("[[GRASSHOPPER-VERSION]]", m_buildInfo.Target.Host.Version.Major.ToString());

      string csProjFile = AssemblyName + ".csproj";
      RhinoCode.Logger.Trace($"Grashopper plugin project source name: {csProjFile}");
      return new CompileSource(source, csProjFile);
    }

    /// <summary>
    /// Returns the Grasshopper exposure name as text inserted into the generated code; every value
    /// not listed maps to "primary".
    /// </summary>
    private static string ConvertToGHExposure(ScriptExposure exposure)
    {
      switch (exposure)
      {
        case ScriptExposure.Excluded:
          return "obscure";
        case ScriptExposure.Legacy:
          return "hidden";
        case ScriptExposure.Level2:
          return "secondary";
        case ScriptExposure.Level3:
          return "tertiary";
        case ScriptExposure.Level4:
          return "quarternary";
        default:
          return "primary";
      }
    }
  }
}
