using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Languages.IronPython2;

namespace RhinoCodePlatform.PriviZa.Languages.Python2
{
  internal sealed partial class TelteRaPython2Code
  {
    CompiledCode m_beginGHContext;
    CompiledCode m_endGHContext;

    public TelteRaPython2Code(ILanguage lang) : base(lang, string.Empty, false) { }

    /// <summary>
    /// When true, each run resets the host's escape key state before the script starts.
    /// </summary>
    public bool ResetEscapeOnBegin { get; set; } = true;

    // The scripts that set the script context's document to the node editor's (ghdoc) and back, compiled once the
    // engine runs.
    CompiledCode _beginGHContext => m_beginGHContext ??= Compile(RuntimeSupport.BeginGHContextScript);
    CompiledCode _endGHContext => m_endGHContext ??= Compile(RuntimeSupport.EndGHContextScript);

    CompiledCode Compile(string source)
      => m_runtime.ScriptEngine?.CreateScriptSourceFromString(source, SourceCodeKind.Statements).Compile();
  }
}
