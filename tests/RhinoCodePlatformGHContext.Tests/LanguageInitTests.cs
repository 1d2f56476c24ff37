using System.Threading.Tasks;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatformGHContext.Tests;

// A script component's languages are initialized before its first solution, which waits for them to be ready.
public class LanguageInitTests
{
  [Fact]
  public async Task LanguageLeftUnregistered_ReadyTaskCompletesWithFalse()
  {
    var sync = new TestScriptObject("a");
    sync.Context.InitLanguages(new LanguageSpec("tests.gh.missing", "1.0"));
    var async = new TestScriptObject("b");
    var init = async.Context.InitLanguagesAsync(new LanguageSpec("tests.gh.missing", "1.0"));

    Assert.True(sync.Context.LanguagesReady().Wait(1000));
    Assert.False(sync.Context.LanguagesReady().Result);
    Assert.NotEmpty(sync.Errors);
    await init;
    Assert.True(async.Context.LanguagesReady().Wait(1000));
    Assert.False(async.Context.LanguagesReady().Result);
    // a later initialization (as when the script's language changes) still runs
    sync.Context.InitLanguages(EchoLanguage.Registered.Id);
  }
}
