/*
 * Static extension helpers that the editor UI calls to bridge Eto widgets with the Rhino code
 * runtime's display types: theme-aware colors, icon recoloring, text fitting and baseline
 * alignment, bitmap, color and font conversions, shortcut text, drag-and-drop payloads, shell
 * integration and menu construction. The helpers keep no mutable state; the shared constants tie
 * the drag writers to the drag reader and size prompt windows. Platform differences come from
 * RhinoCode.TargetOS at each call, so shortcut labels, modifier symbols, text alignment and
 * file-browser commands differ on Mac and Windows. Menu helpers turn runtime menu models into Eto
 * menu items bound to the model and to the parent's theme.
 */
namespace RhinoCodeEditor.UI {

  using Eto.Drawing;
  using Eto.Forms;

  using global::Rhino.Runtime.Code;
  using global::Rhino.Runtime.Code.Display;
  using global::Rhino.UI;
  using global::Rhino.Runtime.Code.Projects;
  using global::Rhino.Runtime.Code.Storage;
  using global::Rhino.Runtime.Code.Editor.Aspects;
  using global::Rhino.Runtime.Code.Editor.Commands;

  using RhinoCodeEditor.Aspects;
  using RhinoCodeEditor.Components;

  using System;
  using System.Collections.Generic;

  using Dsp = global::System.Drawing;

  using SD = global::System.Diagnostics;
  using IO = global::System.IO;
  using Rt = global::System.Runtime;

  using Ims = global::System.Drawing.Imaging;
  using M = global::System.Math;

  using Interop = global::System.Runtime.InteropServices;
  using Md = global::Markdig;
  using Encoding = global::System.Text.Encoding;

  using ColorPalette = global::System.Drawing.Imaging.ColorPalette;
  using BitmapPixelFormat = global::System.Drawing.Imaging.PixelFormat;

  using Color = global::Eto.Drawing.Color;
  using Bitmap = global::Eto.Drawing.Bitmap;
  using Image = global::Eto.Drawing.Image;
  using Icon = global::Eto.Drawing.Icon;
  using Font = global::Rhino.Runtime.Code.Display.Font;

  using Tx = global::System.Web;

  public static class Extensions {

    #region fields

    /// <summary>
    /// Default suffix for FitText; its measured width is reserved before any truncation is tried.
    /// </summary>
    private const string ELLIPSIS = "...";
    /// <summary>
    /// DataObject keys shared by TrySetDrag (writer) and TryGetDrag (reader); changing either value
    /// breaks drops between them.
    /// </summary>
    private const string DRAG_DROP_TRAY_ID = "editor.itemTray";
    private const string DRAG_DROP_ID = "editor.itemId";

    /// <summary>
    /// Prompt layout values used by GetPromptGeometry: vertical offset from the owner's top, and
    /// the width used when the owner has little room to spare.
    /// </summary>
    private const int PROMPT_TOP_OFFSET = 100;
    private const int PROMPT_MIN_WIDTH = 450;

    #endregion

    #region visual

    /// <summary>
    /// In dark appearance the lightness is divided by adjustment, otherwise multiplied: L 0.5 with
    /// adjustment 0.8 gives 0.4 in light and 0.625 in dark. The HSL value is converted back to a
    /// Color on return.
    /// </summary>
    public static Color AdjustByTheme(this Color color, Appearance appearance, float adjustment) {
      var hsl = color.ToHSL();
      hsl.L = Appearance.Dark == appearance ? hsl.L * (1f / adjustment) : hsl.L * adjustment;
      return hsl;
    }
    public static Color WithAlpha(this Color color, float alpha) => new Color(color.R, color.G, color.B, alpha);

    /// <summary>
    /// Builds a new font that keeps family, size and decoration; only the style (or, below, the
    /// size) changes.
    /// </summary>
    public static Eto.Drawing.Font WithStyle(this Eto.Drawing.Font font, FontStyle style)
     => new Eto.Drawing.Font(font.FamilyName, font.Size, style, font.FontDecoration);

    public static Eto.Drawing.Font WithSize(this Eto.Drawing.Font font, float size)
     => new Eto.Drawing.Font(font.FamilyName, size, font.FontStyle, font.FontDecoration);

    /// <summary>
    /// Returns a new icon with each frame copied at its own scale and every pixel's alpha divided
    /// by three (255 becomes 85), leaving RGB as is. The outer loop variable walks the width and is
    /// passed as the x coordinate. Null input yields null.
    /// </summary>
    public static Icon DimIcon(this Icon icon) {
      if (icon is null) return null;
      var rest = new List<IconFrame>();
      foreach (var frame in icon.Frames) {
        var size = frame.PixelSize;
        var bitmap = new Eto.Drawing.Bitmap(size, PixelFormat.Format32bppRgba);
        using (var sbd = frame.Bitmap.Lock()) {
          using (var tbd = bitmap.Lock()) {
            for (int y = 0; y < size.Width; y++) {
              for (int x = 0; x < size.Height; x++) {
                var pixel = sbd.GetPixel(y, x);
                pixel.Ab /= 3;
                tbd.SetPixel(y, x, pixel);
              }
            }
          }
        }
        rest.Add(new IconFrame(frame.Scale, bitmap));
      }
      return new Icon(rest);
    }

    /// <summary>
    /// Like DimIcon, copies each frame into a new 32-bit bitmap, but writes Color.Blend of fill
    /// with the source pixel instead of dimming alpha.
    /// </summary>
    public static Icon FillIcon(this Icon icon, Color fill) {
      if (icon is null) return null;
      var rest = new List<IconFrame>();
      foreach (var frame in icon.Frames) {
        var size = frame.PixelSize;
        var bitmap = new Eto.Drawing.Bitmap(size, PixelFormat.Format32bppRgba);
        using (var sbd = frame.Bitmap.Lock()) {
          using (var tbd = bitmap.Lock()) {
            for (int y = 0; y < size.Width; y++) {
              for (int x = 0; x < size.Height; x++) {
                var pixel = sbd.GetPixel(y, x);
                tbd.SetPixel(y, x, Color.Blend(fill, pixel));
              }
            }
          }
        }
        rest.Add(new IconFrame(frame.Scale, bitmap));
      }
      return new Icon(rest);
    }

    /// <summary>
    /// Traces four 90-degree arcs clockwise, starting at the top-left corner at 180 degrees, by
    /// moving one square arc box of side 2 × cornerRadius around the corners; CloseFigure adds the
    /// straight edges. Radius 3 gives a 6×6 arc box.
    /// </summary>
    public static GraphicsPath CreateRoundedRectanglePath(this Rectangle rect, int cornerRadius = 3) {
      //https://stackoverflow.com/questions/1320695/winforms-how-to-make-rounded-corners-on-panel
      var path = new GraphicsPath();
      int diameter = cornerRadius * 2;
      Size size = new Size(diameter, diameter);
      var arc = new Rectangle(rect.Location, size);

      path.AddArc(arc, 180, 90);
      // top right arc
      arc.X = rect.Right - diameter;
      path.AddArc(arc, 270, 90);
      // bottom right arc
      arc.Y = rect.Bottom - diameter;
      path.AddArc(arc, 0, 90);
      // bottom left arc
      arc.X = rect.Left;
      path.AddArc(arc, 90, 90);
      path.CloseFigure();
      return path;
    }

    /// <summary>
    /// Reserves the ellipsis width first, then drops cutLength characters per step until the text
    /// fits. Example: width 100, ellipsis 12 leaves 88; a 120-pixel string is trimmed three
    /// characters at a time until it measures at most 88, then gets the ellipsis.
    /// </summary>
    public static string FitText(this string text, Eto.Drawing.Font font, int width,
      int cutLength = 3, string ellipsis = ELLIPSIS) {
      if (string.IsNullOrEmpty(text)) return string.Empty;
      var len = (int)font.MeasureString(ellipsis).Width;
      width -= len;
      if (width <= 0) return string.Empty;
      var cut = false;
      var size = font.MeasureString(text);
      while (size.Width > width && text.Length >= cutLength) {
        text = text.Substring(0, text.Length - cutLength);
        size = font.MeasureString(text);
        cut = true;
      }
      // Text that still does not fit once fewer than cutLength characters remain yields an empty
      // string rather than an overflowing one.
      if (size.Width > width) return string.Empty;
      // A cut that leaves nothing returns empty instead of a bare ellipsis; uncut text is returned
      // unchanged.
      return cut ? string.IsNullOrEmpty(text) ? string.Empty : text + ellipsis : text;
    }

    /// <summary>
    /// Returns the top Y position for drawing text so it appears visually centered in `height` using the baseline.
    /// </summary>
    public static float GetVisuallyAlignedY(this Eto.Drawing.Font font, int height) {
      // On Windows the measured height of "X" is centered and rounded to a whole pixel; other
      // platforms use the font's metrics from the baseline.
      if (TargetOS.Windows == Rhino.Runtime.Code.RhinoCode.TargetOS) {
        return Convert.ToInt32((height - font.MeasureString("X").Height) / 2f);
      }
      // The visual middle sits halfway between x-height and ascent; the result shifts the
      // half-remaining height by that middle's distance from the baseline.
      var visualMid = font.XHeight + (font.Ascent - font.XHeight) / 2f;
      float halfHeight = (height - visualMid) / 2f;
      float visualOffsetFromBaseline = font.Baseline - visualMid;
      return halfHeight - visualOffsetFromBaseline;
    }

    /// <summary>
    /// Returns the top Y for this font so its baseline lands on the other font's baseline: other at
    /// Y 10 with baseline 12 puts the shared baseline at 22, and an ascent of 9 gives 13.
    /// </summary>
    public static float GetVisuallyAlignedBaselineY(this Eto.Drawing.Font font, Eto.Drawing.Font other, float otherY) {
      float otherVisualBaseline = otherY + other.Baseline;
      return otherVisualBaseline - font.Ascent;
    }

    public static int GetVisuallyAlignedY(this Image image, Eto.Drawing.Font font) {
      return GetVisuallyAlignedY(image.Height, font);
    }

    /// <summary>
    /// Example: baseline 14, x-height 8, height 16 gives 14 − 6 − 8 = 0, so the image's middle sits
    /// three quarters of an x-height above the baseline.
    /// </summary>
    public static int GetVisuallyAlignedY(this int height, Eto.Drawing.Font font) {
      // Compute the y value that will place the image such that its visual center aligns with the baseline
      return Convert.ToInt32(font.Baseline - (font.XHeight * 0.75f) - (height / 2f));
    }

    /// <summary>
    /// Offsets the rect's origin by half the spare space on each axis; rect (0,0,100,50) with size
    /// (20,10) gives (40,20). A size larger than the rect gives a negative offset.
    /// </summary>
    public static PointF AtCenter(this RectangleF rect, SizeF size)
      => new PointF(rect.X + ((rect.Width - size.Width) / 2f), rect.Y + ((rect.Height - size.Height) / 2f));

    public static Point AtCenter(this Rectangle rect, Size size)
      => new Point((int) (rect.X + ((rect.Width - size.Width) / 2f)), (int) (rect.Y + ((rect.Height - size.Height) / 2f)));

    #endregion

    #region shapes

    public static Rectangle Expand(this Rectangle rectangle, Size size) =>
      new Rectangle(rectangle.X - size.Width, rectangle.Y - size.Height,
        rectangle.Width + size.Width, rectangle.Height + size.Height);

    #endregion

    #region input

    /// <summary>
    /// Halves both axes, takes the length of the resulting vector and scales it by speed. Delta
    /// (3,4), horizontal, speed 2: offsets 1.5 and 2, magnitude 2.5, result 5. Convert.ToInt32
    /// rounds half to even, so 2.5 at speed 1 becomes 2.
    /// </summary>
    public static int GetWheelOffset(this SizeF delta, int speed, bool horizontal = true) {
      var primaryOffset = horizontal ? delta.Width : delta.Height;
      var secondaryOffset = horizontal ? delta.Height : delta.Width;
      var offsetX = primaryOffset / 2f;
      var offsetY = secondaryOffset / 2f;
      var magnitude = M.Sqrt(M.Abs(M.Pow(offsetX, 2) + M.Pow(offsetY, 2)));
      // The magnitude takes its sign from the main axis, falling back to the other axis only when
      // the main axis has no movement.
      if (primaryOffset < 0 || (primaryOffset == 0 && secondaryOffset < 0)) magnitude = -magnitude;
      return Convert.ToInt32(magnitude * speed);
    }

    #region conversions

    /// <summary>
    /// Icons are reduced to their scale-1 frame first; anything that is not then an Eto bitmap,
    /// including an icon without that frame, returns null.
    /// </summary>
    public static Dsp.Bitmap? ToSD(this Image? image) {
      if (image is null) return default;
      if (image is Icon etoIcon) {
        var etoFrame = etoIcon.GetFrame(1, null);
        image = etoFrame is null ? null : etoFrame.Bitmap;
      }
      Dsp.Bitmap? sdBitmap;
      if (image is Eto.Drawing.Bitmap etoBitmap) {
        using (var memStream = new IO.MemoryStream()) {
          // Round-tripping through a PNG stream moves pixels between drawing systems without
          // matching formats by hand; the stream can be disposed afterward because the returned
          // bitmap is a copy that does not depend on it.
          etoBitmap.Save(memStream, ImageFormat.Png);
          memStream.Position = 0;
          using (var streamBitmap = new Dsp.Bitmap(memStream))
            sdBitmap = new Dsp.Bitmap(streamBitmap);
        }
      } else return null;
      return sdBitmap;
    }

    /// <summary>
    /// The byte array is copied as one block starting at Scan0 with no per-row stride handling, so
    /// Bytes must already hold 32bpp premultiplied ARGB pixels in that layout and be no larger than
    /// the locked buffer.
    /// </summary>
    public static Dsp.Bitmap ToSDBitmap(this global::Rhino.Runtime.Code.Display.Bitmap bitmap) {
      var result = new Dsp.Bitmap(bitmap.Width, bitmap.Height, BitmapPixelFormat.Format32bppPArgb);

      var data = result.LockBits(new Dsp.Rectangle(0, 0, bitmap.Width, bitmap.Height), Ims.ImageLockMode.WriteOnly, result.PixelFormat);
      Interop.Marshal.Copy(bitmap.Bytes, 0, data.Scan0, bitmap.Bytes.Length);
      result.UnlockBits(data);

      return result;
    }

    /// <summary>
    /// Arguments are passed alpha first, then red, green and blue, each as the 0–255 byte
    /// component.
    /// </summary>
    public static global::Rhino.Runtime.Code.Display.Color ToDisplayColor(this Eto.Drawing.Color color) =>
      new global::Rhino.Runtime.Code.Display.Color(Convert.ToByte(color.Ab), Convert.ToByte(color.Rb), Convert.ToByte(color.Gb), Convert.ToByte(color.Bb));

    /// <summary>
    /// Carries the typeface name across as the style only when one exists; ToEtoFont reverses this
    /// by searching the family for a typeface with that name.
    /// </summary>
    public static Font ToDisplayFont(this Eto.Drawing.Font font) {
      var typeFace = font.Typeface;
      if (typeFace is not null && !string.IsNullOrWhiteSpace(typeFace.Name)) {
        return new Font(font.FamilyName, font.Size, typeFace.Name);
      } else {
        return new Font(font.FamilyName, font.Size);
      }
    }

    /// <summary>
    /// Font.Empty maps to the system default font. For a styled font the family's typefaces are
    /// searched by name; when none matches, it falls back to family and size only.
    /// </summary>
    public static Eto.Drawing.Font ToEtoFont(this Font font) {
      if (font == Font.Empty) return Eto.Drawing.SystemFonts.Default();
      if (font.IsStyled) {
        var fontFamily = new Eto.Drawing.FontFamily(font.Family);
        foreach (var typeFace in fontFamily.Typefaces) {
          if (typeFace.Name == font.Style) return new Eto.Drawing.Font(typeFace, font.Size);
        }
      };
      return new Eto.Drawing.Font(font.Family, font.Size);
    }

    /// <summary>
    /// Empty SVG data yields a blank bitmap of the requested size, so callers always get an image;
    /// otherwise the SVG is rendered for the given appearance.
    /// </summary>
    public static Bitmap ToEtoBitmap(this Svg svg, Size size, Appearance appearance) {
      if (string.IsNullOrEmpty(svg.SvgData)) return new Bitmap(size, PixelFormat.Format32bppRgba);
      return ImageResources.CreateEtoBitmap(svg.SvgData, size.Width, size.Height, Appearance.Dark == appearance);
    }

    public static Icon ToEtoIcon(this Svg svg, Size size, Appearance appearance) {
      if (string.IsNullOrEmpty(svg.SvgData)) {
        var bitmap = new Bitmap(size, PixelFormat.Format32bppRgba);
        return new Icon(1, bitmap);
      }
      return ImageResources.CreateEtoIcon(svg.SvgData, size.Width, size.Height, Appearance.Dark == appearance);
    }

    /// <summary>
    /// Either side that is not an Svg is replaced by Svg.Empty, so the set never holds a raster
    /// image or null.
    /// </summary>
    public static SvgSet ToSvgSet(this ImageSet image) {
      if (!(image.Light is Svg light)) light = Svg.Empty;
      var dark = image.Dark as Svg ?? Svg.Empty;
      return new SvgSet(light, dark);
    }

    #endregion

    #endregion

    #region os specific

    /// <summary>
    /// Mac: the Command key, otherwise: the Control key
    /// </summary>
    public static Keys Modifier => TargetOS.Mac != Rhino.Runtime.Code.RhinoCode.TargetOS ? Keys.Control : Keys.Application;

    /// <summary>
    /// Modifiers come out in a fixed order: Shift, Ctrl, then a platform pair (Mac: Option before
    /// Command; elsewhere: Win/App before Alt), then the main key. Mac joins symbols with no
    /// separator, so Shift+Command+S becomes "⇧⌘S", while Windows Shift+Ctrl+S becomes
    /// "Shift+Ctrl+S".
    /// </summary>
    public static string GetKeysString(this Keys keys, string keypadPrefix = null) {
      var cleaned = CleanModifierScanCodes(keys);
      var modifierKeys = cleaned & Keys.ModifierMask;
      var mainKeys = cleaned & Keys.KeyMask;
      var isMac = TargetOS.Mac == Rhino.Runtime.Code.RhinoCode.TargetOS;
      var builder = new System.Text.StringBuilder();
      var count = 0;
      string separator = isMac ? string.Empty : "+";
      // Local helper that inserts the separator before every key after the first.
      void appendKey(string key) {
        if (count > 0) builder.Append(separator);
        builder.Append(key);
        count++;
      }
      if (modifierKeys.HasFlag(Keys.Shift)) {
        appendKey(isMac ? "⇧" : "Shift");
      }
      if (modifierKeys.HasFlag(Keys.Control)) {
        appendKey(isMac ? "⌃" : "Ctrl");
      }
      var command = isMac ? "⌘" : TargetOS.Windows == Rhino.Runtime.Code.RhinoCode.TargetOS ? "Win" : "App";
      var option = isMac ? "⌥" : "Alt";
      var leftKey = isMac ? Keys.Alt : Keys.Application;
      string leftStr = isMac ? option : command;
      var rightKey = isMac ? Keys.Application : Keys.Alt;
      string rightStr = isMac ? command : option;
      if (modifierKeys.HasFlag(leftKey)) {
        appendKey(leftStr);
      }
      if (modifierKeys.HasFlag(rightKey)) {
        appendKey(rightStr);
      }
      // Arrow keys get symbols; other keys use Eto's shortcut text with "Keypad" replaced by
      // keypadPrefix, which removes it when the prefix is null.
      switch (mainKeys) {
        case Keys.Left:
          appendKey("←"); break;
        case Keys.Up:
          appendKey("↑"); break;
        case Keys.Right:
          appendKey("→"); break;
        case Keys.Down:
          appendKey("↓"); break;
        case Keys.None: {
          break;
        }
        default: {
          appendKey(mainKeys.ToShortcutString("+").Replace("Keypad", keypadPrefix ?? string.Empty));
          break;
        }
      }
      return builder.ToString();
    }

    /// <summary>
    /// When the key part falls in that range only the modifier bits are kept, so a shortcut string
    /// never shows a stray main key.
    /// </summary>
    public static Keys CleanModifierScanCodes(this Keys keyData) {
      var key = keyData & Keys.KeyMask;
      if ((int) key >= 122 && (int) key <= 129) {
        // scan codes for keyboard modifiers result in stray key values, so be sure we don't include those when stringifying
        return keyData & Keys.ModifierMask;
      }
      return keyData;
    }

    #endregion

    #region integration: app

    public static void ApplySharedStyling(this Window w) {
      w.UseRhinoStyle();
    }

    public static string? GetClipboardText() => Clipboard.Instance.Text;

    public static void SetClipboardText(this string text) => Clipboard.Instance.Text = text;

    /// <summary>
    /// Succeeds only when both the tray number and the item id parse. The tray out value defaults
    /// to Project but may already hold the parsed tray when the id is missing or invalid.
    /// </summary>
    public static bool TryGetDrag(this DataObject data, out BrowserTray tray, out Guid id) {
      tray = BrowserTray.Project;
      id = default;
      var rawTray = data.GetString(DRAG_DROP_TRAY_ID);
      if (rawTray is object && int.TryParse(rawTray, out var trayValue)) {
        tray = (BrowserTray) trayValue;
        var rawId = data.GetString(DRAG_DROP_ID);
        if (rawId is object) return Guid.TryParse(rawId, out id);
      }
      return false;
    }

    /// <summary>
    /// Writes the resource Uri plus the tray number and id under the keys TryGetDrag reads; items
    /// without a code resource that has a Uri produce no data.
    /// </summary>
    public static bool TrySetDrag(this ILibraryItem item, BrowserTray tray, out DataObject? data) {
      data = null;
      if (item.TryGet(out ICode resource) && resource.HasUri()) {
        var dataObject = new DataObject();
        dataObject.Uris = new[] { resource.Uri! };
        data = dataObject;
        data.SetString(((int) tray).ToString(), DRAG_DROP_TRAY_ID);
        data.SetString(resource.Id.ToString(), DRAG_DROP_ID);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Prefers the project entry's own Uri and id; items that are not project code, or have no Uri,
    /// go through the library-item overload with the Project tray.
    /// </summary>
    public static bool TrySetDrag(this IProjectItem item, out DataObject? data) {
      if (item.TryGet(out ProjectCode entry)) {
        var fullPath = entry.Uri;
        if (fullPath is object) {
          var dataObject = new DataObject();
          dataObject.Uris = new[] { fullPath };
          data = dataObject;
          data.SetString(((int) BrowserTray.Project).ToString(), DRAG_DROP_TRAY_ID);
          data.SetString(entry.Id.ToString(), DRAG_DROP_ID);
          return true;
        }
      }
      return TrySetDrag(item, BrowserTray.Project, out data);
    }

    /// <summary>
    /// Only the first entry is considered; an empty or missing list, or a first entry that is not a
    /// Uri, returns false.
    /// </summary>
    public static bool TryGetFirstUri(this DataObject data, out Uri? uri) {
      uri = null;
      var uris = data.Uris;
      if (uris is null || uris.Length < 1) return false;
      if (uris[0] is Uri scriptUri) {
        uri = scriptUri;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Shell execution lets the operating system choose the handler for the URL.
    /// </summary>
    public static void OpenUrl(this string url) => new SD.Process { StartInfo = new SD.ProcessStartInfo(url) { UseShellExecute = true } }.Start();

    /// <summary>
    /// Only absolute file URIs are opened; other or null URIs are ignored.
    /// </summary>
    public static void OpenFileBrowser(this Uri? uri) {
      if (uri is null) return;
      if (uri.IsAbsoluteUri && uri.IsFile) uri.ToNormPath().OpenFileBrowser();
    }

    /// <summary>
    /// An existing file is revealed and selected ("open -R" on Mac, "explorer /select," elsewhere);
    /// any other path is opened directly, quoted on Mac. Mac launches "open" without the shell,
    /// other platforms through it.
    /// </summary>
    public static void OpenFileBrowser(this string path) {
      var fullPath = IO.Path.GetFullPath(path);
      var args = fullPath;
      var isMac = TargetOS.Mac == Rhino.Runtime.Code.RhinoCode.TargetOS;
      if (IO.File.Exists(fullPath)) args = isMac ? $"-R \"{fullPath}\"" : $"/select,\"{fullPath}\"";
      else if (isMac) args = $"\"{fullPath}\"";
      new SD.Process {
        StartInfo = new SD.ProcessStartInfo(isMac ? "open" : "explorer.exe", args) { UseShellExecute = !isMac }
      }.Start();
    }

    #endregion

    #region integration: shared

    /// <summary>
    /// The theme is bound before the item is added, so it has its parent's theme from the start;
    /// model types that TryCreateMenu does not recognise are skipped.
    /// </summary>
    public static void AddMenu(this BaseMenuBar menuBar, IMenu menu) {
      if (TryCreateMenu(menu, out var item)) {
        menuBar.BindMenuItemTheme(item);
        menuBar.Items.Add(item);
      }
    }
    public static void AddMenu(this BaseSubMenu subMenu, IMenu menu) {
      if (TryCreateMenu(menu, out var item)) {
        subMenu.BindMenuItemTheme(item);
        subMenu.Items.Add(item);
      }
    }
    public static void AddMenu(this BaseContextMenu contextMenu, IMenu menu) {
      if (TryCreateMenu(menu, out var item)) {
        contextMenu.BindMenuItemTheme(item);
        contextMenu.Items.Add(item);
      }
    }

    /// <summary>
    /// Only submenus and button items receive the theme binding; separators and other items are
    /// left alone.
    /// </summary>
    public static void BindMenuItemTheme(this BaseMenuBar menuBar, MenuItem item) {
      if (item is BaseSubMenu subMenu) subMenu.ThemeBinding.Bind(menuBar, m => m.Theme);
      else if (item is BaseButtonMenuItem buttonMenuItem) buttonMenuItem.ThemeBinding.Bind(menuBar, m => m.Theme);
    }

    public static void BindMenuItemTheme(this BaseSubMenu subMenu, MenuItem item) {
      if (item is BaseSubMenu sub) sub.ThemeBinding.Bind(subMenu, m => m.Theme);
      else if (item is BaseButtonMenuItem buttonMenuItem) buttonMenuItem.ThemeBinding.Bind(subMenu, m => m.Theme);
    }

    public static void BindMenuItemTheme(this BaseContextMenu contextMenu, MenuItem item) {
      if (item is BaseSubMenu subMenu) subMenu.ThemeBinding.Bind(contextMenu, m => m.Theme);
      else if (item is BaseButtonMenuItem buttonMenuItem) buttonMenuItem.ThemeBinding.Bind(contextMenu, m => m.Theme);
    }

    /// <summary>
    /// Maps each menu model to an Eto item whose text, visibility, children or command stay bound
    /// to the model, so later model changes update the menu. Toggle commands get a toggle button;
    /// other types return false with item null.
    /// </summary>
    public static bool TryCreateMenu(IMenu menu, out MenuItem? item) {
      item = null;
      switch (menu) {
        case GroupMenu g: {
          var subMenu = new EditorSubMenu();
          subMenu.TextBinding.Bind(g, m => m.Title);
          subMenu.VisibleBinding.Bind(g, m => m.Visible);
          subMenu.DataStoreBinding.Bind(g, m => m.Menus);
          item = subMenu;
          return true;
        }

        case Rhino.Runtime.Code.Editor.Aspects.SeparatorMenu s: {
          var separator = new SeparatorMenuItem {
            Order = 0,
          };
          separator.Bind(i => i.Visible, s, m => m.Visible);
          item = separator;
          return true;
        }

        case CommandMenu<IToggleCommand> toggleCommand: {
          var toggleButton = new CommandToggleButtonMenu();
          toggleButton.CommandBinding.Bind(toggleCommand, m => m.Command);
          toggleButton.VisibleBinding.Bind(toggleCommand, m => m.Visible);
          item = toggleButton;
          return true;
        }

        case CommandMenu<ICommand> command: {
          var button = new CommandButtonMenu();
          button.CommandBinding.Bind(command, m => m.Command);
          button.VisibleBinding.Bind(command, m => m.Visible);
          item = button;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Appends a localized "Clear Filters" item that calls onClick; the icon uses the toggled style
    /// only when the item is both toggled and enabled, and is left out when theme is null or lacks
    /// the icon.
    /// </summary>
    public static void AppendFilterResetMenu(this ContextMenu menu, Theme theme, bool enabled, bool toggled, Action onClick) {
      var reset = new ButtonMenuItem {
        Text = Localization.LocalizeString("Clear Filters", 1389),
        Enabled = enabled
      };
      reset.Click += (s, e) => onClick();
      var style = toggled && enabled ? IconStyle.Toggled : IconStyle.Default;
      if (theme is not null && theme.TryGetIcon(Icons.Cancel, out var icon, style)) reset.Image = icon;
      menu.Items.Add(reset);
    }

    /// <summary>
    /// Same icon rule as the filter reset item, but returned instead of added, and with the toggle
    /// icon plus a tooltip.
    /// </summary>
    public static MenuItem CreateToggleMenu(this Theme theme, string title, string description, bool enabled, bool toggled, Action onClick) {
      var button = new ButtonMenuItem {
        Text = title,
        ToolTip = description,
        Enabled = enabled,
      };
      button.Click += (s, e) => onClick();
      var style = toggled && enabled ? IconStyle.Toggled : IconStyle.Default;
      if (theme is not null && theme.TryGetIcon(Icons.Toggle, out var icon, style)) button.Image = icon;
      return button;
    }

    /// <summary>
    /// Centers the prompt horizontally over the owner and places it 100 pixels below the owner's
    /// top. Owner at (200,50), 1200 wide, width 600: spare 600, x = 300 + 200 = 500, y = 150.
    /// </summary>
    public static void GetPromptGeometry(this Window owner, int width, int height, out Size size, out Point location) {
      // shrink to fit on small windows
      if (owner.Width - width < 150) width = PROMPT_MIN_WIDTH;
      var x = ((owner.Size.Width - width) / 2) + owner.Location.X;
      size = new Size(width, height);
      location = new Point(x, owner.Location.Y + PROMPT_TOP_OFFSET);
    }

    /// <summary>
    /// A key whose low byte is 40 through 48, pressed with all bits of the platform modifier, maps
    /// to index 0 through 8 (43 gives 3) and marks the event handled so it goes no further.
    /// </summary>
    public static bool TryHandleSelectorShortcut(this KeyEventArgs e, out int index) {
      index = 0;
      var mod = Extensions.Modifier;
      var key = (int) e.Key & 0xFF;
      if (key >= 40 && key <= 48) {
        if ((e.Modifiers & mod) == mod) {
          var val = key - 40;
          e.Handled = true;
          index = val;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Accepts the digit key itself or its keypad counterpart, found by adding 73 to the key code;
    /// keys outside the digit range always return false.
    /// </summary>
    public static bool TryHandleDigitShortcut(this KeyEventArgs e, Keys digitKey) {
      var keyValue = (int) digitKey & 0xFF;
      if (keyValue >= 40 && keyValue <= 48) {
        // the keypad key code is 73 after the number key code
        var keypadKey = (Keys) ((int) digitKey + 73);
        if (e.Key == digitKey
          || e.Key == keypadKey
          || digitKey.ToString().Substring(0, 1).Equals(e.KeyChar)) return true;
      }
      return false;
    }

    /// <summary>
    /// The tree is disabled for the duration of ReloadData and re-enabled afterward, so it ends
    /// enabled even if it was disabled before the call.
    /// </summary>
    public static void TryReloadKeepFocus(this ControlTree tree) {
      tree.Enabled = false;
      tree.ReloadData();
      tree.Enabled = true;
    }

    #endregion

  }
}
