/*
 * A script library whose scripts are Grasshopper1Script instances, saved and loaded through
 * Grasshopper's GH_IO reader and writer. WriteLibrary stores the language spec, the base URI text
 * and the scripts under the "library" chunk. ReadLibrary reads the same three entries, keeps
 * current values for any entry that is missing or fails to parse, and adds the loaded scripts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GH_IO.Serialization;

using Grasshopper.Kernel;

using Rhino.Runtime.Code.Storage;

using RhinoCodePlatform.GH1.IO;
using RhinoCodePlatform.GH.Context;

namespace RhinoCodePlatform.PriviZa.Languages.GH1
{
  public class Grasshopper1ScriptLibrary : RhinoCodePlatform.GH1.ScriptLibrary
  {
    #region consts
    const string LIBRARY_CHUNK = "library";
    #endregion consts
    #region ctor
    public Grasshopper1ScriptLibrary()
      : base()
    {
    }

    public Grasshopper1ScriptLibrary(Rhino.Runtime.Code.Languages.LanguageSpec langSpec)
      : base(langSpec)
    {
    }

    public Grasshopper1ScriptLibrary(Uri basePath)
      : base(basePath)
    {
    }

    public Grasshopper1ScriptLibrary(Uri basePath, Rhino.Runtime.Code.Languages.ILanguage language)
      : base(basePath, language)
    {
    }

    // This constructor is used to retain type when copying library.
    public Grasshopper1ScriptLibrary(Grasshopper1ScriptLibrary scriptLibrary)
      : base(scriptLibrary)
    {
    }
    #endregion ctor
    #region implement
    /// <summary>
    /// Scripts that the base class creates from a URI get the Grasshopper1Script type, which the
    /// Cast in WriteLibrary needs.
    /// </summary>
    protected override RhinoCodePlatform.GH.Script CreateScript(Uri uri)
    {
      return new Grasshopper1Script(uri);
    }
    #endregion implement
    #region io
    public override bool WriteLibrary(GH_IWriter writer)
    {
      writer.SetLanguageSpec(nameof(LanguageSpec), this.LanguageSpec);
      writer.SetString(nameof(Uri), Uri.ToString());
      // Every code returned by GetCodes must be a Grasshopper1Script, or the Cast fails once it is
      // enumerated.
      writer.SetScriptArray(LIBRARY_CHUNK, this.GetCodes().Cast<Grasshopper1Script>());
      return true;
    }

    public override bool ReadLibrary(GH_IReader reader)
    {
      // Any serves only as the initial value of the ref; LanguageSpec changes only when the reader
      // finds a stored spec.
      var langSpec = Rhino.Runtime.Code.Languages.LanguageSpec.Any;
      if (reader.TryGetLanguageSpec(nameof(LanguageSpec), ref langSpec))
        LanguageSpec = langSpec;

      string uriValue = string.Empty;
      if (reader.TryGetString(nameof(Uri), ref uriValue))
      {
        if (uriValue.ToUri() is Uri uri)
          Base = uri;
      }

      var sources = new List<Grasshopper1Script>();
      // Loaded scripts are added to the library's existing contents; nothing is cleared first.
      if (reader.TryGetScriptArray(LIBRARY_CHUNK, ref sources))
      {
        foreach (var s in sources)
          Add(s);
      }

      return true;
    }
    #endregion io
  }
}
