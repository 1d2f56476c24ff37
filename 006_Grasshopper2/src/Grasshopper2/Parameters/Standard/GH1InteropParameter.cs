using System;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Interop;
using static Grasshopper2.Interop.Grasshopper1;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard
{
    /// <summary>
    /// A generic parameter that wraps a Grasshopper 1.0 parameter of unknown type
    /// </summary>
    [Author("ObleDor")]
    [IoId("00000000-4b71-4c0d-9f5a-2d1e7c86a0f3")]
    public sealed class GH1InteropParameter
      : GenericParameter
    {
        /// <summary>
        /// Initializes a new instance of the GH1InteropParameter class with default values.
        /// </summary>
        /// <remarks>This constructor creates a parameter with no predefined name or description and
        /// hidden rank. Use this constructor when you need to instantiate the parameter without initial
        /// configuration. The default access type is Access.Tree.</remarks>
        public GH1InteropParameter()
          : base(new Nomen(string.Empty, string.Empty, string.Empty, string.Empty, 0, Rank.Hidden))
        {
        }
        /// <summary>
        /// Initializes a new instance of the GH1InteropParameter class using the specified Grasshopper 1.0
        /// parameter wrapper.
        /// </summary>
        /// <remarks>Use this constructor to integrate Grasshopper 1.0 parameters into environments that
        /// target Grasshopper 2.0, enabling seamless interoperability between the two systems.</remarks>
        /// <param name="wrapper">The Grasshopper 1.0 parameter interface to wrap. This enables interoperability between Grasshopper 1.0 and 2.0
        /// parameter models.</param>
        public GH1InteropParameter(IGH_Param wrapper) : this()
        {
            // Save all the relevant data from the wrapped object in a way that will allow us to
            // reconstruct it later.
            Grasshopper1Id = wrapper.ComponentId;
            // The state is captured before the name and instance details are moved across; on
            // failure it is null.
            Grasshopper1State = SaveState(wrapper);
            Grasshopper1Name = wrapper.Name ?? string.Empty;
            Grasshopper1Icon = wrapper.Icon;

            // Transfer the name, type, and instance information to the new hosting object.
            wrapper.TransferObjectName(this);
            // The Grasshopper 1.0 name is kept and the info gains a note that this is an interop
            // parameter.
            ModifyNameAndInfo(Grasshopper1Name,
              $"{wrapper.Info}{Environment.NewLine}{Environment.NewLine}This is a Grasshopper 1.0 interop parameter.");
            wrapper.TransferInstanceId(this);
            wrapper.TransferModifiers(this);
        }

        /// <inheritdoc />
        public override void Store(IWriter writer)
        {
            // Id, state and name are always written because the reader constructor reads all three
            // without checking; only the icon is optional.
            writer.Guid128(nameof(Grasshopper1Id), Grasshopper1Id);
            writer.String(nameof(Grasshopper1State), Grasshopper1State);
            writer.String(nameof(Grasshopper1Name), Grasshopper1Name);
            if (Grasshopper1Icon is not null)
                writer.EtoBitmap(nameof(Grasshopper1Icon), Grasshopper1Icon);
            base.Store(writer);
        }
        /// <summary>
        /// Instantiate a new instance from a reader.
        /// </summary>
        /// <param name="reader">Reader</param>
        public GH1InteropParameter(IReader reader) : base(reader)
        {
            Grasshopper1Id = reader.Guid128(nameof(Grasshopper1Id));
            Grasshopper1State = reader.String(nameof(Grasshopper1State));
            Grasshopper1Name = reader.String(nameof(Grasshopper1Name));
            if (reader.HasItem(nameof(Grasshopper1Icon)))
                Grasshopper1Icon = reader.EtoBitmap(nameof(Grasshopper1Icon));
        }
        private static string SaveState(IGH_DocumentObject wrapper)
        {
            try
            {
                // SaveState is resolved at run time on the underlying Grasshopper 1.0 object, so a
                // missing member surfaces as an exception, which is logged here.
                return ((dynamic)wrapper.UnderlyingObject).SaveState();
            }
            catch(Exception e)
            {
                Diagnostics.Logger.Add(e, $"{nameof(GH1InteropParameter)}.{nameof(SaveState)}()");
                return default!;
            }
        }

        /// <summary>
        /// Gets the Grasshopper 1 parameter id.
        /// </summary>
        public Guid Grasshopper1Id { get; }
        /// <summary>
        /// Gets the Grasshopper 1 parameter state. 
        /// This is internal to the Grasshopper 1 parameter.
        /// </summary>
        public string Grasshopper1State { get; }
        /// <summary>
        /// Gets the Grasshopper 1 name.
        /// </summary>
        public string Grasshopper1Name { get; }
        /// <summary>
        /// Gets the Grasshopper 1 parameter icon.
        /// </summary>
        public global::Eto.Drawing.Bitmap? Grasshopper1Icon { get; }
        /// <inheritdoc/>
        protected override IIcon IconInternal => new InteropIcon(this);
        /// <inheritdoc />
        protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
        {
            var data = intermediateResult.Tree();
            // Empty data never reaches the hosted Grasshopper 1.0 parameter.
            if (data is null || data.ItemCount == 0)
                return intermediateResult;

            try
            {
                // The hosted parameter is handed the stored id and state together with the tree;
                // its output and messages replace the intermediate result.
                var result = Grasshopper1.Instance.IterateParameter(Grasshopper1Id, Grasshopper1State, data, out var messages);
                intermediateResult.SetTree(result);
                intermediateResult.AddMessages(messages);
            }
            catch(Exception e)
            {
                Diagnostics.Logger.Add(e, $"{nameof(GH1InteropParameter)}.{nameof(ProcessResult)}()");
                // Failures become an error message on the result, not an exception, so the
                // solution keeps running with the data left unprocessed.
                intermediateResult.AddMessage(Message.Error("Interop Failure", $"The hosted Grasshopper 1.0 parameter could not process this data. {e.Message}"));
            }
            return intermediateResult;
        }

        private sealed class InteropIcon : AbstractIcon
        {
            public InteropIcon(GH1InteropParameter parameter) : base(IconType.Code) => Parameter = parameter;
            private GH1InteropParameter? Parameter { get; }
            protected override void DrawInternal(IconContext context)
            {
                // Without a saved bitmap a question mark is drawn in its place.
                if (Parameter?.Grasshopper1Icon is { } img)
                    context.Context.Graphics.DrawImage(img, context.Frame);
                else context.Context.Graphics.DrawCenteredText(context.Frame.Center, Eto.Drawing.StandardFonts.Serif(Eto.Drawing.FontSize.Large), context.Background.Contrast(0.8f), "?");
            }
        }
    }
}
