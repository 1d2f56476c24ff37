/*
 * Holds a script-to-plugin project: plugin identity, author details, version, target platform and
 * an ordered list of script commands. It saves and loads that state as XML, and keeps author
 * defaults and the most recently used project file as per-user registry values. A build goes
 * through CompilePlugin, which wraps CompileHelper. CompileHelper validates with IsValid, then
 * writes an assembly-info file from a template plus one C# file and one embedded resource per
 * command. It either stops there (source only) or compiles with the CodeDom C# provider, packages
 * the result and moves the outputs into OutputPath. ConfigFilePath is where interactive builds
 * save the project, and relative output paths are resolved against its folder.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Xml;

namespace RhinoScriptCompiler
{
  class CompilerProject
  {
    /// <summary>
    /// The path is only stored; nothing is read until ReadFromFile or ReadFromXml fills the
    /// properties.
    /// </summary>
    public CompilerProject(string path)
    {
      ConfigFilePath = path;
    }
    public string ConfigFilePath { get; set; } = string.Empty;
    public string PluginName { get; set; } = string.Empty;
    public string Description { get; set; } = "no description";
    /// <summary>
    /// A relative default; the move step at the end of a build resolves it against the folder of
    /// ConfigFilePath.
    /// </summary>
    public string OutputPath { get; set; } = "bin";
    public string AuthorName { get; set; } = string.Empty;
    public string AuthorEmail { get; set; } = string.Empty;
    public string AuthorPhone { get; set; } = string.Empty;
    public string AuthorAddress { get; set; } = string.Empty;
    public string AuthorCountry { get; set; } = string.Empty;
    public string AuthorWebsite { get; set; } = string.Empty;
    public string URL { get; set; } = string.Empty;
    public string CopyrightMessage { get; set; } = string.Empty;
    public Platform Platform { get; set; } = Platform.Any;

    /// <summary>
    /// Empty or null locations are ignored, so an existing entry is kept rather than cleared.
    /// </summary>
    public static void SetMostRecentProject(string location)
    {
      if (string.IsNullOrEmpty(location))
        return;

      var key = CompilerKey();
      WriteRegistryValue(key, "MRUProject", location);
    }

    /// <summary>
    /// Returns null when nothing is stored or the stored file no longer exists. Otherwise the file
    /// is loaded through ReadFromFile, so malformed XML there throws to the caller.
    /// </summary>
    public static CompilerProject GetMostRecentProject()
    {
      var key = CompilerKey();
      var progect = ReadRegistryValue(key, "MRUProject");
      if (string.IsNullOrEmpty(progect))
        return null;
      if (!File.Exists(progect))
        return null;

      return ReadFromFile(progect);
    }

    public void SaveDefaultValues()
    {
      try
      {
        var key = CompilerKey();
        WriteRegistryValue(key, "AuthorName", AuthorName);
        WriteRegistryValue(key, "AuthorAddress", AuthorAddress);
        WriteRegistryValue(key, "AuthorCountry", AuthorCountry);
        WriteRegistryValue(key, "AuthorEmail", AuthorEmail);
        WriteRegistryValue(key, "AuthorPhone", AuthorPhone);
        WriteRegistryValue(key, "AuthorWebsite", AuthorWebsite);
        WriteRegistryValue(key, "CopyrightMessage", CopyrightMessage);
      }
      catch (Exception)
      { }
    }
    /// <summary>
    /// Mirror of SaveDefaultValues. A value that was never saved, or was deleted because it was
    /// empty, comes back as an empty string. Exceptions are swallowed, leaving any fields not yet
    /// read unchanged.
    /// </summary>
    public void LoadDefaultValues()
    {
      try
      {
        var key = CompilerKey();
        AuthorName = ReadRegistryValue(key, "AuthorName");
        AuthorAddress = ReadRegistryValue(key, "AuthorAddress");
        AuthorCountry = ReadRegistryValue(key, "AuthorCountry");
        AuthorEmail = ReadRegistryValue(key, "AuthorEmail");
        AuthorPhone = ReadRegistryValue(key, "AuthorPhone");
        AuthorWebsite = ReadRegistryValue(key, "AuthorWebsite");
        CopyrightMessage = ReadRegistryValue(key, "CopyrightMessage");
      }
      catch (Exception)
      { }
    }

    /// <summary>
    /// CreateSubKey opens each level or creates it if missing, so the key exists after the first
    /// call. A null at any level makes the method return null.
    /// </summary>
    internal static RegistryKey CompilerKey()
    {
      var regKey = Registry.CurrentUser;
      var regSubKey = regKey.CreateSubKey("Software");
      if (regSubKey == null)
        return null;

      regSubKey = regSubKey.CreateSubKey("TelteRa");
      if (regSubKey == null)
        return null;

      return regSubKey.CreateSubKey("ScriptCompiler");
    }

    /// <summary>
    /// An empty value deletes the entry instead of storing an empty string. Passing false means a
    /// value that is already absent does not throw.
    /// </summary>
    internal static void WriteRegistryValue(RegistryKey key, string name, string value)
    {
      if (string.IsNullOrEmpty(value))
        key.DeleteValue(name, false);
      else
        key.SetValue(name, value);
    }
    /// <summary>
    /// Reads without expanding environment variables, so a stored "%NAME%" comes back literally. A
    /// missing value or one of any non-string registry type yields an empty string.
    /// </summary>
    internal static string ReadRegistryValue(RegistryKey key, string name)
    {
      var o = key.GetValue(name, string.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames);
      if (o == null)
        return string.Empty;
      if (o is string)
        return (o as string);
      return string.Empty;
    }

    /// <summary>
    /// Guid.Empty here means "not explicitly set"; see PluginId.
    /// </summary>
    Guid _projectId = Guid.Empty;
    /// <summary>
    /// Until an id is assigned, the id is derived from AuthorName + PluginName, so it changes
    /// whenever either changes. WriteToXml stores the current id, so after a save and reload it
    /// stays fixed through the setter.
    /// </summary>
    public Guid PluginId
    {
      get
      {
        if (_projectId == Guid.Empty)
          return Utility.StringToGuid(AuthorName + PluginName);
        return _projectId;
      }
      set { _projectId = value; }
    }

    public bool HasPluginName
    {
      get { return !string.IsNullOrEmpty(PluginName); }
    }
    public bool HasOutputPath
    {
      get { return !string.IsNullOrEmpty(OutputPath); }
    }


    /// <summary>
    /// The getter always returns a "major.minor" string with a one-digit minor, because the setter
    /// reformats every accepted value.
    /// </summary>
    string _minimumRhinoVersion = "7.0";      // This is a string needed in the AssemblyInfo
    public string MinimumRhinoVersion
    {
      get { return _minimumRhinoVersion; }
      // Parses with the invariant culture and keeps only one decimal digit. For "7.25": d = 7.25,
      // major = 7, minor = (int)(10 × 0.25) = (int)2.5 = 2, giving "7.2". Unparsable input or a
      // major below 6 (for example "5.0") is silently ignored, keeping the previous value.
      set
      {
        if (decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal d))
        {
          var major = (int)d;
          var minor = (int)(10m * (d - (int)d));
          if (major >= 6)
            _minimumRhinoVersion = string.Format("{0}.{1}", major, minor);
        }
      }
    }

    string _semanticVersion = "0.1.0";
    public string SemanticVersion
    {
      get { return _semanticVersion; }
      // Values the Yak version parser rejects are ignored. On success the parser's normalized
      // output is stored, not the raw input.
      set
      {
        if (Yak.Helpers.VersionNumber.TryParse(value, out string version, true))
          _semanticVersion = version;
      }
    }

    /// <summary>
    /// Builds a four-part assembly version from the first two parts of SemanticVersion plus
    /// time-based build and revision numbers, so every call can differ. This expects
    /// SemanticVersion to have at least two numeric dot-separated parts; int.Parse throws
    /// otherwise.
    /// </summary>
    public string GetVersion()
    {
      string[] split = SemanticVersion.Split('.');
      int major = int.Parse(split[0]);
      int minor = int.Parse(split[1]);

      // Build number: days between Jan 1, 2000 and today.
      var dt0 = new DateTime(2000, 1, 1);
      var dt = DateTime.Now;
      long ticks = dt.Ticks - dt0.Ticks;
      var timeSpan = new TimeSpan(ticks);
      int days = (int)timeSpan.TotalDays;

      // Revision number: two-second intervals since midnight
      int minutes = (int)(dt.TimeOfDay.TotalSeconds / 2.0);
      return string.Format("{0}.{1}.{2}.{3}", major, minor, days, minutes);
    }

    public bool HasAuthorName
    {
      get { return !string.IsNullOrEmpty(AuthorName); }
    }
    public bool HasAuthorEmail
    {
      get { return !string.IsNullOrEmpty(AuthorEmail); }
    }
    public bool HasAuthorPhone
    {
      get { return !string.IsNullOrEmpty(AuthorPhone); }
    }
    public bool HasAuthorAddress
    {
      get { return !string.IsNullOrEmpty(AuthorAddress); }
    }
    public bool HasAuthorCountry
    {
      get { return !string.IsNullOrEmpty(AuthorCountry); }
    }
    public bool HasAuthorWebsite
    {
      get { return !string.IsNullOrEmpty(AuthorWebsite); }
    }
    public bool HasURL
    {
      get { return !string.IsNullOrEmpty(URL); }
    }
    public bool HasCopyrightMessage
    {
      get { return !string.IsNullOrEmpty(CopyrightMessage); }
    }

    /// <summary>
    /// Order is preserved: commands are written to XML and compiled in this order.
    /// </summary>
    readonly List<CompilerCommand> _commands = new List<CompilerCommand>();
    public int CommandCount
    {
      get { return _commands.Count; }
    }

    /// <summary>
    /// Unlike RemoveCommand, out-of-range indices throw rather than return false.
    /// </summary>
    public CompilerCommand Command(int index)
    {
      if (index < 0)
        throw new IndexOutOfRangeException("index must be larger than or equal to zero");
      if (index >= CommandCount)
        throw new IndexOutOfRangeException("index must be smaller than the command count");
      return _commands[index];
    }

    /// <summary>
    /// Returns false for null or when another command already uses the same file name, ignoring
    /// case. Otherwise the command is renamed if needed and appended. Note that the passed-in
    /// command object itself is modified.
    /// </summary>
    public bool AddCommand(CompilerCommand command)
    {
      if (command == null)
        return false;

      // Cannot add a command with the same filename and path
      {
        bool IdAlreadyUsed(CompilerCommand existingCommand)
        {
          return existingCommand.FileName.Equals(command.FileName, StringComparison.OrdinalIgnoreCase);
        }
        if (_commands.Any(IdAlreadyUsed))
          return false;
      }

      // Now force the command into having a unique name
      int index = 1;
      // In this loop, found == true means the candidate name is free. The first pass tries the
      // plain name; later passes append 2, 3, and so on. With existing "Cmd" and "Cmd2", adding
      // "cmd" tries "cmd", then "cmd2", and settles on "cmd3".
      string uniqueName = command.Name;
      bool found;
      do
      {
        if (index > 1)
          uniqueName = command.Name + index.ToString();
        index++;

        found = true;
        foreach (var item in _commands)
        {
          if (item.Name.Equals(uniqueName, StringComparison.OrdinalIgnoreCase))
          {
            found = false;
            break;
          }
        }
      } while (found == false);
      command.Name = uniqueName;

      _commands.Add(command);
      return true;
    }

    /// <summary>
    /// Out-of-range indices return false instead of throwing.
    /// </summary>
    public bool RemoveCommand(int index)
    {
      if (index < 0)
        return false;
      if (index >= _commands.Count)
        return false;
      _commands.RemoveAt(index);
      return true;
    }

    /// <summary>
    /// Collects every problem instead of stopping at the first, so the caller can show the full
    /// list. Returns true only when the list is empty.
    /// </summary>
    public bool IsValid(out List<string> errors)
    {
      errors = new List<string>();

      if (!HasAuthorName)
        errors.Add("No author name has been set");

      if (!HasPluginName)
        errors.Add("No plugin name has been set");

      if (!HasOutputPath)
        errors.Add("No plugin output folder has been set");

      if (_commands.Count == 0)
        errors.Add("Plugin does not contain any commands");

      foreach (var command in _commands)
      {
        if (string.IsNullOrWhiteSpace(command.Name))
          errors.Add("There is a command without a name");
      }

      foreach (var command in _commands)
      {
        // ValidateName yields a sanitized form of the name. If that form differs, ignoring case,
        // the original contains characters that are not allowed.
        var name = CompilerCommand.ValidateName(command.Name, true);
        if (!name.Equals(command.Name, StringComparison.OrdinalIgnoreCase))
          errors.Add(string.Format("The command [{0}] has an invalid name. Only standard alphanumeric characters and digits are allowed", UI.EscapeMarkup(command.Name)));
      }

      foreach (var command in _commands)
      {
        if (command.Type == CommandType.Unset)
          errors.Add(string.Format("The command [{0}] has an invalid type code.", UI.EscapeMarkup(command.Name)));
      }

      foreach (var command in _commands)
      {
        // A blank file name and a missing file get separate messages. The existence check uses
        // FullPath, which receives this project.
        if (string.IsNullOrWhiteSpace(command.FileName))
          errors.Add(string.Format("The script file for command [{0}] hasn't been set.", UI.EscapeMarkup(command.Name)));
        else if (!File.Exists(command.FullPath(this)))
          errors.Add(string.Format("The script for the command [{0}] doesn't exist.", UI.EscapeMarkup(command.Name)));
      }

      // Compares every pair once. Three commands with the same name therefore produce three
      // messages. The Guid check runs only for pairs whose names differ.
      for (int outer = 0; outer < _commands.Count - 1; outer++)
      {
        for (int inner = outer + 1; inner < _commands.Count; inner++)
        {
          var outerCommand = _commands[outer];
          var innerCommand = _commands[inner];

          if (outerCommand.Name.Equals(innerCommand.Name, StringComparison.OrdinalIgnoreCase))
            errors.Add(string.Format("The command name [{0}] appears more than once", UI.EscapeMarkup(outerCommand.Name)));
          else if (outerCommand.Guid.Equals(innerCommand.Guid))
            errors.Add(string.Format("The commands [{0}] & [{1}] have the same Guid. This is an unfortunate hash collision.", UI.EscapeMarkup(outerCommand.Name), UI.EscapeMarkup(innerCommand.Name)));

        }
      }

      return errors.Count == 0;
    }

    /// <summary>
    /// Writes one root element with a Plugin section and a Commands section, the layout ReadFromXml
    /// expects. Platform is written only when it is not Any, so reading a file without it keeps the
    /// Any default.
    /// </summary>
    public void WriteToXml(XmlWriter writer)
    {
      writer.WriteStartElement("RhinoScriptCompilerProject");
      writer.WriteStartElement("Plugin");
      writer.WriteElementString("PluginName", PluginName);
      writer.WriteElementString("Description", Description);
      writer.WriteElementString("PluginId", PluginId.ToString());
      writer.WriteElementString("OutputPath", OutputPath);
      writer.WriteElementString("AuthorName", AuthorName);
      writer.WriteElementString("AuthorEmail", AuthorEmail);
      writer.WriteElementString("AuthorPhone", AuthorPhone);
      writer.WriteElementString("AuthorAddress", AuthorAddress);
      writer.WriteElementString("AuthorCountry", AuthorCountry);
      writer.WriteElementString("AuthorWebsite", AuthorWebsite);
      writer.WriteElementString("URL", URL);
      writer.WriteElementString("CopyrightMessage", CopyrightMessage);
      writer.WriteElementString("SemanticVersion", SemanticVersion);
      if (Platform != Platform.Any)
      {
        writer.WriteElementString("Platform", string.Format("{0}", Platform));
      }
      writer.WriteElementString("MinimumRhinoVersion", MinimumRhinoVersion);
      writer.WriteEndElement();

      writer.WriteStartElement("Commands");
      foreach (var command in _commands)
        command.WriteToXml(writer, this);
      writer.WriteEndElement();

      writer.WriteEndElement();
    }

    /// <summary>
    /// Commands are cleared before the root is checked, so a document without the expected root
    /// leaves the project with no commands and returns false. Plugin fields whose elements are
    /// absent keep their current values instead of being reset.
    /// </summary>
    public bool ReadFromXml(XmlDocument doc)
    {
      _commands.Clear();

      var root = doc.SelectSingleNode("RhinoScriptCompilerProject");
      if (root == null)
        return false;

      var pluginSection = root.SelectSingleNode("Plugin");
      var commandsSection = root.SelectSingleNode("Commands");

      if (pluginSection != null)
      {
        var node = pluginSection.SelectSingleNode("PluginName");
        if (node != null)
          PluginName = node.InnerText;

        node = pluginSection.SelectSingleNode("Description");
        if (node != null)
          Description = node.InnerText;

        node = pluginSection.SelectSingleNode("PluginId");
        // Guid.Parse throws on malformed text, which aborts the load.
        if (node != null)
          PluginId = Guid.Parse(node.InnerText);

        node = pluginSection.SelectSingleNode("OutputPath");
        if (node != null)
          OutputPath = node.InnerText;

        node = pluginSection.SelectSingleNode("AuthorName");
        if (node != null)
          AuthorName = node.InnerText;

        node = pluginSection.SelectSingleNode("AuthorEmail");
        if (node != null)
          AuthorEmail = node.InnerText;

        node = pluginSection.SelectSingleNode("AuthorPhone");
        if (node != null)
          AuthorPhone = node.InnerText;

        node = pluginSection.SelectSingleNode("AuthorAddress");
        if (node != null)
          AuthorAddress = node.InnerText;

        node = pluginSection.SelectSingleNode("AuthorCountry");
        if (node != null)
          AuthorCountry = node.InnerText;

        node = pluginSection.SelectSingleNode("AuthorWebsite");
        if (node != null)
          AuthorWebsite = node.InnerText;

        node = pluginSection.SelectSingleNode("URL");
        if (node != null)
          URL = node.InnerText;

        node = pluginSection.SelectSingleNode("CopyrightMessage");
        if (node != null)
          CopyrightMessage = node.InnerText;

        node = pluginSection.SelectSingleNode("SemanticVersion");
        // Goes through the validating setters, so invalid version text is dropped without error.
        if (node != null)
          SemanticVersion = node.InnerText;

        node = pluginSection.SelectSingleNode("Platform");
        if (node != null)
        {
          // Unknown platform names are ignored, keeping the current value.
          if (Enum.TryParse(node.InnerText, out Platform platform))
            Platform = platform;
        }

        node = pluginSection.SelectSingleNode("MinimumRhinoVersion");
        if (node != null)
          MinimumRhinoVersion = node.InnerText;

        // Guarantees a trailing separator. For example, "bin" becomes "bin\" on Windows. The
        // collision-rename code in CompileHelper concatenates OutputPath and the file name
        // directly and depends on this.
        if (!OutputPath.EndsWith(Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture)))
          OutputPath = OutputPath + Path.DirectorySeparatorChar;

        // The plugin name is sanitized on load rather than rejected, since it is later used in the
        // .rhp file name and inserted into generated source.
        PluginName = CompilerCommand.ValidateName(PluginName, false);
      }

      if (commandsSection != null)
      {
        // Commands are added directly, not through AddCommand, so loaded duplicates are neither
        // renamed nor dropped. IsValid reports them instead. Nodes whose ReadFromXml returns false
        // are skipped.
        var lst = commandsSection.SelectNodes("Command");
        if (lst != null)
        {
          foreach (XmlNode node in lst)
          {
            CompilerCommand cmd = new CompilerCommand();
            if (cmd.ReadFromXml(node))
              _commands.Add(cmd);
          }
        }
      }

      return true;
    }

    /// <summary>
    /// The XML is built fully in memory and then written in one call. Any failure throws rather
    /// than returning false, so the result is always true when the method returns.
    /// </summary>
    public bool WriteToFile(string path)
    {
      StringBuilder xml = new StringBuilder();
      XmlWriterSettings settings = new XmlWriterSettings
      {
        CheckCharacters = true,
        CloseOutput = true,
        Encoding = Encoding.UTF8,
        Indent = true,
        IndentChars = "  "
      };

      XmlWriter writer = XmlWriter.Create(xml, settings);
      WriteToXml(writer);
      writer.Flush();
      writer.Close();

      File.WriteAllText(path, xml.ToString());
      return true;
    }
    /// <summary>
    /// Load errors (missing file, malformed XML, bad PluginId) throw. The boolean from ReadFromXml
    /// is discarded, so a document with the wrong root still yields a project with default values
    /// and this path.
    /// </summary>
    public static CompilerProject ReadFromFile(string path)
    {
      XmlDocument doc = new XmlDocument();
      doc.LoadXml(File.ReadAllText(path));

      var project = new CompilerProject(path);
      project.ReadFromXml(doc);
      return project;
    }

    /// <summary>
    /// Both entry points share one pipeline; the flag decides whether it stops after writing the
    /// source files.
    /// </summary>
    public bool GenerateSource()
    { return CompilePlugin(true); }

    public bool Compile()
    { return CompilePlugin(false); }

    /// <summary>
    /// Turns any exception from the pipeline into a reported error and a false result. In
    /// interactive mode it waits for a key so the message stays visible.
    /// </summary>
    bool CompilePlugin(bool generateSource)
    {
      try
      {
        return CompileHelper(generateSource);
      }
      catch (Exception ex)
      {
        UI.WriteError("The compiler generated the following errors:", ex);
        if (Program.Interactive)
        {
          Console.WriteLine("Press any key to continue");
          Console.ReadKey(true);
        }
        return false;
      }
    }


    bool CompileHelper(bool generateSource)
    {
      // Saves the project before building so the file on disk matches what is compiled.
      if (Program.Interactive)
        WriteToFile(ConfigFilePath);


      // -----
      // 1. Create a source code project and temp directory
      // -----
      UI.Clear();
      UI.WriteLine();  // Insert some newlines first
      UI.Write("Compiling RHP Plugin\n");
      UI.WriteLine();

      List<string> errors;
      // The build stops before touching the file system if the project is invalid.
      if (!IsValid(out errors))
      {
        UI.Write("!This plugin is not valid and cannot be compiled.!\n");
        UI.Write("Please fix the following problems:\n");
        foreach (string error in errors)
        {
          UI.Write(error, 5);
          UI.WriteLine();
        }
        UI.WriteLine();
        UI.GetKey("Press any key to continue...");
        return false;
      }

      UI.Write("1. Generating source for RHP plugin");
      UI.DotDotDot();
      UI.WriteLine();

      // Source-only mode writes straight into the output folder and keeps the files. A compile
      // uses a fresh, uniquely named folder under the system temp path, which is deleted
      // recursively at the end.
      string tempPath = generateSource ? OutputPath + Path.DirectorySeparatorChar.ToString() : Path.GetTempPath() + Guid.NewGuid().ToString() + Path.DirectorySeparatorChar.ToString();
      Directory.CreateDirectory(tempPath);
      bool pause = Program.Interactive;


      // -----
      // 2. Create a resource file containing the source code
      //    of the files contained in the project
      // -----
      UI.Write("Creating project directory:\n", 3);
      UI.Write("*" + UI.EscapeMarkup(tempPath) + "*\n", 5);

      UI.Write("Writing source code files:\n", 3);

      string tempPlugin = tempPath + PluginName + ".rhp";

      string resourceFile = tempPath + "ScriptCode.resources";
      List<string> sourceFiles = new List<string>();
      // Each command's script text is stored in this resource file under the command's name. The
      // file is then embedded into the compiled plugin.
      ResourceWriter resources = new ResourceWriter(resourceFile);

      string customAssemblyInfoFile = tempPath + "AssemblyInfo.cs";
      CreateProjectAssemblyInfo(customAssemblyInfoFile);

      // The assembly-info file is always the first source file. Command files follow in project
      // order.
      sourceFiles.Add(customAssemblyInfoFile);
      UI.Write("*" + UI.EscapeMarkup(Path.GetFileName(customAssemblyInfoFile)) + "*\n", 5);


      foreach (CompilerCommand command in _commands)
      {
        // Invalid commands are left out of both the source files and the resources, but the build
        // continues.
        if (!command.IsValid(this))
        {
          UI.Write(string.Format("!Command {0} is not valid and will be omitted from the final plugin.!\n", UI.EscapeMarkup(command.Name)), 3);
          continue;
        }

        string source = tempPath + "Command_" + command.Name + ".cs";
        sourceFiles.Add(source);

        File.WriteAllText(source, command.Source());

        resources.AddResource(command.Name, command.Script(this));
        UI.Write("*" + UI.EscapeMarkup(Path.GetFileName(source)) + "*\n", 5);
      }

      // Generate must run before Close so the resource file is complete when it is embedded or
      // left behind.
      resources.Generate();
      resources.Close();
      resources.Dispose();
      UI.Write("*" + UI.EscapeMarkup(Path.GetFileName(resourceFile)) + "*\n\n", 5);

      // Source-only mode ends here. The generated files stay in the output folder, and nothing is
      // compiled or moved.
      if (generateSource)
      {
        if (pause)
          UI.GetKey("Press any key to continue");

        return true;
      }



      // -----
      // 3. Set up compiler arguments
      // -----
      UI.WriteLine();
      UI.Write("2. Setting compiler parameters");
      UI.DotDotDot();
      UI.WriteLine();

      var parameters = new System.CodeDom.Compiler.CompilerParameters
      {
        OutputAssembly = tempPlugin
      };
      UI.Write("Output path set\n", 3);

      parameters.EmbeddedResources.Add(resourceFile);
      UI.Write("Embedding resources\n", 3);

      parameters.ReferencedAssemblies.Add("System.dll");
      UI.Write(".NET Framework referenced (system.dll)\n", 3);

      parameters.ReferencedAssemblies.Add("mscorlib.dll");
      UI.Write("Microsoft Core Library referenced (mscorlib.dll)\n", 3);

      // Referenced assemblies are extracted into a "references" subfolder of the temp folder, so
      // the final recursive delete removes them too.
      foreach (var item in Utility.ExtractRhinoReferences(Path.Combine(tempPath, "references")))
      {
        parameters.ReferencedAssemblies.Add(item);
      }





      UI.WriteLine();

      parameters.WarningLevel = 3;
      parameters.GenerateInMemory = false;
      parameters.GenerateExecutable = false;
      parameters.CompilerOptions = "/target:library /optimize";

      UI.Write("WarningLevel:", 3);
      UI.Write(string.Format("*{0}*\n", parameters.WarningLevel), 25);

      UI.Write("GenerateInMemory:", 3);
      UI.Write(string.Format("*{0}*\n", parameters.GenerateInMemory), 25);

      UI.Write("GenerateExecutable:", 3);
      UI.Write(string.Format("*{0}*\n", parameters.GenerateExecutable), 25);

      UI.Write("DebugInformation:", 3);
      UI.Write(string.Format("*{0}*\n", parameters.IncludeDebugInformation), 25);

      UI.Write("CompilerOptions:", 3);
      UI.Write(string.Format("*{0}*\n", UI.EscapeMarkup(parameters.CompilerOptions)), 25);



      // -----
      // 4. Invoke compiler to compile the assembly
      // -----
      UI.WriteLine();
      UI.Write("3. Compiling plugin assembly from source files");
      UI.DotDotDot();
      UI.WriteLine();


      // Compiles all generated source files into the temp .rhp. Intermediate compiler files are
      // deleted right away.
      var codeprovider = new Microsoft.CSharp.CSharpCodeProvider();
      var results = codeprovider.CompileAssemblyFromFile(parameters, sourceFiles.ToArray());
      results.TempFiles.Delete();
      codeprovider.Dispose();
      // Errors.Count includes warnings, so a warning-only build also lists its messages. Errors
      // are listed before warnings. The method's result uses HasErrors, so warnings alone still
      // count as success.
      if (results.Errors.Count == 0)
      {
        // Success!
        UI.Write(string.Format("*Compilation successfully completed at {0}, {1}*\n", UI.EscapeMarkup(DateTime.Now.ToLongDateString()), UI.EscapeMarkup(DateTime.Now.ToLongTimeString())), 5);
      }
      else
      {
        UI.WriteLine();
        UI.Write("!Errors! and ?Warnings?\n");
        for (int index = 0; index < results.Errors.Count; index++)
        {
          if (!results.Errors[index].IsWarning)
            UI.Write(string.Format("!Error ({0})!: {1}\n", results.Errors[index].ErrorNumber, results.Errors[index].ErrorText));
        }
        for (int index = 0; index < results.Errors.Count; index++)
        {
          if (results.Errors[index].IsWarning)
            UI.Write(string.Format("?Warning ({0})?: {1}\n", results.Errors[index].ErrorNumber, results.Errors[index].ErrorText));
        }
        if (pause)
          UI.GetKey("Press any key to continue...");
      }

      // -----
      // 5. Build and clean up
      //    Move files and clean up afterwards
      // -----
      string yakpath = null;
      // The .rhp exists only after a successful compile, so packaging and moving are skipped when
      // the build failed.
      if (File.Exists(tempPlugin))
      {
        UI.WriteLine();
        UI.Write("Building yak distribution");

        yakpath = RhinoScriptCompiler.YakMaker.BuildForPlugIn(tempPlugin, this);

        UI.WriteLine();
      }


      UI.WriteLine();
      UI.Write("4. Cleaning files and folders");
      UI.DotDotDot();
      UI.WriteLine();

      if (File.Exists(tempPlugin))
      {
        // Makes a relative OutputPath resolve against the project file's folder rather than the
        // process's starting folder.
        Environment.CurrentDirectory = Path.GetDirectoryName(ConfigFilePath);

        if (!Directory.Exists(OutputPath))
          Directory.CreateDirectory(OutputPath);

        string rhpPath = Path.Combine(OutputPath, PluginName + ".rhp");
        // An existing plugin that cannot be deleted (for example, because it is loaded) is not
        // overwritten. The new file gets the first free name of the form Name[1].rhp through
        // Name[999].rhp.
        if (File.Exists(rhpPath))
        {
          try
          {
            File.Delete(rhpPath);
            UI.Write("Existing RHP file removed to avoid collision.\n", 3);
          }
          catch
          {
            UI.Write("!Existing RHP file could not be removed, probably because it is in use.!\n", 3);
            for (int i = 1; i < 1000; i++)
            {
              rhpPath = OutputPath + PluginName + string.Format("[{0}]", i) + ".rhp";
              if (!File.Exists(rhpPath))
              {
                UI.Write("The newly compiled plugin will have a different filename to avoid collision:\n", 3);
                UI.Write("*" + UI.EscapeMarkup(Path.GetFileName(rhpPath)) + "*", 3);
                UI.WriteLine();
                break;
              }
            }
          }
        }

        File.Move(tempPlugin, rhpPath);
        UI.Write("New RHP file moved to target location:\n", 3);

        // The packaged file keeps its own file name and replaces any file of that name in the
        // output folder.
        if (!string.IsNullOrWhiteSpace(yakpath))
        {
          string action = Path.Combine(OutputPath, Path.GetFileName(yakpath));
          if (File.Exists(action))
          {
            File.Delete(action);
            UI.Write("Existing YAK file removed to avoid collision.\n", 3);
          }

          File.Move(yakpath, action);
          UI.Write("New YAK file moved to target location:\n", 3);
        }

        UI.Write("*" + UI.EscapeMarkup(rhpPath) + "*", 5);
        UI.WriteLine();
      }

      Directory.Delete(tempPath, true);
      UI.Write("Temp directory deleted.\n", 3);
      if (pause)
      {
        UI.WriteLine();
        UI.GetKey("Press any key to continue");
      }
      // The result reflects compiler errors only. Warnings and the packaging step do not change
      // it.
      return !results.Errors.HasErrors;
    }

    /// <summary>
    /// Escapes text for use inside a C# string literal in the generated source. Backslashes are
    /// doubled first so the escapes added afterwards are not doubled again. For example, a"b
    /// becomes a\"b. Only the exact Environment.NewLine sequence becomes \n; a lone line feed on
    /// Windows is left as is.
    /// </summary>
    string SafeString(string text)
    {
      if (string.IsNullOrEmpty(text))
        return string.Empty;
      text = text.Replace("\\", "\\\\");
      text = text.Replace("\"", "\\\"");
      text = text.Replace("\t", "\\t");
      text = text.Replace(Environment.NewLine, "\\n");
      return text;
    }

    /// <summary>
    /// Fills the plugin template by plain text replacement of placeholder tokens. Free-text fields
    /// go through SafeString because they land inside string literals. The GUID, year and versions
    /// are inserted as is.
    /// </summary>
    void CreateProjectAssemblyInfo(string filepath)
    {
      string text = Utility.GetResource(Utility.ResourceType.CompilerPluginTemplate);

      text = text.Replace("[[07D214F3-6766-4165-9CAC-00F173AB695E]]", SafeString(PluginName));
      text = text.Replace("[[872F8F34-BC89-41EC-B9BC-B32FF31D5AF7]]", PluginId.ToString());
      text = text.Replace("[[8054B508-2EDA-48C1-AD4B-AFA0D4D9D4E0]]", SafeString(AuthorName));
      text = text.Replace("[[79349406-9BD2-43ED-BF66-A43FD4090167]]", SafeString(AuthorEmail));
      text = text.Replace("[[FFE14282-9A9D-4321-A55D-99E060F7FBE3]]", SafeString(AuthorPhone));
      text = text.Replace("[[B753B201-331E-4332-827F-BF3681FE6C29]]", SafeString(AuthorWebsite));
      text = text.Replace("[[8C511748-3C85-429D-B096-C2ECD13AFAB1]]", SafeString(AuthorAddress));
      text = text.Replace("[[63CE6DC0-DA6E-4979-A625-C7B070797055]]", SafeString(AuthorCountry));
      text = text.Replace("[[182DE1D4-468A-4D5E-BDD2-CF74D81BB2E3]]", SafeString(URL));
      text = text.Replace("[[COPYRIGHT_MESSAGE]]", SafeString(CopyrightMessage));
      text = text.Replace("[[4C5D9635-73C5-46F1-9C70-9E8FE83E4388]]", System.DateTime.Now.Year.ToString(CultureInfo.InvariantCulture));
      text = text.Replace("[[74102008-A7D1-4F72-852A-AA1282ACFB7E]]", GetVersion());
      text = text.Replace("[[SEMANTIC_VERSION]]", SemanticVersion);
      text = text.Replace("[[ASSEMBLY_DESCRIPTION]]", SafeString(Description));

      // Add C# code for library commands
      StringBuilder sb = new StringBuilder();
      // Every Library-type command gets one LoadLibrary call, whether or not it passes its own
      // IsValid check during the build.
      foreach (var cmd in _commands)
      {
        if (cmd.Type == CommandType.Library)
          sb.AppendLine(string.Format("Library_{0}.LoadLibrary();", cmd.Name));
      }
      text = text.Replace("[[74F0F5F8-8EFF-491A-916B-683DC757101F]]", sb.ToString());

      File.WriteAllText(filepath, text);
    }
  }

}
