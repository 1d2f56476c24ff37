/*
 * Routes text written by a running script into the editor's console terminal, using error styling
 * for the error stream. For Debug builds, each chunk is sent to the terminal right away on the UI
 * thread and also passed to the base stream. For every other build kind, chunks only reach the
 * base stream. On dispose, the bytes it holds are decoded and sent to the terminal in one queued
 * UI call. The two factories differ only in which launch option controls platform writing and in
 * the error flag.
 */
namespace RhinoCodeEditor {
    public sealed class CodeEditorStream : Rhino.Runtime.Code.Editing.EditorStream
    {
        /// <summary>
        /// The initializer is always replaced in the constructor; true means output is shown once,
        /// at dispose, instead of per write.
        /// </summary>
        private readonly bool _asyncWrite = true;
        private RhinoCodeEditor.Controls.ITerminal _term;

        internal static RhinoCodeEditor.CodeEditorStream CreateStandardOutput(Rhino.Runtime.Code.Execution.BuildKind buildKind, RhinoCodeEditor.Editor.RCE rce)
        {
            return new CodeEditorStream(buildKind, rce, rce.LaunchOptions.PlatformWriteOutputs, false);
        }

        internal static RhinoCodeEditor.CodeEditorStream CreateStandardError(Rhino.Runtime.Code.Execution.BuildKind buildKind, RhinoCodeEditor.Editor.RCE rce)
        {
            return new CodeEditorStream(buildKind, rce, rce.LaunchOptions.PlatformWriteErrors, true);
        }

        private CodeEditorStream(Rhino.Runtime.Code.Execution.BuildKind buildKind, RhinoCodeEditor.Editor.RCE rce, bool platformWrite, bool errorStream) : base(platformWrite, errorStream)
        {
            // Only BuildKind.Debug gives per-chunk output; any other kind defers display until
            // dispose.
            _asyncWrite = buildKind != Rhino.Runtime.Code.Execution.BuildKind.Debug;
            _term = rce.Console.Terminal.TextArea;
        }

        protected override void Write(string text)
        {
            if (!_asyncWrite)
            {
                // Invoke waits for the UI thread, so chunks appear in the terminal in write order
                // while the script is still running.
                Eto.Forms.Application.Instance.Invoke(() =>
                {
                    if (m_errorStream)
                        _term.WriteError(text);
                    else
                        _term.Write(text);
                });
            }
            // Runs in both modes, so the stream's own buffer keeps every chunk either way.
            base.Write(text);
        }

        private string GetString()
        {
            if (Length > 0)
            {
                byte[] buffer = GetBuffer();
                // GetBuffer can be longer than the data, so only the first Length bytes are
                // decoded; Convert.ToInt32 throws if Length exceeds int.MaxValue.
                return TextEncoding.GetString(buffer, 0, global::System.Convert.ToInt32(Length));
            }
            return string.Empty;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_asyncWrite)
                {
                    // Copies are captured because _term is cleared below before the queued
                    // callback runs.
                    RhinoCodeEditor.Controls.ITerminal term = _term;
                    string text = GetString();
                    // InvokeAsync returns without waiting, so disposal does not block on the UI
                    // thread.
                    Eto.Forms.Application.Instance.InvokeAsync(() =>
                    {
                        if (m_errorStream)
                            term.WriteError(text);
                        else
                            term.Write(text);
                    });
                }
                _term = null;
            }
            base.Dispose(disposing);
        }
    }
} // end of namespace RhinoCodeEditor
