using System;
using System.Collections.Generic;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// List of autosave reasons.
  /// </summary>
  [Flags]
  public enum AutoSaveReason
  {
    /// <summary>
    /// No direct reason given.
    /// </summary>
    Unspecified = 0,

    /// <summary>
    /// Force autosave despite whatever other settings are in place.
    /// </summary>
    Force = 1 << 0,

    /// <summary>
    /// A <see cref="Wire"/> was added to the document.
    /// </summary>
    WireAdded = 1 << 1,

    /// <summary>
    /// A <see cref="Wire"/> was removed from the document.
    /// </summary>
    WireRemoved = 1 << 2,

    /// <summary>
    /// An <see cref="IDocumentObject"/> was added to the document.
    /// </summary>
    ObjectAdded = 1 << 3,

    /// <summary>
    /// An <see cref="IDocumentObject"/> was removed from the document.
    /// </summary>
    ObjectRemoved = 1 << 4,

    /// <summary>
    /// An <see cref="IDocumentObject"/> was changed in a significant way.
    /// </summary>
    ObjectChanged = 1 << 5,

    /// <summary>
    /// An <see cref="Parameters.Parameter"/> (within an <see cref="IDocumentObject"/>) changed its mutability.
    /// </summary>
    PinChanged = 1 << 6,

    /// <summary>
    /// An <see cref="IDocumentObject"/> was enabled.
    /// </summary>
    ObjectEnabled = 1 << 7,

    /// <summary>
    /// An <see cref="IDocumentObject"/> was disabled.
    /// </summary>
    ObjectDisabled = 1 << 8,

    /// <summary>
    /// An <see cref="Parameters.IMutableParameter"/> changed its <see cref="Data.Meta.StateModifiers"/>.
    /// </summary>
    ModifiersChanged = 1 << 9,

    /// <summary>
    /// A <see cref="IGeneratorComponent"/> changed its <see cref="IExpressionAccess"/>.
    /// </summary>
    ExpressionChanged = 1 << 11,

    /// <summary>
    /// A new <see cref="Modules.Cluster"/> was created.
    /// </summary>
    ClusterCreated = 1 << 28,

    /// <summary>
    /// A <see cref="Modules.Cluster"/> was deleted.
    /// </summary>
    ClusterDestroyed = 1 << 29,

    /// <summary>
    /// An existing <see cref="Modules.Cluster"/> was changed.
    /// </summary>
    ClusterChanged = 1 << 30,

    /// <summary>
    /// Default reason set; the cluster reasons, removals and enable changes are not part of it.
    /// </summary>
    Common = ObjectAdded | ObjectChanged | WireAdded | ModifiersChanged | ExpressionChanged
  }
}
