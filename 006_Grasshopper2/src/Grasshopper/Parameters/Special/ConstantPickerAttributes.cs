/*
 * Draws the constant picker's hosted control as a coloured swatch with the selected constant's
 * icon, and opens a menu of all constants grouped by chapter and section when the user interface
 * is shown. Choosing a menu entry assigns that constant to the owning picker, expires it and
 * starts the document's solution.
 */
using Eto.Forms;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Maths;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;

namespace Grasshopper.Parameters.Special
{
    public sealed class ConstantPickerAttributes : UserInputAttributes<ConstantPickerObject>
    {
        public ConstantPickerAttributes(ConstantPickerObject owner) : base(owner, 2)
        {
        }
        #region Layout and Rendering

        public override int MinimumHostingWidth => 42;

        protected override void ShowUi()
        {
            var menu = new ContextMenu();
            // Constants.All is grouped by nomen into chapters and sections using case-insensitive
            // comparison. Each chapter becomes a submenu, and each section inside it becomes a
            // separator followed by a label, which is empty when the section has no name.
            foreach (NomenChapter<Constant> chapter in Nomen.Categorise(Constants.All, c => c.Nomen, System.StringComparison.OrdinalIgnoreCase))
            {
                var item = new ButtonMenuItem(Cmd.Create(chapter.Name));
                menu.Items.Add(item);

                foreach (NomenSection<Constant> section in chapter.Sections)
                {
                    item.Items.AddSeparator();
                    item.Items.AddLabel(section.Name ?? "");
                    foreach (Constant constant in section.Items)
                    {
                        string name = constant.Nomen.Name;
                        string desc = constant.Nomen.Info;
                        // The entry equal to the owner's current constant is shown checked. Each
                        // lambda captures its own foreach variable, so every entry selects the
                        // constant it was built for.
                        bool isValue = constant == Owner.Constant;
                        var option = Cmd.CreateCheck(
                          text: name, 
                          toolTip: desc, 
                          isDefaultValue: isValue, 
                          (_, __) => OnConstantSelected(constant));
                        item.Items.Add(option);
                    }
                }
            }
            menu.Show();
        }

        protected override void DrawHostedControl(Context context, Skin skin, RectangleF bounds)
        {
            using (context.Graphics.SaveTransformState())
            {
                var value = Owner.Constant;
                if (value is null) return;

                var colour = OpenColor.Yellow3;
                // The swatch colour depends on the constant's chapter compared in lower case, so
                // "Physics" and "physics" match alike; any other chapter keeps the yellow default.
                switch (value.Nomen.Chapter.ToLowerInvariant())
                {
                    case "mathematics": colour = OpenColor.Pink7; break;
                    case "geometry": colour = OpenColor.Blue2; break;
                    case "textual": colour = OpenColor.Gray3; break;
                    case "physics": colour = OpenColor.Lime7; break;
                }
                context.Graphics.FillRectangle(colour, bounds);

                // The icon goes into the largest square inside the bounds, inset by 2 on each
                // side; when there is no icon, only the swatch is drawn.
                var inner = bounds.ToInnerSquare();
                var area = inner.AdjustSides(-2);

                var icon = value?.Icon;
                if (icon is null) return;

                icon.Draw(new IconContext(context, area, colour));
            }
        }
        #endregion
        void OnConstantSelected(Constant c)
        {
            Owner.Constant = c;
            Owner.Expire();
            Owner.Document?.Solution.Start();
        }
    }
}
