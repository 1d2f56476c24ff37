/*
 * Text parameter for the standard output and error text gathered during a script run. It is built
 * either new, with its fixed name and twig access, or restored from a reader. Its input panel
 * shows a chosen set of elements.
 */
using Grasshopper2.Parameters;
using Grasshopper2.UI.InputPanel;
using GrasshopperIO;
using Grasshopper2.UI;
using TextParameter = Grasshopper2.Parameters.Standard.TextParameter;

namespace ScriptComponents.Parameters
{
    [IoId("00000000-325c-4b03-a49a-b982fe4b3612")]
    public sealed class StandardOutputParameter : TextParameter
    {
        public StandardOutputParameter()
            : base(new Nomen("out", "Standard output and error contents collected during script run", "Maths", "Script"), Access.Twig)
        {
        }

        /// <summary>
        /// Restores the parameter's saved state through the base reader constructor.
        /// </summary>
        public StandardOutputParameter(IReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// Only the sections appended here appear in the panel, in this order.
        /// </summary>
        public override void AppendToInputPanel(InputPanel panel)
        {
            AppendUserNameInput(panel);
            AppendTopologyModifierElements(panel);
            AppendOrderingModifierElements(panel);
            AppendCleaningModifiers(panel);
            AppendCustomModifiers(panel);
            AppendExpressionModifier(panel);
        }
    }
}
