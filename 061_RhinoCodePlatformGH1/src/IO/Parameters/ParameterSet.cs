/*
 * Base for output parameters: after the common read, it takes id and both names from the first
 * "param_input" chunk instead.
 */
using GH_IO.Serialization;

namespace RhinoCodePlatform.GH1.IO.Parameters
{
    public abstract class ParameterSet : Parameter
    {
        public ParameterSet() { }
        public ParameterSet( string name ) : base( name ) { }
        public override bool Read( GH_IReader reader )
        {
            if( base.Read( reader ) )
            {
                // These values overwrite the ones base.Read just set; the chunk at index 0 must
                // exist.
                var inputChunk = reader.FindChunk( "param_input", 0 )!;
                this.Id = inputChunk.GetGuid( "InstanceGuid" );
                this.Name = inputChunk.GetString( "NickName" );
                this.PrettyName = inputChunk.GetString( "Name" );
                return true;
            }

            return false;
        }
    }
}
