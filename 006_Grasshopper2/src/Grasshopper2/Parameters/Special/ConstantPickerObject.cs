/*
 * Lets the user pick one named constant from the Constants catalogue and outputs its value. The
 * attributes draw a square tinted by the constant's chapter with its icon on top. Clicking opens a
 * context menu grouped by chapter and section, with the current constant checked. Choosing an item
 * assigns Constant, whose setter rebuilds the persistent data, expires the object and starts a
 * solution. Only the constant's Nomen is stored, and loading looks the constant up again by name.
 */
using System;
using System.Linq;
using System.Numerics;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;

using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using static Grasshopper2.Maths;

namespace Grasshopper2.Parameters.Special
{
    public sealed class ConstantPickerAttributes : UserInputAttributes<ConstantPickerObject>
    {
        public ConstantPickerAttributes(ConstantPickerObject owner)
            : base(owner, 2)
        {
        }

        public override int MinimumHostingWidth => 42;

        protected override void ShowUi()
        {
            var menu = new ContextMenu();

            // Constants are grouped by their Nomen, ignoring case. Each chapter becomes one
            // submenu.
            foreach (var chapter in Nomen.Categorise(Constants.All, static c => c.Nomen, StringComparison.OrdinalIgnoreCase))
            {
                var submenu = new ButtonMenuItem(Cmd.Create(chapter.Name, null, null));
                menu.Items.Add(submenu);

                foreach (var section in chapter.Sections)
                {
                    // Separate sections
                    submenu.Items.AddSeparator();

                    // A section with no name still gets a separator and an empty label, so the
                    // grouping stays visible.
                    submenu.Items.AddLabel(section.Name ?? "");

                    foreach (var item in section.Items)
                    {
                        var name = item.Nomen.Name;
                        var info = item.Nomen.Info;
                        // Puts a check mark next to the constant that is currently selected.
                        var check = (item == Owner.Constant);
                        // The foreach variable is captured afresh on each pass, so each menu item
                        // selects its own constant.
                        submenu.Items.Add(Cmd.CreateCheck(name, info, check, (_, __) => Action(item)));
                    }
                }
            }

            menu.Show();
        }

        protected override void DrawHostedControl(Eto.Drawing.Context context, Skin skin, RectangleF bounds)
        {
            using (context.Graphics.SaveTransformState())
            {
                var constant = Owner.Constant;
                if (constant == null)
                {
                    return;
                }

                // Background
                var azuze = OpenColor.Yellow3;
                // The chapter is lowered first, so "Physics" and "physics" both give lime. Any
                // chapter not listed keeps the yellow default.
                switch (constant.Nomen.Chapter.ToLowerInvariant())
                {
                    case "mathematics":
                        azuze = OpenColor.Pink7;
                        break;
                    case "geometry":
                        azuze = OpenColor.Blue2;
                        break;
                    case "textual":
                        azuze = OpenColor.Gray3;
                        break;
                    case "physics":
                        azuze = OpenColor.Lime7;
                        break;
                }

                context.Graphics.FillRectangle(azuze, bounds);

                var space = bounds.ToInnerSquare();

                // The icon is drawn inside the largest square that fits in the bounds, shrunk by 2
                // on each side. It gets the background colour as context.
                constant?.Icon?.Draw(new UI.Icon.IconContext(context, space.AdjustSides(-2f), azuze));
            }
        }

        /// <summary>
        /// The assignment runs the Constant setter, which refreshes the persistent data itself.
        /// This method then expires the owner and starts a regular solution when it belongs to a
        /// document.
        /// </summary>
        private void Action(Constant c)
        {
            Owner!.Constant = c;
            Owner.Expire();
            Owner.Document?.Solution.Start(SolutionMode.Regular);
        }
    }

    /// <summary>
    /// Define a constant in mathematics or science.
    /// Default is Pi.
    /// </summary>
    [GrasshopperIO.IoId("a55789bf-51d2-4352-8323-c2aa593ed027"), Author("ObleDor")]
    public sealed class ConstantPickerObject : Parameter, ISolutionPriority
    {
        public ConstantPickerObject()
            : this("con", Constants.DefaultPi)
        {
        }

        public ConstantPickerObject(string userName, Constant constant)
            : base(new Nomen("Constant Picker", "A picker for predefined constant values.", "Params", "Input", 40, Rank.Obscure), Access.Item)
        {
            UserName = userName;
            this.Constant = constant;
        }

        protected override IAttributes CreateAttributes()
        {
            return new ConstantPickerAttributes(this);
        }

        /// <summary>
        /// No type assistant is offered for this parameter.
        /// </summary>
        public override ITypeAssistant TypeAssistantWeak => null;

        public override void AppendToInputPanel(UI.InputPanel.InputPanel panel)
        {
            AppendUserNameInput(panel);
        }


        private Constant? _constant;
        public Constant Constant
        {
            get
            {
                // When no constant has been set, the getter falls back to looking up "Pi".
                return _constant ?? Constants.TryFind("Pi"); ;
            }
            set
            {
                // A null assignment, or a lookup that yields null, falls back to the "Pi" entry.
                _constant = value ?? Constants.TryFind("Pi"); ;
                // The constant named "Null" produces a tree with one empty item instead of a
                // value.
                if (Constant.Nomen.Name == "Null")
                {
                    PersistentDataWeak = Garden.ITreeFromIPears(new IPear[1]);
                }
                else
                {
                    PersistentDataWeak = Garden.ITreeFromIPears(new IPear[] { _constant.Value });
                }

                // In the constructor Document is still null, so only the expiry happens there and
                // no solution starts.
                Expire();
                Document?.Solution.Start(SolutionMode.Regular);

            }
        }

        public ConstantPickerObject(GrasshopperIO.IReader reader)
            : base(reader)
        {
            var p = reader.Storable<Nomen>("Constant");
            // The name is resolved against the current catalogue. If the lookup yields null, the
            // setter falls back to Pi.
            Constant = Constants.TryFind(p.Name);
        }

        public override void Store(GrasshopperIO.IWriter writer)
        {
            base.Store(writer);
            // Only the Nomen is written; the value itself comes back from the catalogue on load.
            writer.Storable("Constant", Constant!.Nomen);
        }
    }
}
