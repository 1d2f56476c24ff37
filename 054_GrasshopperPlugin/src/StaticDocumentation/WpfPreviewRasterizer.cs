// Windows-only high-DPI rasteriser for the preview PNG export.
//
// Builds a WPF `WriteableBitmap` of the requested pixel size with its DPI
// set to 96 * scale, wraps it in Eto.Wpf's `BitmapHandler` and lets the
// caller draw into it through an Eto `Graphics`. WPF and Eto.Wpf are only
// reached through reflection, so there is no compile-time dependency on them.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Eto.Drawing;

namespace StaticDocumentation
{
  internal static class WpfPreviewRasterizer
  {
    /// <summary>
    /// Returns a high-res rasteriser when the WPF/Eto.Wpf assemblies are
    /// loaded and the reflected API shape is as expected; otherwise
    /// returns <c>null</c> so the caller keeps its default Eto path.
    /// </summary>
    public static Func<int, int, float, Action<Eto.Drawing.Graphics>, Bitmap> TryCreate(Action<string> log)
    {
      try
      {
        // WPF only exists on Windows; anywhere else the caller's own drawing path is kept.
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
          log?.Invoke("  Preview rasteriser: not Windows — using the default Eto path.");
          return null;
        }

        // Looks only at assemblies already loaded and never loads any, so there is no compile-time
        // or load-time dependency on WPF or Eto.Wpf.
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        System.Reflection.Assembly Assembly(string name) =>
          assemblies.FirstOrDefault(a => string.Equals(a.GetName().Name, name, StringComparison.Ordinal));

        var presentationCore = Assembly("PresentationCore");
        var etoWpf = Assembly("Eto.Wpf");
        if (presentationCore == null || etoWpf == null)
        {
          log?.Invoke("  Preview rasteriser: WPF / Eto.Wpf not loaded — using the default Eto path.");
          return null;
        }

        // throwOnError makes a missing type throw; the catch below turns that into a null return,
        // just like the other fallbacks.
        var writeableBitmapType = presentationCore.GetType("System.Windows.Media.Imaging.WriteableBitmap", throwOnError: true);
        var bitmapSourceType = presentationCore.GetType("System.Windows.Media.Imaging.BitmapSource", throwOnError: true);
        var bitmapPaletteType = presentationCore.GetType("System.Windows.Media.Imaging.BitmapPalette", throwOnError: true);
        var pixelFormatType = presentationCore.GetType("System.Windows.Media.PixelFormat", throwOnError: true);
        var pixelFormatsType = presentationCore.GetType("System.Windows.Media.PixelFormats", throwOnError: true);
        var bitmapHandlerType = etoWpf.GetType("Eto.Wpf.Drawing.BitmapHandler", throwOnError: true);

        var pbgra32 = pixelFormatsType.GetProperty("Pbgra32", BindingFlags.Public | BindingFlags.Static).GetValue(null);
        // Matches WriteableBitmap(int pixelWidth, int pixelHeight, double dpiX, double dpiY,
        // PixelFormat, BitmapPalette).
        var writeableSignature = new[] { typeof(int), typeof(int), typeof(double), typeof(double), pixelFormatType, bitmapPaletteType };
        var writeableCtor = writeableBitmapType.GetConstructor(writeableSignature);
        var handlerCtor = bitmapHandlerType.GetConstructor(new[] { bitmapSourceType });
        if (writeableCtor == null || handlerCtor == null)
        {
          log?.Invoke("  Preview rasteriser: unexpected WPF/Eto API shape — using the default Eto path.");
          return null;
        }

        // Every reflected member is resolved once here; the returned closure reuses them on each
        // call.
        log?.Invoke("  Preview rasteriser: high-DPI WPF bitmap (crisp text) — default Eto path only as fallback.");
        return (pixelWidth, pixelHeight, scale, draw) =>
          RasterizeWriteableBitmap(pixelWidth, pixelHeight, scale, draw,
            writeableCtor, pbgra32, handlerCtor, log);
      }
      catch (Exception ex)
      {
        log?.Invoke($"  Preview rasteriser: unavailable ({ex.GetType().Name}: {ex.Message}) — using the default Eto path.");
        return null;
      }
    }

    static Bitmap RasterizeWriteableBitmap(
      int pixelWidth,
      int pixelHeight,
      float scale,
      Action<Eto.Drawing.Graphics> draw,
      ConstructorInfo writeableCtor,
      object pbgra32,
      ConstructorInfo handlerCtor,
      Action<string> log)
    {
      try
      {
        // DPI is 96 times scale, so a bitmap of 2× pixel size still measures the logical size in
        // Eto, and the drawing comes out sharper without changing layout.
        var dpi = 96d * scale;
        // Pbgra32 needs no palette, so null is passed for it.
        var wb = writeableCtor.Invoke(new object[] { pixelWidth, pixelHeight, dpi, dpi, pbgra32, null });
        var bitmap = new Bitmap((Bitmap.IHandler)handlerCtor.Invoke(new[] { wb }));
        // The Graphics is disposed before the bitmap is returned, so the drawing is complete when
        // the caller gets it.
        using (var g = new Eto.Drawing.Graphics(bitmap))
          draw(g);
        return bitmap;
      }
      catch (Exception ex)
      {
        log?.Invoke($"  WARNING: WPF preview rasteriser failed ({ex.GetType().Name}: {ex.Message}); this preview uses the default path.");
        // Null here means only this one preview falls back; the rasteriser can still be used for
        // later calls.
        return null;
      }
    }
  }
}
