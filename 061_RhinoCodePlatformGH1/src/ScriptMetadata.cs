/*
 * Captures a script archive's id and display fields so they can be serialized and later applied
 * back to an archive. Equality and hashing use only Id. Read and Write share the keys id, name,
 * nickname, description, subcat, exposure and image. Write omits empty strings, the Level1
 * exposure and an image without content. UpdateScriptComponent copies back only fields that hold a
 * value.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Serialization;
using System;
using ScriptGH = RhinoCodePlatform.GH.Script;

namespace RhinoCodePlatform.GH1;

public class ScriptMetadata : ISerializable, IEquatable<ScriptMetadata>
{
  #region Constructors

  /// <summary>
  /// The data serializer uses this constructor, and Read then fills the properties, which start at
  /// their defaults.
  /// </summary>
  [DataConstructor]
  private ScriptMetadata() { }

  public ScriptMetadata(IScriptArchive script)
  {
    this.Id = script.Id;
    this.Name = script.Name;
    this.Nickname = script.NickName;
    this.Description = script.Description;
    this.SubCategory = script.SubCategory;
    this.Exposure = script.Exposure;
    this.Image = script.Image;
  }

  #endregion

  #region Public Properties

  public Guid Id { get; private set; } = Guid.Empty;

  public string Name { get; private set; } = string.Empty;

  public string Nickname { get; private set; } = string.Empty;

  public string Description { get; private set; } = string.Empty;

  public string SubCategory { get; set; } = string.Empty;

  /// <summary>
  /// Gets or Sets the Exposure. Return <see langword="null" /> if undefined. 
  /// </summary>
  public GH.ScriptExposure? Exposure { get; set; }

  public GH.Display.ScriptImageSet Image { get; set; }
    = GH.Display.ScriptImageSet.Empty;

  #endregion

  #region Public Methods

  /// <summary>
  /// Overwrites an archive field only from a non-empty value, so an empty Name leaves the script's
  /// name unchanged.
  /// </summary>
  public void UpdateScriptComponent(IScriptArchive script)
  {
    // ignore id if not defined
    if (this.Id == Guid.Empty)
      return;

    if (!string.IsNullOrEmpty(this.Name))
      script.Name = this.Name;

    if (!string.IsNullOrEmpty(this.Nickname))
      script.NickName = this.Nickname;

    if (!string.IsNullOrEmpty(this.Description))
      script.Description = this.Description;

    if (!string.IsNullOrEmpty(this.SubCategory))
      script.SubCategory = this.SubCategory;

    if (this.Exposure.HasValue)
      script.Exposure = this.Exposure.Value;

    // Image has a public setter that accepts null, so it is checked for null before HasImage is
    // read.
    if (this.Image is not null && this.Image.HasImage)
      script.Image = this.Image;
  }

  #endregion

  #region Implementation: IEquatable

  /// <summary>
  /// Metadata objects with the same Id are equal even when their names differ; two objects with
  /// Guid.Empty are also equal.
  /// </summary>
  public bool Equals(ScriptMetadata? other)
  {
    if (other is null)
      return false;

    return this.Id.Equals(other.Id);
  }

  public override bool Equals(object? obj)
    => this.Equals(obj as ScriptMetadata);

  public override int GetHashCode()
  {
    return this.Id.GetHashCode();
  }

  #endregion

  #region Implementation: ISerializable

  public void Read(IReader reader)
  {
    this.Id = reader.ReadGuid("id");

    if (reader.TryReadString("name", out string name))
      this.Name = name;

    if (reader.TryReadString("nickname", out string nickname))
      this.Nickname = nickname;

    if (reader.TryReadString("description", out string description))
      this.Description = description;

    if (reader.TryReadString("subcat", out string subcat))
      this.SubCategory = subcat;

    // A missing key leaves Exposure null. Write omits Level1, so a Level1 value that is written
    // out reads back as null, meaning undefined.
    if (reader.TryReadEnum("exposure", out GH.ScriptExposure exposure))
      this.Exposure = exposure;

    if (reader.TryRead("image", out GH.Display.ScriptImageSet image))
      this.Image = image;
  }

  public void Write(IWriter writer)
  {
    writer.WriteGuid("id", this.Id);

    if (!string.IsNullOrEmpty(this.Name))
      writer.WriteString("name", this.Name);

    if (!string.IsNullOrEmpty(this.Nickname))
      writer.WriteString("nickname", this.Nickname);

    if (!string.IsNullOrEmpty(this.Description))
      writer.WriteString("description", this.Description);

    if (!string.IsNullOrEmpty(this.SubCategory))
      writer.WriteString("subcat", this.SubCategory);

    if (this.Exposure.HasValue && this.Exposure != GH.ScriptExposure.Level1)
      writer.WriteEnum("exposure", this.Exposure.Value);

    if (this.Image.HasImage)
      writer.Write("image", this.Image);
  }

  #endregion
}
