/*
 * Lists the object properties a user can choose from. Each value carries a UI description and a
 * tint colour, and the layer and colour values also carry a display name.
 */
using Grasshopper2.UI;
using GrasshopperIO;

namespace AnnotationComponents.Analysis
{
    public enum ObjectProperty
    {
        [UiInfo("The type of geometry."), UiTint("Green5")]
        Kind,
        [UiInfo("The user-assigned name of the object."), UiTint("Green7")]
        Name,
        [UiInfo("The normal, locked, or hidden state of the object."), UiTint("Green9")]
        State,
        [UiName("Layer Name"), UiInfo("The name of the layer containing the object."), UiTint("Teal6")]
        LayerName,
        [UiName("Layer Path"), UiInfo("The full path to the layer containing the object."), UiTint("Teal8")]
        LayerPath,
        [UiName("Display Colour"), UiInfo("The display colour of the object."), UiTint("Yellow9")]
        Colour,
    }
}
