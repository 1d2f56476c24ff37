/*
 * Extends the Grasshopper script type as a script archive that can be loaded in three ways. The
 * platform serializer uses Read and Write with IReader and IWriter, a GH_IO "Script" chunk uses
 * the GH_IReader overloads, and a whole component object chunk uses the GH_Chunk constructor. The
 * three marshalling flags default by language through PrepareMarshByLanguage: on for Python and
 * off otherwise. The archive-only fields (image, subcategory, exposure) are explicit interface
 * properties. The component interface exposes visible inputs and outputs as IScriptParameter
 * objects.
 */
using GH_IO.Serialization;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using RhinoCodePlatform.GH1.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using ScriptGH = RhinoCodePlatform.GH.Script;

namespace RhinoCodePlatform.GH1;

public class ScriptTemplate : ScriptGH, IScriptArchive
{
  public const string DEFAULT_SUBCATEGORY = "Default";

  /// <summary>
  /// Any exception from Read is logged and turns into false, with script left null.
  /// </summary>
  public static bool TryReadScript(IReader reader, out IScriptArchive? script)
  {
    script = null;
    try
    {
      var s = new ScriptTemplate();
      s.Read(reader);
      script = s;

      return true;
    }
    catch (System.Exception x) { RhinoCode.Logger.Error($"Error deserializing {typeof(ScriptTemplate)} | {x}"); }

    return false;
  }

  public override void Read(IReader reader)
  {
    base.Read(reader);

    // Must run after base.Read so that LanguageSpec is already known. The keys read next then
    // override only the defaults that Write stored explicitly.
    PrepareMarshByLanguage();

    if (reader.TryReadString("nickname", out string nickname))
      NickName = nickname;

    if (reader.TryReadString("description", out string description))
      Description = description;

    if (reader.TryReadBoolean("marshInputs", out bool inputs))
      MarshInputs = inputs;

    if (reader.TryReadBoolean("marshOutputs", out bool outputs))
      MarshOutputs = outputs;

    if (reader.TryReadBoolean("marshGuids", out bool guids))
      MarshGuids = guids;

    IScriptArchive archive = this;

    if (reader.TryRead("image", out GH.Display.ScriptImageSet image))
      archive.Image = image;

    // The subcategory is stored under "group"; a missing key leaves it null, not
    // DEFAULT_SUBCATEGORY.
    if (reader.TryReadString("group", out string subCat))
      archive.SubCategory = subCat;

    // Write omits Level1, so a missing key leaves the enum's default value.
    if (reader.TryReadEnum("exposure", out GH.ScriptExposure exposure))
      archive.Exposure = exposure;
  }

  public override void Write(IWriter writer)
  {
    base.Write(writer);

    if (!string.IsNullOrEmpty(NickName))
      writer.WriteString("nickname", NickName);

    if (!string.IsNullOrEmpty(Description))
      writer.WriteString("description", Description);

    // Only values that differ from the language default are written (all on for Python, all off
    // otherwise); on read, a missing key falls back to that default from PrepareMarshByLanguage.
    if (MarshInputs != LanguageSpec.Python.Matches(LanguageSpec))
      writer.WriteBoolean("marshInputs", MarshInputs);

    if (MarshOutputs != LanguageSpec.Python.Matches(LanguageSpec))
      writer.WriteBoolean("marshOutputs", MarshOutputs);

    if (MarshGuids != LanguageSpec.Python.Matches(LanguageSpec))
      writer.WriteBoolean("marshGuids", MarshGuids);

    IScriptArchive archive = this;

    if (archive.Image.HasImage)
      writer.Write("image", archive.Image);

    // Neither an empty subcategory nor exactly "Default" is written, so both read back as null.
    if (!string.IsNullOrEmpty(archive.SubCategory) && archive.SubCategory != DEFAULT_SUBCATEGORY)
      writer.WriteString("group", archive.SubCategory);

    if (archive.Exposure != GH.ScriptExposure.Level1)
      writer.WriteEnum("exposure", archive.Exposure);
  }

  /// <summary>
  /// Every key is optional, and a missing key keeps the current value. The method returns true even
  /// when nothing was found, so the chunk constructor marks any Script chunk it finds as a script.
  /// </summary>
  public bool Read(GH_IO.Serialization.GH_IReader reader)
  {
    string title = default;
    if (reader.TryGetString("Title", ref title))
      this.Title = title;

    string source = default;
    // The Text entry holds Base64 characters, which are decoded here; Write encodes with ToBase64.
    if (reader.TryGetString("Text", ref source))
      this.Text = StorageCharData.StringFromBase64Chars(source);

    Rhino.Runtime.Code.Languages.LanguageSpec languageSpec = default;
    if (reader.TryGetLanguageSpec("LanguageSpec", ref languageSpec))
      this.LanguageSpec = GetFamilySpec(languageSpec);

    string assetPath = string.Empty;
    if (reader.TryGetString("Uri", ref assetPath))
    {
      // A string that ToUri cannot turn into a Uri is ignored, and the current Uri is kept.
      if (assetPath.ToUri() is Uri uri)
        this.Uri = uri;
    }

    // This path never calls PrepareMarshByLanguage, so a flag missing from the chunk keeps its
    // previous value.
    bool inputs = false;
    if (reader.TryGetBoolean("MarshInputs", ref inputs))
      this.MarshInputs = inputs;

    bool outputs = false;
    if (reader.TryGetBoolean("MarshOutputs", ref outputs))
      this.MarshOutputs = outputs;

    bool guids = false;
    if (reader.TryGetBoolean("MarshGuids", ref guids))
      this.MarshGuids = guids;

    return true;
  }

  /// <summary>
  /// Unlike the IWriter overload, this always writes the three marshalling flags and LanguageSpec.
  /// </summary>
  public bool Write(GH_IO.Serialization.GH_IWriter writer)
  {
    writer.SetLanguageSpec("LanguageSpec", this.LanguageSpec);

    if (!string.IsNullOrEmpty(this.Title))
      writer.SetString("Title", this.Title);

    if (!string.IsNullOrEmpty(this.Text))
      writer.SetString("Text", this.Text.ToBase64());

    if (this.Uri is Uri uri)
      writer.SetString("Uri", uri.ToString());

    writer.SetBoolean("MarshInputs", this.MarshInputs);
    writer.SetBoolean("MarshOutputs", this.MarshOutputs);
    writer.SetBoolean("MarshGuids", this.MarshGuids);

    return true;
  }

  /// <summary>
  /// Replaces any spec that matches Python 3, Python 2 or C# with that family's spec; other specs
  /// are returned as they are.
  /// </summary>
  static LanguageSpec GetFamilySpec(LanguageSpec languageSpec)
  {
    if (LanguageSpec.Python3.Matches(languageSpec))
      return LanguageSpec.Python3;

    if (LanguageSpec.Python2.Matches(languageSpec))
      return LanguageSpec.Python2;

    if (LanguageSpec.CSharp.Matches(languageSpec))
      return LanguageSpec.CSharp;

    return languageSpec;
  }



  /// <summary>
  /// Only the GH_Chunk constructor sets this, so IScriptArchive.HasScript is false for archives
  /// built any other way.
  /// </summary>
  private readonly bool _hasScript;

  public ScriptTemplate() { }
  public ScriptTemplate(LanguageIdentity langId) : base(langId) { }
  public ScriptTemplate(string text) : base(text) { }
  public ScriptTemplate(Uri storageUri) : base(storageUri) { }
  public ScriptTemplate(IStorage storage) : base(storage) { }
  public ScriptTemplate(Code code) : base(code) { }
  public ScriptTemplate(ICode code) : base(code) { }
  public ScriptTemplate(ScriptTemplate script) : base(script) { }

  /// <summary>
  /// Wraps a script component's object chunk of an archive: its script, when it has one, comes
  /// from the "Script" chunk of the object's "Container" chunk, its parameters from the script
  /// parameters among the container's "param_input" and "param_output" chunks, and its id and
  /// names from the container (the component's name replaces the script's title).
  /// </summary>
  public ScriptTemplate(GH_Chunk chunk)
  {
    var container = chunk.FindChunk(GH_ArchiveIO.CONTAINER);
    _hasScript = container.FindChunk("Script") is GH_IReader script && Read(script);
    SetInputsArray(ReadScriptParams(container, "param_input"));
    SetOutputsArray(ReadScriptParams(container, "param_output"));
    // These assignments run after Read, so the container's values are the final ones.
    this.Id = container.GetGuid("InstanceGuid");
    this.Name = container.GetString("Name");
    this.NickName = container.GetString("NickName");
    this.Description = container.GetString("Description");
  }

  /// <summary>
  /// The script parameters of the chunks of that name, in index order; the component's other
  /// parameters (its script, library and standard output parameters) carry no script parameter
  /// version and are skipped.
  /// </summary>
  static GH.ScriptParam[] ReadScriptParams(GH_IReader container, string name)
  {
    var parameters = new List<GH.ScriptParam>();
    // Walks indices 0, 1, 2 and so on, and stops at the first missing index, so a gap ends the
    // list.
    for (int i = 0; container.FindChunk(name, i) is GH_Chunk param; i++)
      if (param.ItemExists("ScriptParameterVersion"))
        parameters.Add(new ScriptParamTemplate(param));
    return parameters.ToArray();
  }

  public System.Uri Base => this.Uri;

  /// <summary>
  /// Name and Title are the same value.
  /// </summary>
  public string Name { get => this.Title; set => this.Title = value; }
  public string NickName { get; set; }
  /// <summary>
  /// A null description is stored as an empty string.
  /// </summary>
  public string Description { get => base.Description; set => base.Description = value ?? string.Empty; }

  public bool MarshInputs { get; set; }
  public bool MarshOutputs { get; set; }
  public bool MarshGuids { get; set; }

  IEnumerable<GH.IScriptParameter> GH.IScriptComponent.Inputs
  {
    get
    {
      foreach (var parameter in Inputs.Where(p => !p.IsHidden))
      {
        // Inputs built from chunks are ScriptParamTemplate objects and pass through unchanged. Any
        // other param is wrapped in a ScriptParameter, which drops its description and sets access
        // to Item.
        if (parameter is GH.IScriptParameter iparam)
          yield return iparam;

        else yield return new ScriptParameter(parameter);
      }
    }
  }

  IEnumerable<GH.IScriptParameter> GH.IScriptComponent.Outputs
  {
    get
    {
      foreach (var parameter in Outputs.Where(p => !p.IsHidden))
      {
        // Every output is wrapped, including ScriptParamTemplate ones, so outputs always show an
        // empty description and Item access.
        yield return new ScriptParameter(parameter);
      }
    }
  }

  IEnumerable<ILanguageLibrary> GH.IScriptComponent.SharedLibraries => Libraries;

  bool IScriptArchive.IsContextual => false;
  bool IScriptArchive.HasScript => _hasScript;

  string IScriptArchive.SubCategory { get; set; }
  GH.ScriptExposure IScriptArchive.Exposure { get; set; }

  GH.Display.ScriptImageSet IScriptArchive.Image { get; set; } = GH.Display.ScriptImageSet.Empty;



  /// <summary>
  /// For example, a C# script read with no marshalling keys ends with all three flags off, and a
  /// Python one with all three on.
  /// </summary>
  protected void PrepareMarshByLanguage()
  {
    bool isPython = Rhino.Runtime.Code.Languages.LanguageSpec.Python.Matches(LanguageSpec);

    this.MarshInputs = isPython;
    this.MarshOutputs = isPython;
    this.MarshGuids = isPython;
  }
}
