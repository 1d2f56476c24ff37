/*
 * An image made of three bitmap sections plus a map from image ids to slot indices. TryAddImage
 * assigns the next index and passes each rendered size to its section under that index, and
 * TryGetIndex later resolves an id back to its slot. _index holds the last index assigned, or -1
 * when there is none, and it drives HasImage. Read and Write persist the map and the sections
 * under the keys "guidMap", "small", "normal" and "large"; _index is rebuilt from the map on read.
 */
using System;
using System.Collections.Generic;
using RhinoCodePlatform.GH.Display;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.Projects.Toolbars
{
  public abstract class LegacyBitmapGroup<TBitmapSection> : Image, ILegacyBitmapGroup where TBitmapSection : ILegacyBitmapSection
  {
    /// <summary>
    /// The explicit interface members expose the typed sections as ILegacyBitmapSection.
    /// </summary>
    ILegacyBitmapSection ILegacyBitmapGroup.S => (ILegacyBitmapSection)S;

    public TBitmapSection S { get; protected set; }

    ILegacyBitmapSection ILegacyBitmapGroup.N => (ILegacyBitmapSection)N;

    public TBitmapSection N { get; protected set; }

    ILegacyBitmapSection ILegacyBitmapGroup.L => (ILegacyBitmapSection)L;

    public TBitmapSection L { get; protected set; }

    /// <summary>
    /// True once at least one image has been added or read back.
    /// </summary>
    public override bool HasImage => _index >= 0;

    private sealed class GuidIndex : ISerializable
    {
      [DataConstructor]
      private GuidIndex() { }

      public GuidIndex(Guid id, int index)
      {
        Id = id;
        Index = index;
      }

      public Guid Id { get; private set; } = Guid.Empty;

      public int Index { get; private set; } = -1;


      public void Read(IReader reader)
      {
        Id = reader.ReadGuid("guid");
        Index = reader.ReadInt32("index");
      }

      public void Write(IWriter writer)
      {
        writer.WriteGuid("guid", Id);
        writer.WriteInt32("index", Index);
      }
    }

    /// <summary>
    /// Maps each image id to its slot index.
    /// </summary>
    HashSet<GuidIndex> _indices = new HashSet<GuidIndex>();
    int _index = -1;

    public static int Size_S { get; } = 16;
    public static int Size_N { get; } = 24;
    public static int Size_L { get; } = 32;

    protected LegacyBitmapGroup()
    {
    }

    protected LegacyBitmapGroup(TBitmapSection s, TBitmapSection n, TBitmapSection l)
    {
      S = s;
      N = n;
      L = l;
    }

    protected LegacyBitmapGroup(LegacyBitmapGroup<TBitmapSection> bitmapSet)
    {
      // The copy gets its own index set, so images added to one group later do not appear in the
      // other group's map.
      _indices = new HashSet<GuidIndex>(bitmapSet._indices);
      _index = bitmapSet._index;
      S = bitmapSet.S;
      N = bitmapSet.N;
      L = bitmapSet.L;
    }

    /// <summary>
    /// Trys to add the image to the Legacy Bitmap Group after converting it to a bitmap and sending it off to the 
    /// (S, N, L) sections.
    /// </summary>
    public virtual bool TryAddImage(Guid id, RenderedSet image_S, RenderedSet image_N, RenderedSet image_L)
    {
      // Only the small image decides whether the add goes ahead; the normal and large images are
      // passed on without a check.
      if (!image_S.HasImage) return false;
      // Indices are assigned in sequence: the first add on a new group gives 0, the next gives 1.
      _index++;
      _indices.Add(new GuidIndex(id, _index));

      S.AddImage(image_S.Light, _index);
      N.AddImage(image_N.Light, _index);
      L.AddImage(image_L.Light, _index);
      return true;
    }


    /// <summary>
    /// Scans the map in order; when the id is absent, it returns false with index 0.
    /// </summary>
    public bool TryGetIndex(Guid id, out int index)
    {
      index = default;
      foreach (var guidIndex in _indices)
      {
        if (id == guidIndex.Id)
        {
          index = guidIndex.Index;
          return true;
        }
      }

      return false;
    }


    /// <summary>
    /// _index is not stored, so after deserialization it is set to the highest index read back. A
    /// newly built group starts at -1.
    /// </summary>
    public override void Read(IReader reader)
    {
      _indices = new HashSet<GuidIndex>(reader.ReadArray<GuidIndex>("guidMap"));
      _index = -1;
      // With stored indices 0, 3 and 1 this leaves 3, so the next add gets 4. An empty map leaves
      // -1 and HasImage false.
      foreach (var guidIndex in _indices)
        _index = Math.Max(_index, guidIndex.Index);
      S = reader.Read<TBitmapSection>("small");
      N = reader.Read<TBitmapSection>("normal");
      L = reader.Read<TBitmapSection>("large");
    }

    public override void Write(IWriter writer)
    {
      // These keys must match the ones in Read.
      writer.WriteArray("guidMap", _indices);
      writer.Write("small", S);
      writer.Write("normal", N);
      writer.Write("large", L);
    }
  }

  public sealed class LegacyBitmapGroup : LegacyBitmapGroup<LegacyBitmapSection>
  {
    /// <summary>
    /// Shared instance whose three sections are all the shared empty section.
    /// </summary>
    public static LegacyBitmapGroup Empty { get; } = new LegacyBitmapGroup();

    [DataConstructor]
    private LegacyBitmapGroup()
    : base(LegacyBitmapSection.Empty, LegacyBitmapSection.Empty, LegacyBitmapSection.Empty)
    {
    }
  }
}
