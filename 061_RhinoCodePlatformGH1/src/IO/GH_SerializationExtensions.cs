/*
 * Extension methods on GH_IO writers and readers that store language specs, converter types,
 * scripts, script lists and libraries as named chunks. Each Set method creates a chunk under the
 * item name and lets the value write itself into it. Each TryGet method finds that chunk and lets
 * a caller-supplied instance read from it, returning false when the chunk is missing. Script
 * arrays are stored as a count entry named item name plus "Count" and one indexed chunk per
 * script, so readers must use the same item name as the writer.
 */
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatform.GH1.IO
{
    public static class GH_SerializationExtensions
    {
        /// <summary>
        /// Stores the taxon id and the version's ToString text as two strings in a new chunk; the
        /// result is always true.
        /// </summary>
        public static bool SetLanguageSpec( this GH_IWriter writer, string itemName, LanguageSpec languageSpec )
        {
            var chunk = writer.CreateChunk( itemName );
            chunk.SetString( "Taxon", languageSpec.Taxon.Id );
            chunk.SetString( "Version", languageSpec.Version.ToString());
            return true;
        }

        /// <summary>
        /// Replaces languageSpec only when both the chunk and its Taxon string exist; otherwise the
        /// passed-in value is left as it was and false is returned.
        /// </summary>
        public static bool TryGetLanguageSpec( this GH_IReader reader, string itemName, ref LanguageSpec languageSpec )
        {
            var chunk = reader.FindChunk( itemName );
            if( chunk is not null )
            {
                var id = string.Empty;
                if( chunk.TryGetString( "Taxon", ref id ) )
                {
                    var versionText = string.Empty;
                    // A missing Version still yields a spec built from the id alone, so a chunk
                    // holding only Taxon still loads.
                    if( chunk.TryGetString( "Version", ref versionText ) )
                        languageSpec = new LanguageSpec( id, versionText );
                    else
                        languageSpec = new LanguageSpec( id );

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Both the chunk layout and the returned flag come from the converter type's own Write.
        /// </summary>
        public static bool SetConverterType<TConverterType>( this GH_IWriter writer, string itemName, TConverterType type )
            where TConverterType : ScriptParamConverterType =>
            type.Write( writer.CreateChunk( itemName ) );

        /// <summary>
        /// The caller passes an existing instance by ref and Read fills it in place; a missing
        /// chunk short-circuits to false without calling Read.
        /// </summary>
        public static bool TryGetConverterType<TConverterType>( this GH_IReader reader, string itemName, ref TConverterType type )
            where TConverterType : ScriptParamConverterType
        {
            var chunk = reader.FindChunk( itemName );
            return chunk is not null && type.Read( chunk );
        }

        public static bool SetScript<TScript>( this GH_IWriter writer, string itemName, TScript script )
            where TScript : ScriptTemplate =>
            script.Write( writer.CreateChunk( itemName ) );

        public static bool TryGetScript<TScript>( this GH_IReader reader, string itemName, ref TScript script )
            where TScript : ScriptTemplate
        {
            var chunk = reader.FindChunk( itemName );
            return chunk is not null && script.Read( chunk );
        }

        /// <summary>
        /// The pair of item name and index identifies each element chunk; the array methods below
        /// rely on this pairing.
        /// </summary>
        public static bool SetScriptAt<TScript>( this GH_IWriter writer, string itemName, int item_index, TScript script )
            where TScript : ScriptTemplate =>
            script.Write( writer.CreateChunk( itemName, item_index ) );

        public static bool TryGetScriptAt<TScript>( this GH_IReader reader, string itemName, int item_index, ref TScript script )
            where TScript : ScriptTemplate
        {
            var chunk = reader.FindChunk( itemName, item_index );
            return chunk is not null && script.Read( chunk );
        }

        /// <summary>
        /// Example: itemName "Scripts" with three scripts writes Int32 "ScriptsCount" = 3 and
        /// chunks ("Scripts", 0), ("Scripts", 1), ("Scripts", 2).
        /// </summary>
        public static bool SetScriptArray<TScript>( this GH_IWriter writer, string itemName, IEnumerable<TScript> scripts )
            where TScript : ScriptTemplate
        {
            // Count and ElementAt may enumerate the sequence again for each element, so it must
            // yield the same items on every pass.
            var count = scripts.Count();
            writer.SetInt32( itemName + "Count", count );
            for( int item_index = 0; item_index < count; item_index++ )
                writer.SetScriptAt( itemName, item_index, scripts.ElementAt( item_index ) );

            return true;
        }

        /// <summary>
        /// Appends to the caller's list rather than replacing it; TScript needs a parameterless
        /// constructor because a fresh instance is created for each index.
        /// </summary>
        public static bool TryGetScriptArray<TScript>( this GH_IReader reader, string itemName, ref List<TScript> scripts )
            where TScript : ScriptTemplate, new()
        {
            var count = 0;
            if( reader.TryGetInt32( itemName + "Count", ref count ) )
            {
                for( int item_index = 0; item_index < count; item_index++ )
                {
                    var script = new TScript();
                    // An element whose chunk is missing or fails to read is skipped, so the list
                    // can end up shorter than the stored count.
                    if( reader.TryGetScriptAt( itemName, item_index, ref script ) )
                        scripts.Add( script );
                }

                // True means only that the count entry existed, not that every element loaded.
                return true;
            }

            return false;
        }

        public static bool SetLibrary<TScriptLibrary>( this GH_IWriter writer, string itemName, TScriptLibrary library )
            where TScriptLibrary : ScriptLibrary =>
            library.WriteLibrary( writer.CreateChunk( itemName ) );

        /// <summary>
        /// Reads through the library's ReadLibrary, matching SetLibrary's use of WriteLibrary.
        /// </summary>
        public static bool TryGetLibrary<TScriptLibrary>( this GH_IReader reader, string itemName, ref TScriptLibrary library )
            where TScriptLibrary : ScriptLibrary
        {
            var chunk = reader.FindChunk( itemName );
            return chunk is not null && library.ReadLibrary( chunk );
        }
    }
}
