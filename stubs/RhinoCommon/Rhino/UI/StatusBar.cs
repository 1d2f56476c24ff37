// Stand-in for the host SDK: Rhino.UI.StatusBar, the host's status bar progress meter. No window here:
// the meter's state is kept in memory.
namespace Rhino.UI
{
  public static class StatusBar
  {
    static int g_lower, g_upper, g_position;
    static string g_label = string.Empty;
    static bool g_shown;

    public static int ShowProgressMeter(int lowerLimit, int upperLimit, string label, bool embedLabel, bool showPercentComplete)
    {
      g_lower = lowerLimit;
      g_upper = upperLimit;
      g_position = lowerLimit;
      g_label = label ?? string.Empty;
      g_shown = true;
      return 1;
    }

    public static int UpdateProgressMeter(int position, bool absolute)
    {
      if (!g_shown)
        return 0;
      g_position = absolute ? position : g_position + position;
      if (g_position > g_upper) g_position = g_upper;
      if (g_position < g_lower) g_position = g_lower;
      return 1;
    }

    public static int UpdateProgressMeter(string label, int position, bool absolute)
    {
      g_label = label ?? g_label;
      return UpdateProgressMeter(position, absolute);
    }

    public static void HideProgressMeter() => g_shown = false;
  }
}
