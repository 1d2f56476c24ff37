using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Rhino.UI.Controls.Internal;
using Toolbars;

/// <summary>
/// Each test runs one job of part 028's Toolbars assembly as a user runs it: the host example (net48)
/// started in a child process under Xvfb, with the test's toolbar file in the user's toolbar folder and
/// the test's lines typed at its prompt. The child prints what the host printed, then the toolbar
/// windows that show.
/// </summary>
public class ToolbarsTests
{
  // The test's toolbar file "shapes": the toolbar "Shapes" with two buttons, the toolbar "More" with a third
  // (Line's and Show's again), the group "Shapes", the menu "Draw", and two macros with pictures (red and blue
  // squares, in the three sizes).
  static readonly Guid LineMacro = new Guid("11111111-0000-0000-0000-000000000001");
  static readonly Guid ShowMacro = new Guid("11111111-0000-0000-0000-000000000002");
  static readonly Guid LineBitmap = new Guid("22222222-0000-0000-0000-000000000001");
  static readonly Guid ShowBitmap = new Guid("22222222-0000-0000-0000-000000000002");

  static void WriteToolbarFile(string fileName)
  {
    string Strip(int size)
    {
      using (var strip = new Bitmap(2 * size, size, PixelFormat.Format32bppArgb))
      using (var g = Graphics.FromImage(strip))
      using (var stream = new MemoryStream())
      {
        g.FillRectangle(Brushes.Red, 0, 0, size, size);
        g.FillRectangle(Brushes.Blue, size, 0, size, size);
        strip.Save(stream, ImageFormat.Png);
        return Convert.ToBase64String(stream.ToArray());
      }
    }
    string Bitmaps(string name, int size) => $"<{name} item_width=\"{size}\" item_height=\"{size}\"><bitmap_item guid=\"{LineBitmap}\" index=\"0\"/>" +
      $"<bitmap_item guid=\"{ShowBitmap}\" index=\"1\"/><bitmap>{Strip(size)}</bitmap></{name}>";
    string Text(string name, string text) => $"<{name}><locale_1033>{text}</locale_1033></{name}>";
    File.WriteAllText(fileName, "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
      "<RhinoUI major_ver=\"3\" minor_ver=\"0\" guid=\"99999999-0000-0000-0000-000000000001\" localize=\"False\" default_language_id=\"1033\">" +
      $"<menus><menu guid=\"{Guid.NewGuid()}\">{Text("text", "Draw")}<menu_item guid=\"{Guid.NewGuid()}\">{Text("text", "Line")}<macro_id>{LineMacro}</macro_id></menu_item></menu></menus>" +
      $"<tool_bar_groups><tool_bar_group guid=\"{Guid.NewGuid()}\">{Text("text", "Shapes")}<tool_bar_group_item guid=\"{Guid.NewGuid()}\">" +
      $"<tool_bar_id>33333333-0000-0000-0000-000000000001</tool_bar_id></tool_bar_group_item></tool_bar_group></tool_bar_groups>" +
      $"<tool_bars><tool_bar guid=\"33333333-0000-0000-0000-000000000001\" item_display_style=\"bitmap\">{Text("text", "Shapes")}" +
      $"<tool_bar_item guid=\"{Guid.NewGuid()}\"><left_macro_id>{LineMacro}</left_macro_id><right_macro_id>{ShowMacro}</right_macro_id></tool_bar_item>" +
      $"<tool_bar_item guid=\"{Guid.NewGuid()}\"><left_macro_id>{ShowMacro}</left_macro_id></tool_bar_item></tool_bar>" +
      $"<tool_bar guid=\"33333333-0000-0000-0000-000000000002\">{Text("text", "More")}<tool_bar_item guid=\"{Guid.NewGuid()}\">" +
      $"<left_macro_id>{LineMacro}</left_macro_id><right_macro_id>{ShowMacro}</right_macro_id></tool_bar_item></tool_bar></tool_bars>" +
      $"<macros><macro_item guid=\"{LineMacro}\" bitmap_id=\"{LineBitmap}\">{Text("text", "Line")}{Text("tooltip", "Draw a line")}{Text("help_text", "Lines")}" +
      $"{Text("button_text", "Line")}{Text("menu_text", "Line")}<script>!_Line</script></macro_item>" +
      $"<macro_item guid=\"{ShowMacro}\" bitmap_id=\"{ShowBitmap}\">{Text("text", "Show")}{Text("tooltip", "Show the toolbar")}<script>!_ShowToolbarObsolete Shapes</script></macro_item></macros>" +
      $"<bitmaps>{Bitmaps("small_bitmap", 16)}{Bitmaps("normal_bitmap", 24)}{Bitmaps("large_bitmap", 32)}</bitmaps></RhinoUI>");
  }

  /// <summary>Runs the host with the lines typed (then Exit); returns what it printed and the test's folder (its HOME).</summary>
  static (string Output, string Folder) Run(string job, params string[] lines)
  {
    var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Toolbars.Tests." + Guid.NewGuid().ToString("N"))).FullName;
    WriteToolbarFile(Path.Combine(folder, "shapes.rui"));
    File.WriteAllLines(Path.Combine(folder, "typed.txt"), lines.Concat(new[] { "Exit" }));
    // A server number of its own, so that runs side by side do not race for the same display.
    var start = new ProcessStartInfo("xvfb-run", $"-a -n {new Random().Next(200, 30000)} mono \"{typeof(ToolbarsTests).Assembly.Location}\" {job} \"{folder}\"")
    {
      UseShellExecute = false,
      RedirectStandardOutput = true,
      WorkingDirectory = folder,
    };
    start.EnvironmentVariables["HOME"] = folder; // the user's data, toolbar folder and desktop
    start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(folder, ".config");
    using (var process = Process.Start(start))
    {
      var output = process.StandardOutput.ReadToEnd();
      Assert.True(process.WaitForExit(120000));
      Assert.True(process.ExitCode == 0, output);
      return (output, folder);
    }
  }

  static string Png(string folder, params string[] path) => Path.Combine(new[] { folder }.Concat(path).ToArray());

  static Color Pixel(string png, int x, int y)
  {
    using (var image = new Bitmap(png))
      return image.GetPixel(x, y);
  }

  [Fact]
  public void ShowToolbarShowsItsWindowAndNamesAMissingOne()
  {
    var (output, _) = Run("plain", "ShowToolbarObsolete Shapes", "ShowToolbarObsolete Circles");
    Assert.Contains("ShowToolbarObsolete: Success", output);
    Assert.Contains("Unable to locate toolbar Circles", output);
    Assert.Contains("window: Shapes, visible: True, buttons: 2", output);
  }

  [Fact]
  public void PopupToolbarButtonRunsItsMacro()
  {
    // The toolbar pops up; the user clicks its second button, whose macro shows the toolbar's window.
    var (output, _) = Run("plain", "PopupToolbarObsolete Shapes", "#click Shapes 1 Left");
    Assert.Contains("PopupToolbarObsolete: Success", output);
    Assert.Contains("ShowToolbarObsolete: Success", output);
    Assert.Contains("window: Shapes, visible: True, buttons: 2", output);
  }

  [Fact]
  public void MacroLibraryEditsAMacroOfTheChosenFile()
  {
    // The user chooses "shapes" and gives its macro "Line" another script; the strings extracted then show it.
    var (output, folder) = Run("macrolibrary", "MacroLibrary", "TestExtractToolbarMacroStrings");
    Assert.Contains("MacroLibrary: Success", output);
    var csv = File.ReadAllLines(Png(folder, "Desktop", "TestExtractToolbarMacroStrings", "shapes.csv"));
    Assert.Contains($"\"{LineMacro}\",\"Line\",\"!_Polyline\",\"Draw a line\",\"Line\",\"Lines\",\"Line\"", csv);
  }

  [Fact]
  public void ExtractRuiBitmapsWritesEachMacrosPicturePadded()
  {
    var (output, folder) = Run("plain", "ExtractRuiBitmaps pictures 0 0 4 0");
    Assert.Contains("ExtractRuiBitmaps: Success", output);
    var line = Png(folder, "pictures", "shapes", "Line.png");
    using (var image = new Bitmap(line))
      Assert.Equal(new Size(28, 24), image.Size);
    Assert.Equal(Color.Red.ToArgb(), Pixel(line, 0, 0).ToArgb());
    Assert.Equal(0, Pixel(line, 26, 0).A); // the padding on the right
    Assert.Equal(Color.Blue.ToArgb(), Pixel(Png(folder, "pictures", "shapes", "Show.png"), 0, 0).ToArgb());
  }

  [Fact]
  public void ImportRuiBitmapsReplacesAPictureByItsId()
  {
    // An exported picture is repainted green and imported; the pictures extracted then show it.
    var (output, folder) = Run("plain", "ExportRuiBitmaps exported", "#paint exported", "ImportRuiBitmaps exported", "ExtractRuiBitmaps pictures 0 0 0 0");
    Assert.Contains("ImportRuiBitmaps: Success", output);
    Assert.Equal(Color.Lime.ToArgb(), Pixel(Png(folder, "pictures", "shapes", "Line.png"), 0, 0).ToArgb());
    Assert.Equal(Color.Blue.ToArgb(), Pixel(Png(folder, "pictures", "shapes", "Show.png"), 0, 0).ToArgb());
  }

  [Fact]
  public void DocumentToolBarButtonsWritesAPageAndIconPerMacro()
  {
    // Run twice into the same folder: the second run's pages replace the first's.
    var (output, folder) = Run("plain", "DocumentToolBarButtons shapes docs", "DocumentToolBarButtons shapes docs");
    Assert.Contains("DocumentToolBarButtons: Success", output);
    Assert.True(File.Exists(Png(folder, "docs", "image", "Command_Icons", "Line.png")));
    Assert.Equal(new[] { "Line.html", "Show.html" }, Directory.GetFiles(Png(folder, "docs", "HTML")).Select(Path.GetFileName).OrderBy(f => f));
    var page = new XmlDocument();
    page.Load(Png(folder, "docs", "HTML", "Line.html"));
    Assert.Equal("Line", page.SelectSingleNode("/html/body/p").InnerText);
    Assert.Equal("Shapes", page.SelectSingleNode("//a[@href='../ToolbarMap/Shapes_Toolbar.htm']").InnerText);
    Assert.Equal(new[] { "Line", "Show" }, page.SelectNodes("//p[@class='Option-Description-2']").Cast<XmlNode>().Select(p => p.InnerText));
  }

  [Fact]
  public void TestRuiCreateLibraryFileKeepsTheMacrosUnderANewId()
  {
    var (output, folder) = Run("plain", "-TestRuiCreateLibraryFile shapes.rui library.rui");
    Assert.Contains("TestRuiCreateLibraryFile: Success", output);
    var library = new XmlDocument();
    library.Load(Path.Combine(folder, "library.rui"));
    Assert.NotEqual("99999999-0000-0000-0000-000000000001", library.DocumentElement.GetAttribute("guid"));
    Assert.Equal(2, library.SelectNodes("/RhinoUI/macros/macro_item").Count);
    Assert.Null(library.SelectSingleNode("/RhinoUI/tool_bars"));
    Assert.Null(library.SelectSingleNode("/RhinoUI/menus"));
  }

  [Fact]
  public void TestRuiToEnglishXmlListsTheEnglishTexts()
  {
    // The translation file goes beside the destination typed (a name in the working folder here).
    var (output, folder) = Run("plain", "-TestRuiToEnglishXML shapes.rui english.rui");
    Assert.Contains("TestRuiToEnglishXML: Success", output);
    var strings = new XmlDocument();
    strings.Load(Path.Combine(folder, "english.xml"));
    Assert.Equal("Draw a line", strings.SelectSingleNode($"//string[@id='{LineMacro}/tooltip']").InnerText);
    Assert.Equal("Shapes", strings.SelectSingleNode("//string[@id='33333333-0000-0000-0000-000000000001/text']").InnerText);
  }

  [Fact]
  public void TestExtractToolbarMacroStringsWritesACsvPerFile()
  {
    var (output, folder) = Run("plain", "TestExtractToolbarMacroStrings");
    Assert.Contains("TestExtractToolbarMacroStrings: Success", output);
    Assert.Equal(new[]
    {
      "\"Macro ID\",\"Name\",\"Macro\",\"Tool-tip Text\",\"Button Text\",\"Help Text\",\"Menu Text\"",
      $"\"{LineMacro}\",\"Line\",\"!_Line\",\"Draw a line\",\"Line\",\"Lines\",\"Line\"",
      $"\"{ShowMacro}\",\"Show\",\"!_ShowToolbarObsolete Shapes\",\"Show the toolbar\",\"\",\"\",\"\"",
    }, File.ReadAllLines(Png(folder, "Desktop", "TestExtractToolbarMacroStrings", "shapes.csv")));
  }

  [Fact]
  public void TestFindMissingSvgsListsThePicturesWithNoSvg()
  {
    var (output, _) = Run("missingsvgs", "TestFindMissingSvgs");
    Assert.Contains($"missing: {LineBitmap}, {ShowBitmap}", output);
  }

  // ---- the child process ----

  static int Main(string[] args)
  {
    var job = args[0];
    var folder = args[1];
    Utilities.RhinoRoamingProfileToolBarFolder(out var toolBarFolder);
    File.Copy(Path.Combine(folder, "shapes.rui"), Path.Combine(toolBarFolder, "shapes.rui"));
    if (job == "macrolibrary")
      Application.Idle += ChooseShapesAndEditLine;
    if (job == "missingsvgs")
      Eto.Style.Add<Eto.Forms.ListBox>(null, list => g_lists.Add(list));
    Console.SetIn(new User(File.ReadAllLines(Path.Combine(folder, "typed.txt")), folder));
    Host.Program.Main(new string[0]);
    foreach (var list in g_lists)
      Console.WriteLine("missing: " + string.Join(", ", list.Items.Select(i => i.Text)));
    foreach (var form in Application.OpenForms.Cast<Form>())
    {
      var control = form.Controls.OfType<ToolBarControl>().FirstOrDefault();
      if (control != null && form.FormBorderStyle != FormBorderStyle.None)
        Console.WriteLine($"window: {form.Text}, visible: {form.Visible}, buttons: {control.EmbeddedToolBar.Count}");
    }
    return 0;
  }

  static readonly List<Eto.Forms.ListBox> g_lists = new List<Eto.Forms.ListBox>();

  /// <summary>The user at the host's prompt: types the lines, and between them does what a "#" line says.</summary>
  sealed class User : TextReader
  {
    readonly Queue<string> m_lines;
    readonly string m_folder;

    public User(IEnumerable<string> lines, string folder)
    {
      m_lines = new Queue<string>(lines);
      m_folder = folder;
    }

    public override string ReadLine()
    {
      while (m_lines.Count > 0 && m_lines.Peek().StartsWith("#"))
      {
        var words = m_lines.Dequeue().Substring(1).Split(' ');
        if (words[0] == "click")
          ClickPopUpButton(words[1], int.Parse(words[2]), (MouseButtons)Enum.Parse(typeof(MouseButtons), words[3]));
        else if (words[0] == "paint")
          PaintGreen(Path.Combine(m_folder, words[1], "shapes", "Medium", LineBitmap + ".png"));
      }
      return m_lines.Count > 0 ? m_lines.Dequeue() : null;
    }
  }

  /// <summary>A click on a button of the toolbar that popped up, as Windows Forms raises it for the toolbar's control.</summary>
  static void ClickPopUpButton(string toolBar, int button, MouseButtons mouseButton)
  {
    var control = Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.FormBorderStyle == FormBorderStyle.None)
      .SelectMany(f => f.Controls.OfType<ToolBarControl>()).First(c => c.EmbeddedToolBar.TextString == toolBar);
    var x = control.Width * (2 * button + 1) / (2 * control.EmbeddedToolBar.Count);
    typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic)
      .Invoke(control, new object[] { new MouseEventArgs(mouseButton, 1, x, control.Height / 2, 0) });
  }

  static void PaintGreen(string png)
  {
    using (var picture = new Bitmap(24, 24))
    {
      using (var g = Graphics.FromImage(picture))
        g.Clear(Color.Lime);
      picture.Save(png, ImageFormat.Png);
    }
  }

  /// <summary>The user of MacroLibrary: chooses the file "shapes", then gives its macro "Line" the script "!_Polyline".</summary>
  static void ChooseShapesAndEditLine(object sender, EventArgs e)
  {
    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.DialogResult == DialogResult.None).ToArray())
    {
      if (form is RuiFileCollectionChooseOpenForm)
      {
        Select(form, "listFiles", "shapes");
        ((Button)form.AcceptButton).PerformClick();
      }
      else if (form is MacroEditor)
      {
        Select(form, "listMacros", "Line");
        form.Controls.Find("textBoxScript", true)[0].Text = "!_Polyline";
        ((Button)form.AcceptButton).PerformClick();
      }
    }
  }

  static void Select(Form form, string listName, string item)
  {
    var list = (ListBox)form.Controls.Find(listName, true)[0];
    list.SelectedIndex = list.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf(item);
  }
}
