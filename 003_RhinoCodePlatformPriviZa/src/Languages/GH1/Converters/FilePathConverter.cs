using System;
using Rhino.Runtime.Code.Execution;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a conversion between <see cref="Param_FilePath"/> and the File Path hint.
  /// </summary>
  /// <remarks>
  /// This type is only used for the ability to convert a relative path to absolute using the current document location.
  /// That is very convenient since there are no other facilities that ensure relative references.
  /// </remarks>
  public sealed class FilePathConverter :
    BaseModelConverter<Param_FilePath>
  {
    /// <summary>
    /// Stays null when built through the parameterless constructor, in which case relative paths
    /// are passed through unchanged.
    /// </summary>
    readonly Uri _baseUri = null;

    internal FilePathConverter() :
      base(Identity, typeof(string), "System")
    {
      Description += ". Ensures paths are absolute based on document location";
    }

    /// <summary>
    /// Initializes a new instance of the converter object to convert a relative path to absolute.
    /// </summary>
    /// <param name="baseUri">The base Uri reference to use for relative paths.</param>
    /// <remarks>
    /// This constructor is used to inject the document location. <see cref="ParamCollectionProvider"/>
    /// constructs this converter using the <see cref="ParamCollectionProvider.DefaultConvertersAt"/> mechanism.
    /// </remarks>
    public FilePathConverter(Uri baseUri) :
      this()
    {
      // Only a local file location can serve as the base, because results are turned back into
      // file system paths.
      if (!baseUri.IsFile)
        throw new InvalidFileUriException(baseUri);

      // A relative base cannot resolve another relative reference, so it is rejected here rather
      // than failing later in Cast.
      if (!baseUri.IsAbsoluteUri)
        throw new InvalidAbsoluteUriException(baseUri);

      _baseUri = baseUri;
    }

    public override bool Cast(ConvertDirection direction, object data, out object target)
    {
      // The out value must be assigned on every path, including the failing return at the end.
      target = null;
      // NULL values are always valid for parameters and treated as unset.
      if (data is null)
      {
        target = data;
        return true;
      }

      if (GH_Convert.ToString(data, out string path, GH_Conversion.Both))
      {
        // RelativeOrAbsolute accepts both "C:\a\b.txt" and "b.txt"; only text that parses as
        // neither falls through to false.
        Uri uri = path.ToUri(UriKind.RelativeOrAbsolute);
        if (uri is not null)
        {
          // Default to the input as given, so a relative path with no base still converts
          // successfully.
          target = path;
          if (uri.IsAbsoluteUri)
          {
            target = uri.ToPath();
          }
          else if (_baseUri is not null)
          {
            target = new Uri(_baseUri, uri).ToPath();
          }
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Provides default values to identify this converter.
    /// </summary>
    public static new ParamConverterIdentity Identity { get; } =
      new (new Guid("D969C421-CD3C-43F3-AEF0-ABAD97D6526A"), "File Path", "teltera.converter.gh1");
  }
}
