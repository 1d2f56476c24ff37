/*
 * A Grasshopper component source whose data stays in the archive referenced by its Uri, never in
 * embedded text. Scripts are extracted from that archive on demand, either as one contextual
 * template or as the archive's scripts whose language matches. Properties that are lost on that
 * read are kept in a metadata set keyed by script id and applied again to each extracted script.
 * The set is saved as the "scripts" array.
 */
using GH_IO.Serialization;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH1;
using RhinoCodePlatform.GH1.IO;
using System.Collections.Generic;
using System.Linq;

namespace RhinoCodePlatform.Projects
{
    public class PriviZaComponentSource : PriviZaProjectCode
    {
        protected HashSet<ScriptMetadata> m_metadata = new HashSet<ScriptMetadata>();

        /// <summary>
        /// Reads the whole archive from the Uri on every access; the result is not cached.
        /// </summary>
        public bool HasLegacyGroupParams => GH_ArchiveIO.HasLegacyGroupParams(GH_ArchiveIO.ReadArchive(GetStorageStateFromUri()));

        [DataConstructor]
        public PriviZaComponentSource() { }

        /// <summary>
        /// Every constructor that takes existing code forces the Grasshopper1 spec and copies the
        /// Uri, since the archive is only reached through it.
        /// </summary>
        public PriviZaComponentSource(PriviZaProjectCode code) : base(code)
        {
            LanguageSpec = ScriptSpecs.Grasshopper1;
            Uri = code.Uri;
        }

        public PriviZaComponentSource(PriviZaComponentSource source) : base((PriviZaProjectCode)source)
        {
            LanguageSpec = ScriptSpecs.Grasshopper1;
            Uri = source.Uri;
            m_metadata = source.m_metadata ?? new HashSet<ScriptMetadata>();
        }

        public override ProjectCode Clone() => new PriviZaComponentSource(this);

        /// <summary>
        /// Returns this same instance rather than a copy, unlike PriviZaCommand's build method.
        /// </summary>
        public virtual PriviZaComponentSource CreateBuildComponentSource() => this;

        public virtual IEnumerable<IScriptArchive> GetScripts(LanguageSpec supportedSpecs)
        {
            // ToArray materialises the scripts once, so the metadata updates below land on the
            // same objects that are returned. Re-enumerating the lazy iterators would build new
            // ones.
            var archive = GH_ArchiveIO.ReadArchive(GetStorageStateFromUri());

            var scripts = GH_ArchiveIO.HasContextualComponent(archive)
                ? ExtractContextualScripts(archive).ToArray()
                : ExtractScripts(archive, supportedSpecs).ToArray();

            //Update script properties that we lost on read
            foreach (var script in scripts)
            {
                // Metadata is matched by Id; a script with no matching entry is returned as
                // extracted.
                var data = m_metadata?.FirstOrDefault(sd => sd.Id == script.Id);
                data?.UpdateScriptComponent(script);
            }

            return scripts;
        }

        public IEnumerable<ScriptMetadata> GetScriptsData() => m_metadata.AsEnumerable();

        /// <summary>
        /// Replaces any entry with the same Id, so each script id keeps at most one metadata entry.
        /// </summary>
        public void SetScriptData(IScriptArchive script)
        {
            var data = m_metadata?.FirstOrDefault(sd => sd.Id == script.Id);
            if (data != null)
            {
                m_metadata.Remove(data);
            }

            m_metadata?.Add(new ScriptMetadata(script));
        }

        /// <summary>
        /// A contextual archive is represented by a single template that carries this source's Id
        /// and Title, instead of by its inner scripts.
        /// </summary>
        protected virtual IEnumerable<IScriptArchive> ExtractContextualScripts(GH_Archive archive)
        {
            yield return new ScriptTemplateCTX(Id, Title, archive);
        }

        protected virtual IEnumerable<IScriptArchive> ExtractScripts(GH_Archive archive, LanguageSpec supportedSpecs)
        {
            // Skips entries without script content and those whose language does not match
            // supportedSpecs.
            var scripts = GH_ArchiveIO.GetScripts(archive).Where(s => s.HasScript && supportedSpecs.Matches(s.LanguageSpec));

            foreach (var script in scripts)
            {
                yield return script;
            }
        }

        #region Serialization

        public override void Read(IReader reader)
        {
            base.Read(reader);

            //NOTE: We do not call ReadText() because this storage type references GH archive data.

            if (reader.TryReadArray("scripts", out ScriptMetadata[] metadata))
            {
                // A stored array replaces the whole set; if the key is absent, the existing set is
                // kept.
                m_metadata = new HashSet<ScriptMetadata>(metadata);
            }
        }

        public override void Write(IWriter writer)
        {
            base.Write(writer);

            //NOTE: We do not call WriteText() because this storage type references GH archive data.

            if (m_metadata.Count > 0)
            {
                // An empty set writes no key, which Read treats as "keep the current, empty set".
                writer.WriteArray("scripts", m_metadata);
            }
        }

        #endregion
    }
}
