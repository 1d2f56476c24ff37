using Grasshopper.Types.Functions;
using Grasshopper.UI;
using Grasshopper.UI.Icon;

namespace Grasshopper.Framework
{
    /// <summary>
    /// Represents a cached and ready-to-use proxy for a given <see cref="Function"/> object type.
    /// </summary>
    public sealed class FunctionProxy : GeneralProxy<Function>
    {

        /// <summary>
        /// Stores only the metadata and the icon source. New functions are created on demand
        /// through Emit.
        /// </summary>
        public FunctionProxy(Function instance, Plugin plugin) : base(instance, instance.Nomen, plugin)
        { }

        /// <summary>
        /// A function without a UI part yields a null icon.
        /// </summary>
        protected override IIcon ExtractIconFromInstance(Function instance) =>
            instance.Ui?.Icon;

    }

}
