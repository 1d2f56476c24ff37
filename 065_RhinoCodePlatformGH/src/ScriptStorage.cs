/*
 * Creates storage for a script whose URI is the owner URI text followed by the script id in
 * lowercase.
 */
using System;

using Rhino.Runtime.Code.Storage;

namespace RhinoCodePlatform.GH
{
    public class ScriptStorage : Storage
    {
        public ScriptStorage(Uri ownerUri, Script script) 
            : base(script, CreateStorageUri(ownerUri, string.Empty, script.Id)) { }

        /// <summary>
        /// No separator is added between the owner URI and the id.
        /// </summary>
        static Uri CreateStorageUri(Uri ownerUri, string path, Guid id) 
            => new Uri($@"{ownerUri}" + (string.IsNullOrEmpty(path) ? id.ToString().ToLower() : $"{path.TrimStartingPathSeparator().ToNormDirectoryPath()}{id.ToString().ToLower()}"));
    }
}
