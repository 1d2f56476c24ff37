/*
 * A circle picker that shows one environment map per circle and loads each image only when it is
 * first drawn. When the base class reports a selected index, it raises MapSelected with that
 * file's path.
 */
using System;
using System.IO;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;

namespace DisplayComponents.Analysis
{
  internal sealed class EmapPicker : CirclePicker
  {
    private readonly string[] _files;
    private readonly Image[] _images;
    private readonly bool[] _loaded;

    public event EventHandler<string> MapSelected;

    /// <summary>
    /// IndexOf is static because it runs inside the base constructor call, before _files is
    /// assigned; a null file list yields zero circles and no selection.
    /// </summary>
    public EmapPicker(string[] files, string selected) : base(files?.Length ?? 0, IndexOf(files, selected))
    {
      _files  = files ?? new string[0];
      _images = new Image[_files.Length];
      _loaded = new bool[_files.Length];

      IndexSelected += (_, index) => MapSelected?.Invoke(this, _files[index]);
    }

    public string Selected
    {
      get => SelectedIndex >= 0 ? _files[SelectedIndex] : null;
      set => SelectedIndex = IndexOf(_files, value);
    }

    private static int IndexOf(string[] files, string file)
    {
      // Matching ignores case, so a stored path that differs only in letter case still selects its
      // circle; no match gives -1.
      if (files is null || string.IsNullOrWhiteSpace(file)) return -1;

      for (var i = 0; i < files.Length; i++)
        if (string.Equals(files[i], file, StringComparison.OrdinalIgnoreCase)) return i;

      return -1;
    }

    protected override string NameOf(int index) => System.IO.Path.GetFileNameWithoutExtension(_files[index]);

    // A map that fails to load becomes a blank circle and is not retried.
    private Image ImageAt(int index)
    {
      if (_loaded[index]) return _images[index];

      _loaded[index] = true;
      try
      {
        if (File.Exists(_files[index])) _images[index] = new Bitmap(_files[index]);
      }
      catch (Exception exception)
      {
        Logger.Add(exception, $"Loading the '{_files[index]}' environment map.");
      }

      return _images[index];
    }

    protected override void DrawCircle(Graphics graphics, GraphicsPath path, RectangleF box, int index)
    {
      var image = ImageAt(index);
      if (image is null)
      {
        graphics.FillPath(SystemColors.ControlText.MoveTo(BackgroundColor, 0.75f, true), path);
        return;
      }

      // Clipping to the circle path crops the square image to the circle, and resetting afterwards
      // leaves later drawing unclipped.
      graphics.SetClip(path);
      graphics.DrawImage(image, box.X, box.Y, box.Width, box.Height);
      graphics.ResetClip();
    }
  }
}
