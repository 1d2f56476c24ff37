using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using Eto.Drawing;
using Grasshopper2.Expressions;

namespace Grasshopper2
{
  /// <summary>
  /// Provides frontal access to a handful of core application instances.
  /// </summary>
  public static class Instances
  {
    static Func<Bitmap> _bannerFunc;
    static Version _version;

    /// <summary>
    /// Loads the expression framework on a background thread.
    /// When using the expressions, make sure to check the return value.
    /// </summary>
    /// <returns>
    /// True if a test expression evaluated to the expected value.
    /// </returns>
    public static Task<bool> LoadExpressionFramework()
    {
      return Task.Run(LoadExpressionFrameworkInternal);
    }

    static bool LoadExpressionFrameworkInternal()
    {
      try
      {
        // With x = 1: 2*1 + sin(0) = 2.0. Any other result means the engine is not working.
        Expression exp = Expression.TryCreate("2*x + sin(x-1)");
        if (exp == null) return false;
        object r = exp.EvaluateSafe(Resolver.Empty.Append("x", 1));
        if (r == null) return false;
        if (r is double v)
          return v.Equals(2.0);
        return false;
      }
      catch (Exception ex)
      {
        Diagnostics.Logger.Add(ex, nameof(Instances) + "." + nameof(LoadExpressionFrameworkInternal) + "()");
        return false;
      }
    }

    /// <summary>
    /// Gets a banner image of the application, or null if no banner factory was assigned.
    /// </summary>
    public static Bitmap GrasshopperBannerImage => _bannerFunc?.Invoke();

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static Func<Bitmap> InstantiateBannerImage
    {
      // Only the first assignment takes effect; later ones are ignored.
      set { _bannerFunc = _bannerFunc ?? value; }
    }

    /// <summary>
    /// The file version in the format "(major).(minor).(build).(rev)"
    /// where build encodes the year and the day of the year, and rev the time of day of the build.
    /// </summary>
    public static Version FileVersion
    {
      get
      {
        // Throws if the assembly has no file version attribute.
        _version ??= new(typeof(Instances).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()!.Version);
        return _version;
      }
    }

    /// <summary>
    /// This recovers the build date encoded in the build and revision parts of the file version.
    /// </summary>
    public static DateTime BuildDate
    {
      get
      {
        Version v = FileVersion;

        // Build 24123 becomes year 2024, day 123 of that year.
        int year = 2000 + v.Build / 1000;
        int yearDay = v.Build % 1000;
        // Revision 1430 becomes hour 1 and minute 43; the last digit of the revision is dropped.
        int hig = v.Revision / 1000;
        int low = (v.Revision % 1000) / 10;

        DateTime d = new DateTime(year, 1, 1);
        // Day 1 is 1 January, hence the minus one.
        d = d.AddDays(yearDay - 1);
        d = d.AddHours(hig);
        d = d.AddMinutes(low);
        return d;
      }
    }
  }
}
