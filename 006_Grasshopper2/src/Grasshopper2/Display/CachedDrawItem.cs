using System.Collections.Generic;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper2.Display;

/// <summary>
/// A cached mesh together with the shading data and sort keys used to draw it.
/// </summary>
internal struct CachedDrawItem
{
  /// <summary>
  /// Tier values rise with draw priority: standard, then metadata-bearing, then selected items.
  /// </summary>
  public const byte TierStandard = 0;
  public const byte TierMeta = 1;
  public const byte TierSelected = 2;

  public readonly Mesh Mesh;
  public readonly ulong MeshGpuId;
  public readonly uint Signature;
  public bool IsDirty;

  public readonly ShadedDisplaySettings Settings;    // new path: the drawn properties

  public readonly RuntimeFaceGuise Face;             // old path: the face guise
  public readonly float Expiration;

  public readonly bool Selected;

  public readonly byte Tier;        // TierStandard, TierMeta or TierSelected
  public readonly bool Transparent; // semi-transparent

  /// <summary>
  /// new path: registered mesh with packed shading settings.
  /// </summary>
  public CachedDrawItem(Mesh mesh, ulong token, ShadedDisplaySettings settings, bool selected, bool hasMeta)
  {
    Mesh = mesh;
    MeshGpuId = token;
    // The signature groups meshes with the same layout so consecutive items can share a batch.
    Signature = MeshGpuRegistry.GetOrComputeSignature(mesh);
    IsDirty = false;
    Settings = settings;
    Face = default;
    Expiration = 0;
    Selected = selected;
    Tier = TierOf(selected, hasMeta);
    // The top 16 bits of diffuseColor hold alpha; anything below 65535 marks the item as
    // transparent.
    Transparent = (ushort)(settings.diffuseColor >> 48) < 65535;
  }

  /// <summary>
  /// old path: no register, no pack, just the guise
  /// </summary>
  public CachedDrawItem(Mesh mesh, RuntimeFaceGuise face, float expiration, bool selected, bool hasMeta)
  {
    Mesh = mesh;
    MeshGpuId = 0;
    Signature = 0;
    IsDirty = false;
    Settings = default;
    Face = face;
    Expiration = expiration;
    Selected = selected;
    Tier = TierOf(selected, hasMeta);
    // On the old path the guise transparency alone decides; any value above zero is transparent.
    Transparent = face.Transparency > 0;
  }

  /// <summary>
  /// Selection takes precedence over metadata when picking the tier.
  /// </summary>
  private static byte TierOf(bool selected, bool hasMeta) => selected ? TierSelected : (hasMeta ? TierMeta : TierStandard);

  public override string ToString()
  {
    return $"CachedDrawItem [Mesh({Mesh?.Vertices?.Count ?? 0}v,{Mesh?.Faces?.Count ?? 0}f), token={MeshGpuId}, sig={Signature:X}, sel={Selected}, dirty={IsDirty}]";
  }
}

/// <summary>
/// Orders cached draw items by transparency, tier, then settings, signature and token.
/// </summary>
internal sealed class CachedDrawItemComparer : IComparer<CachedDrawItem>
{
  public static readonly CachedDrawItemComparer Instance = new();

  /// <summary>
  /// Items in one run share everything that affects batching; the GPU token is left out so
  /// different meshes can still share a run.
  /// </summary>
  public static bool SameRun(in CachedDrawItem x, in CachedDrawItem y)
  {
    return x.Transparent == y.Transparent &&
    x.Tier == y.Tier &&
    x.Signature == y.Signature &&
    x.Settings.CompareTo(y.Settings) == 0;
  }

  public int Compare(CachedDrawItem x, CachedDrawItem y)
  {
    // false sorts before true, so opaque items come first and transparent ones are drawn after
    // them.
    var t = x.Transparent.CompareTo(y.Transparent);
    if (t != 0)
      return t;

    var tier = x.Tier.CompareTo(y.Tier);
    if (tier != 0)
      return tier;

    // The old path has no settings, signature or token, so the face guise is the only remaining
    // key.
    if (!MeshDisplayCache.UseNewShader)
      return x.Face.CompareTo(y.Face);

    var result = x.Settings.CompareTo(y.Settings);
    if (result != 0)
      return result;

    result = x.Signature.CompareTo(y.Signature);
    if (result != 0)
      return result;

    // The token is the final tie-breaker, so the order of distinct registered meshes is
    // deterministic.
    return x.MeshGpuId.CompareTo(y.MeshGpuId);
  }
}
