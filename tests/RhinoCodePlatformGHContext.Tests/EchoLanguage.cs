using System;
using System.Collections.Generic;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatformGHContext.Tests;

// A plain scripting language for the script object: running a code writes its text to the run's output, so what a
// solution wrote tells which text it ran. Registered once for the process.
sealed class EchoLanguage : Language<EchoLanguage.EchoCode>
{
  static readonly Lazy<EchoLanguage> s_registered = new Lazy<EchoLanguage>(() =>
  {
    var language = new EchoLanguage();
    RhinoCode.Languages.Register(language);
    return language;
  });

  public static EchoLanguage Registered => s_registered.Value;

  public override LanguageIdentity Id { get; } = new LanguageIdentity("Echo", "tests.gh.echo", new Version(1, 0));
  public override IEnumerable<ILanguageSpecifier> Specifiers { get; } = Array.Empty<ILanguageSpecifier>();
  public override EchoCode CreateCode() => new EchoCode(this);
  public override LanguageStoredLibrary CreateLibrary(Uri uri) => throw new NotSupportedException();
  public override LanguageSourceLibrary CreateLibrary(string name) => throw new NotSupportedException();

  public sealed class EchoCode : Code
  {
    public EchoCode(ILanguage language) : base(language) { }

    protected override void Execute(RunContext context) => context.Write((string)Text);
  }
}
