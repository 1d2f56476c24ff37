/*
 * Checks that the tests library finds a test script in a temporary folder and runs each test case
 * the script declares. It uses a small in-test language whose code lists one test case per "case
 * <title>" line and does nothing when executed. The language registers itself with the runtime on
 * first access to Registered, so the test touches it before building the library. The folder is
 * deleted in finally, even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage.Local;

namespace RhinoCodeEditorCore.Tests;

public class CommandsTests
{
  // The tests panel's library: a test script that defines exactly one test case lists that case, and running it runs
  // the script with the case's settings.
  [Fact]
  public async Task StoredTestsLibrary_ScriptWithOneTestCase_RunsThatCase()
  {
    // Discarding the value still forces the lazy registration, so the language is registered
    // before the library scans the folder.
    _ = CaseTestLanguage.Registered;
    // A fresh Guid in the folder name keeps repeated runs from seeing each other's files.
    var root = Path.Combine(Path.GetTempPath(), "rcecore-" + Guid.NewGuid().ToString("N"));
    try
    {
      Directory.CreateDirectory(root);
      // One line, so GetTestCases yields a single case; Substring(5) drops "case " and leaves the
      // title "small".
      File.WriteAllText(Path.Combine(root, "test_area.casetest"), "case small");

      var library = new StoredTestsLibrary(new LocalLibrary(new Uri(root), LanguageSpec.Any));
      // Assert.Single fails if the library lists no test or more than one.
      var test = Assert.Single(library.GetCodes());

      var ran = new List<string>();
      foreach (var testCase in test.GetTestCases())
      {
        var context = new RunContext();
        // The title is read from the context after the run, so the run must leave the case it ran
        // in context.TestCase.
        await testCase.TryRunTestAsync(context);
        ran.Add(context.TestCase?.Title);
      }
      Assert.Equal(new[] { "small" }, ran);
    }
    finally
    {
      Directory.Delete(root, true);
    }
  }

  // A language of "*.casetest" scripts that can be tested; each "case <title>" line of a script defines a test case.
  sealed class CaseTestLanguage : Language<CaseTestCode>
  {
    /// <summary>
    /// Lazy runs this factory at most once, so the language is created and registered only on the
    /// first read of Registered.
    /// </summary>
    static readonly Lazy<CaseTestLanguage> s_registered = new Lazy<CaseTestLanguage>(() =>
    {
      var language = new CaseTestLanguage();
      RhinoCode.Languages.Register(language);
      return language;
    });

    public static CaseTestLanguage Registered => s_registered.Value;

    public override LanguageIdentity Id { get; } = new LanguageIdentity("CaseTest", "tests.editor.casetest", new Version(1, 0));
    public override LanguageCapabilities Capabilities => LanguageCapabilities.ExecutableTracableText;
    public override IEnumerable<ILanguageSpecifier> Specifiers { get; } =
      new[] { new StorageExtensionLanguageSpecifier("Case test (*.casetest)", "casetest", new LanguageSpec("*.*.casetest")) };
    public override CaseTestCode CreateCode() => new CaseTestCode(this);
    /// <summary>
    /// Both library factories throw; the test builds its library from a LocalLibrary instead.
    /// </summary>
    public override LanguageStoredLibrary CreateLibrary(Uri uri) => throw new NotSupportedException();
    public override LanguageSourceLibrary CreateLibrary(string name) => throw new NotSupportedException();
  }

  sealed class CaseTestCode : Code
  {
    public CaseTestCode(ILanguage language) : base(language) { }

    /// <summary>
    /// Splits on '\n' only; Trim removes a trailing '\r' from the title. Lines that don't start
    /// exactly with "case ", including indented ones, are skipped.
    /// </summary>
    public override IEnumerable<TestCase> GetTestCases()
      => ((string)Text).Split('\n').Where(l => l.StartsWith("case ")).Select(l => new TestCase(l.Substring(5).Trim()));

    /// <summary>
    /// Execute does nothing; the test only checks which case a run was given.
    /// </summary>
    protected override void Execute(RunContext context) { }
  }
}
