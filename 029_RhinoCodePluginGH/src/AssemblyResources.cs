/*
 * Loads PNG icons embedded in this assembly and language icons from the editor theme, caching
 * every result in one shared dictionary keyed by name plus a lowercased size suffix. GetImage
 * reads and caches the raw resource. GetBitmap then builds a non-indexed Bitmap copy and
 * overwrites that same cache entry, so later calls to either method return the copy.
 * GetEditorLanguageBitmap routes C#, Python 3 and Python 2 to embedded resources, and for any
 * other language falls back to the current theme's icon.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.UI;

namespace RhinoCodePluginGH;

public static class AssemblyResources
{
    private static readonly Dictionary<string, System.Drawing.Image> s_imageCache = new Dictionary<string, System.Drawing.Image>();

    public static Assembly Assembly { get; } = Assembly.GetExecutingAssembly();

    public static System.Drawing.Image GetImage(string key) => GetImage(Assembly, key);

    public static System.Drawing.Bitmap GetBitmap(string key) => GetBitmap(Assembly, key);

    public static System.Drawing.Bitmap GetBitmap(Assembly assembly, string key)
    {
        // Uses the same key as GetImage, e.g. "Modifier_Synchronize" gives
        // "Modifier_Synchronize_default", so the clone below replaces the raw image's entry.
        string cacheKey = GetCacheKey(key, IconSize.Default);

        // Only a non-indexed Bitmap is returned from the cache; a raw image stored by GetImage
        // falls through and gets cloned.
        if (s_imageCache.TryGetValue(cacheKey, out System.Drawing.Image bitmap)
            && bitmap is System.Drawing.Bitmap cachedBitmap
            && (cachedBitmap.PixelFormat & System.Drawing.Imaging.PixelFormat.Indexed) == 0)
            return cachedBitmap;

        System.Drawing.Image image = GetImage(assembly, key);
        // Clone the image to avoid "A Graphics object cannot be created from an image that has an indexed pixel format."
        // when drawing image on a Grasshopper canvas.
        if (image != null)
        {
            var clonedImage = new System.Drawing.Bitmap(image);
            s_imageCache[cacheKey] = clonedImage;
            return clonedImage;
        }

        return null;
    }

    public static System.Drawing.Bitmap GetEditorLanguageBitmap(LanguageSpec spec, IconSize iconSize = IconSize.Compact)
    {
        if (LanguageSpec.CSharp.Matches(spec))
            return GetBitmap(iconSize == IconSize.Compact ? "ScriptComponent_csharp_compact" : "ScriptComponent_csharp");

        if (LanguageSpec.Python3.Matches(spec))
            return GetBitmap(iconSize == IconSize.Compact ? "ScriptComponent_python_compact" : "ScriptComponent_python");

        if (LanguageSpec.Python2.Matches(spec))
            return GetBitmap(iconSize == IconSize.Compact ? "ScriptComponent_ironpython_compact" : "ScriptComponent_ironpython");

        // Languages without an embedded icon are cached under the spec text plus the size, e.g.
        // "<spec>_compact".
        string cacheKey = GetCacheKey(spec.ToString(), iconSize);

        if (s_imageCache.TryGetValue(cacheKey, out System.Drawing.Image bitmap))
            return (System.Drawing.Bitmap)bitmap;

        if (RhinoCodeEditor.UI.ThemeRegistry.Service.CurrentTheme.TryGetIcon(spec, out Eto.Drawing.Icon image))
        {
            var clonedImage = image.ToSD();
            s_imageCache[cacheKey] = clonedImage;
            return clonedImage;
        }

        return null;
    }

    private static System.Drawing.Image GetImage(Assembly assembly, string key)
    {
        string cacheKey = GetCacheKey(key, IconSize.Default);

        if (s_imageCache.TryGetValue(cacheKey, out System.Drawing.Image image))
            return image;

        string assemblyName = assembly.GetName().Name;

        try
        {
            using (Stream stream = assembly.GetManifestResourceStream($"{assemblyName}.Icons.{key}.png"))
            {
                // The memory stream is left open because Image.FromStream needs its stream for as
                // long as the image lives.
                var memory = new MemoryStream();
                stream.CopyTo(memory);
                memory.Position = 0;
                var assemblyIcon = System.Drawing.Image.FromStream(memory);
                s_imageCache[cacheKey] = assemblyIcon;

                return assemblyIcon;
            }
        }
        catch (Exception ex)
        {
            // A missing resource gives a null stream, so CopyTo throws and control ends here: the
            // error is logged and null is returned.
            RhinoCode.Logger.Error($"Error reading resource \"{key}\" from assembly {assemblyName} | {ex}");
        }

        return null;
    }

    private static string GetCacheKey(string name, IconSize size)
    {
        string sizeName = size.ToString().ToLower();
        return $"{name}_{sizeName}";
    }
}
