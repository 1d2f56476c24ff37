// Stand-in for the older node editor's SDK: a number slider object: a parameter whose data is the
// slider's current value.
using System;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Special
{
  public class GH_NumberSlider : GH_Param<GH_Number>
  {
    public GH_NumberSlider() : base("Number Slider", "Slider", "Numeric slider for single values", "Params", "Input", GH_ParamAccess.item) { }

    public override Guid ComponentGuid => new Guid("57da07bd-ecab-415d-9d86-af36d7073abc");

    public GH_SliderBase Slider { get; } = new GH_SliderBase();

    /// <summary>
    /// The nickname, or the name when no nickname is set.
    /// </summary>
    public string ImpliedNickName => string.IsNullOrWhiteSpace(NickName) ? Name : NickName;

    protected override void CollectVolatileData_Custom() => m_data.Append(new GH_Number((double)Slider.Value), new GH_Path(0));
  }
}
