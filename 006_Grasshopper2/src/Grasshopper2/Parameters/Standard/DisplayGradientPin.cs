/*
 * Defines a pin type that carries a Gradient for overriding display colours. Its pin type id is
 * the IoId read once from its own attribute, so the IO identifier and the pin id stay the same
 * value.
 */
using System;
using System.ComponentModel.Design.Serialization;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Conversion;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using static Grasshopper2.Prose;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;

namespace Grasshopper2.Parameters.Standard
{
    [IoId("00000000-3b8b-487e-a24a-2083f73e3386")]
    [Author("JaneDoe")]
    public sealed class DisplayGradientPin : Pin<Gradient>
    {
        /// <summary>
        /// The default constructor sets the user name to "grad"; the reader constructor does not
        /// assign UserName.
        /// </summary>
        public DisplayGradientPin()
            : base(new Nomen
                   (
                       "Display Gradient",
                       "A colour gradient override used for customising display.",
                       "Params", "Util",
                       100, Rank.Obscure
                   ))
        {
            UserName = "grad";
        }

        #region I/O

        public DisplayGradientPin(IReader reader) : base(reader) { }

        #endregion

        /// <summary>
        /// Every instance reports the same static Id as its pin type.
        /// </summary>
        public override Guid PinTypeId => Id;

        /// <summary>
        /// Read once, when the class is first used, from the IoId attribute on this class.
        /// </summary>
        public static readonly Guid Id = IO.GetIoId(typeof(DisplayGradientPin));
    }
}
