/*
 * Exports Grasshopper 2 icons as PNG images, either one icon looked up by resource name or a
 * preview for every object proxy. Run picks the path from the run mode: interactive runs show the
 * batch option prompt, and scripted runs ask for one icon name. Both paths fill an ExportOptions
 * value and render each icon through IconToBitmap. The batch path can also stack the icon above a
 * drawn object preview in SaveObjectPreview. Folder, size, padding, scale, colours and toggles
 * persist in this command's Settings between runs, and each path reads back what the last run
 * stored.
 */
namespace GrasshopperPlugin
{
  using Grasshopper2.Extensions;
  using Grasshopper2.Framework;
  using Grasshopper2.UI.Icon;
  using Rhino;
  using Rhino.Commands;
  using Rhino.Input;
  using Rhino.Input.Custom;
  using Rhino.UI;

  using System;
  using System.IO;

  /// <summary>
  /// The Grasshopper2ExportIcons class.
  /// </summary>
  [System.Runtime.InteropServices.Guid("7280C622-B5F2-4862-AE25-3290AE7F4A62")]
  public class Grasshopper2ExportIconsCommand : Grasshopper2AbstractCommand
  {
    /// <summary>
    /// Keys under which option values persist in Settings; the same strings are also the
    /// command-line option names, which is how the Folder option click is recognised in
    /// ExportAllDocumentObjectIcons.
    /// </summary>
    private const string IdFolder = "Folder";
    private const string IdSize = "Size";
    private const string IdPadding = "Padding";
    private const string IdScale = "Scale";
    private const string IdBackground = "Background";
    private const string IdSubstrate = "Substrate";
    private const string IdDrawIcon = "DrawIcon";
    private const string IdDrawObject = "DrawObject";

    /// <summary>
    /// Gets the command name as it should appear in the interface.
    /// </summary>
    public override string EnglishName
    {
      get { return "GH2ExportIcons"; }
    }

    /// <summary>
    /// Actual implementation of the command.
    /// </summary>
    /// <param name="doc">The current document.</param>
    /// <param name="mode">The command run mode.</param>
    /// <returns>Result.X A command result.</returns>
    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
      // Interactive runs export every object preview; scripted runs export one named icon; any
      // other run mode does nothing.
      switch (mode)
      {
        case RunMode.Interactive:
          return this.ExportAllDocumentObjectIcons();

        case RunMode.Scripted:
          // Ask user for icon name
          OptionInteger size = new OptionInteger(this.Settings.GetInteger(IdSize, 300), 8, 10000);
          OptionColor substrate = new OptionColor(this.Settings.GetColor(IdSubstrate, System.Drawing.Color.LightGray));

          GetString gs;
          GetResult rc;

          // Picking an option only changes the ref-bound value and returns Option, so the prompt
          // repeats until a name is typed or the prompt ends another way.
          do
          {
            gs = new GetString();
            gs.SetCommandPrompt("Name of icon to export.");
            gs.AddOption("AllIcons");
            gs.AddOptionInteger(IdSize, ref size, "Image size");
            gs.AddOptionColor(IdSubstrate, ref substrate, "Contextual substrate colour");
            rc = gs.GetLiteralString();
          }
          while (rc == GetResult.Option);

          // Size and substrate are stored before the export because ExportIconByName reads them
          // from Settings, not from these local options.
          if (rc == GetResult.String)
          {
            this.Settings.SetInteger(IdSize, size.CurrentValue);
            this.Settings.SetColor(IdSubstrate, substrate.CurrentValue);

            return this.ExportIconByName(gs.StringResult());
          }

          // Leaving the switch here reaches the final return, so an escaped or empty name prompt
          // reports Cancel.
          break;

        default:
          return Result.Nothing;
      }

      return Result.Cancel;
    }

    /// <summary>
    /// Export an icon by its name.
    /// </summary>
    /// <param name="name">The resource tag to export .</param>
    /// <returns>A Rhino command result.</returns>
    private Result ExportIconByName(string name)
    {
      // Lookup order is the Grasshopper2 assembly first, then each loaded plugin assembly, and the
      // first icon found wins.
      IIcon icon = null;

      // First check Grasshopper2
      icon = AbstractIcon.FromResource(name, typeof(Grasshopper2.Maths));

      // Then check all loaded plugins
      if (icon is null)
      {
        // The loop stops at the first plugin assembly that yields an icon, so if several plugins
        // share the name, the earliest in LoadedAssemblies is used.
        foreach (System.Reflection.Assembly assembly in PluginServer.State.LoadedAssemblies)
        {
          icon = AbstractIcon.FromResource(name, assembly);
          if (icon is not null)
          {
            RhinoApp.WriteLine("Icon '" + name + "' found in plugin assembly: " + assembly.GetName().Name);
            break;
          }
        }
      }

      if (icon is null)
      {
        RhinoApp.WriteLine("No icon named '" + name + "' could not be found in Grasshopper or any of its loaded plugins.");
        return Result.Failure;
      }

      // With a stored folder the save dialog is prefilled with folder + separator + name + ".png",
      // for example "C:\Icons\Curve.png"; otherwise the file name starts empty.
      string folder = this.Settings.GetString(IdFolder, string.Empty);
      string saveName = string.Empty;
      if (!string.IsNullOrWhiteSpace(folder))
        saveName = folder + Path.DirectorySeparatorChar + name + ".png";

      var dialog = new Eto.Forms.SaveFileDialog()
      {
        Title = "Save icon image",
        FileName = saveName,
      };
      dialog.Filters.Add(new Eto.Forms.FileFilter("Image file", ".png"));

      if (dialog.Show() == Eto.Forms.DialogResult.Ok)
      {
        // The chosen directory is remembered for next time only if it exists on disk.
        folder = Path.GetDirectoryName(dialog.FileName);
        if (Directory.Exists(folder))
        {
          this.Settings.SetString(IdFolder, folder);
        }

        // The single-icon path always uses zero padding and a transparent background, so a stored
        // Size of 300 gives a 300×300 PNG.
        var options = new ExportOptions
        {
          Padding = 0,
          Size = this.Settings.GetInteger(IdSize),
          Background = Eto.Drawing.Colors.Transparent,
          Substrate = ColourExtensionMethods.ToEto(this.Settings.GetColor(IdSubstrate, System.Drawing.Color.LightGray)),
        };

        // The using block disposes the bitmap once it is saved.
        using (Eto.Drawing.Bitmap bitmap = IconToBitmap(icon, options))
        {
          bitmap.Save(dialog.FileName, Eto.Drawing.ImageFormat.Png);
        }

        return Result.Success;
      }

      return Result.Cancel;
    }

    /// <summary>
    /// Export all document object icons in Grasshopper.
    /// </summary>
    /// <returns>A Rhino command result.</returns>
    private Result ExportAllDocumentObjectIcons()
    {
      // A blank stored folder becomes null, which shows the Folder option as "Unset" and forces a
      // folder prompt before export.
      string folder = this.Settings.GetString(IdFolder, string.Empty);
      if (string.IsNullOrWhiteSpace(folder))
        folder = null;

      // Size is limited to 24..10000, padding to 0..1000 and scale to 0.5..40, with defaults used
      // when nothing is stored.
      OptionInteger size = new OptionInteger(this.Settings.GetInteger(IdSize, 300), 24, 10000);
      OptionInteger padding = new OptionInteger(this.Settings.GetInteger(IdPadding, 30), 0, 1000);
      OptionDouble scale = new OptionDouble(this.Settings.GetDouble(IdScale, 1.0d), 0.5, 40.0);
      OptionColor background = new OptionColor(this.Settings.GetColor(IdBackground, System.Drawing.Color.Transparent));
      OptionColor substrate = new OptionColor(this.Settings.GetColor(IdSubstrate, System.Drawing.Color.LightGray));
      OptionToggle drawIcons = new OptionToggle(this.Settings.GetBool(IdDrawIcon, true), "No", "Yes");
      OptionToggle drawObject = new OptionToggle(this.Settings.GetBool(IdDrawObject, true), "No", "Yes");

      // A new GetOption is built on each pass so the Folder label reflects the current folder; the
      // ref-bound options keep their edited values across passes.
      while (true)
      {
        GetOption go = new GetOption();
        go.SetCommandPrompt("Icon export options");
        // Pressing Enter returns GetResult.Nothing, which is what starts the export below.
        go.AcceptNothing(true);
        go.AddOption(IdFolder, folder is null ? "Unset" : "Set");

        go.AddOptionToggle(IdDrawIcon, ref drawIcons);
        go.AddOptionToggle(IdDrawObject, ref drawObject);

        go.AddOptionInteger(IdSize, ref size);
        go.AddOptionInteger(IdPadding, ref padding);
        go.AddOptionDouble(IdScale, ref scale, "The magnification scale for object previews");
        go.AddOptionColor(IdBackground, ref background, "Background colour of exported images");
        go.AddOptionColor(IdSubstrate, ref substrate, "Colour underneath icon pixels.");

        GetResult rc = go.Get();
        if (rc == GetResult.Option)
        {
          // Only Folder needs explicit handling; toggles, numbers and colours are already updated
          // through their ref bindings.
          switch (go.Option().EnglishName)
          {
            case IdFolder:
              string start = folder ?? Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
              var browser = new Eto.Forms.SelectFolderDialog
              {
                Title = "Image Export Folder",
              };

              // The browser starts in the previous folder or on the Desktop, but only when that
              // directory still exists.
              if (Directory.Exists(start))
                browser.Directory = start;

              if (browser.ShowDialog(RhinoEtoApp.MainWindow) == Eto.Forms.DialogResult.Ok)
                folder = browser.Directory;

              break;
          }

          // After any option is picked the prompt is shown again.
          continue;
        }
        else if (rc == GetResult.Nothing)
        {
          // An export cannot start without a folder; cancelling this browser ends the command with
          // Nothing and saves no settings.
          if (folder is null)
          {
            var browser = new Eto.Forms.SelectFolderDialog
            {
              Title = "Image Export Folder",
              Directory = folder ?? Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
            };

            if (browser.ShowDialog(RhinoEtoApp.MainWindow) == Eto.Forms.DialogResult.Ok)
            {
              folder = browser.Directory;
            }
            else
            {
              RhinoApp.WriteLine("This command cannot run without a valid export folder.");
              return Result.Nothing;
            }
          }

          // A stored folder may since have been deleted, so it is created again before files are
          // written into it.
          if (!Directory.Exists(folder))
            Directory.CreateDirectory(folder);

          ExportOptions options = new ExportOptions
          {
            Folder = folder,
            DrawIcon = drawIcons.CurrentValue,
            DrawObject = drawObject.CurrentValue,
            Size = size.CurrentValue,
            Padding = padding.CurrentValue,
            ObjectScale = (float)scale.CurrentValue,
            Background = ColourExtensionMethods.ToEto(background.CurrentValue),
            Substrate = ColourExtensionMethods.ToEto(substrate.CurrentValue),
          };

          // Settings are written only when an export actually starts, so cancelling the prompt
          // leaves the stored values unchanged.
          this.Settings.SetString(IdFolder, folder);
          this.Settings.SetInteger(IdSize, options.Size);
          this.Settings.SetInteger(IdPadding, options.Padding);
          this.Settings.SetDouble(IdScale, options.ObjectScale);
          this.Settings.SetBool(IdDrawIcon, options.DrawIcon);
          this.Settings.SetBool(IdDrawObject, options.DrawObject);
          this.Settings.SetColor(IdBackground, options.Background.ToGdi());
          this.Settings.SetColor(IdSubstrate, options.Substrate.ToGdi());
          // Each proxy is handled on its own; SaveObjectPreview catches and logs its own
          // exceptions, so one failing object does not stop the rest.
          foreach (ObjectProxy proxy in ObjectProxies.Proxies)
          {
            SaveObjectPreview(proxy, options);
          }

          // Breaking out of the loop falls through to Success.
          break;
        }
        else if (rc == GetResult.Cancel)
        {
          return Result.Cancel;
        }
        else if (rc == GetResult.ExitRhino)
        {
          return Result.ExitRhino;
        }
        else
        {
          // Any other prompt result ends the command without exporting.
          return Result.Nothing;
        }
      }

      return Result.Success;
    }

    /// <summary>
    /// Writes one PNG per proxy into options.Folder, containing the icon, the drawn object, or both
    /// stacked vertically, and leaves existing files untouched.
    /// </summary>
    private static void SaveObjectPreview(ObjectProxy proxy, ExportOptions options)
    {
      try
      {
        // The file name is Chapter.Section.Name with characters that are invalid in file names
        // replaced by words, so a name like "A/B" becomes "A(slash)B".
        string name = $"{proxy.Nomen.Chapter}.{proxy.Nomen.Section}.{proxy.Nomen.Name}";
        name = name.Replace("\\", "(backslash)");
        name = name.Replace("?", "(question)");
        name = name.Replace("\"", "(quote)");
        name = name.Replace("/", "(slash)");
        name = name.Replace(":", "(colon)");
        name = name.Replace(">", "(right)");
        name = name.Replace("<", "(left)");
        name = name.Replace("*", "(star)");
        name = name.Replace("|", "(pipe)");

        // Skip nameless panels
        if (name.Contains("Params.Util.Panel"))
          return;

        // An existing file is never overwritten, so rerunning into the same folder only adds
        // images for objects that have none yet.
        string path = options.Folder + Path.DirectorySeparatorChar + name + ".png";
        if (File.Exists(path))
          return;

        Eto.Drawing.Bitmap icon = null;
        Eto.Drawing.Bitmap draw = null;

        if (options.DrawIcon)
        {
          // A proxy without an icon is rendered with the standard error-coloured Delete icon
          // instead.
          icon = IconToBitmap(proxy.Icon ?? StandardIcons.Delete(SpecialColour.Error), options);
        }

        if (options.DrawObject)
        {
          draw = proxy.Draw(options.ObjectScale, options.Padding);
        }

        // With both toggles off, nothing is drawn and no file is written.
        if (icon is null && draw is null)
          return;

        Eto.Drawing.Bitmap bitmap;

        if (icon is null)
        {
          bitmap = draw;
        }
        else if (draw is null)
        {
          bitmap = icon;
        }
        else
        {
          // Icon on top, object below, separated by Padding and each centred horizontally. For
          // example, a 360×360 icon, a 500×200 drawing and padding 30 give a 500×590 image with
          // the icon at x=70 and the drawing at y=390.
          int width = Math.Max(icon.Width, draw.Width);
          int height = icon.Height + draw.Height + options.Padding;
          bitmap = new Eto.Drawing.Bitmap(width, height, Eto.Drawing.PixelFormat.Format32bppRgba);
          using (Eto.Drawing.Graphics graphics = new Eto.Drawing.Graphics(bitmap))
          {
            graphics.Clear(options.Background);
            graphics.PixelOffsetMode = Eto.Drawing.PixelOffsetMode.Half;
            graphics.DrawImage(icon, (width - icon.Width) / 2, 0, icon.Width, icon.Height);
            graphics.DrawImage(draw, (width - draw.Width) / 2, icon.Height + options.Padding);
          }

          // The two source bitmaps have been copied into the composite, so they are disposed here
          // and only the composite remains to be saved and disposed.
          draw.Dispose();
          icon.Dispose();
          draw = null;
          icon = null;
        }

        bitmap.Save(path);
        bitmap.Dispose();
      }
      catch (Exception ex)
      {
        // Failures are logged with this method's name instead of being rethrown, so the caller's
        // loop continues.
        Grasshopper2.Diagnostics.Logger.Add(ex, "Grasshopper2ExportIconsCommand.SaveObjectPreview()");
      }
    }

    /// <summary>
    /// Renders an icon into a square bitmap Size + 2 × Padding wide, for example 300 + 2 × 30 =
    /// 360, with the icon drawn inside the inner Size × Size square offset by Padding. The caller
    /// owns and must dispose the returned bitmap.
    /// </summary>
    private static Eto.Drawing.Bitmap IconToBitmap(IIcon icon, ExportOptions options)
    {
      int size = options.Size + 2 * options.Padding;

      Eto.Drawing.Bitmap bitmap = new Eto.Drawing.Bitmap(size, size, Eto.Drawing.PixelFormat.Format32bppRgba);
      using (Eto.Drawing.Graphics graphics = new Eto.Drawing.Graphics(bitmap))
      {
        graphics.Clear(options.Background);

        Eto.Drawing.RectangleF bounds = new Eto.Drawing.RectangleF(options.Padding, options.Padding, options.Size, options.Size);
        // The substrate colour is given both to the drawing context and to the icon context, so
        // the icon is drawn as if over that colour while the padding area keeps the Background.
        Grasshopper2.UI.Icon.IconContext context = new Grasshopper2.UI.Icon.IconContext(Grasshopper2.Eto.Drawing.Context.CreateFromGraphics(graphics, options.Substrate), bounds, options.Substrate);

        icon.Draw(context);
      }

      return bitmap;
    }

    /// <summary>
    /// Carries the render settings between the export paths. IconToBitmap reads only Size, Padding,
    /// Background and Substrate, so ExportIconByName leaves the other fields at their defaults.
    /// </summary>
    private struct ExportOptions
    {
      public int Size;
      public int Padding;
      public Eto.Drawing.Color Background;
      public Eto.Drawing.Color Substrate;
      public string Folder;
      public bool DrawIcon;
      public bool DrawObject;
      public float ObjectScale;
    }
  }
}
