/*
 * Holds one section's image data as raw bytes and persists it as a single base64 string primitive.
 * Any ILegacyBitmapSection can be converted through the copy constructor.
 */
using System;

using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.Projects.Toolbars
{
  public class LegacyBitmapSection : ILegacyBitmapSection
  {
    public static LegacyBitmapSection Empty { get; } = new LegacyBitmapSection();

    /// <summary>
    /// Starts as an empty array rather than null.
    /// </summary>
    protected byte[] m_data = Array.Empty<byte>();

    [DataConstructor]
    private LegacyBitmapSection()
    {
    }

    public LegacyBitmapSection(ILegacyBitmapSection bitmapSection)
    {
      // Stores the array returned by GetData without copying it here.
      m_data = bitmapSection.GetData();
    }

    public void AddImage(Bitmap bitmap, int index) => throw new NotImplementedException();

    public virtual byte[] GetData()
    {
      return m_data;
    }

    public virtual void Read(IReader reader)
    {
      using (IPrimReader<string> prim = reader.ToPrimitive<string>())
      {
        m_data = Convert.FromBase64String(prim.Read());
      }
    }

    public virtual void Write(IWriter writer)
    {
      // Writing goes through GetData, so a subclass that overrides GetData decides what is saved.
      using (IPrimWriter<string> prim = writer.ToPrimitive<string>())
      {
        prim.Write(Convert.ToBase64String(GetData()));
      }
    }
  }
}
