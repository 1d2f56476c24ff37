using System;
using System.Linq;
using GrasshopperIO;
using Grasshopper2.Doc;
using GrasshopperIO.DataBase;

namespace Grasshopper2.SpecialObjects
{
  /// <summary>
  /// <para>A Placeholder is a read-failure token, used to represent objects created by plugins that are missing from the current version of Grasshopper.</para>
  /// </summary>
  internal interface IPlaceholder : IDocumentObject, IStorable
  {
    /// <summary>
    /// Identity of the plug-in that created the object, kept so it can be written back or
    /// resurrected later.
    /// </summary>
    Guid OriginalPluginId { get; }
    string OriginalPluginName { get; }

    Version OriginalPluginVersion { get; set; }

    Guid[] ForeignTypeIds { get; }

    /// <summary>
    /// Narrows ForeignTypeIds using the ids that are known now.
    /// </summary>
    void RefineForeignIds(Guid[] knownForeignIds);

    /// <summary>
    /// Writes the preserved data back out, so saving does not lose the foreign object.
    /// </summary>
    void StoreOriginal(Node writer);

    /// <summary>
    /// Rebuilds the real object once its plug-in is available.
    /// </summary>
    IDocumentObject Resurrect();
  }
}
