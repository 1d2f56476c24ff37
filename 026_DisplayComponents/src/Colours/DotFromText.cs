/*
 * A component that builds a Rhino TextDot from one point and one text string, and by default shows
 * the word "Text" at the world origin.
 */
using Eto;

using Rhino.Geometry;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;


namespace DisplayComponents.Colours
{
    /// <summary>
    /// The DotFromText creates a simple Rhino TextDot.
    /// </summary>
    /// <remarks>
    /// The DotFromText creates a simple Rhino TextDot.
    /// </remarks>
    [IoId("00000000-4DAD-48FF-8DD1-32C6B2F6DC60")]
    [Author("ObleDor")]
    public sealed class DotFromText : Component
    {
        public DotFromText()
          : base(new Nomen("Dot From Text", "Create a text dot out of a point and text.", "Display", "Visuals"))
        { }

        public DotFromText(IReader reader)
          : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            // Set gives each input its starting value: the origin point and the literal "Text".
            inputs.AddPoint("Point", "Pt", "Text dot location.", Access.Item).Set(Point3d.Origin);
            inputs.AddText("Text", "Tx", "Text dot content.", Access.Item).Set("Text");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddDot("Dot", "Dt", "Text dot.");
        }

        protected override void Process(IDataAccess access)
        {
            // Input 0 is the point and input 1 the text. The text goes to the TextDot constructor
            // exactly as received, with no checks on its content.
            access.GetItem(0, out Point3d pt);
            access.GetItem(1, out string text);

            access.SetItem(0, new TextDot(text, pt));
        }
    }
}
