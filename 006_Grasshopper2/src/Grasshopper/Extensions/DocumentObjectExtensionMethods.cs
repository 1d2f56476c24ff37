/*
 * Lazily yields, for each member of the object's EntireFamily, a "Process Error" message for any
 * recorded fault, then the messages stored in that member's state data. Missing state or data is
 * skipped.
 */
using System.Collections.Generic;

using Grasshopper.Doc;

namespace Grasshopper.Extensions
{
  public static class DocumentObjectExtensionMethods
  {
    public static IEnumerable<Message> IterateOverAllMessages(this IDocumentObject obj)
    {
      foreach (var elt in obj.EntireFamily)
      {
        var fault = elt.State?.FaultException;
        if (fault != null) yield return Message.Error("Process Error", fault.Message);
        var info = elt.State?.Data?.Messages;
        if (info != null)
          for (int i = 0; i < info.Count; i++)
          {
            yield return info[i];
          }
      }
    }
  }
}
