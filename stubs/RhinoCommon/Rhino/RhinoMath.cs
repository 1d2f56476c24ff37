// Stand-in for the host SDK: Rhino.RhinoMath (constants and small numeric helpers).
using System;

namespace Rhino
{
  public static class RhinoMath
  {
    public const double UnsetValue = -1.23432101234321E+308;
    public const float UnsetSingle = -1.234321E+38f;
    public const int UnsetIntIndex = int.MinValue + 1;
    public const double ZeroTolerance = 2.3283064365386963E-10;
    public const double SqrtEpsilon = 1.490116119385E-08;
    public const double Pi = Math.PI;
    public const double TwoPI = 2.0 * Math.PI;
    public const double HalfPI = 0.5 * Math.PI;

    public static double ToRadians(double degrees) => degrees * (Math.PI / 180.0);
    public static double ToDegrees(double radians) => radians * (180.0 / Math.PI);

    public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
    public static bool IsValidSingle(float x) => x != UnsetSingle && !float.IsNaN(x) && !float.IsInfinity(x);

    public static int Clamp(int value, int bound1, int bound2)
    {
      int min = Math.Min(bound1, bound2), max = Math.Max(bound1, bound2);
      return value < min ? min : value > max ? max : value;
    }

    public static double Clamp(double value, double bound1, double bound2)
    {
      double min = Math.Min(bound1, bound2), max = Math.Max(bound1, bound2);
      return value < min ? min : value > max ? max : value;
    }

    public static bool EpsilonEquals(double x, double y, double epsilon)
    {
      if (double.IsNaN(x) || double.IsNaN(y)) return false;
      if (double.IsPositiveInfinity(x)) return double.IsPositiveInfinity(y);
      if (double.IsNegativeInfinity(x)) return double.IsNegativeInfinity(y);
      if (Math.Abs(x) < epsilon && Math.Abs(y) < epsilon) return Math.Abs(x - y) < epsilon;
      return x >= y - epsilon && x <= y + epsilon;
    }

    public static bool EpsilonEquals(float x, float y, float epsilon) => EpsilonEquals((double)x, y, epsilon);

    /// <summary>Scale factor from one unit system to another (1 for None, custom or unset units).</summary>
    public static double UnitScale(UnitSystem from, UnitSystem to)
    {
      double a = MetersPerUnit(from), b = MetersPerUnit(to);
      if (a <= 0 || b <= 0) return 1.0;
      return a / b;
    }

    static double MetersPerUnit(UnitSystem u)
    {
      switch (u)
      {
        case UnitSystem.Angstroms: return 1e-10;
        case UnitSystem.Nanometers: return 1e-9;
        case UnitSystem.Microns: return 1e-6;
        case UnitSystem.Millimeters: return 1e-3;
        case UnitSystem.Centimeters: return 1e-2;
        case UnitSystem.Decimeters: return 1e-1;
        case UnitSystem.Meters: return 1.0;
        case UnitSystem.Dekameters: return 10.0;
        case UnitSystem.Hectometers: return 100.0;
        case UnitSystem.Kilometers: return 1000.0;
        case UnitSystem.Microinches: return 2.54e-8;
        case UnitSystem.Mils: return 2.54e-5;
        case UnitSystem.Inches: return 0.0254;
        case UnitSystem.Feet: return 0.3048;
        case UnitSystem.Yards: return 0.9144;
        case UnitSystem.Miles: return 1609.344;
        case UnitSystem.PrinterPoints: return 0.0254 / 72.0;
        case UnitSystem.PrinterPicas: return 0.0254 / 6.0;
        case UnitSystem.AstronomicalUnits: return 1.495978707e11;
        case UnitSystem.LightYears: return 9.4607304725808e15;
        case UnitSystem.Parsecs: return 3.08567758149137e16;
        default: return 0.0;
      }
    }
  }
}
