/*
 * Provides IronPython 2 editor support and Python-style access to Rhino value types. A language
 * server subclass builds custom help for one module and leaves every other module to the base
 * server. Two static classes hold methods named after Python's __getitem__ and __len__ protocols,
 * each marked SpecialName. Each method takes the Rhino struct or Color as its first parameter. The
 * indexing methods cover Plane, Color and Line. The length methods give fixed sizes for points,
 * vectors, Plane, Color, Interval and Line.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

using Rhino.Geometry;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages.IronPython2;
using Rhino.Runtime.Code.Languages.IronPython2.EditorLibs;
using Rhino.Runtime.Code.Languages;
using Microsoft.Scripting.Runtime;

namespace RhinoCodePlatform.PriviZa.Languages.Python2
{
  sealed class TelteRaPython2LangServer : IronPythonLanguageServer
  {
    public TelteRaPython2LangServer(
      IronPythonRuntime runtime,
      PythonLanguageSupportConfigs configs
    )
    : base(runtime, configs)
    {
    }

    public override EditorLibrary GetLibrary(string name)
    {
      // For rhinoscriptsyntax only, the help comes from an IronPythonModuleHelp over the server's
      // runtime, with ListImportedModules and ListStrict both switched off. Any other name, null
      // included, goes to the base lookup.
      if ("rhinoscriptsyntax" == name)
      {
        return new IronPythonModuleHelp(m_runtime, name)
        {
          ListImportedModules = false,
          ListStrict = false
        };
      }

      return base.GetLibrary(name);
    }
  }

  public static class TelteRaPython2IterExtension
  {
    [SpecialName]
    [ImplicitConversionMethodAttribute]
    public static object __getitem__(Plane pl, int index)
    {
      // Index 0 returns the origin and 1 to 3 return the X, Y and Z axes, so pl[2] yields YAxis.
      // Any other value, negative ones included, throws IndexOutOfRangeException.
      if (index == 0) return pl.Origin;
      if (1 == index) return pl.XAxis;
      if (2 == index) return pl.YAxis;
      if (3 == index) return pl.ZAxis;
      throw new IndexOutOfRangeException("Index cannot be negative or larger than 3.");
    }

    [SpecialName]
    [ImplicitConversionMethodAttribute]
    public static object __getitem__(Color col, int index)
    {
      // Components come back as the Color's bytes in R, G, B, A order, so col[3] is the alpha
      // byte.
      if (index == 0) return col.R;
      if (1 == index) return col.G;
      if (2 == index) return col.B;
      if (3 == index) return col.A;
      throw new IndexOutOfRangeException("Index cannot be negative or larger than 3.");
    }

    [SpecialName]
    [ImplicitConversionMethodAttribute]
    public static object __getitem__(Line line, int index)
    {
      // Index 0 returns the start point and 1 the end point; anything else throws.
      if (index == 0)
        return line.From;
      if (1 == index)
        return line.To;
      throw new IndexOutOfRangeException("Index cannot be negative or larger than 1.");
    }

  }

  /// <summary>
  /// Each overload returns a count fixed by the parameter type and never looks at the value.
  /// Points, vectors, Interval and Line give 2 for 2D types and 3 for 3D types. Point4d, Plane and
  /// Color give 4.
  /// </summary>
  public static class TelteRaPython2LenExtension
  {
    [SpecialName]
    [ImplicitConversionMethodAttribute]
    public static int __len__(Point2d pt)
    {
      return 2;
    }

    [SpecialName]
    [ImplicitConversionMethodAttribute]
    public static int __len__(Point2f pt)
    {
      return 2;
    }

    [SpecialName]
    [ImplicitConversionMethodAttribute]
    public static int __len__(Point3d pt)
    {
      return 3;
    }

    [SpecialName]
    [ImplicitConversionMethodAttribute]
    public static int __len__(Point3f pt)
    {
      return 3;
    }

    [SpecialName]
    [ImplicitConversionMethodAttribute]
    public static int __len__(Point4d pt)
    {
      return 4;
    }

    [SpecialName]
    [ImplicitConversionMethodAttribute]
    public static int __len__(Vector2d pt)
    {
      return 2;
    }

    [SpecialName]
    [ImplicitConversionMethodAttribute]
    public static int __len__(Vector2f pt)
    {
      return 2;
    }

    [SpecialName]
    [ImplicitConversionMethodAttribute]
    public static int __len__(Vector3d pt)
    {
      return 3;
    }

    [SpecialName]
    [ImplicitConversionMethodAttribute]
    public static int __len__(Vector3f pt)
    {
      return 3;
    }

    [SpecialName]
    [ImplicitConversionMethodAttribute]
    public static int __len__(Plane plane)
    {
      // The count 4 matches indices 0 to 3, which the Plane __getitem__ accepts.
      return 4;
    }

    [SpecialName]
    [ImplicitConversionMethodAttribute]
    public static int __len__(Color col)
    {
      return 4;
    }

    [SpecialName]
    [ImplicitConversionMethodAttribute]
    public static int __len__(Interval interval)
    {
      return 2;
    }

    [SpecialName]
    [ImplicitConversionMethodAttribute]
    public static int __len__(Line interval)
    {
      return 2;
    }

  }

}
