/*
 * Decides which serialized type tag goes with PriviZa project code. Only component sources write a
 * "components" key; every other PriviZaProjectCode writes nothing. On read, a missing or different
 * key falls back to PriviZaCommand, so a command round-trips without any tag.
 */
using Rhino.Runtime.Code.Serialization;
using System;

namespace RhinoCodePlatform.Projects
{
	public sealed class PriviZaCodeConverter : DataTypeSerializer
	{
        private const string type_key = "type";
        private const string cmp_t = "components";

        public override bool TryWriteType(IWriter writer, Type dataType)
        {
            // This returns true for every PriviZaProjectCode, but only component sources get a
            // key.
            if (typeof(PriviZaProjectCode).IsAssignableFrom(dataType))
            {
                // Component sources are the only subtype that gets a tag, so a reader can tell
                // them apart from the untagged command default.
                if (typeof(PriviZaComponentSource).IsAssignableFrom(dataType))
                {
                    writer.WriteString(type_key, cmp_t);
                }

                // Returning true with nothing written is deliberate for commands, since
                // TryReadType falls back to PriviZaCommand.
                return true;
            }

            return false;
        }

        public override bool TryReadType(IReader reader, out Type dataType)
        {
            // Any reader that lacks the key, or holds another value, yields PriviZaCommand. For
            // example, no "type" gives PriviZaCommand, while "type" = "components" gives
            // PriviZaComponentSource.
            dataType = typeof(PriviZaCommand); //default

            if (reader.TryReadString(type_key, out string type) && type == cmp_t)
            {
                dataType = typeof(PriviZaComponentSource);
            }

            // Always claims the type, so this serializer never hands reading on to another one.
            return true;
        }
    }
}
