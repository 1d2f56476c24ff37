/*
 * Exercises error paths around a document solution, and a file whose root node claims a newer
 * format. The solution cases are a text-to-number wire carrying a value that cannot convert, a
 * parameter with a broken expression beside a component that raises a message, a cancelled surface
 * pick, and unit text with an infinite factor. Each instance creates a temporary directory and
 * deletes it recursively in Dispose. Errors gathers the error messages from an object's solution
 * state.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Grasshopper2.Components.Standard;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;

namespace Grasshopper2Tests
{
  /// <summary>Rules and error paths the jobs rest on.</summary>
  public class RuleTests : IDisposable
  {
    readonly string _dir = Directory.CreateTempSubdirectory("g2test-").FullName;
    public void Dispose() => Directory.Delete(_dir, true);

    public RuleTests() => Core.Start();

    static Message[] Errors(IDocumentObject o) => o.State.Data.Messages.Errors.ToArray();

    [Fact]
    public void WireConvertsTextToNumbersAndFlagsWhatFails()
    {
      var doc = Document.NewInactiveDocument();
      var text = new TextParameter();
      text.Set("2.5", "abc");
      var number = new NumberParameter();
      doc.Objects.Add(text);
      doc.Objects.Add(number);
      // Conversion happens on the wire: 2.5 converts and abc becomes a null leaf, giving two
      // leaves, one of them null, and a single conversion error on the receiving parameter.
      Connections.Connect(text, number);

      Assert.Equal(SolutionPhase.Completed, doc.Solution.StartWait().Phase);
      var tree = (Tree<double>)number.State.Data.Tree();
      Assert.Equal(2, tree.LeafCount);
      Assert.Equal(1, tree.NullCount);
      Assert.Equal(2.5, tree.AllItems.First());
      Assert.Equal("Failed data conversion.", Assert.Single(Errors(number)).Text);
    }

    [Fact]
    public void FaultsBecomeErrorMessagesAndTheSolutionCompletes()
    {
      var doc = Document.NewInactiveDocument();
      // x/ does not parse, so the parameter reports an invalid expression while its data still
      // comes out as the set value 1.0.
      var number = new NumberParameter { ExpressionText = "x/" };
      number.Set(1.0);
      var make = new CreateMessages();
      var text = new TextParameter();
      text.Set("Out of cheese");
      doc.Objects.Add(number);
      doc.Objects.Add(make);
      doc.Objects.Add(text);
      // The text goes to the component's second input, which turns it into one error message on
      // the component; the solution must still complete.
      Connections.Connect(text, make.Parameters.Input(1));

      Assert.Equal(SolutionPhase.Completed, doc.Solution.StartWait().Phase);
      Assert.Equal("Invalid Expression", Assert.Single(Errors(number)).Text);
      Assert.Equal(new[] { 1.0 }, ((Tree<double>)number.State.Data.Tree()).AllItems);
      Assert.Equal("Out of cheese", Assert.Single(Errors(make)).Text);
    }

    [Fact]
    public void CancellingTheSurfacePromptEndsThePick()
    {
      // No answer to the prompt is a cancel (Escape).
      var pick = System.Threading.Tasks.Task.Run(() => SurfaceParameter.PickSurfaces(false, false));
      Assert.True(pick.Wait(TimeSpan.FromSeconds(60)));
      Assert.Null(pick.Result);
    }

    [Fact]
    public void UnitSystemTextWithAnInfiniteFactorFailsToParse()
    {
      // An infinite factor must be rejected instead of producing a unit system.
      var result = UnitSystem.TryParse("inf mm");
      Assert.False(result.Success);
    }

    [Fact]
    public void FileOfANewerFormatIsRefused()
    {
      var file = System.IO.Path.Combine(_dir, "newer.ghz");
      // Saves a sample document as a zipped file so that its Document.root entry can be rewritten
      // with the first byte changed.
      Assert.True(new DocumentIO(JobTests.SampleDocument(out _, out _, out _), false, false).Save(file));
      using (var zip = ZipFile.Open(file, ZipArchiveMode.Update))
      {
        var entry = zip.GetEntry("Document.root");
        var bytes = new MemoryStream();
        using (var stream = entry.Open())
          stream.CopyTo(bytes);
        // Reading the whole entry into memory first lets the old entry be deleted and rebuilt from
        // the edited bytes.
        var root = bytes.ToArray();
        root[0] = 3; // the node format version; this reader knows 1 and 2
        entry.Delete();
        using (var stream = zip.CreateEntry("Document.root").Open())
          stream.Write(root);
      }

      // A refused file must make Open return false and leave Document null instead of holding a
      // partly loaded document.
      var io = new DocumentIO(null, false, true);
      Assert.False(io.Open(file));
      Assert.Null(io.Document);
    }
  }
}
