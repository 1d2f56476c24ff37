/*
 * Holds a fixed 64-byte block of display parameters whose field order and offsets stay fixed; the
 * constructor fills in the defaults and Unset builds a marked variant from them.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using static System.Runtime.InteropServices.RuntimeInformation;
using static System.Runtime.InteropServices.OSPlatform;

namespace Grasshopper2.Display
{
#pragma warning disable IDE1006 // Naming Styles
  [Serializable]
  [StructLayout(LayoutKind.Sequential, Pack = 4, Size = 64)]
  struct DrawSettings
  {
    internal float darkDesaturation; // 0
    internal float colorSkewness;
    internal float stripeWidth; // 0
    internal float stripeContrast; // 1
    internal float brightness; 
    internal uint flags;
    internal uint weldedThickness;
    internal uint unweldedThickness;
    internal ulong diffuseColor;
    internal ulong emissionColor;
    internal ulong ditheringPattern;
    internal IntPtr context;

    public DrawSettings()
    {
      darkDesaturation = 0.0f;
      colorSkewness = 0.1f;
      stripeWidth = 0.0f;
      stripeContrast = 1.0f;
      brightness = 0.3f;
      flags = 0;
      diffuseColor = 0xffffffff;
      emissionColor = 0x330000ff;
      ditheringPattern = 0;
      context = IntPtr.Zero;

      weldedThickness = 1;
      unweldedThickness = 1;
    }

    /// <summary>
    /// The object initializer runs the constructor first, so every field keeps its default and only
    /// brightness becomes NaN.
    /// </summary>
    internal static DrawSettings Unset
    {
      get
      {
        var result = new DrawSettings
        {
          brightness = float.NaN
        };

        return result;
      }
    }
  }
#pragma warning restore IDE1006 // Naming Styles
}
