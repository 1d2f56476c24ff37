/*
 * Tests a pipe server and its client in one process. One fixture registers a test language and
 * starts a server on a test platform. The tests connect over a pipe named after the process id and
 * retry until the server thread answers. A status request is checked against the platform's
 * identity, document and viewport. A script request waits until the test raises the platform's
 * Idle event, and the run is seen through the text that TestCode stores for each path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Remote.Client;
using Rhino.Runtime.Code.Remote.Requests;
using Rhino.Runtime.Code.Remote.Responses;
using Rhino.Runtime.Code.Remote.Server;

namespace RhinoCodeRemote.Tests;

// One server for the process: its pipe is named after the process id.
public sealed class ServerFixture
{
  /// <summary>
  /// The tests share this instance with the server, so ScriptRequestRunsOnIdle raises Idle on the
  /// same platform the server was built with.
  /// </summary>
  public TestPlatform Platform { get; } = new TestPlatform();
  public PipeServer Server { get; }

  public ServerFixture()
  {
    // Registers the language whose specifier names the rctest extension, the extension of the
    // script file in ScriptRequestRunsOnIdle, before the server is created and started.
    RhinoCode.Languages.Register(new TestLanguage());
    Server = new PipeServer(Platform, RhinoCode.Logger);
    Server.Start();
  }
}

public class PipeServerTests : IClassFixture<ServerFixture>
{
  readonly ServerFixture m_fixture;
  /// <summary>
  /// The pipe name must equal the Id the server reports, which ClientReadsServerStatus asserts;
  /// xUnit builds a new test class, and so a new client, for each test.
  /// </summary>
  readonly PipeClient m_client = new PipeClient("rhinocode_remotepipe_" + Environment.ProcessId);

  public PipeServerTests(ServerFixture fixture) { m_fixture = fixture; }

  // The server thread may not listen yet: retry until the connection succeeds.
  static T Retry<T>(Func<T> post) where T : class
  {
    // Up to 100 tries 50 ms apart, about 5 s, before it gives up and returns null, which the
    // caller's Assert.NotNull then reports.
    for (int i = 0; i < 100; i++)
    {
      // A null result fails the type pattern and leads to another try; any non-null response is
      // returned at once.
      if (post() is T response) return response;
      Thread.Sleep(50);
    }
    return null;
  }

  [Fact]
  public void ClientReadsServerStatus()
  {
    var status = Retry(m_client.GetStatus);

    Assert.NotNull(status);
    Assert.Equal(Environment.ProcessId, status.ProcessId);
    Assert.Equal("rhinocode_remotepipe_" + Environment.ProcessId, status.Id);
    // "2.5" is the Version(2, 5) in TestPlatform's identity, written as text.
    Assert.Equal("2.5", status.ProcessVersion);
    Assert.Equal("Doc.3dm", status.ActiveDocument.Title);
    Assert.Equal("Top", status.ActiveViewport);
  }

  [Fact]
  public void ScriptRequestRunsOnIdle()
  {
    // The Guid gives a unique path, so the key in the static TestCode.Ran cannot be an entry left
    // by another run.
    var path = Path.Combine(Path.GetTempPath(), $"remote_{Guid.NewGuid():N}.rctest");
    File.WriteAllText(path, "print('remote')");

    var response = Retry(() => m_client.Execute(new ScriptExecRequest { Location = path }));
    Assert.NotNull(response);
    Assert.Equal("script", response.GetTypeTag());

    // the request waits in the queue until the host is idle
    Assert.DoesNotContain(path, TestCode.Ran.Keys);
    // Idle?.Invoke calls the handlers on this thread, and the next assert expects the script to
    // have run by the time RaiseIdle returns.
    m_fixture.Platform.RaiseIdle();
    Assert.Equal("print('remote')", TestCode.Ran[path]);
    File.Delete(path);
  }

  [Fact]
  public void JobRequestIsAnsweredWithAJobReply()
  {
    var response = Retry(() => m_client.Execute(new JobRequest { Endpoint = "noop", Payload = "{}" }));

    Assert.NotNull(response);
    Assert.Equal("job", response.GetTypeTag());
  }
}

public sealed class TestPlatform : IPlatform
{
  public PlatformIdentity Id { get; } = new PlatformIdentity("TestHost", new Version(2, 5));
  public IPlatformDocument ActiveDocument { get; } = new TestDocument();
  /// <summary>
  /// Only RaiseIdle raises this event, so the test decides when the host counts as idle.
  /// </summary>
  public event Action<IPlatform> Idle;
  public void RaiseIdle() => Idle?.Invoke(this);
}

sealed class TestDocument : IPlatformDocument
{
  public string Title => "Doc.3dm";
  public string Location => "/tmp/Doc.3dm";
  public DocumentViewport ActiveViewport { get; } = new TestViewport();
}

sealed class TestViewport : DocumentViewport
{
  public override string Title => "Top";
}

sealed class TestLanguage : Language<TestCode>
{
  public override LanguageIdentity Id { get; } = new LanguageIdentity("RemoteTest", "tests.remote.rctest", new Version(1, 0));
  public override IEnumerable<ILanguageSpecifier> Specifiers { get; } =
    new[] { new StorageExtensionLanguageSpecifier("Remote test (*.rctest)", "rctest", new LanguageSpec("*.*.rctest")) };
  public override TestCode CreateCode() => new TestCode(this);
  public override LanguageStoredLibrary CreateLibrary(Uri uri) => throw new NotSupportedException();
  public override LanguageSourceLibrary CreateLibrary(string name) => throw new NotSupportedException();
}

// Records the text of every script it runs, by location.
sealed class TestCode : Code
{
  /// <summary>
  /// Static, because the language creates the code objects itself and the test never holds them; a
  /// path that runs again overwrites its earlier text.
  /// </summary>
  public static ConcurrentDictionary<string, string> Ran { get; } = new ConcurrentDictionary<string, string>();

  public TestCode(ILanguage language) : base(language) { }

  /// <summary>
  /// The code's Uri.LocalPath is the file path the test wrote, so the test can look the text up by
  /// that path.
  /// </summary>
  protected override void Execute(RunContext context) => Ran[Uri.LocalPath] = Text;
}
