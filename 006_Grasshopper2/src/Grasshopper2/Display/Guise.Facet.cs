/*
 * Describes how mesh faces are drawn as a set of optional settings: diffuse colour, luster, stripe
 * style, wireframe, vigour, emission colour and an internal shading layer, each with a Has check
 * for whether it is set. Instances are immutable; the constructors and the reader fill the
 * properties once, and Store writes them back, leaving out optional settings that are unset.
 * FullyResolve layers a fallback facet, the mesh's own overrides and an optional selected facet
 * into one RuntimeFaceGuise plus a ResolvedShading, with later layers winning. EmissionFromDiffuse
 * derives an emission colour by scaling a diffuse colour by a glow between 0 and 100.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.Display
{
[IoIdAttribute("00000000-6474-454f-94b3-8208e9a7d29f")]
public sealed partial class GuiseFacet : IStorable
  {
  /// <summary>
  /// Every setting is optional; NaN numbers, a null wireframe, Stripe.Unset and the unset colour all
  /// mean "not set here", to be filled from a fallback later.
  /// </summary>
  public GuiseFacet(Color colour, float luster, Stripe stripe, bool? wireframe = null,
    float vigour = float.NaN, Color? emission = null) :
    this(colour, luster, stripe, wireframe, vigour, emission, null)
    {
    }

  /// <summary>
  /// The public constructor calls this one with a null shading, and the With/Without copies call it
  /// to pass their Shading along.
  /// </summary>
  internal GuiseFacet(Color colour, float luster, Stripe stripe, bool? wireframe, float vigour,
    Color? emission, GuiseShading shading)
    {
    Colour            = colour;
    Luster            = luster;
    Stripe            = stripe;
    Wireframe         = wireframe;
    Vigour            = vigour;
    // A null emission is stored as Defaults.UnsetColour, so HasEmissionColour reports it as unset.
    EmissionColour    = emission ?? Defaults.UnsetColour;
    Shading           = shading;
    }

  public GuiseFacet(IReader reader)
    {
    // Colour, luster and stripe are read unconditionally, so they must be present in the stream.
    // The remaining items are optional and fall back to the same unset values the constructor
    // uses.
    Colour            = reader.EtoColor("Colour");
    Luster            = reader.Number32("Luster");
    Stripe          = (Stripe) reader.Integer32("Stripe");
    Wireframe         = reader.HasItem("Wireframe") ? reader.Boolean("Wireframe") : null;
    Vigour            = reader.HasItem("Vigour") ? reader.Number32("Vigour") : float.NaN;
    EmissionColour    = reader.HasItem("EmissionColour") ? reader.EtoColor("EmissionColour") : Defaults.UnsetColour;
    Shading           = reader.HasNode("Shading") ? reader.Storable<GuiseShading>("Shading") : null;
    }

  public void Store(IWriter writer)
    {
    writer.EtoColor("Colour",            Colour);
    writer.Number32("Luster",            Luster);
    writer.Integer32("Stripe",           (int) Stripe);
    
    // Optional settings are written only when set, which matches the HasItem and HasNode checks in
    // the reader. A shading that is present but empty is skipped too, so it reads back as null.
    if (Wireframe.HasValue)
      writer.Boolean("Wireframe",        Wireframe.Value);
    if (HasVigour)
      writer.Number32("Vigour",          Vigour);
    if (HasEmissionColour)
      writer.EtoColor("EmissionColour",  EmissionColour);
    if (HasShading)
      writer.Storable("Shading",         Shading);
    }

  public Color Colour { get; }
  public bool HasColour => Colour != Defaults.UnsetColour;

  public float Luster { get; }
  public bool HasLuster => !float.IsNaN(Luster);

  public Stripe Stripe { get; }
  public bool HasStripe => Stripe != Stripe.Unset;

  public bool? Wireframe { get; }
  public bool HasWireframe => Wireframe.HasValue;

  public float Vigour { get; }
  public bool HasVigour => !float.IsNaN(Vigour);

  public Color EmissionColour { get; }
  public bool HasEmissionColour => EmissionColour != Defaults.UnsetColour;

  internal GuiseShading Shading { get; }
  /// <summary>
  /// An empty shading counts as not set, the same as null.
  /// </summary>
  internal bool HasShading => Shading != null && !Shading.IsEmpty;

  internal static RuntimeFaceGuise FullyResolve(DisplayMesh mesh, GuiseFacet fallback, GuiseFacet selected,
    GuiseMeshEdges fallbackEdges, GuiseMeshEdges selectedEdges, out ResolvedShading shading)
    {
    // Step one: start from the fallback facet. A fallback without a wireframe setting means
    // wireframe on.
    var colour         = fallback.Colour.ToGdi();
    var luster         = fallback.Luster;
    var style          = fallback.Stripe;
    var wireframe      = fallback.HasWireframe ? fallback.Wireframe.Value : true;
    var vigour         = fallback.Vigour;
    var hasEmission    = fallback.HasEmissionColour;
    // Emission is tracked with a separate flag because an absent emission is carried as the
    // default colour, which does not mark it as missing.
    var emissionColour = hasEmission ? fallback.EmissionColour.ToGdi() : default;
    
    // Step two: settings carried by the mesh itself override the fallback.
    if (mesh.HasColour)
      colour = mesh.Colour;
    if (mesh.HasGlow)
      luster = mesh.Glow;
    if (mesh.HasStyle)
      style = mesh.Style;
    if (mesh.HasWireframe)
      wireframe = mesh.Wireframe;
    if (mesh.HasVigour)
      vigour = mesh.Vigour;
    if (mesh.HasEmissionColour)
      {
      emissionColour = mesh.EmissionColour;
      hasEmission = true;
      }

    // Step three: a selected facet, if given, overrides both one setting at a time, and its unset
    // settings leave the earlier values in place.
    if (selected != null)
      {
      if (selected.HasColour)
        colour = selected.Colour.ToGdi();
      if (selected.HasLuster)
        luster = selected.Luster;
      if (selected.HasStripe)
        style = selected.Stripe;
      if (selected.HasWireframe)
        wireframe = selected.Wireframe.Value;
      if (selected.HasVigour)
        vigour = selected.Vigour;
      if (selected.HasEmissionColour)
        {
        emissionColour = selected.EmissionColour.ToGdi();
        hasEmission = true;
        }
      }

    // Alpha is split off into a separate opacity and the colour is made opaque. For example, alpha
    // 128 gives an opacity of about 0.502 and the same RGB with alpha 255.
    var opacity = colour.A / 255.0;
    if (opacity < 1)
      colour = System.Drawing.Color.FromArgb(colour.R, colour.G, colour.B);
    
    // Shading layers are applied from least to most specific. The selected edges are applied only
    // together with a selected facet, so selectedEdges has no effect when selected is null.
    shading = ResolvedShading.Empty;
    
    shading.ApplyLayer(fallbackEdges);
    shading.ApplyLayer(fallback.Shading);
    shading.ApplyLayer(mesh.ShaderOverrides);
    if (selected != null)
      {
      shading.ApplyLayer(selectedEdges);
      shading.ApplyLayer(selected.Shading);
      }

    return new RuntimeFaceGuise(colour, emissionColour, hasEmission, luster, vigour, opacity, style, wireframe);
    }

  ///[0, 100].
  public static System.Drawing.Color EmissionFromDiffuse(System.Drawing.Color diffuse, float glow)
    {
    // These early returns bound the glow: zero or less gives black, and 100 or more gives the
    // diffuse colour unchanged.
    if (glow <= 0)
      return System.Drawing.Color.Black;
    if (glow >= 100)
      return diffuse;
    // Each channel is scaled by glow/100 and truncated, and alpha is kept. For example, glow 50 on
    // R 200 and G 101 gives R 100 and G 50.
    var power = (0.01f * glow).Clip(0, 1);
    var r = (int) (power * diffuse.R);
    var g = (int) (power * diffuse.G);
    var b = (int) (power * diffuse.B);
    return System.Drawing.Color.FromArgb(diffuse.A, r, g, b);
    }
  }
}
