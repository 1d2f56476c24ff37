/*
 * Validates text as a period-separated meta data name, rejecting blank text, wildcard characters
 * and doubled periods before handing the rest to MetaName.TryParse.
 */
using Grasshopper.Data.Meta;
using Grasshopper.Types.Conversion;

namespace Grasshopper.Types.ConversionMethods
{
  public class StringConversions : ConversionRepository
  {
    private static readonly string MetaNameMessage = FormatMessage("Text", "Meta Data Name", "Period separated text fragments.");

    public static Merit ToMetaName(string from, out MetaName to, out string message)
    {
      to = null;

      if (string.IsNullOrWhiteSpace(from))
      {
        message = "Meta data names may not be blank.";
        return Merit.Zilch;
      }

      // For example "a.*" is rejected here, before any parsing is attempted.
      if (from.Contains("?") || from.Contains("*"))
      {
        message = "Meta data names may not contain wildcard symbols like '?' and '*'.";
        return Merit.Zilch;
      }

      if (from.Contains(".."))
      {
        message = "Meta data names may not contain consecutive periods.";
        return Merit.Zilch;
      }

      // Text that passes every check above can still fail to parse; a null result then gives
      // Merit.Zilch while the message still carries the format description.
      to = MetaName.TryParse(from, out _);
      message = MetaNameMessage;

      return to is not null ? Merit.Fair : Merit.Zilch;
    }
  }
}
