/*
 * Round-trips legacy RUI toolbar files through LegacyRuiFileSerializer. One test builds a file
 * with a macro named in two locales, a toolbar whose button refers to that macro by id, and a
 * group holding the toolbar. It writes the file to a temp path and reads it back. The other test
 * rewrites the button's macro reference into inline form before reading. Each temp file gets a new
 * GUID name and is deleted in finally, even when an assert fails.
 */
using System;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Rhino.Toolbars.IO.Legacy;

namespace Rhino.Toolbars.Tests
{
  public class RuiFileTests
  {
    [Fact]
    public void RuiFileIsWrittenAndReadBack()
    {
      var macro = new LegacyToolbarMacro { Id = Guid.NewGuid(), Script = "!_Line" };
      // German and US English names are both added, so reading back can check the default text and
      // a chosen locale separately.
      macro.Name.TryAddLocale(LegacyLocale.German, "Linie");
      macro.Name.TryAddLocale(LegacyLocale.English_US, "Line");
      var toolbar = new LegacyToolbar { Id = Guid.NewGuid(), LastTornOffSize = new Size(120, 40) };
      // The button holds only the macro's id; after reading, LeftMacro.Value must resolve to the
      // macro itself.
      toolbar.Add(new LegacyToolbarItem { Id = Guid.NewGuid(), LeftMacro = macro.Id });
      var group = new LegacyToolbarGroup { Id = Guid.NewGuid() };
      group.TryAdd(new LegacyToolbarGroupItem { Id = Guid.NewGuid(), Toolbar = toolbar.Id });
      // Version 3.0 is written, and only the major number is compared after reading.
      var file = new LegacyRuiFile { Id = Guid.NewGuid(), Version = new Version(3, 0) };
      file.MacroRegister.TryAdd(macro);
      file.ToolbarRegister.TryAdd(toolbar);
      file.ToolbarGroupsRegister.TryAdd(group);

      Assert.True(new LegacyRuiFileSerializer().TrySerialize(file, out var document));
      var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rui");
      document.Save(path);
      try
      {
        // Reading from the saved path rather than the in-memory XmlDocument also covers loading
        // the file.
        Assert.True(new LegacyRuiFileSerializer().TryDeserialize(path, out var read));

        Assert.Equal(file.Id, read.Id);
        Assert.Equal(3, read.Version.Major);
        var readToolbar = Assert.Single(read.ToolbarRegister);
        Assert.Equal(new Size(120, 40), readToolbar.LastTornOffSize);
        var button = Assert.Single(readToolbar);
        Assert.Equal("!_Line", button.LeftMacro.Value.Script);
        Assert.Equal("Line", button.LeftMacro.Value.Name.GetText());
        Assert.Equal("Linie", button.LeftMacro.Value.Name.GetText(LegacyLocale.German));
        // The group's single child must resolve back to the toolbar with the original id.
        Assert.Equal(toolbar.Id, Assert.Single(Assert.Single(read.ToolbarGroupsRegister).Children).Toolbar.Id);
      }
      finally
      {
        File.Delete(path);
      }
    }

    [Fact]
    public void InlineButtonMacroIsKept()
    {
      var macro = new LegacyToolbarMacro { Id = Guid.NewGuid(), Script = "!_Circle" };
      var toolbar = new LegacyToolbar { Id = Guid.NewGuid() };
      toolbar.Add(new LegacyToolbarItem { Id = Guid.NewGuid(), LeftMacro = macro.Id });
      var file = new LegacyRuiFile { Id = Guid.NewGuid(), Version = new Version(3, 0) };
      file.MacroRegister.TryAdd(macro);
      file.ToolbarRegister.TryAdd(toolbar);
      Assert.True(new LegacyRuiFileSerializer().TrySerialize(file, out var document));
      // the button names its macro inline instead of by <left_macro_id>
      var idElement = document.GetElementsByTagName("left_macro_id")[0];
      var inline = document.CreateElement("left_macro");
      inline.SetAttribute("guid", macro.Id.ToString());
      idElement.ParentNode.ReplaceChild(inline, idElement);
      var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rui");
      document.Save(path);
      try
      {
        Assert.True(new LegacyRuiFileSerializer().TryDeserialize(path, out var read));
        // The ?. makes a macro that failed to resolve fail the assert on a null script instead of
        // throwing.
        Assert.Equal("!_Circle", Assert.Single(Assert.Single(read.ToolbarRegister)).LeftMacro.Value?.Script);
      }
      finally
      {
        File.Delete(path);
      }
    }
  }
}
