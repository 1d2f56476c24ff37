/*
 * Editing UI for MultipleFunction. It has function slots F in 0 and G in 1, plus a rounding method
 * held in this object and chosen from the context menu. The method is seeded from the function,
 * persisted by Store and the reader constructor, and passed to CreateFromArguments. Each menu
 * handler sets Method and then calls OnFunctionChanged so the edit takes effect.
 */
using System;
using Eto.Forms;
using GrasshopperIO;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;

namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-103d-4e63-8b7b-5f20c5181240")]
    internal sealed class MultipleFunctionUi : FunctionUi<MultipleFunction>
    {
        public MultipleFunctionUi(MultipleFunction function) : base(function, AbstractIcon.FromName("MultipleFunction"))
        {
            Arguments.AddReferent(0, int.MinValue, new Nomen("F", "Base function"), UiNumber.Standard(-10, 10, 0, 2), function.F);
            // G has its own number settings, with a lowest value of 0.01 unlike the F slot.
            Arguments.AddReferent(1, 0, new Nomen("G", "Partial function"), UiNumber.Standard(0.01M, 10, 1, 3), function.G);
            Method = function.Method;
        }

        public MultipleFunctionUi(IReader reader) : base(reader)
        {
            Method = (Maths.MultipleMethod)reader.Integer32("Method");
        }

        public override void Store(IWriter writer)
        {
            // The method is not a grip or slot, so it is written by this class before the base
            // class data.
            writer.Integer32("Method", (int)Method);
            base.Store(writer);
        }

        /// <summary>
        /// The single source of the rounding method when the function is rebuilt. It changes only
        /// through the menu handlers or when loading.
        /// </summary>
        private Maths.MultipleMethod Method { get; set; }

        /// <summary>
        /// This override does not call base.PopulateMenu, so the menu gets only these four check
        /// items. Exactly one is checked, the one matching Method.
        /// </summary>
        public override void PopulateMenu(ContextMenu menu, Rhino.Geometry.Point2d coordinate, Argument parameter)
        {
            var cmd1 = Cmd.CreateCheck("Floor", "Round the multiples down to the nearest smaller integer.", Method == Maths.MultipleMethod.RoundFloor, OnSelectedFloor);
            var cmd2 = Cmd.CreateCheck("Ceiling", "Round the multiples up to the nearest bigger integer.", Method == Maths.MultipleMethod.RoundCeiling, OnSelectedCeiling);
            var cmd3 = Cmd.CreateCheck("Round", "Round the multiples up to the nearest integer.", Method == Maths.MultipleMethod.RoundNearest, OnSelectedNearest);
            var cmd4 = Cmd.CreateCheck("Remainder", "Determine the remainder after subtracting all integer multiples.", Method == Maths.MultipleMethod.Remainder, OnSelectedRemainder);

            menu.Items.Add(new CheckMenuItem(cmd1));
            menu.Items.Add(new CheckMenuItem(cmd2));
            menu.Items.Add(new CheckMenuItem(cmd3));
            menu.Items.Add(new CheckMenuItem(cmd4));
        }

        private void OnSelectedFloor(object sender, EventArgs e)
        {
            // Unlike the logarithm base handlers, these raise a change even if the chosen method
            // is already selected.
            Method = Maths.MultipleMethod.RoundFloor;
            OnFunctionChanged();
        }

        private void OnSelectedCeiling(object sender, EventArgs e)
        {
            Method = Maths.MultipleMethod.RoundCeiling;
            OnFunctionChanged();
        }

        private void OnSelectedNearest(object sender, EventArgs e)
        {
            Method = Maths.MultipleMethod.RoundNearest;
            OnFunctionChanged();
        }

        private void OnSelectedRemainder(object sender, EventArgs e)
        {
            Method = Maths.MultipleMethod.Remainder;
            OnFunctionChanged();
        }

        protected override MultipleFunction CreateFromArguments()
        {
            // Slot 0 becomes F, slot 1 becomes G, and the menu-chosen Method completes the
            // function.
            return new MultipleFunction(Arguments[0].ToFunction(), Arguments[1].ToFunction(), Method);
        }
    }
}
