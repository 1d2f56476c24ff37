using System;
using System.Collections.Generic;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditor.Tests;

// A language of "*.uitest" scripts, registered once for the process; running a code records its text.
sealed class UiTestLanguage : Language<UiTestCode>
{
  static readonly Lazy<UiTestLanguage> s_registered = new Lazy<UiTestLanguage>(() =>
  {
    var language = new UiTestLanguage();
    RhinoCode.Languages.Register(language);
    return language;
  });

  public static UiTestLanguage Registered => s_registered.Value;

  public override LanguageIdentity Id { get; } = new LanguageIdentity("UiTest", "tests.editor.uitest", new Version(1, 0));
  public override IEnumerable<ILanguageSpecifier> Specifiers { get; } =
    new[] { new StorageExtensionLanguageSpecifier("Editor UI test (*.uitest)", "uitest", new LanguageSpec("*.*.uitest")) };
  public override UiTestCode CreateCode() => new UiTestCode(this);
  public override LanguageStoredLibrary CreateLibrary(Uri uri) => throw new NotSupportedException();
  public override LanguageSourceLibrary CreateLibrary(string name) => throw new NotSupportedException();
}

sealed class UiTestCode : Code
{
  public UiTestCode(ILanguage language) : base(language) { }

  public static readonly List<string> Ran = new List<string>();

  protected override void Execute(RunContext context)
  {
    lock (Ran) Ran.Add((string)Text);
  }
}
