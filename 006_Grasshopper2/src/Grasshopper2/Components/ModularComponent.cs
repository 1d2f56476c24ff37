using System;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;

namespace Grasshopper2.Components
{
    /// <summary>
    /// A component whose inputs and outputs are fixed at creation; optional ones are shown or
    /// hidden through ModularInputs and ModularOutputs instead of being added or removed.
    /// </summary>
    public abstract class ModularComponent : Component
    {
        public const string __Icon = "__icon";
        public const string __Colour = "__colour";
        public const string __Optional = "__optional";
        public const string __Category = "__category";
        public const string __HideByDefault = "__hideByDefault";
        public const string __HiddenWires = "__hiddenWires";
        protected ModularComponent(Nomen nomen) : base(nomen)
        {
        }

        /// <summary>
        /// The lists are built here, after the base reader has restored the parameters, and then
        /// read their hidden state. Store writes inputs before outputs, so this reading order has
        /// to stay the same.
        /// </summary>
        protected ModularComponent(GrasshopperIO.IReader reader) : base(reader)
        {
            ModularInputs = new ModularList(this,true);
            ModularOutputs = new ModularList(this, false);
            //Read out hidden params
            ModularInputs.Restore(reader);
            ModularOutputs.Restore(reader);
        }

        public override void Store(GrasshopperIO.IWriter writer)
        {
            base.Store(writer);
            ModularInputs.Store(writer);
            ModularOutputs.Store(writer);
        }

        /// <summary>
        /// Override this method to create custom attributes objects.
        /// </summary>
        protected override IAttributes CreateAttributes()
        {
            return new ModularComponentAttributes(this);
        }

        /// <summary>
        /// Gets the list of optional inputs for this component.
        /// </summary>
        public ModularList ModularInputs { get; private set; }

        /// <summary>
        /// Gets the list of optional outputs for this component.
        /// </summary>
        public ModularList ModularOutputs { get; private set; }

        /// <summary>
        /// Expected to behave differently with regard to Modular inputs and outputs.
        /// </summary>
        protected sealed override void AddInputs(InputAdder inputs)
        {
            AddInputs(new ModularInputAdder(inputs));
        }


        protected abstract void AddInputs(ModularInputAdder inputs);

        protected abstract void AddOutputs(ModularOutputAdder outputs);

        /// <summary>
        /// Expected to behave differently with regard to Modular inputs and outputs.
        /// </summary>
        protected sealed override void AddOutputs(OutputAdder outputs)
        {
            AddOutputs(new ModularOutputAdder(outputs));
            // The lists are created once all outputs exist, since they wrap the full parameter set
            // of this component.
            ModularInputs = new ModularList(this,true);
            ModularOutputs = new ModularList(this, false);
        }

        public override void AppendToInputPanel(InputPanel panel)
        {
            base.AppendToInputPanel(panel);
            AppendParameterToggles(panel);
        }
        private void AppendParameterToggles(InputPanel panel)
        {
            void AppendList(ModularList list)
            {
                var categories = list.Categories;
                foreach (var catetories in categories)
                {
                    // The handler looks up the parameter's index again when it runs, so it still
                    // works if the list has changed since the panel was built. A toggle that is
                    // already in the requested state does nothing and records no undo.
                    Action<bool> MakeHandler(ModularList l, IParameter p)
                    {
                        return state =>
                        {
                            var i = l.IndexOf(p);
                            if (i < 0) return;
                            if (l.IsVisible(i) == state) return;

                            var a = new Undo.ActionList();
                            if (state) l.Show(i,a);
                            else l.Hide(i,a);

                            var n = state ? "Show" : "Hide";
                            Document?.Undo.Do(new Undo.VerbNoun(n, p.Nomen.Name), a);
                            Expire();
                            Document?.Solution.Start(SolutionMode.Regular);
                        };
                    } //Handler creator

                    var bar = new Bar{ElementHeight = 24};
                    bar.Style = bar.Style.WithCategories();

                    foreach (var p in catetories)
                    {
                        var i = list.IndexOf(p);
                        if (i >= 0)
                        {
                            var nomen = Nomen.Empty;

                            ModularList.ResolveCategory(p, out var category);
                            ModularList.ResolveColour(p, out var colour);
                            ModularList.ResolveIcon(p, GetType(), out var icon);

                            nomen = nomen.WithName(p.Nomen.Name);
                            nomen = nomen.WithInfo($"Toggle the {nomen.Name} parameter.{Environment.NewLine}{Environment.NewLine}{p.Nomen.Info}");
                            nomen = nomen.WithChapter(category);
                            // Each toggle gets a unique section, so the bar groups nothing and
                            // every toggle stands on its own.
                            nomen = nomen.WithSection(Guid.NewGuid().ToString()); //Make all of these unique.

                            var toggle = bar.AddRadioToggle(icon,nomen,list.IsVisible(i),MakeHandler(list,p), null);
                            // A colour that is fully transparent leaves the default on colour;
                            // otherwise it is used at full opacity.
                            if (colour.A > 0) { toggle.OnColour = colour.WithA(1.0f);}
                        }
                    }
                    // A category with no visible toggles adds no bar at all.
                    if(bar.Count > 0) panel.Add(new BarControl(bar));
                }

            }

            using (panel.BeginCategory("Optional Inputs"))
            {
                AppendList(this.ModularInputs);
            }

            using (panel.BeginCategory("Optional Outputs"))
            {
                AppendList(this.ModularOutputs);
            }

        }



        /// <summary>
        /// For details on how the different capacity methods work, see this class overview.
        /// </summary>
        public sealed override bool CanCreateParameter(Side side, int index) { return false; }

        /// <summary>
        /// For details on how the different capacity methods work, see this class overview.
        /// </summary>
        public sealed override bool CanRemoveParameter(Side side, int index) { return false; }

        /// <summary>
        /// For details on how the different capacity methods work, see this class overview.
        /// </summary>
        public override void DoRemoveParameter(Side side, int index, Undo.ActionList undo) { }

        /// <summary>
        /// For details on how the different capacity methods work, see this class overview.
        /// </summary>
        public sealed override void DoCreateParameter(Side side, int index, Undo.ActionList undo) { }
    }
}
