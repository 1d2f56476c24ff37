/*
 * Exports a mesh asset over an existing, larger file through the host's commands. It then checks
 * that the file holds exactly one asset part and nothing after it. The CommandTests instance it
 * keeps loads the plug-in once per process and removes its own temporary folder on dispose.
 */
using System;
using System.IO;
using Grasshopper2.Types.Shapes;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;

/// <summary>The asset export, run the way the host runs it (the plug-in loaded as CommandTests loads it).</summary>
public class AssetExportTests : IDisposable
{
  readonly CommandTests _host = new CommandTests();

  public void Dispose() => _host.Dispose();

  /// <summary>
  /// Queues the answers before the command runs, so each prompt takes the next one in order.
  /// </summary>
  static void Run(string name, params string[] answers)
  {
    foreach (var answer in answers)
      HostInput.Enqueue(answer);
    Assert.Equal(Result.Success, Command.Find(name).Execute(RhinoDoc.ActiveDoc, RunMode.Interactive));
  }

  [Fact]
  public void ExportOverALargerFileLeavesOnlyTheNewAsset()
  {
    var id = RhinoDoc.ActiveDoc.Objects.AddMesh(Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 1, 1, 1), 1, 1, 1));
    var file = Path.Combine(Path.GetTempPath(), $"asset-export-{Guid.NewGuid():N}.ghasset");
    // 100,000 zero bytes, far more than the exported asset, so any stale tail left after the new
    // data would show.
    File.WriteAllBytes(file, new byte[100000]);
    Eto.Headless.Platform.DialogAnswer = title => file;
    try
    {
      RhinoDoc.ActiveDoc.Objects.UnselectAll();
      Run("GH2AssetColour", id.ToString(), "Suit", "Lighter2");
      Run("GH2AssetExport", id.ToString());

      using var reader = new BinaryReader(File.OpenRead(file));
      Assert.Single(new Asset(reader).Partials);
      // The reader must stop exactly at the end of the file; a position short of the length means
      // bytes of the old file remain.
      Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
    }
    finally
    {
      File.Delete(file);
    }
  }
}
