/*
 * Describes one script command in a compiler project: a file path kept relative to the project's
 * config file, a command name, a command type and a Guid derived from the name. Commands are
 * loaded from and saved to XML Command elements, and the name is invented from the file name when
 * none is given. The file's extension picks the language, which picks the source template Source
 * fills in, while Script returns the file AES-encrypted under a key from the name's Guid, so the
 * name must be final before either is produced.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using Properties;

namespace RhinoScriptCompiler
{
  internal class CompilerCommand
  {
    private string _filename;

    public CompilerCommand()
      : this(CommandType.Normal, null)
    {
    }

    public CommandType Type { get; set; } = CommandType.Normal;

    /// <summary>
    /// Name stays null when the path is null or blank, which IsValid treats as invalid; if
    /// inventing a name throws, Name becomes empty instead.
    /// </summary>
    public CompilerCommand(CommandType type, string relativePath)
    {
      this.Type = type;
      this._filename = relativePath;
      if (string.IsNullOrWhiteSpace(relativePath))
        return;
      try
      {
        this.Name = this.InventName();
      }
      catch
      {
        this.Name = string.Empty;
      }
    }

    /// <summary>
    /// Spaces are stripped before the extension is dropped, so "scripts/My Tool-2.py" gives
    /// "MyTool-2", which ValidateName then turns into "MyTool2".
    /// </summary>
    private string InventName()
    {
      return CompilerCommand.ValidateName(Path.GetFileNameWithoutExtension(this.FileName.Replace(" ", "")), true);
    }

    /// <summary>
    /// A command counts only if it has a name, a recognised extension and a file that exists when
    /// resolved against the project's config folder.
    /// </summary>
    public bool IsValid(CompilerProject parentProject)
    {
      if (string.IsNullOrEmpty(this.Name))
        return false;
      if (this.Language == ScriptLanguage.Unset)
        return false;
      if (!File.Exists(this.FullPath(parentProject)))
        return false;
      return true;
    }

    /// <summary>
    /// Resolves FileName against the config file's folder by switching the process-wide current
    /// directory and then setting it back; an absolute FileName comes back only normalised.
    /// </summary>
    public string FullPath(CompilerProject project)
    {
      string currentDirectory = Environment.CurrentDirectory;
      Environment.CurrentDirectory = Path.GetDirectoryName(project.ConfigFilePath);
      string fullPath = Path.GetFullPath(this.FileName);
      Environment.CurrentDirectory = currentDirectory;
      return fullPath;
    }

    public string FileName
    {
      get
      {
        return this._filename;
      }
    }

    /// <summary>
    /// Quotes are trimmed after whitespace, so ' "a.py" ' becomes a.py before being made relative;
    /// if that conversion throws, the old file name is kept. Name is not recomputed here.
    /// </summary>
    public void SetFileName(string filename, CompilerProject project)
    {
      try
      {
        if (!string.IsNullOrEmpty(filename))
        {
          filename = filename.Trim();
          filename = filename.Trim('"', '\'');
          filename = Utility.RelativePath(project, filename);
        }
      }
      catch (Exception)
      {
        return;
      }
      this._filename = filename;
    }

    public string Name { get; set; }

    /// <summary>
    /// Derived anew from Name on each read, so renaming a command changes its Guid and with it the
    /// encryption key Script uses.
    /// </summary>
    public Guid Guid
    {
      get
      {
        return Utility.StringToGuid(this.Name);
      }
    }

    /// <summary>
    /// Chosen from the extension alone, ignoring case; .gh and .ghx both map to Grasshopper, and
    /// any other ending gives Unset.
    /// </summary>
    public ScriptLanguage Language
    {
      get
      {
        if (string.IsNullOrEmpty(this.FileName))
          return ScriptLanguage.Unset;
        if (this.FileName.EndsWith(".RVB", StringComparison.OrdinalIgnoreCase))
          return ScriptLanguage.RhinoScript;
        if (this.FileName.EndsWith(".PY", StringComparison.OrdinalIgnoreCase))
          return ScriptLanguage.RhinoPython;
        if (this.FileName.EndsWith(".GH", StringComparison.OrdinalIgnoreCase) || this.FileName.EndsWith(".GHX", StringComparison.OrdinalIgnoreCase))
          return ScriptLanguage.Grasshopper;
        return ScriptLanguage.Unset;
      }
    }

    /// <summary>
    /// Keeps letters A-Z, digits and underscores in their original case and drops everything else,
    /// accented letters included. Underscores, and spaces turned into underscores, are dropped
    /// while the result is still empty: with replaceSpaces " a b" gives "a_b", without it spaces
    /// are kept as they are, giving " a b".
    /// </summary>
    public static string ValidateName(string name, bool replaceSpaces)
    {
      string validName = string.Empty;
      foreach (char ch in name)
      {
        string character = ch.ToString(CultureInfo.InvariantCulture);
        if (character == " ")
        {
          if (replaceSpaces)
            character = "_";
          else
          {
            validName += character;
            continue;
          }
        }
        if ((!(character == "_") || validName.Length != 0) && "ABCDEFGHIJKLMNOPQRSTUVWXYZ_0123456789".Contains(character.ToUpperInvariant()))
          validName += character;
      }
      return validName;
    }

    /// <summary>
    /// Writes a comment naming the command, then a Command element with Name, Path and Type
    /// children, which ReadFromXml reads back.
    /// </summary>
    public void WriteToXml(XmlWriter writer, CompilerProject parentProject)
    {
      writer.WriteComment("Compiled Script: " + this.Name);
      writer.WriteStartElement("Command");
      writer.WriteElementString("Name", this.Name);
      writer.WriteElementString("Path", this.FileName);
      writer.WriteElementString("Type", this.Type.ToString());
      writer.WriteEndElement();
    }

    public bool ReadFromXml(XmlNode node)
    {
      try
      {
        XmlNode nameNode = node.SelectSingleNode("Name");
        XmlNode pathNode = node.SelectSingleNode("Path");
        XmlNode typeNode = node.SelectSingleNode("Type");
        if (pathNode == null)
          return false;
        // The name is first invented from the path, then replaced by a validated Name node if
        // present; Type defaults to Normal and is parsed ignoring case. If the Type text matches
        // no enum value, Enum.Parse throws and false is returned with path and name already
        // overwritten.
        this._filename = pathNode.InnerText;
        this.Name = this.InventName();
        this.Type = CommandType.Normal;
        if (nameNode != null)
          this.Name = CompilerCommand.ValidateName(nameNode.InnerText, true);
        if (typeNode != null)
          this.Type = (CommandType) Enum.Parse(typeof (CommandType), typeNode.InnerText, true);
        return true;
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Uses AES with a 128-bit key and block, CBC and PKCS7 padding, with key and IV both the 16
    /// bytes of Guid. Five UTF-8 bytes pad to one 16-byte block, which Base64 turns into 24
    /// characters; empty text gives an empty string and null throws.
    /// </summary>
    private string EncryptString(string text)
    {
      if (text == null)
        throw new ArgumentNullException("text");
      if (text.Length == 0)
        return string.Empty;
      byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
      System.Security.Cryptography.RijndaelManaged rijndaelManaged = new System.Security.Cryptography.RijndaelManaged();
      rijndaelManaged.KeySize = 128;
      rijndaelManaged.BlockSize = 128;
      rijndaelManaged.Key = this.Guid.ToByteArray();
      rijndaelManaged.IV = this.Guid.ToByteArray();
      rijndaelManaged.Mode = CipherMode.CBC;
      rijndaelManaged.Padding = PaddingMode.PKCS7;
      return Convert.ToBase64String(((SymmetricAlgorithm) rijndaelManaged).CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
    }

    public string Script(CompilerProject parentProject)
    {
      try
      {
        string fullPath = this.FullPath(parentProject);
        string str = "";
        // Only binary .gh files are Base64-encoded before encryption; .ghx and script files are
        // read as text. Any read or encryption failure is printed and yields null.
        if (this.Language == ScriptLanguage.Grasshopper && fullPath.EndsWith(".gh", StringComparison.OrdinalIgnoreCase))
          str = Convert.ToBase64String(File.ReadAllBytes(fullPath));
        else
          str = File.ReadAllText(fullPath);
        string text = this.EncryptString(str);
        return text;
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.Message);
        return (string) null;
      }
    }

    /// <summary>
    /// Returns null for an unrecognised extension; the helpers return an empty string for an Unset
    /// type and, for Python and Grasshopper, also for Library.
    /// </summary>
    public string Source()
    {
      switch (this.Language)
      {
        case ScriptLanguage.RhinoScript:
          return this.SourceRVB();
        case ScriptLanguage.RhinoPython:
          return this.SourceRPY();
        case ScriptLanguage.Grasshopper:
          return this.SourceGH();
        default:
          return (string) null;
      }
    }

    private string SourceRVB()
    {
      // Only RhinoScript has a library template; the name and Guid placeholders are filled first,
      // then the style placeholder by type, with Library getting the plain ScriptRunner style.
      string resource = this.Type == CommandType.Library ? Utility.GetResource(Utility.ResourceType.RhinoScriptLibraryTemplate) : Utility.GetResource(Utility.ResourceType.RhinoScriptCommandTemplate);
      string str = resource.Replace("[[A48B59AC-5B0C-4B01-A4B1-1A2ACCBE0036]]", this.Name).Replace("[[AB63776D-5DA6-4D23-9FF8-31C7799CC5B4]]", this.Guid.ToString());
      switch (this.Type)
      {
        case CommandType.Unset:
          return string.Empty;
        case CommandType.Library:
          return str.Replace("[[CDD53C66-BC5C-4FEF-8842-0B7431164F08]]", "Rhino.Commands.Style.ScriptRunner");
        case CommandType.Hidden:
          return str.Replace("[[CDD53C66-BC5C-4FEF-8842-0B7431164F08]]", "Rhino.Commands.Style.ScriptRunner | Rhino.Commands.Style.Hidden");
        case CommandType.Transparent:
          return str.Replace("[[CDD53C66-BC5C-4FEF-8842-0B7431164F08]]", "Rhino.Commands.Style.ScriptRunner | Rhino.Commands.Style.Transparent");
        case CommandType.TransparentAndHidden:
          return str.Replace("[[CDD53C66-BC5C-4FEF-8842-0B7431164F08]]", "Rhino.Commands.Style.ScriptRunner | Rhino.Commands.Style.Transparent | Rhino.Commands.Style.Hidden");
        // Normal and any other value land here, repeating the same replacements on the template
        // and setting the plain ScriptRunner style.
        default:
          return resource.Replace("[[A48B59AC-5B0C-4B01-A4B1-1A2ACCBE0036]]", this.Name).Replace("[[AB63776D-5DA6-4D23-9FF8-31C7799CC5B4]]", this.Guid.ToString()).Replace("[[CDD53C66-BC5C-4FEF-8842-0B7431164F08]]", "Rhino.Commands.Style.ScriptRunner");
      }
    }

    private string SourceRPY()
    {
      string str = Utility.GetResource(Utility.ResourceType.PythonCommandTemplate).Replace("[[A48B59AC-5B0C-4B01-A4B1-1A2ACCBE0036]]", this.Name).Replace("[[AB63776D-5DA6-4D23-9FF8-31C7799CC5B4]]", this.Guid.ToString());
      switch (this.Type)
      {
        case CommandType.Unset:
          return string.Empty;
        case CommandType.Library:
          return string.Empty;
        case CommandType.Hidden:
          return str.Replace("[[CDD53C66-BC5C-4FEF-8842-0B7431164F08]]", "Rhino.Commands.Style.ScriptRunner | Rhino.Commands.Style.Hidden");
        case CommandType.Transparent:
          return str.Replace("[[CDD53C66-BC5C-4FEF-8842-0B7431164F08]]", "Rhino.Commands.Style.ScriptRunner | Rhino.Commands.Style.Transparent");
        case CommandType.TransparentAndHidden:
          return str.Replace("[[CDD53C66-BC5C-4FEF-8842-0B7431164F08]]", "Rhino.Commands.Style.ScriptRunner | Rhino.Commands.Style.Transparent | Rhino.Commands.Style.Hidden");
        default:
          return str.Replace("[[CDD53C66-BC5C-4FEF-8842-0B7431164F08]]", "Rhino.Commands.Style.ScriptRunner");
      }
    }

    private string SourceGH()
    {
      // Besides name and Guid, the Grasshopper template also gets FileName, the path relative to
      // the project rather than the full path.
      string str = Utility.GetResource(Utility.ResourceType.GrasshopperCommandTemplate).Replace("[[A48B59AC-5B0C-4B01-A4B1-1A2ACCBE0036]]", this.Name).Replace("[[AB63776D-5DA6-4D23-9FF8-31C7799CC5B4]]", this.Guid.ToString()).Replace("[[F0BDD2D3-2C84-4F3B-9148-1B029040EB01]]", this.FileName);
      switch (this.Type)
      {
        case CommandType.Unset:
          return string.Empty;
        case CommandType.Library:
          return string.Empty;
        case CommandType.Hidden:
          return str.Replace("[[CDD53C66-BC5C-4FEF-8842-0B7431164F08]]", "Rhino.Commands.Style.ScriptRunner | Rhino.Commands.Style.Hidden");
        case CommandType.Transparent:
          return str.Replace("[[CDD53C66-BC5C-4FEF-8842-0B7431164F08]]", "Rhino.Commands.Style.ScriptRunner | Rhino.Commands.Style.Transparent");
        case CommandType.TransparentAndHidden:
          return str.Replace("[[CDD53C66-BC5C-4FEF-8842-0B7431164F08]]", "Rhino.Commands.Style.ScriptRunner | Rhino.Commands.Style.Transparent | Rhino.Commands.Style.Hidden");
        default:
          return str.Replace("[[CDD53C66-BC5C-4FEF-8842-0B7431164F08]]", "Rhino.Commands.Style.ScriptRunner");
      }
    }
  }
}
