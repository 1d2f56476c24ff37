namespace Grasshopper2.Interop
{
    /// <summary>
    /// Wrapper for GHCS IGH_Component.
    /// </summary>
    public sealed class IGH_Component : IGH_DocumentObject
    {
        public IGH_Component(object igh_componentInstance)
            : base(igh_componentInstance)
        {
        }

        public override bool IsComponent => true;

        /// <summary>
        /// Number of input parameters.
        /// </summary>
        public int InputCount
        {
            get
            {
                // Any exception, whether a missing member or a null link in the chain, is reported
                // as zero inputs rather than thrown.
                try
                {
                    // UnderlyingObject is dynamic, so any failure in the member chain surfaces
                    // here at run time. The cast turns the dynamic result into an int.
                    return (int)UnderlyingObject.Params.Input.Count;
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Number of output parameters.
        /// </summary>
        public int OutputCount
        {
            get
            {
                try
                {
                    return (int)UnderlyingObject.Params.Output.Count;
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Gets a specific input parameter by index.
        /// </summary>
        public IGH_Param Input(int index)
        {
            // An index outside the list, or any other failure in the lookup, yields null instead
            // of an exception, so callers must check the result.
            try
            {
                var param = UnderlyingObject.Params.Input[index];
                return new IGH_Param(param);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a specific output parameter by index.
        /// </summary>
        public IGH_Param Output(int index)
        {
            try
            {
                var param = UnderlyingObject.Params.Output[index];
                return new IGH_Param(param);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Transfers input pairs from a GHCS component to a Grasshopper2 component.
        /// </summary>
        public void TransferInputs(Grasshopper2.Components.Component component, params (int ghcsIdx, int gh2Idx)[] pairs)
        {
            // Pairs run in the order given. If a GHCS index is out of range, Input returns null
            // and the Transfer call throws, leaving earlier pairs already moved onto the
            // component.
            foreach (var (ghcsIdx, gh2Idx) in pairs)
            {
                // Transfer runs before the port is shown. A failed transfer throws before
                // ShowModularInput is reached, so that port stays as it was.
                Input(ghcsIdx).Transfer(component.Parameters.Input(gh2Idx));
                ShowModularInput(component, gh2Idx);
            }
        }

        /// <summary>
        /// Transfers output pairs from a GHCS component to a Grasshopper2 component.
        /// </summary>
        public void TransferOutputs(Grasshopper2.Components.Component component, params (int ghcsIdx, int gh2Idx)[] pairs)
        {
            // As with inputs, a GHCS index that is out of range gives a null from Output, and the
            // throw stops the loop partway through.
            foreach (var (ghcsIdx, gh2Idx) in pairs)
            {
                Output(ghcsIdx).Transfer(component.Parameters.Output(gh2Idx));
                ShowModularOutput(component, gh2Idx);
            }
        }

        /// <summary>
        /// Shows the modular input at the given index.
        /// </summary>
        public static void ShowModularInput(Grasshopper2.Components.Component component, int index)
        {
            // Components that are not modular have no optional ports, so the call does nothing for
            // them.
            if (component is Grasshopper2.Components.ModularComponent modComponent)
            {
                // A modular component with no modular input set also does nothing here.
                modComponent.ModularInputs?.Show(index, null);
            }
        }

        /// <summary>
        /// Shows the modular output at the given index.
        /// </summary>
        public static void ShowModularOutput(Grasshopper2.Components.Component component, int index)
        {
            if (component is Grasshopper2.Components.ModularComponent modComponent)
            {
                modComponent.ModularOutputs?.Show(index, null);
            }
        }

        /// <summary>
        /// Hides the modular output at the given index.
        /// </summary>
        public static void HideModularOutput(Grasshopper2.Components.Component component, int index)
        {
            if (component is Grasshopper2.Components.ModularComponent modComponent)
            {
                modComponent.ModularOutputs?.Hide(index, null);
            }
        }
    }
}
