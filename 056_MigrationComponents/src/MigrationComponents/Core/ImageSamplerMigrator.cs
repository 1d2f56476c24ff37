/*
 * Converts a legacy image sampler into a hidden new sampler, copying its image path and U and V
 * domains, and using one boundary mode for both axes. Filter codes 0, 1 and 13 map straight to an
 * output, and the sampler is returned alone. Any other code makes the sampler output linear RGB.
 * That sampler is then paired with a colour-property migration object inside a connected
 * multi-object wrapper.
 */
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Special;
using IDocumentObject2 = Grasshopper2.Doc.IDocumentObject;
using IDocObj1 = Grasshopper2.Interop.IGH_DocumentObject;
using IParam1 = Grasshopper2.Interop.IGH_Param;
using ImageSampler2 = Grasshopper2.Parameters.Special.ImageSamplerObject;

using Rhino.Geometry;

using System;

namespace MigrationComponents.Core;

public sealed class ImageSamplerMigrator : IMigrateParameter
{
  #region IMigrateParameter

  Guid IMigrateBase.Grasshopper1Id => new Guid("d69a3494-785b-4beb-969b-d2373f65abfd");

  IDocumentObject2 IMigrateParameter.Migrate(IParam1 wrapper)
  {
    Object sampler = wrapper.UnderlyingObject;

    var param = new ImageSampler2
    {
      Display = ObjectDisplay.Hidden
    };
    // This flag is set before the branch on the filter code, so both return paths carry it.
    param.CustomValues.Set("DoNotMigratePreview", true);

    string uri = ((dynamic) sampler).ImageFilePath;
    // A blank or whitespace path leaves ImageUri at its default.
    if (!string.IsNullOrWhiteSpace(uri))
      param.ImageUri = uri;

    // SamplerDomain is read through dynamic binding. U becomes the X domain and V becomes the Y
    // domain.
    Interval domainX = ((dynamic) ((dynamic) sampler).SamplerDomain).U;
    Interval domainY = ((dynamic) ((dynamic) sampler).SamplerDomain).V;
    param.DomainX = domainX;
    param.DomainY = domainY;

    // A single wrap mode drives both axes. 0 clamps, 1 to 3 wrap, and any other value clips.
    ImageSampler2.BoundaryBehaviour boundary = BoundaryFor((int) ((dynamic)
      ((dynamic) sampler).SamplerWrapMode));
    param.BoundaryX = boundary;
    param.BoundaryY = boundary;

    // No image filter is set for any migrated sampler, whatever the source filter was.
    param.FilterType = ImageSampler2.ImageFilter.None;

    int filter = (int) ((dynamic) ((dynamic) sampler).SamplerFilter);
    // Example: filter 13 yields Opacity and returns the sampler alone, while filter 10 fails here
    // and takes the wrapper path below.
    if (TryOutputFor(filter, out ImageSampler2.SampleOutput output))
    {
      param.Output = output;
      return param;
    }

    param.Output = ImageSampler2.SampleOutput.LinearRGB;
    if (param.Attributes is IResizableAttributes resizable)
      resizable.Size = wrapper.Bounds.Size;

    param.CustomValues.Set("MigrationAnchor", true);

    var migration = new ColourPropertyMigration
    {
      Property = PropertyFor(filter)
    };
    migration.CustomValues.Set("DoNotAutoMigrate", true);
    migration.Parameters.Output(0).CustomValues.Set("Grasshopper1SourceId",
      wrapper.InstanceId);

    var merged = new Grasshopper2.Doc.Migration.MultiObjectWrapper(wrapper.Name);
    merged.Add("Sampler", param);
    merged.Add("Property", migration);
    // The member names given to Add must match the names used here, or the link has no ends.
    merged.Connect("Sampler", "Property[0]", 0);

    return merged;
  }

  #endregion
  #region Private methods

  internal static ImageSampler2.BoundaryBehaviour BoundaryFor(int wrapMode) =>
    wrapMode switch
    {
      0 => ImageSampler2.BoundaryBehaviour.Clamp,
      1 or 2 or 3 => ImageSampler2.BoundaryBehaviour.Wrap,
      _ => ImageSampler2.BoundaryBehaviour.Clip
    };

  /// <summary>
  /// On false, output is still set to LinearRGB because C# requires out parameters to be assigned.
  /// </summary>
  internal static bool TryOutputFor(int filter,
    out ImageSampler2.SampleOutput output)
  {
    switch (filter)
    {
      case 0:
      case 1:
        output = ImageSampler2.SampleOutput.LinearRGB;
        return true;
      case 13:
        output = ImageSampler2.SampleOutput.Opacity;
        return true;
    }
    output = ImageSampler2.SampleOutput.LinearRGB;
    return false;
  }

  /// <summary>
  /// Codes 10 to 12 and 20 to 22 each select a channel. Any other code falls back to Alpha.
  /// </summary>
  internal static ColourPropertyMigration.ColourProperty PropertyFor(int filter) =>
    filter switch
    {
      10 => ColourPropertyMigration.ColourProperty.Red,
      11 => ColourPropertyMigration.ColourProperty.Green,
      12 => ColourPropertyMigration.ColourProperty.Blue,
      20 => ColourPropertyMigration.ColourProperty.Hue,
      21 => ColourPropertyMigration.ColourProperty.Saturation,
      22 => ColourPropertyMigration.ColourProperty.Value,
      _  => ColourPropertyMigration.ColourProperty.Alpha
    };

  #endregion
}
