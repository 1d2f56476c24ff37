// Stand-in for the host SDK: Rhino.Marketplace.ImdsClient, fields of a cloud instance's identity document
// (JSON), read from the document's text.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Rhino.Marketplace
{
  public static class ImdsClient
  {
    static string Field(string document, string name)
    {
      var m = Regex.Match(document ?? string.Empty, "\"" + name + "\"\\s*:\\s*\"([^\"]*)\"");
      return m.Success ? m.Groups[1].Value : null;
    }

    public static string ExtractRegion(string document) => Field(document, "region");

    public static string ExtractInstanceType(string document) => Field(document, "instanceType");

    public static long ExtractPendingTimeTicks(string document) =>
      DateTime.Parse(Field(document, "pendingTime"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal).Ticks;
  }
}
