/*
 * Number input parameter with a range: Read loads Minimum and Maximum after the common fields.
 * CreateParam turns them into the start and end of a number constraint on a GH_Number-typed script
 * parameter.
 */
using GH_IO.Serialization;
using Rhino.Runtime.Code;
using RhinoCodePlatform.GH.Constraints;

namespace RhinoCodePlatform.GH1.IO.Parameters
{
    public sealed class GetNumber : Parameter
    {
        #region props

        /// <summary>
        /// double.MinValue is the most negative finite double, so with double.MaxValue the default
        /// range spans every finite value.
        /// </summary>
        public double Minimum { get; set; } = double.MinValue;
        public double Maximum { get; set; } = double.MaxValue;
        #endregion

        #region ctor

        public GetNumber() { }

        public GetNumber( string name ) : base( name ) { }
        #endregion


        public override RhinoCodePlatform.GH.ScriptParamCTX<IConstraint> CreateParam()
        {
            ParamType type = new ParamDeferredType( "Grasshopper", "Grasshopper.Kernel.Types.GH_Number" );
            // The bounds pass through unchanged; for example Minimum 0 and Maximum 1 give a
            // constraint from 0 to 1.
            IConstraint? parameterConstraint = new ConstraintNumber(
                start: this.Minimum,
                end: this.Maximum );

            return new RhinoCodePlatform.GH.ScriptParamCTX<IConstraint>(
                name: this.Name,
                id: base.Id,
                type: type,
                constraint: parameterConstraint,
                prettyName: this.PrettyName,
                description: this.Description );
        }

        public override bool Read( GH_IReader reader )
        {
            if( base.Read( reader ) )
            {
                // Both values replace the defaults only when the base read succeeds.
                this.Minimum = reader.GetDouble( "Minimum" );
                this.Maximum = reader.GetDouble( "Maximum" );

                return true;
            }

            return false;
        }
    }
}
