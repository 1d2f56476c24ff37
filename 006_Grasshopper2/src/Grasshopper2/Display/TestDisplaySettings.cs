/*
 * Test component that attaches every tunable of the new mesh shader to a mesh as metadata. It
 * builds a dense torus as the default mesh input and reads twenty inputs by position. It clamps
 * each value into range and wraps each one in a MetaValue. It then sums the key/value pairs into
 * one MetaData keyed by StandardNames.Display and ShaderDebugNames entries. The mesh is output
 * paired with that metadata, so the settings travel with it rather than living on this component.
 */
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Display;

/// <summary>
/// Fixed GrasshopperIO identifier for this component type; it differs from the TestWireframe
/// identifier only in its final digits, so any edit must keep the two distinct.
/// </summary>
[IoId("00000000-a698-b7c8-6643-b7076c174810")]
[Author("ZalriTix")]
public sealed class TestDisplaySettings : Components.Component
{
  /// <summary>
  /// Registers the component under Mesh and Display with Rank.Hidden; the IReader overload below is
  /// the path used when the component is read back from stored data.
  /// </summary>
  public TestDisplaySettings() : base(new Grasshopper2.UI.Nomen("Test Display Settings", "Try out all possible parameters of the new mesh shader", "Mesh", "Display", 1, Grasshopper2.UI.Rank.Hidden))
  {
  }
  public TestDisplaySettings(IReader reader) : base(reader)
  {
  }

  protected override void AddInputs(Components.InputAdder inputs)
  {
    // Default mesh input: a torus on the world XY plane with radii 4 and 1.6.
    var b = new Torus(Plane.WorldXY, 4, 1.6);
    var mps = MeshingParameters.Default;
    // Grid counts between 2000 and 5000 quads make the meshing produce a fine tessellation of the
    // torus.
    mps.GridMinCount = 2000;
    mps.GridMaxCount = 5000;
    // Asks the mesher for double-precision output.
    mps.DoublePrecision = true;
    // ToMeshSafe yields a collection of meshes; appending them all makes the default a single
    // Mesh, matching the Access.Item input.
    var meshes = b.ToBrep().ToMeshSafe(mps);
    var mesh = new Mesh();
    foreach (var m in meshes)
    {
      mesh.Append(m);
    }
    // Input order defines the indices Process reads with GetItem (0 to 19); inserting or
    // reordering an input here shifts every later index there.
    inputs.AddMesh("Mesh", "M", "The mesh to draw", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(mesh);
    inputs.AddColour("Emission colour", "Ecl", "The emission colour (standard meta Display.Emission).", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(Eto.Drawing.OpenColor.Blue8);
    inputs.AddColour("Diffuse colour", "Dcl", "The diffuse colour (standard meta Display.Diffuse, applied by the guise system).", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(Eto.Drawing.OpenColor.Orange5);
    // Skewness is stored under Display.Vigour and Process only requires it to be positive.
    inputs.AddNumber("Colour skewness", "S", "The colour skewness for zany configuration (standard meta Display.Vigour).", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(1.3);
    // Configured through a UiNumber instead of a Set call; Process clamps the value to 0..1
    // regardless.
    inputs.AddNumber("Desaturation", "D", "The amount of desaturation in dark areas (custom meta Desaturation, 0-1).", new Grasshopper2.UI.UiNumber(3, 0m, 0m, 1m), Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist);
    inputs.AddBoolean("Striping", "Str", "A toggle to turn striping on and off (custom meta Striping; gates StripeWidth/StripeContrast).", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(false);
    inputs.AddNumber("Stripe width", "Sw", "The stripe width (custom meta StripeWidth; only applied when Striping is true).", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(4);
    inputs.AddNumber("Stripe contrast", "Sc", "The stripe contrast (custom meta StripeContrast; only applied when Striping is true).", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(4);
    inputs.AddBoolean("Stippling", "Sti", "A toggle to turn stippling/dithering on and off (custom meta Stippling; gates StipplingAmount).", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(false);
    // Process brings this into 0..99 before it is stored, so a value of 100 ends up as 99.
    inputs.AddNumber("Stippling amount", "Sm", "The stippling amount in percent (custom meta StipplingAmount, 0-99). Only applied when Stippling is true.", new Grasshopper2.UI.UiNumber(1, 50m, 0m, 100m), Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist);
    // Entered as a fraction but stored under Display.Glow after multiplying by 100, so 0.3 becomes
    // 30.
    inputs.AddNumber("Brightness", "B", "This parameter does not alter any colour gradient; it only reparameterises the emission→diffuse transition (standard meta Display.Glow).", new Grasshopper2.UI.UiNumber(3, 0.3m, 0m, 1m), Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist);
    // Lmax, Option and Blend mode have no standard meta name and are stored under ShaderDebugNames
    // keys; Process limits them to 0..5, 0..20 and 0..2.
    inputs.AddInteger("Lmax", "Lm", "Spherical harmonics maximum degree (0-5). Higher values capture more lighting detail (custom meta Lmax).", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(5);
    inputs.AddInteger("Option", "Op", "Shader option (0-20, custom meta Option). Default in DisplaySettings is 19 = SH + Lambertian gate.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(18);
    inputs.AddInteger("Blend mode", "Bm", "Blend mode for option 15+ (0=LumaChroma, 1=Oklab, 2=PrincipalAxis). Custom meta BlendMode.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(1);

    // Read into shadeFaceColours in Process but written under Display.ShadeFalseColour.
    inputs.AddBoolean("Shade false colour", "Sfc", "Whether to shade meshes that carry per-vertex false colours (custom meta ShadeFalseColour).", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(false);
    inputs.AddBoolean("Wireframe", "Wf", "Render as wireframe (custom meta Wireframe).", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(false);
    // The four thickness inputs only need to be non-negative, so zero is accepted.
    inputs.AddInteger("Welded thickness", "Wt", "Wireframe thickness for welded edges, in pixels (custom meta WeldedThickness).", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(1);
    inputs.AddInteger("Unwelded thickness", "Ut", "Wireframe thickness for unwelded edges, in pixels (custom meta UnweldedThickness).", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(2);
    inputs.AddInteger("Naked thickness", "Nt", "Wireframe thickness for naked (true boundary) edges, in pixels (custom meta NakedThickness).", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(3);
    inputs.AddInteger("Non-manifold thickness", "Mt", "Wireframe thickness for non-manifold edges (three or more faces), in pixels (custom meta NonManifoldThickness).", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(4);
  }

  protected override void AddOutputs(Components.OutputAdder outputs)
  {
    // The single output carries the input mesh with the combined metadata attached.
    outputs.AddMesh("Mesh", "Ms", "The mesh to be drawn", Grasshopper2.Parameters.Access.Item);
  }

  protected override void Process(Components.IDataAccess access)
  {
    access.GetItem<Mesh>(0, out var mesh);
    access.GetItem<Colour>(1, out var emissionColour);
    access.GetItem<Colour>(2, out var diffuseColour);
    access.GetItem(3, out double skewness);
    access.GetItem(4, out double desaturation);
    access.GetItem(5, out bool striping);
    access.GetItem(6, out double stripeWidth);
    access.GetItem(7, out double stripeContrast);
    access.GetItem(8, out bool stippling);
    access.GetItem(9, out double stipplingAmount);
    access.GetItem(10, out double brightness);
    access.GetItem(11, out int lmax);
    access.GetItem(12, out int option);
    access.GetItem(13, out int blendMode);
    access.GetItem(14, out bool shadeFaceColours);
    access.GetItem(15, out bool wireframe);
    access.GetItem(16, out int weldedThickness);
    access.GetItem(17, out int unweldedThickness);
    access.GetItem(18, out int nakedThickness);
    access.GetItem(19, out int nonManifoldThickness);

    // Bring each number into the range its input is declared for before encoding, for example
    // Option into 0..20 and Blend mode into 0..2; the thicknesses only have to be non-negative.
    access.RectifyPositive(ref skewness, "Skewness");
    access.RectifyDomain(ref desaturation, (0, 1), "Desaturation");
    access.RectifyPositive(ref stripeWidth, "Stripe width");
    access.RectifyPositive(ref stripeContrast, "Stripe contrast");
    access.RectifyDomain(ref stipplingAmount, (0, 99), "Stippling Amount");
    access.RectifyDomain(ref brightness, (0, 1), "Brightness");
    access.RectifyDomain(ref lmax, (0, 5), "Lmax");
    access.RectifyDomain(ref option, (0, 20), "Option");
    access.RectifyDomain(ref blendMode, (0, 2), "Blend mode");
    access.RectifyNonNegative(ref weldedThickness, "Welded thickness");
    access.RectifyNonNegative(ref unweldedThickness, "Unwelded thickness");
    access.RectifyNonNegative(ref nakedThickness, "Naked thickness");
    access.RectifyNonNegative(ref nonManifoldThickness, "Non-manifold thickness");

    // Wrap each value as a MetaValue; the || chain stops at the first value that fails, and the
    // component then reports one fixed error text.
    if (!MetaValue.TryCreate(skewness, out var skewnessMeta, out var message) ||
      !MetaValue.TryCreate(emissionColour, out var emissionMeta, out message) ||
      !MetaValue.TryCreate(diffuseColour, out var diffuseMeta, out message) ||
      !MetaValue.TryCreate(desaturation, out var desaturationMeta, out message) ||
      !MetaValue.TryCreate(striping, out var stripingMeta, out message) ||
      !MetaValue.TryCreate(stripeWidth, out var stripeWidthMeta, out message) ||
      !MetaValue.TryCreate(stripeContrast, out var stripeContrastMeta, out message) ||
      !MetaValue.TryCreate(stippling, out var stipplingMeta, out message) ||
      !MetaValue.TryCreate(stipplingAmount, out var stipplingAmountMeta, out message) ||
      !MetaValue.TryCreate(brightness * 100, out var brightnessMeta, out message) ||
      !MetaValue.TryCreate(lmax, out var lmaxMeta, out message) ||
      !MetaValue.TryCreate(option, out var optionMeta, out message) ||
      !MetaValue.TryCreate(blendMode, out var blendModeMeta, out message) ||
      !MetaValue.TryCreate(shadeFaceColours, out var shadeFalseColourMeta, out message) ||
      !MetaValue.TryCreate(wireframe, out var wireframeMeta, out message) ||
      !MetaValue.TryCreate(weldedThickness, out var weldedThicknessMeta, out message) ||
      !MetaValue.TryCreate(unweldedThickness, out var unweldedThicknessMeta, out message) ||
      !MetaValue.TryCreate(nakedThickness, out var nakedThicknessMeta, out message) ||
      !MetaValue.TryCreate(nonManifoldThickness, out var nonManifoldThicknessMeta, out message))
    {
      // Returning here sets no output for this run.
      access.AddError("Meta error", "Could not create meta values.");

      return;
    }

    // MetaData values combine with +; each pair maps one key to its MetaValue, giving nineteen
    // entries because the mesh itself is not stored. Stripe and stippling amounts are written even
    // when their toggles are false.
    var meta = new MetaData((StandardNames.Display.Vigour, skewnessMeta)) +
      new MetaData((StandardNames.Display.Emission, emissionMeta)) +
      new MetaData((StandardNames.Display.Diffuse, diffuseMeta)) +
      new MetaData((StandardNames.Display.Desaturation, desaturationMeta)) +
      new MetaData((StandardNames.Display.Striping, stripingMeta)) +
      new MetaData((StandardNames.Display.StripeWidth, stripeWidthMeta)) +
      new MetaData((StandardNames.Display.StripeContrast, stripeContrastMeta)) +
      new MetaData((StandardNames.Display.Stippling, stipplingMeta)) +
      new MetaData((StandardNames.Display.StipplingAmount, stipplingAmountMeta)) +
      new MetaData((StandardNames.Display.Glow, brightnessMeta)) +
      new MetaData((ShaderDebugNames.Lmax, lmaxMeta)) +
      new MetaData((ShaderDebugNames.Option, optionMeta)) +
      new MetaData((ShaderDebugNames.BlendMode, blendModeMeta)) +
      new MetaData((StandardNames.Display.ShadeFalseColour, shadeFalseColourMeta)) +
      new MetaData((StandardNames.Display.Wireframe, wireframeMeta)) +
      new MetaData((StandardNames.Display.WeldedThickness, weldedThicknessMeta)) +
      new MetaData((StandardNames.Display.UnweldedThickness, unweldedThicknessMeta)) +
      new MetaData((StandardNames.Display.NakedThickness, nakedThicknessMeta)) +
      new MetaData((StandardNames.Display.NonManifoldThickness, nonManifoldThicknessMeta));

    // Garden.Pear pairs the mesh with the combined metadata to form the single output item.
    access.SetItem(0, Data.Garden.Pear(mesh, meta));
  }
}
