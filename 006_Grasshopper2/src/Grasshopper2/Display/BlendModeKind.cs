namespace Grasshopper2.Display
{
  /// <summary>
  /// Identifies which blend space <see cref="GuiseDefinition.Ramp"/> interpolates through when sampling
  /// between two colour stops. A <c>RampDefinition</c> selects one of these per ramp.
  /// </summary>
  internal enum BlendModeKind : uint
  {
    /// <summary>Component-wise linear interpolation in OkLab — perceptually uniform depth sampling. Default.</summary>
    LumaChroma = 0u,

    /// <summary>Hue-shortest-arc in OkLCh — chroma and lightness lerp linearly, hue takes the shorter way around the colour wheel.</summary>
    Oklab = 1u,

    /// <summary>In-plane rotation around a fit RGB axis followed by three 1D lerps along the rotated axis (three orthogonal one-dimensional lerps along rotated axis).</summary>
    PrincipalAxis = 2u
  }
}
