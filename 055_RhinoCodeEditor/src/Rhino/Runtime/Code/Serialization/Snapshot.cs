/*
 * Captures a code item as a serializable template: language, id, title, storage and stage URIs,
 * text when needed, inputs, outputs, breakpoints, a read-only flag and a timestamp. CreateCode
 * rebuilds the code from storage, then from the stage, then from the stored text. It then restores
 * the saved text if the snapshot is newer than the source's last write, and reapplies the
 * read-only flag. The overloads attach debug controls (with the saved breakpoints), a profiler, or
 * both. Read and Write use the same keys.
 */
using System.Linq;

namespace Rhino.Runtime.Code.Serialization {
    public class Snapshot : Rhino.Runtime.Code.Template
    {
        public override Rhino.Runtime.Code.Code CreateCode()
        {
            Rhino.Runtime.Code.Languages.ILanguage language = GetLanguage();
            // Each Try method swallows its own exceptions and returns false, so the exception
            // below is thrown only when storage, stage and text all fail.
            if (!TryCreateCodeFromStorage(language, out Rhino.Runtime.Code.Code code, out global::System.DateTime timestamp)
                && !TryCreateCodeFromStage(language, out code, out timestamp)
                && !TryCreateCodeFromText(language, out code))
            {
                throw new Rhino.Runtime.Code.CodeException("Failed to create code from snapshot");
            }

            code.SetTitle(this);
            // Text is restored only when the snapshot is newer. For example, a file last written
            // at 10:00 with a snapshot stamped 10:05 gets the snapshot text. Code built from text
            // has a default timestamp, so any snapshot text wins.
            if (this.HasText() && TimeStamp > timestamp)
            {
                ((Rhino.Runtime.Code.Text.TextContainer)code.Text).Set(this.Text);
            }
            ((Rhino.Runtime.Code.Text.TextContainer)code.Text).IsReadOnly = m_readOnly;
            return code;
        }

        public Rhino.Runtime.Code.Code CreateCode(Rhino.Runtime.Code.Execution.Debugging.IDebugControls controls)
        {
            // Checked before CreateCode, so a null argument creates no code.
            if (controls is null)
                throw new global::System.ArgumentNullException(nameof(controls));

            Rhino.Runtime.Code.Code code = CreateCode();
            code.DebugControls = controls;
            // The saved breakpoints are added to the controls' breakpoint set after the controls
            // are attached to the code.
            controls.Breakpoints.Add((global::System.Collections.Generic.IEnumerable<Rhino.Runtime.Code.Execution.Debugging.DebugBreakpoint>)Breakpoints);
            return code;
        }

        public Rhino.Runtime.Code.Code CreateCode(Rhino.Runtime.Code.Execution.Profiling.IProfiler profiler)
        {
            if (profiler is null)
                throw new global::System.ArgumentNullException(nameof(profiler));

            Rhino.Runtime.Code.Code code = CreateCode();
            code.Profiler = profiler;
            return code;
        }

        public Rhino.Runtime.Code.Code CreateCode(Rhino.Runtime.Code.Execution.Debugging.IDebugControls controls, Rhino.Runtime.Code.Execution.Profiling.IProfiler profiler)
        {
            if (controls is null)
                throw new global::System.ArgumentNullException(nameof(controls));
            if (profiler is null)
                throw new global::System.ArgumentNullException(nameof(profiler));

            Rhino.Runtime.Code.Code code = CreateCode();
            code.DebugControls = controls;
            controls.Breakpoints.Add((global::System.Collections.Generic.IEnumerable<Rhino.Runtime.Code.Execution.Debugging.DebugBreakpoint>)Breakpoints);
            code.Profiler = profiler;
            return code;
        }

        public global::System.Uri StagePath { get; private set; }
        public bool HasStagePath => StagePath != null;
        /// <summary>
        /// Starts at creation time in UTC; Read replaces it with the saved value when one is
        /// present.
        /// </summary>
        public global::System.DateTime TimeStamp { get; set; } = global::System.DateTime.UtcNow;
        public Rhino.Runtime.Code.Execution.Debugging.DebugBreakpoint[] Breakpoints { get; private set; } = global::System.Array.Empty<Rhino.Runtime.Code.Execution.Debugging.DebugBreakpoint>();
        protected bool m_readOnly = default;
        /// <summary>
        /// Used for deserialization; Read then fills the properties.
        /// </summary>
        [DataConstructor]
        protected Snapshot() {}

        public Snapshot(Rhino.Runtime.Code.Code code)
        {
            // The code's language id is converted to its snapshot spec.
            this.LanguageSpec = ((Rhino.Runtime.Code.Languages.LanguageSpec)code.Language.Id).LanguageSnaphotSpec;
            this.Id = code.Id;
            this.Title = code.Title;

            bool hasPath = false;
            bool storeText = false;

            global::System.Uri uri = code.Storage?.Uri;
            if (uri != null)
            {
                this.Uri = uri;
                hasPath = true;
                // With storage, text is kept only when the storage status is Stored.
                storeText |= code.StoredStatus == Rhino.Runtime.Code.Storage.StorageStatus.Stored;
            }

            global::System.Uri stagePath = code.StageStorage?.Uri;
            if (stagePath != null)
            {
                StagePath = stagePath;
                hasPath = true;
                // With a stage, text is also kept when the stage status is Outdated.
                storeText |= code.StoredStageStatus == Rhino.Runtime.Code.Storage.StageStatus.Outdated;
            }

            // Text is also kept when there is neither a storage nor a stage path, so new unsaved
            // code can be rebuilt through TryCreateCodeFromText.
            if (storeText || !hasPath)
            {
                this.Text = (string)(Rhino.Runtime.Code.Text.TextContainer)code.Text;
            }

            this.Inputs = code.Inputs.ToList();
            this.Outputs = code.Outputs.ToList();

            if (code.HasDebugControls)
            {
                // Keeps only the breakpoints that WhereBreaks selects for this snapshot.
                Breakpoints = code.DebugControls.Breakpoints.WhereBreaks(this).ToArray();
            }

            m_readOnly = ((Rhino.Runtime.Code.Text.TextContainer)code.Text).IsReadOnly;
        }

        private bool TryCreateCodeFromStorage(Rhino.Runtime.Code.Languages.ILanguage language, out Rhino.Runtime.Code.Code code, out global::System.DateTime timestamp)
        {
            code = null;
            timestamp = default;
            // Without a URI, storage is skipped and the stage is tried next.
            if (this.HasUri())
            {
                try
                {
                    // Any failure here, in CreateCode or in GetLastWrite returns false; the next
                    // attempt resets code to null.
                    Rhino.Runtime.Code.Storage.IStorage storage = Rhino.Runtime.Code.Storage.StorageExtensions.GetStorage(this.Uri);
                    code = language.CreateCode(this.Id, storage);
                    timestamp = storage.GetLastWrite();
                    return true;
                }
                catch
                {
                }
            }
            return false;
        }

        private bool TryCreateCodeFromStage(Rhino.Runtime.Code.Languages.ILanguage language, out Rhino.Runtime.Code.Code code, out global::System.DateTime timestamp)
        {
            code = null;
            timestamp = default;
            if (StagePath != null)
            {
                try
                {
                    var storage = new Rhino.Runtime.Code.Storage.StageStorage(StagePath);
                    code = language.CreateCode(this.Id, storage);
                    timestamp = storage.GetLastWrite();
                    return true;
                }
                catch
                {
                }
            }
            return false;
        }

        private bool TryCreateCodeFromText(Rhino.Runtime.Code.Languages.ILanguage language, out Rhino.Runtime.Code.Code code)
        {
            code = null;
            try
            {
                // Runs as the last fallback and uses whatever Text was stored, which may be absent
                // when a path existed.
                code = language.CreateCode(this.Id, this.Text);
                return true;
            }
            catch
            {
            }
            return false;
        }

        public override void Read(Rhino.Runtime.Code.Serialization.IReader reader)
        {
            // Keys missing from the reader leave the current values: null StagePath, no
            // breakpoints, not read-only and the creation timestamp.
            ReadId(reader, "id");
            ReadLanguageSpec(reader, "language");
            ReadTitle(reader, "title");
            ReadText(reader, "text");
            ReadUri(reader, "uri");

            if (reader.TryReadUri("stagePath", out global::System.Uri stagePath))
                StagePath = stagePath;

            if (reader.TryRead("breakpoints", out Rhino.Runtime.Code.Execution.Debugging.DebugBreakpointSet breakpoints))
                Breakpoints = breakpoints.ToArray();

            if (reader.TryReadBoolean("readOnly", out bool readOnly))
                m_readOnly = readOnly;

            if (reader.TryReadDateTime("timestamp", out global::System.DateTime timestamp))
                TimeStamp = timestamp;
        }

        public override void Write(Rhino.Runtime.Code.Serialization.IWriter writer)
        {
            WriteId(writer, "id");
            WriteLanguageSpec(writer, "language");
            WriteTitle(writer, "title");
            WriteText(writer, "text");
            WriteUri(writer, "uri");

            if (StagePath != null)
                writer.WriteUri("stagePath", StagePath);

            // Breakpoints are written only when there are some, and readOnly only when it is true;
            // Read restores the same defaults when they are absent.
            if (Breakpoints.Any())
                writer.Write("breakpoints", new Rhino.Runtime.Code.Execution.Debugging.DebugBreakpointSet(Breakpoints));

            if (m_readOnly)
                writer.WriteBoolean("readOnly", m_readOnly);

            // Always written, so the newer-than-source check in CreateCode works after a round
            // trip.
            writer.WriteDateTime("timestamp", TimeStamp);
        }
    }
} // end of namespace Rhino.Runtime.Code.Serialization
