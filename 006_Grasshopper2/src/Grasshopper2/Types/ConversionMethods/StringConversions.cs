/*
 * Parses text into a MetaName. It rejects blank text, wildcard characters and doubled periods
 * itself before handing the rest to MetaName.TryParse.
 */
using System;
using System.Linq;
using Grasshopper2.Data.Meta;
using Grasshopper2.Types.Conversion;

namespace Grasshopper2.Types.ConversionMethods
{
  public class StringConversions : ConversionRepository
  {
    [Merit(Merit.Fair), Explanation("Parses metadata name notation from the text.")]
    public static void ToMetaName(string from, out MetaName to)
    {
      to = null;
      if(string.IsNullOrWhiteSpace(from))
        throw CustomError(typeof(string),typeof(MetaName),"Meta data names may not be blank.");

      // These checks run before parsing, so inputs such as "a..b" or "size*" fail with these
      // specific messages rather than with whatever TryParse would report.
      if(from.Contains("?")||from.Contains("*"))
        throw CustomError(typeof(string), typeof(MetaName), "Meta data names may not contain wildcard symbols like '?' and '*'.");

      if (from.Contains(".."))
        throw CustomError(typeof(string), typeof(MetaName), "Meta data names may not contain consecutive periods.");

      var result = MetaName.TryParse(from);
      // A failed parse is rethrown with TryParse's own error message through CustomError.
      if (result.Success)
        to = result.Value;
      else
        throw CustomError(typeof(string), typeof(MetaName), result.Error);
    }
  }
}
