using System;
using GrasshopperIO;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using System.Drawing;

namespace MigrationComponents.Core {

  #region type aliases
  #endregion

  /// <summary>
  /// Component which migrates a G1 colour swatch special.
  /// </summary>
  public sealed class ColourSwatchMigrator : Grasshopper2.Doc.Migration.IMigrateDocObject {

    /// <summary>
    /// The Grasshopper 1 id of the migrated object.
    /// </summary>
    Guid Grasshopper2.Doc.Migration.IMigrateBase.Grasshopper1Id => new Guid("9C53BAC0-BA66-40bd-8154-CE9829B9DB1A");

    /// <summary>
    /// Migrates the wrapped Grasshopper 1 component to a Grasshopper 2 component.
    /// </summary>
    /// <param name="wrapper">The Grasshopper 1 component.</param>
    /// <returns>The migrated Grasshopper 2 component.</returns>
    IDocumentObject Grasshopper2.Doc.Migration.IMigrateDocObject.Migrate(
      Grasshopper2.Interop.IGH_DocumentObject wrapper) {
      // The swatch colour is read through dynamic as a System.Drawing colour, so a missing or
      // differently typed member throws at run time.
      Color colour1 = ((dynamic)wrapper.UnderlyingObject).SwatchColour;
      // Only the colour is carried over. No other state of the old swatch reaches the new object.
      return new Grasshopper2.Parameters.Special.ColourSwatchObject {
        Colour = colour1.ToEto()
      };
    }
  }
}
