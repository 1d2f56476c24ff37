/*
 * Defines a minimal scripting language for the editor tests, whose code holds text and does
 * nothing when run; tests reach it through Registered, which creates it and registers it with the
 * runtime once.
 */
using System;
using System.Collections.Generic;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditorCore.Tests;

// A language of "*.edtest" scripts, registered once for the process.
sealed class EditorTestLanguage : Language<EditorTestCode>
{
  /// <summary>
  /// Lazy runs this factory once per process, so every test that reads Registered shares one
  /// registered instance.
  /// </summary>
  static readonly Lazy<EditorTestLanguage> s_registered = new Lazy<EditorTestLanguage>(() =>
  {
    var language = new EditorTestLanguage();
    RhinoCode.Languages.Register(language);
    return language;
  });

  public static EditorTestLanguage Registered => s_registered.Value;

  public override LanguageIdentity Id { get; } = new LanguageIdentity("EditorTest", "tests.editor.edtest", new Version(1, 0));
  public override IEnumerable<ILanguageSpecifier> Specifiers { get; } =
    new[] { new StorageExtensionLanguageSpecifier("Editor test (*.edtest)", "edtest", new LanguageSpec("*.*.edtest")) };
  public override EditorTestCode CreateCode() => new EditorTestCode(this);
  public override LanguageStoredLibrary CreateLibrary(Uri uri) => throw new NotSupportedException();
  public override LanguageSourceLibrary CreateLibrary(string name) => throw new NotSupportedException();
}

sealed class EditorTestCode : Code
{
  public EditorTestCode(ILanguage language) : base(language) { }

  /// <summary>
  /// An empty Execute lets code be created and edited without running anything.
  /// </summary>
  protected override void Execute(RunContext context) { }
}
