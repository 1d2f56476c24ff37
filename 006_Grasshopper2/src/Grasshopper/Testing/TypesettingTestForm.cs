/*
 * Form whose entire content is a new Splitter with no panels set.
 */
using Eto.Forms;

namespace Grasshopper.Testing
{
    public sealed class TypesettingTestForm : Form
    {
        public TypesettingTestForm()
        {
            var splitter = new Splitter();

            Content = splitter;
        }
    }
}
