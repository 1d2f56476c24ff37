/*
 * Declares the calendar-date parameter holding DateTime values, plus a migrator that maps a
 * matching Grasshopper1Id to a new DateTimeParameter. The parameter adds no logic beyond its
 * nomen, constructors and icon; storage, data flow and processing all come from the generic
 * Parameter base.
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
using IWriter = GrasshopperIO.IWriter;

namespace Grasshopper2.Parameters.Standard
{
    [IoId("00000000-DC38-437F-B0BE-05B2D1E12592")]
    [Author("JaneDoe")]
    public class DateTimeParameter : Parameter<DateTime>
    {
        /// <summary>
        /// The named nomen arguments place the parameter in Params/Numeric at slot 4 with obscure
        /// rank. The info text states the accepted date span, from the start of 1 CE to the end of
        /// 9999 CE.
        /// </summary>
        public DateTimeParameter() : base(new Nomen
                                          (
                                              name: "Date",
                                              info: "Calendar Date. A day in the Gregorian calendar, with an optional time-of-day component. Valid dates are defined between the beginning of 1 CE and the end of 9999 CE.",
                                              chapter: "Params",
                                              section: "Numeric",
                                              slot: 4,
                                              Rank.Obscure)) { }

        /// <summary>
        /// Lets components declare date inputs or outputs with their own nomen; access defaults to
        /// a full tree.
        /// </summary>
        public DateTimeParameter(Nomen nomen, Access access = Access.Tree)
            : base(nomen, access) { }

        public DateTimeParameter(string name, string userName, string info,
                                 Access access = Access.Tree)
            : base(name, userName, info, access) { }

        #region I/O

        /// <summary>
        /// Deserialising constructor; nothing beyond the base data is read.
        /// </summary>
        public DateTimeParameter(IReader reader) : base(reader) { }
  
        #endregion

        #region Icons

        protected override IIcon IconInternal => StandardIcons.Parameters.Date;

        #endregion
    }

    public sealed class DateTimeParameterMigrator : IMigrateParameter
    {
        /// <summary>
        /// The mapping ignores the wrapper, so the migrated object always starts as a default date
        /// parameter.
        /// </summary>
        Guid IMigrateBase.Grasshopper1Id => new Guid("81dfff08-0c83-4f1b-a358-14791d642d9e");
        IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper) => new DateTimeParameter();
    }
}
