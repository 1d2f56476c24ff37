/*
 * Represents the update description file that tells the service which version of a product to
 * download, from which URL, and whether it is a rollback. Version and bool values are read and
 * written through string wrapper properties, with the typed properties marked XmlIgnore. Load
 * reads the file, returning null and deleting it when it cannot be parsed, and Save writes it
 * back, logging instead of throwing on failure.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SolbeLor
{
  /// <summary>
  /// This object is saved with the intent of keeping track of the version and path
  /// of what we are currently downloading.  Call Save to write out changes.
  /// </summary>
  [Serializable]
  [DataContract]
  public class ProductVersionDescription
  {
    public ProductVersionDescription()
    {
      // New instances carry the current record version, so Save writes RecordVersion as 1.0.
      RecordVersion = CurrentRecordVersion;
    }

    [XmlIgnore]
    public Version CurrentRecordVersion
    {
      get { return new Version(1, 0); }
    }
    [XmlIgnore]
    public Version RecordVersion { get; set; }
    [XmlAttribute("RecordVersion")]
    public string RecordVersionString
    {
      get { return RecordVersion.ToString(); }
      // Any version other than 1.0 throws while deserializing; Load catches that, deletes the file
      // and returns null. A file without the attribute keeps the constructor's 1.0.
      set 
      { 
        RecordVersion = new Version(value);
        if( RecordVersion != CurrentRecordVersion )
        {
          throw new ProductVersionDescriptionException(string.Format("RecordVersion '{0}' is not valid; expected '{1}'", RecordVersion, CurrentRecordVersion));
        }
      }
    }

    [XmlElement]
    public Guid ProductId { get; set; }

    [XmlIgnore]
    public bool Rollback { get; set; }

    [XmlIgnore]
    public Version Version { get; set; }

    /// <summary>
    /// Public so serializer can get at this.  Is not set from database.
    /// </summary>
    [XmlElement(ElementName = "Version")]
    public string StringVersion
    {
      get { return Version.ToString(); }
      set { Version = new Version(value); }
    }

    [XmlElement(ElementName = "Rollback")]
    public string StringRollback
    {
      get { return Rollback ? "True" : "False"; }
      set
      {
        if (String.IsNullOrWhiteSpace(value))
        {
          Rollback = false;
          return;
        }

        // Only the first character counts after lowercasing: True, yes and 1 give true, while
        // False, no, 0, anything else and a blank value give false.
        switch (value.ToLowerInvariant()[0])
        {
          case 't':
          case 'y':
          case '1':
            Rollback = true;
            break;
          default:
            Rollback = false;
            break;
        }
      }
    }

    [XmlElement]
    public string DownloadUrl;

    /// <summary>
    /// Saves an instance of this object to the given filename
    /// </summary>
    /// <param name="filename"></param>
    public void Save(string filename)
    {
      TextWriter writer = null;
      try
      {
        XmlSerializer serializer = new XmlSerializer(typeof(ProductVersionDescription));
        writer = new StreamWriter(filename);
        serializer.Serialize(writer, this);
      }
      catch (Exception ex)
      {
        Log.Exception(ex, "Error saving ProductDownloadInfo to " + filename);
      }
      finally
      {
        if (null != writer)
          writer.Close();
      }
    }

    /// <summary>
    /// A blank filename throws, a missing file returns null, and a file that fails to deserialize
    /// is logged, deleted and also yields null; errors while deleting are ignored.
    /// </summary>
    public static ProductVersionDescription Load(string filename)
    {
      if (string.IsNullOrWhiteSpace(filename))
        throw new TelteRaUpdateException("ProductVersionDescription.Load() called with empty filename");
      TextReader reader = null;
      if (!File.Exists(filename))
        return null;
      try
      {
        XmlSerializer serializer = new XmlSerializer(typeof (ProductVersionDescription));
        reader = new StreamReader(filename);
        return serializer.Deserialize(reader) as ProductVersionDescription;
      }
      catch (Exception ex)
      {
        Log.Exception(ex, "Error loading ProductVersionDescription from {0}", filename);
        try
        {
          File.Delete(filename);
        }
        catch
        {
        }
      }
      finally
      {
        if (null != reader)
          reader.Close();
      }
      return null;
    }
  }

  /// <summary>
  /// Thrown by the RecordVersion setter; it derives from TelteRaUpdateException.
  /// </summary>
  [Serializable]
  public class ProductVersionDescriptionException : TelteRaUpdateException
  {
    public ProductVersionDescriptionException() { }

    public ProductVersionDescriptionException(string message) : base(message) { }

    public ProductVersionDescriptionException(string message, Exception inner) : base(message, inner) { }

    protected ProductVersionDescriptionException(System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
  }

}
