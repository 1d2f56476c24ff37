/*
 * Catalogue proxy for a Function instance, taking its nomen from the instance and its icon from
 * the instance's Ui, or null when there is none.
 */
using Grasshopper2.Types.Functions;

namespace Grasshopper2.Framework
{
    public sealed class FunctionProxy : GeneralProxy<Function>
    {
        public FunctionProxy(Function instance, Plugin plugin)
            : base(instance, instance.Nomen, plugin) { }
        
        protected override Grasshopper2.UI.Icon.IIcon ExtractIconFromInstance(Function instance)
        {
            return instance.Ui is { } ui ? ui.Icon : null;
        }
    }
}
