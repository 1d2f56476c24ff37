/*
 * Extends the test view model's language list and supplies starter templates for new tests. The
 * library-language iterator first passes through the base entries, then adds registered languages
 * that pass the Grasshopper spec, but only when the model is mutable. The template iterator
 * chooses by language: Python and C# each get an empty template plus an example read from an
 * embedded resource, Grasshopper 1 gets two file-based templates, and any other identity gets
 * none.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Testing;
using RhinoCodeEditor.Aspects;
using RhinoCodePlatform.PriviZa.Languages;

namespace RhinoCodePlatform.PriviZa.Editor;

public partial class TestsVM : MainTestsVM
{
  protected override IEnumerable<LanguageRegistryEntry> GetMutableLibraryLanguagesIdentities()
  {
    foreach (var entry in base.GetMutableLibraryLanguagesIdentities())
      yield return entry;

    if (IsMutable)
    {
      foreach (var entry in RhinoCode.Languages.QueryRegistered().WherePasses(RhinoCodePlatform.GH.ScriptSpecs.Grasshopper))
        yield return entry;
    }
  }

  static IEnumerable<IScriptTemplate> GetTestTemplates(LanguageIdentity identity)
  {
    if (LanguageSpec.Python.Matches(identity))
    {
      // The Python resource name includes the major version, so major 3 reads
      // "Tests.test_python3". C# below uses one resource for every version.
      var source = ResourceSupport.GetEmbeddedSource($"Tests.test_python{identity.Version.Major}");
      yield return SourceTemplate.Empty(s_emptyTest);
      yield return new SourceTemplate(identity, s_exmplTest, source);
      source = null;
    }
    else if (LanguageSpec.CSharp.Matches(identity))
    {
      var source = ResourceSupport.GetEmbeddedSource($"Tests.test_csharp");
      yield return SourceTemplate.Empty(s_emptyTest);
      yield return new SourceTemplate(identity, s_exmplTest, source);
      source = null;
    }
    else if (RhinoCodePlatform.GH.ScriptSpecs.Grasshopper1.Matches(identity))
    {
      // Each template is given a .ghx and a .gh file name.
      yield return new Gh1Template(s_emptyTest, "test_gh1_empty.ghx", "test_gh1_empty.gh");
      yield return new Gh1Template(s_exmplTest, "test_gh1.ghx", "test_gh1.gh");
    }
  }
}
