/*
 * Describes how a mesh face is shaded and builds a matching Rhino DisplayMaterial. The identity is
 * a text key made of the RGB of diffuse and emission plus the stored transparency, and its hash
 * drives both equality and ordering. Glow, vigour, hatching, wireframe and colour alpha do not
 * affect whether two guises are equal. Material builds its DisplayMaterial on the first call and
 * caches it in _mat, which Dispose releases. As this is a struct, the cache lives only in the copy
 * on which Material was called.
 */
using System;
using System.Drawing;

using Grasshopper2.Extensions;

using Rhino;
using Rhino.Display;

namespace Grasshopper2.Display
{
  internal struct RuntimeFaceGuise : IComparable<RuntimeFaceGuise>, IEquatable<RuntimeFaceGuise>
  {
    public readonly Color Diffuse;
    public readonly Color Emission;
    public readonly bool HasEmission;
    public readonly double Transparency;
    public readonly Stripe Hatching;
    public readonly float Glow;
    public readonly float Vigour;
    public readonly bool Wireframe;

    public readonly string Text;
    public readonly int Hash;

    private DisplayMaterial _mat;

    /// <summary>
    /// NaN marks an unset vigour.
    /// </summary>
    public bool HasVigour => !float.IsNaN(Vigour);

    /// <summary>
    /// Stripe.Unset is stored as Flat. Transparency is rounded to three decimals, clamped to 0 to 1,
    /// then flipped, so an input of 0.25 is stored as 0.75.
    /// </summary>
    public RuntimeFaceGuise(
      Color diffuse, Color emission, bool hasEmission, float glow, float vigour, double transparency, Stripe hatching,
      bool wireframe = false)
    {
      Hatching = hatching;
      if (Hatching == Stripe.Unset)
        Hatching = Stripe.Flat;

      Diffuse = diffuse;
      Emission = emission;
      HasEmission = hasEmission;
      Glow = glow;
      Vigour = vigour;
      Wireframe = wireframe;
      Transparency = 1.0 - Math.Round(transparency, 3).Clip(0.0, 1.0);

      // With red diffuse, black emission and an input transparency of 0.25, the key holds the RGB
      // values 255, 0 and 0, then 0, 0 and 0, followed by the stored 0.75.
      Text = $"{Diffuse.R}.{Diffuse.G}.{Diffuse.B}.{Emission.R}.{Emission.G}.{Emission.B}.{Transparency}";
      Hash = Text.GetHashCode();
      // A default struct has Hash 0, so mapping 0 to 1 keeps every constructed guise unequal to
      // the default value.
      if (Hash == 0)
        Hash = 1;

      _mat = null;
    }

    public override string ToString() => Text;
    public override int GetHashCode() => Hash;
    /// <summary>
    /// Only the hash is compared, so two guises whose keys collide count as equal.
    /// </summary>
    public bool Equals(RuntimeFaceGuise other) => Hash == other.Hash;
    public int CompareTo(RuntimeFaceGuise other) => Hash.CompareTo(other.Hash);

    internal void Dispose() => _mat?.Dispose();

    public DisplayMaterial Material()
    {
      // Emission is derived from diffuse and glow only when none is given. The stored transparency
      // is passed on as it is.
      var em = HasEmission ? Emission : GuiseFacet.EmissionFromDiffuse(Diffuse, Glow);
      _mat = _mat ?? new DisplayMaterial(Diffuse, Color.Black, Color.Black, em, 0.0, Transparency);
      return _mat;
    }
  }
}
