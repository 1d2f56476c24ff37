/*
 * Integer input parameter with an inclusive-looking range: Read loads Minimum and Maximum after
 * the common fields. CreateParam turns them into the start and end of an integer constraint on a
 * GH_Integer-typed script parameter.
 */
using GH_IO.Serialization;
using Rhino.Runtime.Code;
using RhinoCodePlatform.GH.Constraints;

namespace RhinoCodePlatform.GH1.IO.Parameters
{
    public sealed class GetInteger : Parameter
    {
        /// <summary>
        /// The defaults span every int, int.MinValue to int.MaxValue, for parameters built by name
        /// without reading.
        /// </summary>
        public int Minimum { get; set; } = int.MinValue;
        public int Maximum { get; set; } = int.MaxValue;
        public GetInteger() { }
        public GetInteger( string name ) : base( name ) { }

        public override RhinoCodePlatform.GH.ScriptParamCTX<IConstraint> CreateParam()
        {
            ParamType type = new ParamDeferredType( "Grasshopper", "Grasshopper.Kernel.Types.GH_Integer" );
            // Minimum and Maximum pass straight through as start and end; their order is not
            // checked here.
            IConstraint? parameterConstraint = new ConstraintInteger(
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
                // Both values replace the defaults once the base read succeeds.
                this.Minimum = reader.GetInt32( "Minimum" );
                this.Maximum = reader.GetInt32( "Maximum" );

                return true;
            }

            return false;
        }
    }
}
