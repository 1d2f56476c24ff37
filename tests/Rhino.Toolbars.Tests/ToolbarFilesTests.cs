/*
 * Checks toolbar file reading and copying of the workspace data tree. A legacy RUI file opens
 * through AssembledSerialization with no errors. English macro text is found both inside locale
 * elements and as bare text. A workspace file keeps its root version, not the versions of its
 * child sections. A copy of a workspace keeps ids and rebuilds parent links at every level. The
 * XML read here is either written by the legacy serializer to a temp file or built inline with
 * LoadXml.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Rhino.Toolbars.IO.Legacy;
using Rhino.Toolbars.IO.Structures;

namespace Rhino.Toolbars.Tests
{
  public class ToolbarFilesTests
  {
    [Fact]
    public void LegacyFileOpensThroughTheVersionChoosingReader()
    {
      // (a group's toolbar reference is not resolved by the legacy reader, so the file has none)
      var macro = new LegacyToolbarMacro { Id = Guid.NewGuid(), Script = "!_Line" };
      var toolbar = new LegacyToolbar { Id = Guid.NewGuid() };
      toolbar.Add(new LegacyToolbarItem { Id = Guid.NewGuid(), LeftMacro = macro.Id });
      var file = new LegacyRuiFile { Id = Guid.NewGuid(), Version = new Version(3, 0) };
      file.MacroRegister.TryAdd(macro);
      file.ToolbarRegister.TryAdd(toolbar);
      // AssembledSerialization.TryDeserialize gets only the path, so it must choose how to read
      // this serializer-written file on its own. Its Errors list must be empty.
      Assert.True(new LegacyRuiFileSerializer().TrySerialize(file, out var document));
      var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rui");
      document.Save(path);
      try
      {
        Assert.True(AssembledSerialization.TryDeserialize(path, out var read));
        Assert.Empty(read.Errors);
      }
      finally
      {
        File.Delete(path);
      }
    }

    [Fact]
    public void EnglishTextIsReadWhereverItStands()
    {
      // One macro has its text in two locale elements, the other as bare text; both must give
      // their English name by default.
      Guid line = Guid.NewGuid(), circle = Guid.NewGuid();
      var document = new XmlDocument();
      document.LoadXml($"<RhinoUI major_ver=\"3\" minor_ver=\"0\" guid=\"{Guid.NewGuid()}\"><macros>" +
        $"<macro_item guid=\"{line}\"><text><locale_1031>Linie</locale_1031><locale_1033>Line</locale_1033></text></macro_item>" +
        $"<macro_item guid=\"{circle}\"><text>Circle</text></macro_item></macros></RhinoUI>");
      Assert.True(new LegacyRuiFileSerializer().TryDeserialize(document, out var file));
      Assert.True(file.MacroRegister.TryGet(line, out var lineMacro));
      Assert.Equal("Line", lineMacro.Name.GetText());
      Assert.Equal("Linie", lineMacro.Name.GetText(LegacyLocale.German));
      Assert.True(file.MacroRegister.TryGet(circle, out var circleMacro));
      Assert.Equal("Circle", circleMacro.Name.GetText());
    }

    [Fact]
    public void WorkspaceFileKeepsItsOwnVersion()
    {
      var document = new XmlDocument();
      // The root says 3.1, while dock_bars and dock_sites say 1.5 and 1.2; the workspace must take
      // the root's 3.1.
      document.LoadXml($"<RhinoUI major_ver=\"3\" minor_ver=\"1\" guid=\"{Guid.NewGuid()}\">" +
        "<dock_bars major_ver=\"1\" minor_ver=\"5\"/><dock_sites major_ver=\"1\" minor_ver=\"2\"/></RhinoUI>");
      Assert.True(new LegacyWorkspaceFileSerializer().TryDeserialize(document, out var workspace));
      // Only Major and Minor are compared, so any build or revision parts of the read version do
      // not matter.
      Assert.Equal(new Version(3, 1), new Version(workspace.Version.Major, workspace.Version.Minor));
    }

    [Fact]
    public void WorkspaceCopyKeepsItsTree()
    {
      var workspace = new WorkspaceData();
      var item = new ToolbarItem { Name = "Shapes" };
      item.TryAdd(new ToolbarIcon());
      // The docked branch is Top, then a row, then a band, then an item holding one icon.
      var band = new BandContainerData();
      band.TryAdd(item);
      var row = new BandRow();
      row.TryAdd(band, 0);
      workspace.Top.TryAdd(row, 0);
      var toolbar = new Toolbar { Name = "More" };
      toolbar.TryAdd(new ToolbarItem());
      var floating = new UnOrientatedContainerData();
      // Adding the toolbar sets its Parent to the floating container, which is checked before any
      // copying.
      floating.TryAdd(toolbar, 0);
      Assert.Same(floating, toolbar.Parent);
      workspace.TryAddFloatingContainer(floating);

      // A deep copy must point each level's Parent at the copied level above it, not at the
      // original, while keeping ids such as Top's.
      var copy = (WorkspaceData)workspace.ReturnCopy(true);
      Assert.Same(copy, copy.Top.Parent);
      Assert.Equal(workspace.Top.Id, copy.Top.Id);
      var bandCopy = Assert.Single(Assert.Single(copy.Top.Children).Children);
      var itemCopy = (ToolbarItem)Assert.Single(bandCopy.Children);
      Assert.Same(bandCopy, itemCopy.Parent);
      Assert.Equal("Shapes", itemCopy.Name.GetText());
      Assert.Single(itemCopy.Children);
      // The copied floating container is reached through Floating.Values and must have the
      // workspace copy as its parent.
      var floatingCopy = Assert.Single(copy.Floating.Values);
      Assert.Equal(floating.Id, floatingCopy.Id);
      Assert.Same(copy, floatingCopy.Parent);
      var toolbarCopy = (Toolbar)Assert.Single(floatingCopy.Children);
      Assert.Same(floatingCopy, toolbarCopy.Parent);
      Assert.Single(toolbarCopy.Children);

      // Even the copy made with false must reparent its side containers, here Left, to itself.
      var shallow = (WorkspaceData)workspace.ReturnCopy(false);
      Assert.Same(shallow, shallow.Left.Parent);
    }
  }
}
