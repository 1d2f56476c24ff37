/*
 * Tests two editor-core behaviours through small local subclasses. The first registers one
 * command's key bindings, reads saved keys for it and for an unregistered id from JSON, resets,
 * and writes them back. The second runs the project-id change command against prompts faked with
 * ProjectCloseSaveTests.Fake and completes the user's answer by hand.
 */
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Serialization.Json;

namespace RhinoCodeEditorCore.Tests;

public class KeyResetAndIdPromptTests
{
  // A command whose saved keys are reset to its default is no longer written, while saved keys of commands not
  // registered here are kept.
  [Fact]
  public void KeyBindings_ResetThenWrite_DropsTheSavedKeys()
  {
    var keys = new KeyBindingsAspect<TextKeys>();
    keys.Register(new RunCommand());
    // The JSON has an entry for the registered "test.run" and one for "test.other", which no
    // command here registers.
    keys.Read(new JsonStreamReader(JsonDocument.Parse("""{"test.run":{"keys":"F9"},"test.other":{"keys":"F5"}}""")));

    // After the reset "test.run" is back to its default and Write leaves it out, while
    // "test.other" is written back as it was read.
    keys.ResetChanges();
    var stream = new MemoryStream();
    using (var writer = new JsonStreamWriter(stream, default))
      keys.Write(writer);

    Assert.Equal("""{"test.other":{"keys":"F5"}}""", Encoding.UTF8.GetString(stream.ToArray()));
  }

  // The view-scoped prompts stay alive until the user answers the confirmation.
  [Fact]
  public async Task ChangeProjectId_PromptIsKeptUntilAnswered()
  {
    bool disposed = false;
    var answer = new TaskCompletionSource<QuestionResponse>();
    // Declared first so the lambda below can return the fake itself for WithView, making the
    // view-scoped prompts the same object.
    IPromptsAspect prompts = null;
    prompts = ProjectCloseSaveTests.Fake<IPromptsAspect>.Of(m => m.Name switch
    { "WithView" => prompts, "PromptQuestionAsync" => answer.Task, "Dispose" => disposed = true, _ => null });
    var editor = ProjectCloseSaveTests.Fake<IMainEditor>.Of(m => m.Name == "get_Prompts" ? prompts : null);
    var command = new ResetIdCommand(editor);

    // The command stops at the awaited question, so the prompts are not disposed yet.
    var running = command.Execute(new object(), CancellationToken.None);
    Assert.False(disposed);
    // Answering Yes lets the command finish: it disposes the view-scoped prompts and calls
    // ResetId.
    answer.SetResult(QuestionResponse.Yes);
    await running;

    Assert.True(disposed);
    Assert.True(command.IsReset);
  }

  sealed class ResetIdCommand : ChangeProjectIdCommand<IMainEditor, object>
  {
    public bool IsReset;
    /// <summary>
    /// Sets the base class's editor field directly.
    /// </summary>
    public ResetIdCommand(IMainEditor editor) { m_editor = editor; }
    protected override void ResetId() => IsReset = true;
    protected override string GetPromptMessage() => "Reset the id?";
    protected override string GetPromptCaption() => "Project id";
    protected override string GetErrorMessage() => "Failed";
  }

  /// <summary>
  /// This id matches the "test.run" key of the JSON read above.
  /// </summary>
  [CommandIdentity("test.run")]
  sealed class RunCommand : Command
  {
    public override Task Execute(CancellationToken token) => Task.CompletedTask;
  }

  sealed class TextKeys : CommandKeys<string>
  {
    [DataConstructor]
    TextKeys() { }
    public override bool Contains(CommandKeys keys) => Equals(keys);
    /// <summary>
    /// Equal to another TextKeys with the same string, or to a none value while this one holds no
    /// keys.
    /// </summary>
    public override bool Equals(CommandKeys other) => other is TextKeys t ? t.Keys == Keys : other?.IsNone == true && Keys == null;
    public override void Read(IReader reader) => Keys = reader.ReadString("keys");
    public override void Write(IWriter writer) => writer.WriteString("keys", Keys);
  }
}
