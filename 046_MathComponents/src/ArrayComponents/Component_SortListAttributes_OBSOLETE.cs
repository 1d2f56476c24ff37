/*
 * Before each layout pass, copies every input's nickname onto the output at the same index, so
 * paired value outputs follow user renames; it reads one output per input.
 */
namespace MathComponents.ArrayComponents
{
    public class Component_SortListAttributes_OBSOLETE : Grasshopper.Kernel.Attributes.GH_ComponentAttributes
    {
        public Component_SortListAttributes_OBSOLETE(Grasshopper.Kernel.IGH_Component comp) : base(comp)
        {
        }

        protected override void Layout()
        {
            for (int i = 0, loopTo = Owner.Params.Input.Count - 1; i <= loopTo; i++)
                Owner.Params.Output[i].NickName = Owner.Params.Input[i].NickName;
            base.Layout();
        }
    }
}
