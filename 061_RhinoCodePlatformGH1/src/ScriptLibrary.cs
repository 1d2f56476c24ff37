using GH_IO.Serialization;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using System;

namespace RhinoCodePlatform.GH1;

public abstract class ScriptLibrary : GH.ScriptLibrary
{
  /// <summary>
  /// Implementations write their state into a legacy document chunk and report success.
  /// </summary>
  public abstract bool WriteLibrary(GH_IWriter writer);

  public abstract bool ReadLibrary(GH_IReader reader);

  /// <summary>
  /// Initializes a new script library with default settings.
  /// </summary>
  public ScriptLibrary() { }

  /// <summary>
  /// Initializes a new script library associated with a Language specification.
  /// </summary>
  /// <param name="langSpec"> Specifies the supported language by the script library. </param>
  public ScriptLibrary(LanguageSpec langSpec) : base(langSpec) { }

  /// <summary>
  ///  Initializes a new script library associated with a base path for relative paths.
  /// </summary>
  /// <param name="basePath"> The base path for the script library. </param>
  public ScriptLibrary(Uri basePath) : base(basePath) { }


  /// <summary>
  ///  Initializes a new script library associated with a base path for relative paths and a language prototype to specify language specific library search paths.
  /// </summary>
  /// <param name="basePath"> The base path for the script library. </param>
  /// <param name="language"> An instance of a registered supported language on the platform implementing <see cref="ILanguage"/>. </param>
  public ScriptLibrary(Uri basePath, ILanguage language) : base(basePath, (LanguageSpec)language.Id) { }

  /// <summary>
  /// Initializes a new script library against the same rules as <paramref name="scriptLibrary"/>. By doing so, this library inherits the default settings of <paramref name="scriptLibrary"/>. 
  /// </summary>
  /// <param name="scriptLibrary"> The script library to clone the settings from. </param>
  public ScriptLibrary(ScriptLibrary scriptLibrary) : base(scriptLibrary.Base, scriptLibrary.LanguageSpec)
  {
    // Copies the source library's code collection into a new one, so later additions to either
    // library do not show up in the other.
    this.m_codes = new(scriptLibrary.m_codes);
  }
}
