/*
 * Extends the tests model so that Grasshopper languages and templates can be added alongside the
 * base ones. GetAddLanguages appends the registered Grasshopper languages, but only when the tests
 * are mutable. GetAddTemplates offers an empty and an example template for Python, C# and
 * Grasshopper 1, and the script templates read embedded resources. Gh1Template keeps both a text
 * and a binary resource name and picks one by the target file's extension.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Aspects;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.PriviZa.Languages;

namespace RhinoCodePlatform.PriviZa.Editor;

public partial class TestsVM : MainTestsVM
{
  private static readonly string s_emptyTest = Rhino.UI.Localization.LocalizeString("Empty Test", 24);
  private static readonly string s_exmplTest = Rhino.UI.Localization.LocalizeString("Example Test", 25);

  public override IEnumerable<LanguageRegistryEntry> GetAddLanguages()
  {
    foreach (var entry in base.GetAddLanguages())
      yield return entry;

    // Check mutability here because we are offering to add new files.
    if (IsMutable) foreach (var entry in RhinoCode.Languages.QueryRegistered().WherePasses(ScriptSpecs.Grasshopper))
        yield return entry;
  }

  public override IEnumerable<IScriptTemplate> GetAddTemplates(LanguageIdentity identity)
  {
    if (LanguageSpec.Python.Matches(identity))
    {
      // The resource name carries the major version, so Python 3 loads "Tests.test_python3".
      var source = ResourceSupport.GetEmbeddedSource($"Tests.test_python{identity.Version.Major}");
      yield return SourceTemplate.Empty(s_emptyTest);
      yield return new SourceTemplate(identity, s_exmplTest, source);
    }
    else if (LanguageSpec.CSharp.Matches(identity))
    {
      var source = ResourceSupport.GetEmbeddedSource("Tests.test_csharp");
      yield return SourceTemplate.Empty(s_emptyTest);
      yield return new SourceTemplate(identity, s_exmplTest, source);
    }
    else if (ScriptSpecs.Grasshopper1.Matches(identity))
    {
      // Each template holds both resource names, and TryGetScript picks one when the file is
      // created.
      yield return new Gh1Template(s_emptyTest, "test_gh1_empty.ghx", "test_gh1_empty.gh");
      yield return new Gh1Template(s_exmplTest, "test_gh1.ghx", "test_gh1.gh");
    }
  }
}

public class Gh1Template : ScriptTemplate
{
  protected readonly string m_ghxRes;
  protected readonly string m_ghRes;

  public Gh1Template(string title, string ghxRes, string ghRes) : base(ScriptSpecs.Grasshopper1, title)
  {
    m_ghxRes = ghxRes;
    m_ghRes = ghRes;
  }

  /// <summary>
  /// ".ghx" loads the text resource and ".gh" loads the binary one. Any other extension returns
  /// false with a null code.
  /// </summary>
  public override bool TryGetScript(Uri uri, [NotNullWhen(true)] out ICode? code)
  {
    code = default;
    // The assertion runs only in debug builds, so release builds rely on the extension switch
    // alone.
    Debug.Assert(Matches(uri));

    // A null extension becomes empty, so it falls through to the false return instead of reaching
    // the switch as null.
    var ext = uri.GetExtension() ?? string.Empty;
    switch (ext)
    {
      case ".ghx":
        var gtxt = ResourceSupport.GetEmbeddedSource($"Tests.{m_ghxRes}");
        code = new Gh1Test(uri, m_name, gtxt);
        return true;

      case ".gh":
        var gbin = ResourceSupport.GetEmbeddedBinarySource($"Tests.{m_ghRes}");
        code = new Gh1Test(uri, m_name, gbin);
        return true;
    }

    return false;
  }
}
