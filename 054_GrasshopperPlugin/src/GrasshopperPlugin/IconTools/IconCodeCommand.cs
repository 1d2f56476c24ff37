/*
 * Implements a Rhino command that opens the icon code editor and fills it with C# source. A string
 * stored under the "InitialCode" setting is used as it is. Otherwise a CodeBuilder assembles a
 * template for a sealed AbstractIcon subclass line by line, and nested using blocks over Scope and
 * Indent mark where each level of the generated code begins and ends. The resulting text is
 * assigned to the editor's Code property, and the command reports success.
 */
using System;
using Grasshopper2.UI.Icon;
using Grasshopper2.Types;
using Grasshopper2.Expressions;
using Grasshopper2.Extensions;
using Eto.Drawing;
using Rhino.Commands;
using Rhino;

namespace GrasshopperPlugin.IconTools
{
    /// <summary>
    /// Opens the icon code editor, using stored initial code or else a template for custom GH2 icons.
    /// </summary>
    [System.Runtime.InteropServices.Guid("7AF69646-5D4F-4177-A059-CB0DA9985027")]
    public class IconCodeCommand : Grasshopper2AbstractCommand
    {
        /// <summary>
        /// Rhino uses this as the command name typed at the command line.
        /// </summary>
        public override string EnglishName => "GH2IconCoder";

        /// <summary>
        /// Every path through this method returns Result.Success, since no branch cancels or fails.
        /// </summary>
        protected override Result Run(RhinoDoc doc, RunMode mode)
        {
            // The template is built only when the setting is missing. It is not saved back here,
            // so each run without a stored value rebuilds it.
            if (!Settings.TryGetString("InitialCode", out var code))
            {
                // The builder collects lines until ToString turns them into one text.
                var b = new CodeBuilder();
                b.AddLine("using System;");
                b.AddLine("using Eto.Drawing;");
                b.AddLine("using Grasshopper2.Types;");
                b.AddLine("using Grasshopper2.Eto.Drawing;");
                b.AddLine("using Grasshopper2.UI.Icon;");
                b.AddLine("using Grasshopper2.Extensions;");
                // An AddLine call with no argument emits an empty line, separating the using
                // directives from the namespace.
                b.AddLine();

                b.AddLine("namespace MyIcons");
                // Each Scope is held open by a using block, and disposing it ends that level.
                // Namespace, class and method form three nested scopes that close innermost first.
                using (b.Scope())
                {
                    b.AddLine("/// <summary>");
                    b.AddLine("/// Custom icon class.");
                    b.AddLine("/// </summary>");
                    b.AddLine("public sealed class MyIcon : AbstractIcon");
                    using (b.Scope())
                    {
                        b.AddLine("// You can provide any number of public properties and methods that pertain to your icon.");
                        b.AddLine("public bool HasErrors { get; set; }");
                        b.AddLine("public bool HasWarnings { get; set; }");
                        b.AddLine();

                        // The generated constructor passes IconType.Code to the AbstractIcon base.
                        b.AddLine("public MyIcon() : base(IconType.Code) { }");
                        b.AddLine("protected override void DrawInternal(IconContext context)");
                        using (b.Scope())
                        {
                            b.AddLine("// The context can tell you details about the situation into which this");
                            b.AddLine("// icon is being drawn, such as zoom level and framing.");
                            b.AddLine("float zoom = context.Zoom;");
                            b.AddLine("RectangleF frame = context.Frame;");
                            b.AddLine();

                            b.AddLine("// The context allows you to get at some special colours, that depend either");
                            b.AddLine("// on app settings or icon context (hence \"context\"). Special colours includes");
                            b.AddLine("// back and foreground, messaging colours, selected states, and other colours");
                            b.AddLine("// from the shared UI palette.");
                            b.AddLine("Color error = context.ResolveSpecialColour(SpecialColour.Error);");
                            b.AddLine("Color warning = context.ResolveSpecialColour(SpecialColour.Warning);");
                            b.AddLine("Color background = context.ResolveSpecialColour(SpecialColour.Background);");
                            b.AddLine("Color foreground = context.ResolveSpecialColour(SpecialColour.ForegroundStark);");
                            b.AddLine();

                            b.AddLine("// Algorithmic icons typically draw themselves directly into frame-space,");
                            b.AddLine("// but you choose to set up a transformation from an origin-bound rectangle");
                            b.AddLine("// to the frame. This allows you to use the context.Transform() methods.");
                            // The generated icon maps a 12 by 12 unit space onto the frame, so the
                            // geometry below is written in those units.
                            b.AddLine("context.SetupTransform(new SizeF(12, 12));");
                            b.AddLine();

                            b.AddLine("// Define some geometry within the 12x12 icon frame.");
                            // All three discs sit at x = 6, which is the horizontal centre of the
                            // box (4 + 4 / 2). Their y values of 3, 6 and 9 fall inside the box's
                            // vertical span, which runs from 1 to 11.
                            b.AddLine("CircleF disc0 = new CircleF(6, 3, 1.0f);");
                            b.AddLine("CircleF disc1 = new CircleF(6, 6, 1.0f);");
                            b.AddLine("CircleF disc2 = new CircleF(6, 9, 1.0f);");
                            b.AddLine("RectangleF box = new RectangleF(4, 1, 4, 10);");
                            b.AddLine();

                            // The geometry is transformed only after SetupTransform has been
                            // called in the generated code.
                            b.AddLine("// Transform geometry into the graphics frame.");
                            b.AddLine("disc0 = context.Transform(disc0);");
                            b.AddLine("disc1 = context.Transform(disc1);");
                            b.AddLine("disc2 = context.Transform(disc2);");
                            b.AddLine("box = context.Transform(box);");
                            b.AddLine();

                            b.AddLine("// The IconContext provides access to the GraphicsContext, which in turn");
                            b.AddLine("// provides access to the actual graphics drawing object. The GraphicsContext");
                            b.AddLine("// can tell you about whether we're drawing to a control, or a bitmap, and it");
                            b.AddLine("// also provides ways to animate values over time and automatically schedule");
                            b.AddLine("// redraws required for smooth animations.");
                            b.AddLine("Graphics graphics = context.Context.Graphics;");
                            b.AddLine();

                            b.AddLine("// Draw the shapes using the standard Eto methods or Grasshopper Extensions.");
                            // The corner radius is half the height of the transformed box, so it
                            // scales with the frame rather than staying in 12-unit terms.
                            b.AddLine("using (var outline = box.ToRoundedRectangle(box.Height / 2))");
                            // Indent, unlike Scope, only indents the following line. This suits a
                            // using or if statement whose single body line has no braces.
                            using (b.Indent())
                                b.AddLine("graphics.FillPath(foreground, outline);");
                            b.AddLine();

                            // When both flags are set, the top disc shows red for errors and the
                            // middle disc shows the warning colour.
                            b.AddLine("if (HasErrors)");
                            using (b.Indent())
                                b.AddLine("graphics.FillCircle(error, disc0);");
                            b.AddLine();

                            b.AddLine("if (HasWarnings)");
                            using (b.Indent())
                                b.AddLine("graphics.FillCircle(warning, disc1);");
                            b.AddLine();

                            // The bottom disc is filled only when neither flag is set, so it never
                            // appears together with either message disc.
                            b.AddLine("if (!HasErrors && !HasWarnings)");
                            using (b.Indent())
                                b.AddLine("graphics.FillCircle(Colors.MediumAquamarine, disc2);");
                        }
                    }
                }
                // ToString is called after every scope has been disposed, so the text for the
                // closed levels is already included.
                code = b.ToString();
            }

            // ShowForm returns the editor control, and its Code is set to either the stored text
            // or the generated text.
            IconCodeEditorControl.ShowForm().Code = code;

            return Result.Success;
        }
    }
}
