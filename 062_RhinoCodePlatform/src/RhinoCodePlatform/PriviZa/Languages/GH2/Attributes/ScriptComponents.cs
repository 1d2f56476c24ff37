/*
 * Defines Grasshopper 2 script components for C#, Python 3, IronPython 2 and a language-agnostic
 * runner, migrators that turn Grasshopper 1 script components and their variable parameters into
 * them, and an assertion parameter that checks boolean trees. A migrator matched by its
 * Grasshopper 1 id builds the new component through a language-specific factory, copies the script
 * settings, replaces the component's script variable parameters with migrated ones whose
 * converters are remapped, and then runs parameter maintenance. During a solution the assertion
 * parameter converts its input to booleans, emits one error per false item and stores a pass flag.
 * Its attributes read that flag to draw a coloured PASS, FAIL or SKIP slab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;
using RhinoCodePlatform.GH1.IO;
using RhinoCodePlatform.PriviZa.Languages.GH2;
using RhinoCodePlatform.PriviZa.Languages.GH2.Attributes;
using RhinoCodePlatform.PriviZa.Languages.GH2.Converters;
using ScriptComponents.Parameters;
using Font = Eto.Drawing.Font;
using SolutionData = Grasshopper2.Doc.SolutionData;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Attributes
{
	/// <summary>
	/// Progress callback for contextual script attributes; unlike the plain handler below it also
	/// passes a Guid alongside the progress value and message.
	/// </summary>
	public delegate void ScriptComponentAttributes_ContextualHandler(ScriptComponentAttributes_Contextual attribs, Guid id, float progress, string message);
	public delegate void ScriptComponentAttributesHandler(ScriptComponentAttributes attribs, float progress, string message);
}
namespace RhinoCodePlatform.PriviZa.Languages.GH2.Converters
{
	/// <summary>
	/// Chooses whether a twig converter acts on the whole collection of a twig or on a single item.
	/// </summary>
	public enum TwigConverterTarget
	{
		Collection,
		Item
	}
	internal enum ExpandKind
	{
		Item,
		Dictionary,
		Enumerable
	}
}
namespace ScriptComponents.Components
{
    using Grasshopper2 = RhinoCodePlatform.PriviZa.Languages.GH2.Grasshopper2;

    /// <summary>
    /// Binds the shared language component base to C#: the parameterless constructor makes a fresh
    /// component, and the reader constructor restores a saved one with the language fixed to C#.
    /// </summary>
    [IoId("00000000-09d7-48c4-819a-63d618da60c8")]
    [Author("Sam Doe")]
    public sealed class CSharpComponent : BaseLanguageComponent
    {
        /// <summary>
        /// Without a source argument the component starts from the stock C# script template text.
        /// </summary>
        public static Component Create(string title)
        {
            return Create<CSharpComponent>(title, Grasshopper2Script.CSScript.Text);
        }

        public static Component Create(string title, string source)
        {
            return Create<CSharpComponent>(title, source);
        }

        public CSharpComponent() : base(LanguageSpec.CSharp, new Nomen("C# Script", "C# scripting component", "Maths", "Script", 1, Rank.Vital, null))
        {
        }

        public CSharpComponent(IReader reader) : base(LanguageSpec.CSharp, reader)
        {
        }
    }

    /// <summary>
    /// Shared Grasshopper 1 migration for script components; subclasses supply only the Grasshopper
    /// 1 id they answer for and a factory that builds the matching Grasshopper 2 component.
    /// </summary>
    public abstract class MigrateGh1ScriptComponent : IMigrateComponent, IMigrateBase
    {
        Guid IMigrateBase.Grasshopper1Id => this.GetGuid();

        /// <summary>
        /// Fails with a MigrationException unless the old component wraps a script object. It then
        /// copies the title, source, marshalling flags and output options, rebuilds inputs and
        /// outputs, and carries the object name across.
        /// </summary>
        IDocumentObject IMigrateComponent.Migrate(IGH_Component gh1Component)
        {
            IScriptObject scriptObject;
            if ((scriptObject = (gh1Component.UnderlyingObject as IScriptObject)) == null)
            {
                throw new MigrationException("'" + gh1Component.Name + "' is not a RhinoCode script component.");
            }
            // A blank or whitespace nickname falls back to the component name, e.g. NickName "  "
            // gives the title gh1Component.Name.
            string title = string.IsNullOrWhiteSpace(scriptObject.NickName) ? gh1Component.Name : scriptObject.NickName;
            string text = scriptObject.Text ?? string.Empty;
            // The cast requires the factory result to derive from BaseScriptComponent; any other
            // Component type throws InvalidCastException here.
            BaseScriptComponent component = (BaseScriptComponent)this.CreateComponent(scriptObject.LanguageSpec, title, text);
            ((IScriptComponent)component).MarshInputs = scriptObject.MarshInputs;
            ((IScriptComponent)component).MarshOutputs = scriptObject.MarshOutputs;
            ((IScriptComponent)component).MarshGuids = scriptObject.MarshGuids;
            ((IScriptObject)component).CaptureOutput = scriptObject.CaptureOutput;
            ((IScriptObject)component).GraftOutput = scriptObject.GraftOutput;
            // Inputs are transferred before outputs, and the script's language is passed so that
            // converters are looked up for that language rather than for any language.
            MigrateGh1ScriptVariableParameter.TransferParameters(gh1Component, component, Side.Input, scriptObject.LanguageSpec);
            MigrateGh1ScriptVariableParameter.TransferParameters(gh1Component, component, Side.Output, scriptObject.LanguageSpec);
            // Runs only after both sides are rebuilt, so the component reconciles its variable
            // parameters against the final set.
            component.VariableParameterMaintenance();
            gh1Component.TransferObjectName(component);
            return component;
        }

        protected abstract Guid GetGuid();

        protected abstract Component CreateComponent(LanguageSpec langSpec, string title, string source);
    }

    public sealed class MigrateGh1ScriptVariableParameter : IMigrateParameter, IMigrateBase
    {
        /// <summary>
        /// Clears every ScriptVariableParameter on one side of the new component, then appends one
        /// migrated parameter per Grasshopper 1 script parameter, keeping their order. Parameters
        /// of other types on that side are left where they are.
        /// </summary>
        public static void TransferParameters(IGH_Component gh1Component, BaseScriptComponent gh2Component, Side side, LanguageSpec langSpec)
        {
            bool isInput = side == Side.Input;
            // GetParams returns an array copy, so removing parameters inside this loop does not
            // alter the sequence being enumerated.
            foreach (ScriptVariableParameter scriptVariableParameter in MigrateGh1ScriptVariableParameter.GetParams(gh2Component, side))
            {
                if (isInput)
                {
                    gh2Component.Parameters.RemoveInput(gh2Component.Parameters.IndexOfInput(scriptVariableParameter), null);
                }
                else
                {
                    gh2Component.Parameters.RemoveOutput(gh2Component.Parameters.IndexOfOutput(scriptVariableParameter), null);
                }
            }
            int count = isInput ? gh1Component.InputCount : gh1Component.OutputCount;
            for (int i = 0; i < count; i++)
            {
                IGH_Param gh1Param = isInput ? gh1Component.Input(i) : gh1Component.Output(i);
                IScriptParameter scriptParameter;
                // Grasshopper 1 parameters that are not script parameters are skipped without any
                // message.
                if ((scriptParameter = (gh1Param.UnderlyingObject as IScriptParameter)) != null)
                {
                    ScriptVariableParameter scriptVariableParameter;
                    // Only the first object produced by the parameter's own migration is used; if
                    // it is not a ScriptVariableParameter, the parameter is dropped.
                    if ((scriptVariableParameter = (gh1Param.Migrate().FirstOrDefault<IDocumentObject>() as ScriptVariableParameter)) != null)
                    {
                        ((IScriptParameter)scriptVariableParameter).Converter = MigrateConverter(langSpec, scriptParameter.Converter);
                        // Using the current count as the index appends at the end; e.g. with
                        // Grasshopper 1 inputs x and y and no other inputs left, x lands at 0 and
                        // y at 1.
                        int index = isInput ? gh2Component.Parameters.InputCount : gh2Component.Parameters.OutputCount;
                        if (isInput)
                        {
                            gh2Component.Parameters.AddInput(scriptVariableParameter, index, null);
                        }
                        else
                        {
                            gh2Component.Parameters.AddOutput(scriptVariableParameter, index, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Filters one side's parameters down to script variable parameters and copies them into a
        /// new array.
        /// </summary>
        public static ScriptVariableParameter[] GetParams(BaseScriptComponent gh2Component, Side side)
        {
            return ((side == Side.Input) ? gh2Component.Parameters.Inputs : gh2Component.Parameters.Outputs)
                .OfType<ScriptVariableParameter>()
                .ToArray<ScriptVariableParameter>();
        }

        /// <summary>
        /// Maps a Grasshopper 1 converter to its Grasshopper 2 counterpart: known ids first, then a
        /// lookup by language and target type, falling back to PearConverter.
        /// </summary>
        public static IParamValueConverter MigrateConverter(LanguageSpec langSpec, IParamValueConverter converter)
        {
            // A null language becomes Any, so the lookup below always has a spec to match against.
            langSpec = (langSpec ?? LanguageSpec.Any);
            if (converter == null)
            {
                // A parameter without a converter gets the default PearConverter.
                return Grasshopper2.PearConverter;
            }
            Guid guid = converter.Id.Id;
            if (GH_ArchiveIO.GH1GooConverter == guid)
            {
                return Grasshopper2.PearConverter;
            }
            if (GH_ArchiveIO.GH1PythonDynamicConverter == guid)
            {
                return Grasshopper2.PythonDynamicConverter;
            }
            if (GH_ArchiveIO.GH1FilePathConverter == guid)
            {
                return Grasshopper2.FilePathConverter;
            }
            if (GH_ArchiveIO.GH1CastConverter == guid)
            {
                // A cast converter keeps the old converter's target type.
                return new CastConverter(converter.TargetType);
            }
            if (GH_ArchiveIO.GH1MissingConverter == guid)
            {
                // A missing converter keeps its id and text, so the unresolved reference survives
                // migration.
                return new MissingConverter(guid, converter.ToString());
            }
            IParamValueConverter result;
            // For any other converter, this asks for a registered converter matching the language
            // and the old target type.
            if (Grasshopper2.TryGetConverter(langSpec, converter.TargetType.Type, out result))
            {
                return result;
            }
            return Grasshopper2.PearConverter;
        }

        Guid IMigrateBase.Grasshopper1Id
        {
            get
            {
                return GH_ArchiveIO.GH1ScriptVariable;
            }
        }

        /// <summary>
        /// Migrates a single script variable parameter outside a component; its converter is mapped
        /// with a null language, which MigrateConverter treats as Any.
        /// </summary>
        IDocumentObject IMigrateParameter.Migrate(IGH_Param parameter)
        {
            ScriptVariableParameter newParam = new ScriptVariableParameter();
            IScriptParameter scriptParameter;
            // When the old parameter is not a script parameter, a default ScriptVariableParameter
            // is returned with none of its settings copied.
            if ((scriptParameter = (parameter.UnderlyingObject as IScriptParameter)) != null)
            {
                ((IScriptParameter)newParam).VariableName = (scriptParameter.VariableName ?? string.Empty);
                ((IScriptParameter)newParam).Access = scriptParameter.Access;
                ((IScriptParameter)newParam).Converter = MigrateConverter(null, scriptParameter.Converter);
                newParam.ExpandsItems = scriptParameter.ExpandsItems;
            }
            return newParam;
        }
    }

    public sealed class MigrateGh1ComponentCSharp : MigrateGh1ScriptComponent
    {
        protected override Guid GetGuid()
        {
            return GH_ArchiveIO.GH1ScriptComponentCSharp;
        }

        protected override Component CreateComponent(LanguageSpec langSpec, string title, string source)
        {
            return CSharpComponent.Create(title, source);
        }
    }

    public sealed class MigrateGh1ComponentPython3 : MigrateGh1ScriptComponent
    {
        protected override Guid GetGuid()
        {
            return GH_ArchiveIO.GH1ScriptComponentPython3;
        }

        protected override Component CreateComponent(LanguageSpec langSpec, string title, string source)
        {
            return Python3Component.Create(title, source);
        }
    }

    public sealed class MigrateGh1ComponentIronPython2 : MigrateGh1ScriptComponent
    {
        protected override Guid GetGuid()
        {
            return GH_ArchiveIO.GH1ScriptComponentIronPython2;
        }

        protected override Component CreateComponent(LanguageSpec langSpec, string title, string source)
        {
            return IronPython2Component.Create(title, source);
        }
    }

    /// <summary>
    /// Handles the language-neutral Grasshopper 1 script component by choosing the Grasshopper 2
    /// component from the language stored in the script.
    /// </summary>
    public sealed class MigrateGh1ComponentGeneric : MigrateGh1ScriptComponent
    {
        protected override Guid GetGuid()
        {
            return GH_ArchiveIO.GH1ScriptComponentGeneric;
        }

        protected override Component CreateComponent(LanguageSpec langSpec, string title, string source)
        {
            // Checked in this order: C#, Python 3, then Python 2; the first match wins.
            if (LanguageSpec.CSharp.Matches(langSpec))
            {
                return CSharpComponent.Create(title, source);
            }
            if (LanguageSpec.Python3.Matches(langSpec))
            {
                return Python3Component.Create(title, source);
            }
            if (LanguageSpec.Python2.Matches(langSpec))
            {
                return IronPython2Component.Create(title, source);
            }
            // Unmatched languages get the generic runner; a null language leaves the Any language
            // set by ScriptComponent.Create.
            ScriptComponent scriptComponent = (ScriptComponent)ScriptComponent.Create(title, source);
            if (langSpec != null)
            {
                ((IScriptComponent)scriptComponent).LanguageSpec = langSpec;
            }
            return scriptComponent;
        }
    }

    [IoId("00000000-e7ef-4257-bf78-8cad76484ddc")]
    [Author("Sam Doe")]
    public sealed class IronPython2Component : BaseLanguageComponent
    {
        public static Component Create(string title)
        {
            return Create<IronPython2Component>(title, Grasshopper2Script.PY2Script.Text);
        }

        public static Component Create(string title, string source)
        {
            return Create<IronPython2Component>(title, source);
        }

        public IronPython2Component() : base(LanguageSpec.Python2, new Nomen("IronPython 2 Script", "IronPython 2 scripting component", "Maths", "Script", 1, Rank.Normal, null))
        {
        }

        public IronPython2Component(IReader reader) : base(LanguageSpec.Python2, reader)
        {
        }
    }

    public sealed class LanguageReadonlyException : LanguageException
    {
        /// <summary>
        /// The message embeds the language spec's string form, e.g. Component language "X" is
        /// readonly.
        /// </summary>
        public LanguageReadonlyException(LanguageSpec languageSpec) : base(string.Format("Component language \"{0}\" is readonly", languageSpec))
        {
        }
    }

    [IoId("00000000-33f7-4221-9706-35b3266bbc0c")]
    [Author("Sam Doe")]
    public sealed class Python3Component : BaseLanguageComponent
    {
        public static Component Create(string title)
        {
            return Create<Python3Component>(title, Grasshopper2Script.PY3Script.Text);
        }

        public static Component Create(string title, string source)
        {
            return Create<Python3Component>(title, source);
        }

        public Python3Component() : base(LanguageSpec.Python3, new Nomen("Python 3 Script", "Python 3 scripting component", "Maths", "Script", 1, Rank.Vital, null))
        {
        }

        public Python3Component(IReader reader) : base(LanguageSpec.Python3, reader)
        {
        }
    }

    [IoId("00000000-9514-4e72-86eb-f1e833b52b83")]
    [Author("Sam Doe")]
    public sealed class ScriptComponent : BaseScriptComponent
    {
        /// <summary>
        /// Languages are initialised to Any before the script is set, so the script is attached to
        /// a context that already has its language list.
        /// </summary>
        public static Component Create(string title, string source)
        {
            ScriptComponent scriptComponent = new ScriptComponent();
        
            scriptComponent.Context.InitLanguages(LanguageSpec.Any, null);
            scriptComponent.Context.SetScript(new Grasshopper2Script(source)
            {
                Title = title
            });
            return scriptComponent;
        }

        public ScriptComponent() : base(new Nomen("Run Script", "Edit and run scripts in any supported language.", "Maths", "Script", 1, Rank.Obscure, null))
        {
            // Every constructor gives the component its own ScriptContext bound to itself.
            Context = new ScriptContext(this);
        }

        public ScriptComponent(IReader reader) : base(reader)
        {
            // The context is created after the base constructor has read from the reader, then
            // reads its own state from that same reader.
            Context = new ScriptContext(this);
            Context.Read(reader);
        }
    }

    [IoId("00000000-94d4-407f-b522-7a5f103b2e78")]
    [Author("Sam Doe")]
    public sealed class AssertParameter : Parameter
    {
        /// <summary>
        /// Takes the whole tree in one pass and starts with the short user name "AT", which also
        /// suppresses the name prefix on messages.
        /// </summary>
        public AssertParameter() : base(new Nomen("Assert True", "Assert if all items in input tree are True", "Maths", "Script", 1, Rank.Obscure, null), Access.Tree)
        {
            base.UserName = AssertParameter.DefaultUserName;
        }

        public AssertParameter(IReader reader) : base(reader)
        {
        }

        protected override IAttributes CreateAttributes()
        {
            return new AssertParameter.AssertParameterAttributes(this);
        }

        /// <summary>
        /// Returns null, so this parameter offers no type assistant.
        /// </summary>
        public override ITypeAssistant TypeAssistantWeak
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The input panel shows only the user name and the state inputs.
        /// </summary>
        public override void AppendToInputPanel(InputPanel panel)
        {
            base.AppendUserNameInput(panel);
            base.AppendStateInput(panel, true, true);
        }

        /// <summary>
        /// Converts the incoming tree to booleans, adds one error per false item and returns the
        /// converted tree as this parameter's data. AssertTrue ends up true only when the tree is
        /// non-empty, converts to booleans and holds no false item.
        /// </summary>
        protected override SolutionData ProcessResult(Solution solution, SolutionData data)
        {
            // The flag is cleared first, so a thrown exception during evaluation leaves the
            // parameter showing failure.
            this.AssertTrue = false;
            DateTime utcNow = DateTime.UtcNow;
            ITree tree = data.Tree();
            SolutionData solutionData = SolutionData.Empty(solution.Id);
            // An empty tree cannot pass: with ItemCount 0 the flag starts false, and no item can
            // raise it.
            bool allTrue = tree.ItemCount > 0;
            Tree<bool> bools;
            if ((bools = tree.TryConvert<bool>()) != null)
            {
                List<Message> messages = new List<Message>();
                foreach (Path path in tree.Paths)
                {
                    Twig<bool> twig = bools.Twigs[path];
                    // Counts positions within the current twig, so each message names the path
                    // together with the position of the false item.
                    int index = 0;
                    foreach (bool item in twig.Items)
                    {
                        if (!item)
                        {
                            string prefix = base.UserName + ": ";
                            string message = string.Format("Expected True, Received False - {0}", path + index);
                            // With the default user name no prefix is added; a renamed parameter,
                            // e.g. "Check", prefixes each message with "Check: ".
                            if (base.UserName == AssertParameter.DefaultUserName)
                            {
                                prefix = string.Empty;
                            }
                            messages.Add(Message.Error(prefix + message, string.Empty));
                        }
                        // One false item is enough to fail; e.g. [true, false, true] leaves
                        // allTrue false and yields one error.
                        allTrue &= item;
                        index++;
                    }
                }
                // The result time is the elapsed time since utcNow was taken, and the output holds
                // the converted bool tree.
                solutionData = SolutionData.FromData(solution.Id, DateTime.UtcNow - utcNow, bools);
                solutionData.AddMessages(messages.ToArray());
            }
            this.AssertTrue = allTrue;
            // The display is expired so the attributes redraw with the new pass or fail state.
            base.ExpireDisplay();
            return solutionData;
        }

        private const string DefaultName = "Assert True";

        private const string DefaultUserName = "AT";

        /// <summary>
        /// Written by ProcessResult and read by the attributes when drawing.
        /// </summary>
        internal bool AssertTrue;

        /// <summary>
        /// Draws the parameter as a fixed-size coloured slab labelled PASS, FAIL or SKIP, with one
        /// input and one output grip at mid-height.
        /// </summary>
        private sealed class AssertParameterAttributes : ParameterAttributes<AssertParameter>
        {
            public AssertParameterAttributes(AssertParameter owner) : base(owner)
            {
            }

            /// <summary>
            /// Left empty because the layout below never depends on content, so there is nothing to
            /// invalidate.
            /// </summary>
            public override void InvalidateLayout()
            {
            }

            public override void Layout(Shape shape)
            {
                // Always 128 by 64 units from the pivot, regardless of name or data.
                base.Bounds = new RectangleF(base.Pivot.X, base.Pivot.Y, 128f, 64f);
            }

            public override PointF Inlet
            {
                get
                {
                    return base.Bounds.MiddleLeft;
                }
            }

            public override PointF Outlet
            {
                get
                {
                    return base.Bounds.MiddleRight;
                }
            }

            protected override void Draw(Context context, Skin skin, Capsule capsule)
            {
                capsule.AddInputPlug(this.Inlet.Y, default(GripKind));
                capsule.AddOutputPlug(this.Outlet.Y, default(GripKind));
                capsule.DrawGrips(context.Graphics, skin);
                string text;
                Color color;
                // An owner whose activity is the enum's default value is drawn as SKIP in grey
                // rather than being judged by AssertTrue.
                if (base.Owner.Activity == default(ObjectActivity))
                {
                    text = "SKIP";
                    color = (base.Owner.Selected ? OpenColor.Gray6 : OpenColor.Gray5);
                }
                else
                {
                    text = (base.Owner.AssertTrue ? "PASS" : "FAIL");
                    // Selected objects use the next shade: Lime6 rather than Lime5 for a pass, and
                    // Red9 rather than Red8 for a fail.
                    color = (base.Owner.AssertTrue ? (base.Owner.Selected ? OpenColor.Lime6 : OpenColor.Lime5) : (base.Owner.Selected ? OpenColor.Red9 : OpenColor.Red8));
                }
                context.Graphics.DrawShape(capsule.Slab, new Shade(color));
                // Below half zoom only the coloured slab is drawn; the label would be too small to
                // read.
                if (context.Zoom < 0.5f)
                {
                    return;
                }
                Font font = skin.Shape.FontWord;
                // The label uses the skin's word font at twice its size in italics; both the font
                // and the brush are disposed after drawing.
                using (Font largeFont = font.Resize(font.Size * 2f).Italicize())
                using (SolidBrush brush = new SolidBrush(Colors.White))
                {
                    SizeF sizeF = context.Graphics.MeasureString(largeFont, text);
                    // Centres the text in the bounds; e.g. a 40-unit-wide label in the 128-unit
                    // box starts 44 units from the left edge.
                    float x = base.Bounds.X + (base.Bounds.Width - sizeF.Width) / 2f;
                    float y = base.Bounds.Y + (base.Bounds.Height - sizeF.Height) / 2f;
                    context.Graphics.DrawText(largeFont, brush, x, y, text);
                }
            }

            private const int DefaultWidth = 128;

            private const int DefaultHeight = 64;
        }
    }
}

namespace Grasshopper2.Types
{
	/// <summary>
	/// Distinguishes missing data caused by an error from missing data caused by a debug stop.
	/// </summary>
	public enum MissingDataReason
	{
		Error,
		DebugStop
	}
}

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Contexts
{
	/// <summary>
	/// Exposes the data access object to code that runs within a Grasshopper 2 solution context.
	/// </summary>
	public interface IGrasshopper2ProcessContext
	{
		IDataAccess DataAccess { get; }
	}
}
