/*
 * Checks two plug-in behaviours with the plug-in loaded as CommandTests loads it. Exporting the
 * docs site into the folder that holds its sources leaves those sources in place. Icon settings
 * are read from document strings under the GrasshopperIcon keys.
 */
using System;
using System.IO;
using GrasshopperPlugin.IconTools;
using Rhino;
using Rhino.Commands;
using Rhino.Input;

/// <summary>Part 054 on plain runs (the plug-in loaded as CommandTests loads it).</summary>
public class PluginTests : IDisposable
{
  readonly CommandTests _host = new CommandTests();
  readonly string _dir = Directory.CreateTempSubdirectory("grasshopper-plugin-").FullName;

  public void Dispose()
  {
    _host.Dispose();
    Directory.Delete(_dir, true);
  }

  [Fact]
  public void DocsSiteExportIntoItsSourceFolderKeepsTheSources()
  {
    var image = Path.Combine(_dir, "images", "logo.png");
    var topic = Path.Combine(_dir, "topics", "intro.md");
    Directory.CreateDirectory(Path.GetDirectoryName(image));
    Directory.CreateDirectory(Path.GetDirectoryName(topic));
    File.WriteAllBytes(image, new byte[] { 1 });
    File.WriteAllText(topic, "# Intro");
    // Both prompts get the same folder, so the source and target are one.
    HostInput.Enqueue(_dir);
    HostInput.Enqueue(_dir);

    // The command's result is not asserted; the test checks only that the source files still
    // exist.
    Command.Find("GH2DocsSiteExport").Execute(RhinoDoc.ActiveDoc, RunMode.Interactive);

    Assert.True(File.Exists(image));
    Assert.True(File.Exists(topic));
  }

  [Fact]
  public void IconSettingsAreReadUnderTheirDocumentedNames()
  {
    // A separate headless document, so the settings do not touch the active one.
    var doc = RhinoDoc.CreateHeadless(null);
    doc.Strings.SetString("GrasshopperIcon.Frame", "Yes");
    doc.Strings.SetString("GrasshopperIcon.Width", "24");

    // "Yes" reads as true for the frame setting, and "24" as a width of 24.
    Assert.True(IconDocument.IsFrame(doc));
    Assert.Equal(24, IconDocument.IconWidth(doc));
  }
}
