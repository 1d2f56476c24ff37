using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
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
    keys.Read(new JsonStreamReader(JsonDocument.Parse("""{"test.run":{"keys":"F9"},"test.other":{"keys":"F5"}}""")));

    keys.ResetChanges();
    var stream = new MemoryStream();
    using (var writer = new JsonStreamWriter(stream, default))
      keys.Write(writer);

    Assert.Equal("""{"test.other":{"keys":"F5"}}""", Encoding.UTF8.GetString(stream.ToArray()));
  }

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
    public override bool Equals(CommandKeys other) => other is TextKeys t ? t.Keys == Keys : other?.IsNone == true && Keys == null;
    public override void Read(IReader reader) => Keys = reader.ReadString("keys");
    public override void Write(IWriter writer) => writer.WriteString("keys", Keys);
  }
}
