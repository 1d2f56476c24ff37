/*
 * Checks the rules the archive and node IO rest on. These are exact, case-sensitive item names and
 * duplicate detection; case-insensitive entry paths and the read filter; and extension checks on
 * entries. They also cover recovery when one root entry cannot be read, Version round trips,
 * refusal of malformed node bytes, and the relative form of file paths stored in an archive. Tests
 * that write files use a temporary folder per test instance, which Dispose removes.
 */
using System;
using System.IO;
using System.IO.Compression;
using GrasshopperIO;
using GrasshopperIO.DataBase;

namespace GrasshopperIOTests
{
  /// <summary>Faults in the rules and error paths the jobs rest on.</summary>
  public class RuleTests : IDisposable
  {
    readonly string _dir = Directory.CreateTempSubdirectory("h064-").FullName;
    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void ItemsAreFoundByExactNameOnly()
    {
      // "a\u00ADb" and "ab" compare equal under culture rules; a sorted lookup must not mix them.
      string[] labels = { "ab", "a\u00ADb", "AB", "ä", "_", "a b" };
      // The node is made without a name; only its items matter here.
      var node = Node.Create();
      foreach (var label in labels)
        node.String(label, label);
      // The indexed name ab[0] is distinct from plain ab, so both are stored and read back
      // separately.
      node.String(new Name("ab", 0), "indexed");

      foreach (var label in labels)
        Assert.Equal(label, node.String(label));
      Assert.Equal("indexed", node.String(new Name("ab", 0)));
      // Ab differs from ab only in case and was never added, so lookup is case-sensitive.
      Assert.False(node.HasItem("Ab"));
      // A negative index means "not indexed", so this is the same name as "ab" and a duplicate.
      node.String(new Name("ab", -5), "again");
      // Once the duplicate exists, even a plain HasItem lookup throws rather than choosing one of
      // the two items.
      Assert.Throws<Exception>(() => node.HasItem("ab"));
    }

    [Fact]
    public void ArchiveEntriesIgnoreCaseAndTheReadFilterSkipsTheRest()
    {
      var file = System.IO.Path.Combine(_dir, "doc.ghz");
      var archive = new Archive(file);
      archive.AddRoot("Document.root", JobTests.SampleTree());
      archive.AddData("canvas.png", new byte[] { 9 });
      archive.Write(file);

      // Entry lookup ignores case: document.root finds Document.root.
      Assert.NotNull(Archive.Read(file).GetRoot("document.root"));
      // The filter gets each entry's path and keeps only those it returns true for; it makes its
      // own case-insensitive comparison.
      var filtered = Archive.Read(file, entry => entry.Equals("CANVAS.png", StringComparison.OrdinalIgnoreCase));
      Assert.Equal(new[] { "canvas.png" }, filtered.Paths);
      // An entry skipped by the filter reads as null rather than throwing.
      Assert.Null(filtered.GetRoot("Document.root"));
    }

    [Fact]
    public void EntryWhoseExtensionDoesNotMatchItsContentIsRefused()
    {
      var archive = new Archive(null);
      // AddText refuses .md, AddData refuses .root and AddRoot refuses .txt.
      Assert.Throws<ArgumentException>(() => archive.AddText("Notes.md", "x"));
      Assert.Throws<ArgumentException>(() => archive.AddData("Document.root", new byte[1]));
      Assert.Throws<ArgumentException>(() => archive.AddRoot("Document.txt", Node.Create()));
    }

    [Fact]
    public void UnreadableRootIsReportedAndTheOtherEntriesStillRead()
    {
      var file = System.IO.Path.Combine(_dir, "bad.ghz");
      // The file is built with System.IO.Compression directly, so the root entry can hold a single
      // zero byte, which is not a readable node.
      using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
      {
        using (var s = zip.CreateEntry("Document.root").Open()) s.Write(new byte[] { 0 });
        using (var s = zip.CreateEntry("Notes.txt").Open()) s.Write("hi"u8);
      }

      var archive = Archive.Read(file);

      // The bad root is recorded in Errors instead of failing the whole read.
      Assert.Single(archive.Errors);
      Assert.Null(archive.GetRoot("Document.root"));
      // The text entry was written as raw UTF-8 bytes and still reads back.
      Assert.Equal("hi", archive.GetText("Notes.txt"));
    }

    [Fact]
    public void VersionsOfTwoAndThreePartsReadBackAsWritten()
    {
      var node = Node.Create("Document");
      node.Version("two", new Version(1, 2));
      node.Version("three", new Version(1, 2, 3));
      // A Value holding a Version array with two- and four-part entries goes through the same
      // round trip as single versions.
      node.AddItem(new Item("list", new Value(new[] { new Version(4, 5), new Version(6, 7, 8, 9) })));

      var read = IO.ReadNodeFromByteArray(IO.WriteNodeToByteArray(node));

      Assert.Equal(new Version(1, 2), read.Version("two"));
      Assert.Equal(new Version(1, 2, 3), read.Version("three"));
      Assert.Equal(node, read);
    }

    [Theory]
    [InlineData(0, 0)]   // version zero
    [InlineData(3, 0)]   // newer than this reader
    [InlineData(2, -1)]  // negative item count
    public void CorruptNodeBytesAreRefused(byte version, int itemCount)
    {
      using var ms = new MemoryStream();
      // leaveOpen is true, so the stream can still be read after the writer is disposed.
      using (var w = new BinaryWriter(ms, System.Text.Encoding.UTF8, true))
      {
        // The header is written by hand: a version byte, the name "n" as a length-prefixed string,
        // then -1, false, the item count and 0.
        w.Write(version); w.Write("n"); w.Write(-1); w.Write(false); w.Write(itemCount); w.Write(0);
      }

      // ThrowsAny passes for any exception type, derived ones included.
      Assert.ThrowsAny<Exception>(() => IO.ReadNodeFromByteArray(ms.ToArray(), null));
    }

    [Fact]
    public void FilePathGetsItsRelativeFormAgainstTheArchiveFile()
    {
      var file = System.IO.Path.Combine(_dir, "doc.ghz");
      var node = Node.Create("Document");
      // An absolute path inside the same temporary folder as the archive file.
      node.FilePath("image", new FileSystemPath(System.IO.Path.Combine(_dir, "maps", "a.png")));
      var archive = new Archive(file);
      archive.AddRoot("Document.root", node);
      archive.Write(file);

      var paths = Archive.Read(file).GetRoot("Document.root").FilePath("image");

      // Read back from the archive, the relative form is measured from the archive file's folder:
      // ./maps/a.png.
      Assert.Equal("./maps/a.png", paths.Relative.ToString("/", "/"));
      // The in-memory node that was written has no relative form; only the copy read back from the
      // archive has one.
      Assert.False(node.FilePath("image").HasRelative);
    }
  }
}
