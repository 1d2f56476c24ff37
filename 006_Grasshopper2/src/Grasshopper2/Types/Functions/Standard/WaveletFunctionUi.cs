/*
 * Edits a wavelet with three grips and a pair of menu checks that choose sine or cosine as the
 * base. The grips are the origin plus the radius and frequency vertices tied to it. The sine or
 * cosine choice is kept in this UI, saved alongside the base data, and fed to CreateFromArguments
 * when the function is rebuilt.
 */
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;
using Eto.Forms;
using EtoForms = Eto.Forms;
using IReader = GrasshopperIO.IReader;
using IWriter = GrasshopperIO.IWriter;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Functions.Standard;

[GrasshopperIO.IoId("00000000-7e94-4147-92f0-fa964252014e")]
internal sealed class WaveletFunctionUi : FunctionUi<WaveletFunction>
{
  private bool _useCosine;

  public WaveletFunctionUi(WaveletFunction function)
    : base(function, AbstractIcon.FromResource(typeof(WaveletFunction)))
  {
    _useCosine = function.UseCosine;
    Arguments.AddVector(0, null, function.Origin);
    // Grip 1 is the radius vertex and grip 2 the frequency vertex, and both are passed 0, the
    // origin's index.
    Arguments.AddVector(1, 0, null, function.RadiusVertex, GripShape.SolidDisc, GripFlourish.CircleAroundParent);
    Arguments.AddVector(2, 0, null, function.FrequencyVertex, GripShape.SolidDisc, GripFlourish.CircleAroundParent);
  }

  public WaveletFunctionUi(IReader reader)
    : base(reader)
  {
    _useCosine = reader.Boolean("UseCosine");
  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);
    writer.Boolean("UseCosine", _useCosine);
  }

  protected override WaveletFunction CreateFromArguments()
  {
    var originArg = Arguments.FindVector(0);
    var radiusArg = Arguments.FindVector(1);
    var frequencyArg = Arguments.FindVector(2);
    // The constructor takes frequency before radius, the reverse of the grip indices, so the two
    // arguments are crossed here.
    return new WaveletFunction(originArg.Location, frequencyArg.Location, radiusArg.Location, _useCosine);
  }

  public override void PopulateMenu(
      ContextMenu menu, Point2d coordinate, Argument parameter)
  {
    // The two checks are views of one flag: Sine shows as checked when the flag is false.
    menu.AddItem(Cmd.CreateCheck(
        "Sine base",
        "Use the Sine as the wavelet base function.",
        !_useCosine,
        (_, __) => UseSine()));
    menu.AddItem(Cmd.CreateCheck(
        "Cosine base",
        "Use the Cosine as the wavelet base function.",
        _useCosine,
        (_, __) => UseCosine()));
    base.PopulateMenu(menu, coordinate, parameter);
  }

  private void UseSine()
  {
    // Each handler sets the flag before OnFunctionChanged, so the notification sees the new base.
    _useCosine = false;
    OnFunctionChanged();
  }

  private void UseCosine()
  {
    _useCosine = true;
    OnFunctionChanged();
  }
}
