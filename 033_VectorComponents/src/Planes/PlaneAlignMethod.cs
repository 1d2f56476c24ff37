/*
 * Chooses whether planes are aligned one after another along a sequence or each against one shared
 * plane.
 */
using System;
using Grasshopper2.UI;

namespace VectorComponents.Planes
{
    public enum PlaneAlignMethod
    {
        [UiName("Serial Propagation"), UiInfo("Align each plane to the previous plane, minimizing cumulative rotation."), UiTint("Blue5")]
        Serial,

        [UiName("Single Reference"), UiInfo("Align all planes to a single reference plane."), UiTint("Cyan5")]
        Single,
    }
}
