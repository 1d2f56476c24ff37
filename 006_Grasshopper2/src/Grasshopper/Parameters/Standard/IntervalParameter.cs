/*
 * Provides a tree-access parameter for numeric intervals whose text parsing accepts only results
 * from the interval parser.
 */
using GrasshopperIO;
using Grasshopper.Parameters.Special;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Rhino.Geometry;

namespace Grasshopper.Parameters.Standard
{
    [IoId("00000000-BC10-4CA1-B0CF-077D2E0E33D5")]
    public class IntervalParameter : Parameter<Interval>
    {
        public IntervalParameter()
          : base(new Nomen("Interval", "Numeric interval. A consecutive stretch of numbers extending from a lower to an upper limit.", "Params", "Numeric", 2, Rank.Obscure), Grasshopper.Parameters.Access.Tree)
        {
        }

        public IntervalParameter(Nomen nomen, Access access = Grasshopper.Parameters.Access.Tree)
          : base(nomen, access)
        {
        }

        public IntervalParameter(string name, string userName, string info, Access access = Grasshopper.Parameters.Access.Tree)
          : base(name, userName, info, access)
        {
        }

        public IntervalParameter(IReader reader)
          : base(reader)
        {
        }

        protected override IIcon IconInternal
        {
            get
            {
                return StandardIcons.Parameters.Interval();
            }
        }

        /// <summary>
        /// Two conditions must both hold. Interpret must report the interval parser, and the output
        /// object must actually be an Interval. Otherwise interval is set to a default Interval and
        /// false is returned. The type test keeps the unboxing below from throwing on a mismatched
        /// object.
        /// </summary>
        protected override bool TryParseTypedValue(string text, out Interval interval)
        {
            object obj;
            if (ValueObject.Interpret(text, Parser.Intervals, out obj) == Parser.Intervals && obj is Interval)
            {
                Interval interval1 = (Interval)obj;
                interval = interval1;
                return true;
            }
            interval = new Interval();
            return false;
        }
    }
}
