/*
 * Turns a Grasshopper 1 object with a fixed Grasshopper 1 id into a Grasshopper 2 colour swatch
 * that keeps its colour.
 */
using doc = Grasshopper2.Doc;
using ghio = GrasshopperIO;
using g2geo = Grasshopper2.Types;

using System.Drawing;
using System;

using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;

namespace MigrationComponents.Core {

  #region type aliases
  #endregion

  public sealed class ColourPickerMigrator : doc.Migration.IMigrateDocObject {
    Guid doc.Migration.IMigrateBase.Grasshopper1Id =>
      new Guid( "339C0EE1-CF11-444f-8E10-65C9150EA755" );

    doc.IDocumentObject doc.Migration.IMigrateDocObject.Migrate( Grasshopper2.Interop.IGH_DocumentObject wrapper ) {
      // Dynamic binding reads Colour, so a missing or differently typed member fails only at run
      // time.
      System.Drawing.Color colour1 = ((dynamic)wrapper.UnderlyingObject).Colour;
      return new Grasshopper2.Parameters.Special.ColourSwatchObject { Colour = colour1.ToEto() };
    }
  }
}
