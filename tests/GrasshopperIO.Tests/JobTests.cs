/*
 * Exercises the main jobs of the IO library end to end. These are writing a node tree with text
 * and binary entries into an archive file and reading it back, and restoring an IStorable through
 * its registered IoId. They also cover walking an archive with callbacks that hand a depth token
 * down the tree, diffing two trees, and writing a node as SML text. SampleTree builds the shared
 * fixture, which RuleTests also uses. Each test instance gets its own temporary folder, and
 * Dispose deletes it with everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GrasshopperIO;
using GrasshopperIO.DataBase;

namespace GrasshopperIOTests
{
  /// <summary>
  /// The abstract type that ReadStorableFromByteArray&lt;Shape&gt; is asked for; the test expects
  /// the concrete type restored to follow the IoId stored in the bytes.
  /// </summary>
  public abstract class Shape : IStorable
  {
    protected Shape() { }
    protected Shape(IReader reader) { }
    public abstract void Store(IWriter writer);
  }

  [IoId("3f2d7c1a-5b8e-4c9d-a1f0-6e2b9d4c8a71")]
  public sealed class Circle : Shape
  {
    public Circle(double radius) { Radius = radius; }
    /// <summary>
    /// Reading constructor for the restore path; it reads the same "Radius" key that Store writes.
    /// </summary>
    public Circle(IReader reader) : base(reader) { Radius = reader.Number64("Radius"); }
    public double Radius { get; }
    public override void Store(IWriter writer) { writer.Number64("Radius", Radius); }
  }

  /// <summary>One test per job of the part.</summary>
  public class JobTests : IDisposable
  {
    /// <summary>
    /// xUnit makes one instance per test, so each test gets its own folder and tests never share
    /// files.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("h064-").FullName;
    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Builds a Document node holding a string, a double array and an Objects child with blob[0]
    /// and blob[1]. Each blob has a Guid id and an Integer32 kind equal to its index. Every call
    /// builds new objects, so two calls give equal but separate trees.
    /// </summary>
    internal static Node SampleTree()
    {
      var root = Node.Create("Document");
      root.String("title", "Bridge");
      root.Number64Array("weights", new[] { 1.5, 2.5 });
      var objects = root.EmitNode("Objects");
      for (int i = 0; i < 2; i++)
      {
        // Indexed names: the walk test logs them as blob[0] and blob[1].
        var blob = objects.EmitNode(new Name("blob", i));
        // For i = 0 the first Guid field is 1, so neither id is Guid.Empty.
        blob.Guid128("id", new Guid(i + 1, 0, 0, new byte[8]));
        blob.Integer32("kind", i);
      }
      return root;
    }

    [Fact]
    public void NodeTreeWrittenToArchiveReadsBackEqual()
    {
      var file = System.IO.Path.Combine(_dir, "doc.ghz");
      var tree = SampleTree();
      var archive = new Archive(file) { Compression = Compression.Slow };
      archive.AddRoot("Document.root", tree);
      // The text holds a non-ASCII letter, so this also checks that text entries keep their
      // encoding through the round trip.
      archive.AddText("Notes.txt", "über notes");
      archive.AddData("canvas.png", new byte[] { 1, 2, 3 });
      // written reports the byte count, which is later compared with the file's length on disk.
      archive.Write(file, out int written);

      var read = Archive.Read(file);
      Assert.Equal(new FileInfo(file).Length, written);
      Assert.Equal(file, read.Location);
      // Paths come back in the order the entries were added.
      Assert.Equal(new[] { "Document.root", "Notes.txt", "canvas.png" }, read.Paths);
      Assert.Equal(tree, read.GetRoot("Document.root"));
      Assert.Equal("über notes", read.GetText("Notes.txt"));
      Assert.Equal(new byte[] { 1, 2, 3 }, read.GetData("canvas.png"));
    }

    [Fact]
    public void StorableIsRestoredAsTheTypeItsIoIdNames()
    {
      // Registers Circle so the id written with it can be mapped back to a type when reading.
      IO.RegisterRestorableType(typeof(Circle));
      var bytes = IO.WriteStorableToByteArray(new Circle(2.5));

      var shape = IO.ReadStorableFromByteArray<Shape>(bytes);

      Assert.Equal(2.5, Assert.IsType<Circle>(shape).Radius);
    }

    [Fact]
    public void ArchiveWalkVisitsEntriesInOrderWithNestedTokens()
    {
      // A null location is used for an archive that is only built and walked in memory, never
      // written.
      var archive = new Archive(null);
      archive.AddText("Notes.txt", "n");
      archive.AddRoot("Document.root", SampleTree());
      var log = new List<string>();

      // The callbacks handle, in order: text entries, data entries, each root entry, each node and
      // each item. The root callback starts the depth at 0, and each node callback hands depth + 1
      // to its children. Both of these return true.
      archive.EnumerateAndExecute(
        (path, text) => log.Add("text " + path),
        (path, data) => log.Add("data " + path),
        (string path, Node root, out object token) => { token = 0; log.Add("root " + path); return true; },
        (Node node, object depth, out object inner) => { inner = (int)depth + 1; log.Add(new string('.', (int)depth) + node.Name); return true; },
        (item, depth) => log.Add(new string('.', (int)depth) + item.Name));

      // Trace: the Document root is at depth 0; title, weights and Objects are at 1; the blobs are
      // at 2; their id and kind are at 3. A node's items come before its child nodes, and entries
      // come in the order they were added.
      Assert.Equal(new[] { "text Notes.txt", "root Document.root", "Document", ".title", ".weights", ".Objects",
        "..blob[0]", "...id", "...kind", "..blob[1]", "...id", "...kind" }, log);
    }

    [Fact]
    public void DifferencesBetweenTwoTreesAreFoundAndFormatted()
    {
      var a = SampleTree();
      var b = SampleTree();
      // ReplaceItem changes title, Boolean adds an item that a lacks, and RemoveNode drops a
      // child, giving one difference of each kind.
      b.ReplaceItem(new Item("title", "Tower"));
      b.Boolean("locked", true);
      b.RemoveNode("Objects");

      var diffs = Node.FindDifferences(a, b, EqualityLevel.ItemData);

      Assert.Equal(3, diffs.Count);
      // Format labels the trees with the given names and joins one line per difference with
      // Environment.NewLine.
      Assert.Equal(string.Join(Environment.NewLine,
        "title: A = String: \"Bridge\", B = String: \"Tower\"",
        "locked: item only in B = Boolean: True",
        "Objects: node only in A"), diffs.Format("A", "B"));
    }

    [Fact]
    public void NodeIsWrittenAsSmlText()
    {
      var node = Node.Create("Document");
      node.String("title", "a b");
      node.Integer32(new Name("k", 2), 7);
      node.EmitNode("Objects").Boolean("on", true);
      // The string sets the indent unit: one space per level, as the expected text shows.
      var writer = new SmlWriter(" ");

      ((ISml)node).Write(writer, new WriteContext(null));

      // k[2] is written before title although it was added later, child nodes follow the items,
      // and each node closes with End at its own indent.
      Assert.Equal(string.Join(Environment.NewLine, "# Grasshopper 2.0 SML compliant file",
        "Document", " k[2] 7", " title \"a b\"", " Objects", "  on true", " End", "End"), writer.ToString());
    }
  }
}
