/*
 * Enum of modes for moving a shape through a field, with the text and tint shown in the UI.
 */
using Grasshopper2.UI;

namespace TransformComponents.Rigid
{
    public enum FieldMotion
    {
        /// <summary>
        /// Step is explicitly 0, so Flow and Trajectory take the values 1 and 2 implicitly.
        /// </summary>
        [UiInfo("Move the shape based on the direction and magnitude of the field at the point of departure."), UiTint("Indigo7")]
        Step = 0,

        [UiInfo("Move the shape based on the integrated flow starting at the point of departure."), UiTint("Teal7")]
        Flow,

        [UiInfo("Move the shape along a fixed length trajectory starting at the point of departure."), UiTint("Lime7")]
        Trajectory
    }
}
