/*
 * Binds a Code document to an Ed editor widget. The constructor builds the widget options, and
 * once the widget raises EditorInitialized the context pushes settings, text and breakpoints into
 * it, subscribes to code and widget events and registers completion, signature and hover
 * providers. Every command first awaits Yield, which waits for that initialization and returns
 * false after disposal or when the widget was already gone, so commands issued early wait instead
 * of failing. Text and breakpoint changes flow both ways, and four skip counters let each side
 * ignore the echo caused by its own write. Code events are marshalled to the UI thread, and
 * disposal waits for a running initialization before tearing down subscriptions and the widget.
 */
using Ed.Core;
using Ed.Core.Models;
using Ed.Eto;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;
using RhinoCodeEditor.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Components
{
    /// <summary>
    /// The widget is created in the constructor but becomes usable only after its EditorInitialized
    /// event, and the readiness state below gates every call into it.
    /// </summary>
    public class MonacoEditContext : CodeEditContext<Ed.Eto.Ed>
    {
        ////////////////////////////////
        // Readonly
        ////////////////////////////////

        protected readonly IEd m_ed;

        /// <summary>
        /// Holds the last criteria passed to Find, starting as TextSearchCriteria.None.
        /// UpdateTextAsync shows these matches again after a code-driven text replacement.
        /// </summary>
        protected TextSearchCriteria m_criteria;
        
        ////////////////////////////////
        // Readonly
        ////////////////////////////////
        
        private readonly AutoTokenSource _pullTextTask;
        /// <summary>
        /// The four sources hand out cancellation tokens. _pullTextTask and _pullBreakpointTask
        /// serve code-to-editor updates, and _pushTextTask and _pushBreakpointTask serve
        /// editor-to-code updates. The update methods check their token after each await and stop
        /// early once it is cancelled. DisposeAsync disposes all four.
        /// </summary>
        private readonly AutoTokenSource _pullBreakpointTask;
        private readonly AutoTokenSource _pushTextTask;
        private readonly AutoTokenSource _pushBreakpointTask;

        /// <summary>
        /// Completed with the readiness result, either by OnEditorInitialized or by Dispose when
        /// initialization has not started. Yield hands this task to callers while _isReady is still
        /// null.
        /// </summary>
        private readonly TaskCompletionSource<bool> _isInitd;

        /// <summary>
        /// Set by SetReadOnly even before the widget is ready. While true, UpdateCodeText drops
        /// edits coming from the widget instead of writing them into the code.
        /// </summary>
        protected bool m_isReadonly;
        
        ////////////////////////////////
        // Fields
        ////////////////////////////////

        private int _skipPullTextFromCode;
        /// <summary>
        /// These are echo suppression counters, one per direction and kind. A writer increments a
        /// counter just before a change it causes, and the matching handler decrements it instead
        /// of reacting, so one increment swallows one event. UpdateCodeText and
        /// UpdateCodeBreakpointsAsync raise _skipPullTextFromCode and _skipPullBreakpointsFromCode,
        /// and OnCodeTextChanged and OnCodeBreakpointsChanged consume them. UpdateTextAsync and
        /// UpdateBreakpointsAsync raise _skipPushTextToCode and _skipPushBreakpointsToCode, and the
        /// widget event handlers consume them.
        /// </summary>
        private int _skipPullBreakpointsFromCode;
        private int _skipPushTextToCode;
        private int _skipPushBreakpointsToCode;

        /// <summary>
        /// Readiness has three states. It is null until initialization finishes, true once
        /// OnEditorInitialized succeeded, and false after disposal or when the widget was already
        /// disposed at initialization. IsReady treats null as not ready, while Yield waits on
        /// _isInitd instead.
        /// </summary>
        private bool? _isReady;

        /// <summary>
        /// Set once OnEditorInitialized starts, so disposal knows whether initialization will
        /// still complete the pending task.
        /// </summary>
        private bool _isInitializing;

        /// <summary>
        /// This is true only between a BeginSupport that passed its capability checks and the next
        /// EndSupport. SetCompletion reads it to decide whether to register or remove providers.
        /// </summary>
        private bool _hasProviders;

        ////////////////////////////////
        // Constructors
        ////////////////////////////////

        public MonacoEditContext(Code code, EditorOptions options, EditorTheme theme)
            : base(code, options, theme)
        {
            m_criteria = TextSearchCriteria.None;
            _pullTextTask = new AutoTokenSource();
            _pullBreakpointTask = new AutoTokenSource();
            _pushTextTask = new AutoTokenSource();
            _pushBreakpointTask = new AutoTokenSource();
            _isInitd = new TaskCompletionSource<bool>();
                
            // The initial options carry the language family and the current text. Each optional
            // setting below is added only when its condition holds.
            var eo = new EdOptions(Code.Language.Id.Taxon.Family, Code.Text);
            // Breakpoint margins are enabled only for languages that can trace.
            if(code.Language.Capabilities.CanTrace)
                eo.SetBreakpointSupport();

            // Set editor readonly from code
            if (code.HasStorage && code.Storage.IsReadOnly)
                eo.SetReadOnly();

            // Set theme
            if (theme.Appearance is Appearance.Dark)
                eo.SetDarkMode();
            if (theme.Font is { } font)
                eo.SetFont(font.Family, font.Size, null);
            // A missing WhiteSpaceIndent option counts as true, so indent size 4 is set unless the
            // option is explicitly false.
            if (options.WhiteSpaceIndent.GetValueOrDefault(true))
                eo.SetIndentSize(4);

            // GetWidget and the Windows-only OpenNewWindow subscription cast m_ed back to
            // Ed.Eto.Ed, so it must stay this concrete type.
            m_ed = new Ed.Eto.Ed(eo);
            // Everything that needs a live widget happens in this handler, and until it completes,
            // Yield keeps commands waiting.
            m_ed.EditorInitialized += OnEditorInitialized;
        }

        ////////////////////////////////
        // Public methods
        ////////////////////////////////

        public void ToggleDevMode()
        {
            m_ed.ShowDevTools();
        }

        ////////////////////////////////
        // Implementation of abstract methods
        ////////////////////////////////

        public override Ed.Eto.Ed GetWidget() => (Ed.Eto.Ed)m_ed;

        public override async Task Goto(TextPosition position)
        {
            if (!await Yield()) return;
            // A text replacement in UpdateTextAsync may hold the shared PositionSetter. In that
            // case the setter takes this position and applies it when disposed, so its cursor
            // restore does not overwrite the jump. With no setter, CanSetPosition is false and the
            // cursor is moved directly.
            if (PositionSetter.CanSetPosition(position)) return;
            await m_ed.SetAndRevealCursorPositionAsync(position.LineNumber, position.ColumnNumber);
        }

        public override async Task<TextPosition> GetPosition()
        {
            // TextPosition.None is returned when the context never becomes ready or was disposed.
            var pos = TextPosition.None;
            if (await Yield())
            {
                var (row, col) = await m_ed.GetCurrentPositionAsync();
                pos = new TextPosition(row, col);
            }
            return pos;
        }

        public override async Task<string> GetSelected()
        {
            var selected = string.Empty;
            if (await Yield())
            {
                selected = await m_ed.GetSelectedTextAsync();
            }
            return selected;
        }

        public override async Task<string> CutSelected()
        {
            if (await Yield())
            {
                // Reading and clearing the selection are two separate widget calls. The removed
                // text is returned, or an empty string when not ready.
                var selected = await m_ed.GetSelectedTextAsync();
                await m_ed.ReplaceSelectedTextAsync(string.Empty);
                return selected;
            }
            return string.Empty;
        }

        public override async Task ReplaceSelected(string text)
        {
            if (await Yield())
            {
                await m_ed.ReplaceSelectedTextAsync(text);
            }
        }

        public override async Task SelectAll()
        {
            if (await Yield())
            {
                await m_ed.SelectAllTextAsync();
            }
        }

        public override async Task TransformSelectedToCase(TextCasing casing)
        {
            if (!await Yield()) return;
            switch (casing)
            {
                case TextCasing.Upper:
                    await m_ed.TransformSelectedToUpperCase();
                    break;
                case TextCasing.Lower:
                    await m_ed.TransformSelectedToLowerCase();
                    break;
                case TextCasing.Title:
                    await m_ed.TransformSelectedToTitleCase();
                    break;
                case TextCasing.Snake:
                    await m_ed.TransformSelectedToSnakeCase();
                    break;
                case TextCasing.Camel:
                    await m_ed.TransformSelectedToCamelCase();
                    break;
                case TextCasing.Kebab:
                    await m_ed.TransformSelectedToKebabCase();
                    break;
            }
        }

        public override async Task Find(TextSearchCriteria criteria)
        {
            if (!await Yield()) return;
            // The criteria are stored only after the widget has shown the matches, and
            // UpdateTextAsync reuses them later.
            await m_ed.ShowMatchesAsync(MonacoEd.GetSearchTerm(criteria), criteria.IsRegex, criteria.IsCaseSensitive);
            m_criteria = criteria;
        }

        public override async Task ClearFind()
        {
            if (!await Yield()) return;
            await m_ed.ClearFindMatchesAsync();
        }

        public override async Task SetReadOnly(bool readOnly)
        {
            // The flag is stored before waiting for readiness, so it already blocks edit
            // propagation even when the widget is not ready yet.
            m_isReadonly = readOnly;

            if (!await Yield()) return;
            await m_ed.SetReadOnlyAsync(readOnly);

            if (readOnly)
            {
                // A fixed hex literal is used when the theme defines no read-only background.
                var color = m_theme.BackgroundReadOnly?.ToHex() ?? "#0000";
                await m_ed.SetThemeBackgroundAsync(color);
            }
            else
            {
                await m_ed.ClearThemeBackgroundAsync();
            }
        }

        public override async Task Break(TextPosition position, bool active)
        {
            if (!await Yield()) return;
            // Only the line of the position reaches the widget, and the column is ignored.
            await m_ed.SetBreakAsync(position.LineNumber, active);
        }

        public override async Task ClearBreak()
        {
            if (!await Yield()) return;
            await m_ed.ClearBreakAsync();
        }

        public override async Task Error(TextPosition position, string message, bool active)
        {
            if (!await Yield()) return;
            // Only the line number and message reach the widget, and the column is dropped.
            await m_ed.SetErrorAsync(position.LineNumber, message, active);
        }

        public override async Task ClearError()
        {
            if (!await Yield()) return;
            await m_ed.ClearErrorAsync();
        }

        ////////////////////////////////
        // Commands
        ////////////////////////////////

        /// <summary>
        /// Toggles a breakpoint on the current cursor position.
        /// </summary>
        public override async Task ToggleBreakpoint()
        {
            if (!await Yield()) return;
            await m_ed.ToggleBreakpointAsync();
        }

        /// <summary>
        /// Increases the font size.
        /// </summary>
        public override async Task ZoomIn()
        {
            if (!await Yield()) return;
            await m_ed.FontZoomInAsync();
        }

        /// <summary>
        /// Decreases the font size.
        /// </summary>
        public override async Task ZoomOut()
        {
            if (!await Yield()) return;
            await m_ed.FontZoomOutAsync();
        }

        /// <summary>
        /// Sets the font size to the default value.
        /// </summary>
        public override async Task ZoomReset()
        {
            if (!await Yield()) return;
            await m_ed.FontZoomResetAsync();
        }

        /// <summary>
        /// Folds all.
        /// </summary>
        public override async Task FoldAll()
        {
            if (!await Yield()) return;
            // Folding everything is done by folding at level 1.
            await m_ed.FoldLevel1Async();
        }

        /// <summary>
        /// Unfolds all.
        /// </summary>
        public override async Task UnfoldAll()
        {
            if (!await Yield()) return;
            await m_ed.UnfoldAllAsync();
        }

        // Level begins with 1
        public override async Task FoldLevel(int level)
        {
            if (!await Yield()) return;
            // Only level 1 maps to a widget call, and any other level leaves folding unchanged.
            if (level == 1) await m_ed.FoldLevel1Async();
        }

        // Level begins with 1
        public override async Task UnfoldLevel(int level)
        {
            if (!await Yield()) return;
            // The level is not passed on, so every level unfolds everything.
            await m_ed.UnfoldAllAsync();
        }

        public override async Task FoldRegions()
        {
            if (!await Yield()) return;
            await m_ed.FoldAllMarkerRegionsAsync();
        }

        public override async Task UnfoldRegions()
        {
            if (!await Yield()) return;
            await m_ed.UnfoldAllMarkerRegionsAsync();
        }

        protected override async Task FormatAsync(FormatOptions options, CancellationToken token)
        {
            if (await Yield())
            {
                var space = new FormatOptions { IndentWithSpaces = true };
                var tab = new FormatOptions { IndentWithSpaces = false };
                
                // When either masked comparison holds, the widget does the formatting itself. It
                // switches insert-spaces to options.IndentWithSpaces, true when unset, normalizes
                // indentation, and returns without calling the base formatter. Any other request
                // falls through to the base implementation.
                if((options & space) == space || (options & tab) == tab)
                {
                    await m_ed.SetInsertSpacesAsync(options.IndentWithSpaces ?? true);
                    await m_ed.NormalizeIndentationAsync();
                    return;
                }
               await base.FormatAsync(options, token);
            }
        }

        protected override async Task DiagnoseAsync(DiagnoseOptions options, CancellationToken token)
        {
            // Diagnosis is skipped entirely when the context never becomes ready.
            if (await Yield())
                await base.DiagnoseAsync(options, token);
        }

        ////////////////////////////////
        // Editor Setting
        ////////////////////////////////

        protected override async Task SetAppearance(Appearance appearance)
        {
            if (!await Yield()) return;
            // Switching the theme also clears the error markers.
            await m_ed.SetThemeAsync(Appearance.Dark == appearance);
            await m_ed.ClearErrorAsync();
        }

        protected override async Task SetFont(Font font)
        {
            if (!await Yield()) return;
            await SetMonacoFont(font);
        }

        protected override Task SetErrorColors()
        {
            // Error colors need no widget call here, so this completes at once.
            return Task.CompletedTask;
        }

        protected override async Task SetLineNumbers(bool linenumbers)
        {
            if (!await Yield()) return;
            await m_ed.SetLineNumbersAsync(linenumbers);
        }

        protected override async Task SetWhiteSpaces(bool whitespaces)
        {
            if (!await Yield()) return;
            await m_ed.SetWhitespacesAsync(whitespaces);
        }

        protected override async Task SetWhiteSpaceIndents(bool whitespaceIndents)
        {
            if (!await Yield()) return;
            await m_ed.SetInsertSpacesAsync(whitespaceIndents);
        }

        protected override async Task SetWhiteSpaceIndentSize(int indentSize)
        {
            if (!await Yield()) return;
            await m_ed.SetTabSizeAsync(indentSize);
        }

        protected override async Task SetMiniMap(bool minimap)
        {
            if (!await Yield()) return;
            await m_ed.SetMinimapAsync(minimap);
            // The vertical scrollbar is shown only while the minimap is hidden, the same pairing
            // OnEditorInitialized uses.
            await m_ed.SetVerticalScrollbarAsync(!minimap);
        }

        protected override async Task SetIndentationGuides(bool indentGuides)
        {
            if (!await Yield()) return;
            await m_ed.SetGuidesAsync(indentGuides);
        }

        protected override async Task SetCompletion(bool completion)
        {
            if (!await Yield()) return;

            // Support counts as running only while BeginSupport has registered the providers.
            var support = _hasProviders;
            // Only a change of state acts. Enabling with no providers registered runs
            // BeginSupport, and disabling while they are registered runs EndSupport. A request
            // matching the current state does nothing.
            if (completion && !support)
            {
                await BeginSupport();
                return;
            }

            if (!completion && support)
            {
                await EndSupport();
                return;
            }
        }

        protected override async Task CompleteOptionsChanged()
        {
            if (!await Yield()) return;
            // Unset word-based completion counts as off here but as on in OnEditorInitialized.
            // Unset nested completion counts as on in both places.
            await m_ed.SetWordBasedAutoCompleteAsync(m_options.CompleteOptions.WordBased ?? false);
            await m_ed.SetNestedAutoCompleteAsync(m_options.CompleteOptions.Nested ?? true);
        }

        ////////////////////////////////
        // Provider methods
        ////////////////////////////////

        protected override SupportRequest CreateSupportRequest()
        {
            // The request is built on the UI thread through Application.Instance.Invoke, so it
            // captures that thread's SynchronizationContext. When there is none,
            // SupportRequest.Empty is returned.
            return Application.Instance.Invoke(() =>
            {
                return SynchronizationContext.Current != null
                    ? new SupportRequest(SynchronizationContext.Current)
                    : SupportRequest.Empty;
            });
        }

        ////////////////////////////////
        // Readonly Actions
        ////////////////////////////////

        private async Task UpdateCodeText(CancellationToken token)
        {
            // While read-only, widget edits are dropped and the code keeps its text.
            if (m_isReadonly) return;

            // The whole widget text is read and handed to Code.Text.Set. When Set reports
            // Transformed, the code's resulting text is written back into the widget so both sides
            // match.
            var text = await m_ed.GetTextAsync();
            if(token.IsCancellationRequested) return;

            // Ignore set text
            Interlocked.Increment(ref _skipPullTextFromCode);

            // Update code text
            if (Code.Text.Set(text).Transformed)
            {
                // Revert editor text in case anything changed
                await m_ed.SetTextAsync(Code.Text);
                if(token.IsCancellationRequested) return;
            }

            // Update code breakpoints
            await UpdateCodeBreakpointsAsync(token);
        }

        private async Task UpdateCodeBreakpointsAsync(CancellationToken token)
        {
            // Code without debug controls has nowhere to store breakpoints, so nothing is read
            // from the widget.
            if (!Code.HasDebugControls) return;

            RhinoCode.Logger.Debug($"Updating breakpoints on code {Code}");
            var breakpoints = new List<CodeReferenceBreakpoint>();
            // Each widget breakpoint becomes a reference breakpoint on this code at its line,
            // keeping its enabled state. A cancellation inside the loop returns before the code's
            // breakpoints are touched.
            foreach (var (lineNumber, isEnabled) in await m_ed.GetBreakpointsAsync())
            {
                if(token.IsCancellationRequested) return;
                breakpoints.Add(new CodeReferenceBreakpoint(Code, lineNumber, isEnabled));
            }

            // Set code breakpoints without notifying twice
            Interlocked.Increment(ref _skipPullBreakpointsFromCode);
            // The counter is raised once for this single replacement, so one
            // OnCodeBreakpointsChanged call is skipped instead of writing the same set back to the
            // widget.
            Code.DebugControls.Breakpoints.ReplaceReferences(Code, breakpoints);
        }

        ////////////////////////////////
        // Writing Actions
        ////////////////////////////////

        // Set the text handling Monaco ignoring some side effects
        private async Task UpdateTextAsync(string text, CancellationToken token)
        {
            // Ignore set text and search
            Interlocked.Increment(ref _skipPushTextToCode);
            // The shared PositionSetter records the cursor before the text is replaced. When this
            // method ends, after the matches are shown again, the setter is disposed and puts the
            // cursor back. Goto calls in between redirect it.
            using var _ = await PositionSetter.CreateAsync(m_ed);

            await m_ed.SetTextAsync(text);
            // The last Find criteria are shown again on the new text.
            await m_ed.ShowMatchesAsync(MonacoEd.GetSearchTerm(m_criteria), m_criteria.IsRegex, m_criteria.IsCaseSensitive);
        }

        // Set the breakpoints handling Monaco ignoring some side effects
        private async Task UpdateBreakpointsAsync(IEnumerable<DebugBreakpoint> breakpoints, CancellationToken token)
        {
            RhinoCode.Logger.Debug($"Updating breakpoints on editor of {Code}");
            // Only breakpoints referencing this code are kept. The list is mutable because matched
            // entries are removed while reconciling.
            var references = breakpoints.WhereReferences(Code).ToList();

            // Set editor breakpoints without notifying twice
            foreach (var (lno, isEnabled) in await m_ed.GetBreakpointsAsync())
            {
                if(token.IsCancellationRequested) return;
                var position = new TextPosition(lno);
                var breakpoint = references.FirstOrDefault(b => b.Reference.References(position));

                if (breakpoint is not null)
                {
                    // Update state
                    if (breakpoint.IsActive != isEnabled)
                    {
                        // Each widget write gets one increment, so its BreakpointsChanged event is
                        // ignored rather than pushed back into the code.
                        Interlocked.Increment(ref _skipPushBreakpointsToCode);
                        await SetBreakpointAt(lno, breakpoint.IsActive);
                        if(token.IsCancellationRequested) return;
                    }

                    // Update existing breakpoint
                    references.Remove(breakpoint);
                }
                else
                {
                    // Widget breakpoints with no matching code breakpoint are removed.
                    Interlocked.Increment(ref _skipPushBreakpointsToCode);
                    await m_ed.ClearBreakpointAsync(lno);
                    if(token.IsCancellationRequested) return;
                }
            }

            // Set remaining breakpoints
            foreach (var breakpoint in references)
            {
                // Entries left unmatched exist only in the code, so they are added to the widget
                // with their active state.
                Interlocked.Increment(ref _skipPushBreakpointsToCode);
                await SetBreakpointAt(breakpoint.Reference.Position.LineNumber, breakpoint.IsActive);
                if(token.IsCancellationRequested) return;
            }
        }

        private async Task UpdateDiagnoseAsync(IEnumerable<Diagnostic> diagnostics)
        {
            await Application.Instance.InvokeAsync(async () =>
            {
                // Readiness is checked again on the UI thread, since the context may have been
                // disposed after the call was queued.
                if (!IsReady()) return;
                var diags = diagnostics
                    .Where(d => d.HasReference && d.Matches(m_options.DiagnoseOptions))
                    .Select(d => (d.Message, d.Severity, d.Reference.Position.LineNumber, d.Reference.Position.ColumnNumber, d.Reference.Position.LineNumber, d.Reference.Position.ColumnNumber + 3));
                await m_ed.SetDiagnosticsAsync(diags.ToList());
            });
        }

        private async Task SetBreakpointAt(int line, bool enabled)
        {
            // Enabled and disabled breakpoints use separate widget calls.
            if (enabled)
            {
                await m_ed.SetBreakpointAsync(line);
                return;
            }
            await m_ed.SetDisabledBreakpointAsync(line);
        }

        private async Task SetMonacoFont(Font font)
        {
            // Monaco font weight is not working as expected in Windows, so pass style as weights to it in Windows instead.
            await m_ed.SetFontFamilyAsync(GetFontFamily(font));
            // The size is converted to a 16-bit integer for the widget.
            await m_ed.SetFontSizeAsync(Convert.ToInt16(font.Size));
            // TryGetFontWeight always returns true, so on Windows a weight is always sent, 400
            // when no style word is recognized.
            if (RhinoCode.TargetOS == TargetOS.Windows && TryGetFontWeight(font, out var weight) )
               await m_ed.SetFontWeigthAsync(weight.ToString());
        }

        private static string GetFontFamily(Font font)
        {
            // Example: family Mono with style SemiBold becomes "Mono SemiBold" on other systems
            // but plain "Mono" on Windows, where the style arrives as weight 600 instead. A
            // Regular style adds nothing on any system.
            if (font.IsStyled)
            {
                var style = font.Style != "Regular" ? $" {font.Style}" : string.Empty;
                return $"{font.Family}{(RhinoCode.TargetOS == TargetOS.Windows ? string.Empty : style)}";
            }
            return font.Family;
        }

        private static bool TryGetFontWeight(Font font, out int weight)
        {
            if (font.IsStyled)
            {
                // Styles are matched by case-insensitive substrings, and the checks run from
                // heaviest down, so their order matters. ExtraBlack gives 950 before bold is
                // looked at, and SemiBold gives 600 because semi is tested before extra. ExtraBold
                // or UltraBold gives 800, SemiLight 350, and ExtraLight 200.
                var style = font.Style.ToLowerInvariant();
                var extra = style.Contains("extra") || style.Contains("ultra");

                if (style.Contains("black") || style.Contains("heavy"))
                {
                    weight = extra ? 950 : 900;
                    return true;
                }
                
                if (style.Contains("bold"))
                {
                    weight = style.Contains("semi") ? 600 : extra ? 800 : 700;
                    return true;
                }
                
                if (style.Contains("light"))
                {
                    weight = style.Contains("semi") ? 350 : extra ? 200 : 300;
                    return true;
                }
                
                // Thin and hairline ignore any extra prefix and always give 100.
                if (style.Contains("thin") || style.Contains("hairline"))
                {
                    weight = 100;
                    return true;
                }
                
                if (style.Contains("medium"))
                {
                    weight = 500;
                    return true;
                }

                // Styled fonts with no recognized word, such as Regular or Italic, get normal
                // weight 400.
                weight = 400;
                return true;
            }
            // Unstyled fonts also report 400.
            weight = 400;
            return true;
        }

        ////////////////////////////////
        // Support Actions
        ////////////////////////////////

        protected async Task BeginSupport()
        {
            // Nothing is registered without a support object, or when it offers neither completion
            // nor hover. In those cases _hasProviders stays false.
            if (!m_hasSupport) return;
            if (!m_support.Capabilities.CanComplete && !m_support.Capabilities.CanHover) return;
            m_support.BeginSupport(Code);
            // The flag is set before the providers are registered, so SetCompletion already sees
            // support as running while registration is still awaiting.
            _hasProviders = true;

            if(m_support.Capabilities.CanComplete)
            {
                // Completion triggers come from the support object and go to the widget with the
                // completion provider. Signature help is registered only together with
                // completions.
                var triggers = m_support.GetCompletionTriggers().ToArray();
                await m_ed.RegisterCompletionsProviderAsync(GetCodeCompletionsAsync, triggers);
                await m_ed.RegisterSignatureProviderAsync(GetCodeSignatureAsync);
            }

            if (m_support.Capabilities.CanHover)
                await m_ed.RegisterHoverInfoProviderAsync(GetCodeHoverAsync);
        }

        protected async Task EndSupport()
        {
            // All three providers are removed regardless of which were registered. The support
            // object is told to end only when one exists.
            _hasProviders = false;
            await m_ed.RemoveCompletionsProviderAsync();
            await m_ed.RemoveSignatureProviderAsync();
            await m_ed.RemoveHoverInfoProviderAsync();
            if (m_hasSupport) m_support.EndSupport(Code);
        }

        private async Task<CompletionItem[]> GetCodeCompletionsAsync(int offset)
        {
            // Each completion request waits 10 ms before it is computed.
            await Task.Delay(10);
            var items = await CompleteAsync(offset);
            // Items map field by field, and an item whose range equals TextRange.Empty gets a null
            // range.
            return items.Select(ci => new CompletionItem
            {
                Label = ci.Text,
                SortText = ci.SortText,
                FilterText = ci.FilterText,
                InsertText = ci.CommitText,
                Kind = ci.Kind.ToString(),
                Detail = ci.Detail,
                Documentation = ci.Description,
                Range = Equals(TextRange.Empty, ci.Range) ? null : new Ed.Core.Models.Range
                {
                    StartLineNumber = ci.Range.Start.LineNumber,
                    EndLineNumber = ci.Range.End.LineNumber,
                    StartColumn = ci.Range.Start.ColumnNumber,
                    EndColumn = ci.Range.End.ColumnNumber
                },
            }).ToArray();
        }

        private async Task<SignatureHelp> GetCodeSignatureAsync(int offset)
        {
            var sigs = await CompleteSignatureAsync(offset);

            var signatures = new List<SignatureInformation>();
            foreach (var sinfo in sigs)
            {
                var parameters = sinfo.Parameters.Select(p => new SignatureParameterInformation
                {
                    Documentation = sinfo.Description,
                    Label = p.Name
                }).ToList();

                // The parameter list is padded with unlabeled entries that carry the signature
                // description.
                var count = parameters.Count;
                // A signature without parameters gets one placeholder.
                if (count == 0)
                {
                    parameters.Add(new SignatureParameterInformation
                    {
                        Documentation = sinfo.Description,
                        Label = string.Empty
                    });
                }
                // count keeps the size from before the placeholder. Example: ParameterIndex 3 with
                // one real parameter runs the loop for i = 2, 1 and 0, adding three entries for
                // four in all, so index 3 exists. With no parameters and index 2, the placeholder
                // plus three more also give four.
                if (sinfo.ParameterIndex > count)
                {
                    for (var i = sinfo.ParameterIndex - count; i >= 0; i--)
                    {
                        parameters.Add(new SignatureParameterInformation
                        {
                            Documentation = sinfo.Description,
                            Label = string.Empty
                        });
                    }
                }

                signatures.Add(new SignatureInformation()
                {
                    ActiveParameter = sinfo.ParameterIndex,
                    Documentation = sinfo.Description,
                    Label = sinfo.Text,
                    Parameters = parameters.ToArray(),
                });
            }
            // The overall active signature and parameter are always the first, and each signature
            // carries its own ActiveParameter index.
            return new SignatureHelp()
            {
                ActiveParameter = 0,
                ActiveSignature = 0,
                Signatures = signatures.ToArray()
            };
        }

        private async Task<string[]> GetCodeHoverAsync(int offset)
        {
            // Hover returns an empty array before readiness or after disposal.
            if (!IsReady()) return Array.Empty<string>();
            var items = await HoverAsync(offset);
            return items.Select(ci => ci.Text).ToArray();
        }

        ////////////////////////////////
        // Support callbacks
        ////////////////////////////////

        private void BeginEditorEvents()
        {
            // Widget events are attached only after initialization has written text and
            // breakpoints, so no handler sees those initial writes.
            m_ed.ContentChanged += OnEditorTextChanged;
            m_ed.BreakpointsChanged += OnEditorBreakpointsChanged;
            m_ed.ContextMenuRequested += OnEditorContextMenu;
            m_ed.ErrorMessageClicked += OnEditorErrorMessageClicked;
            m_ed.ErrorMessageCleared += OnEditorErrorMessageCleared;

            // OpenNewWindow exists only on the concrete Ed.Eto.Ed and is wired only on Windows.
            // EndEditorEvents repeats the same check.
            if (TargetOS.Windows == RhinoCode.TargetOS)
                ((Ed.Eto.Ed)m_ed).OpenNewWindow += OnEditorOpenNewWindow;
        }

        private void EndEditorEvents()
        {
            m_ed.ContentChanged -= OnEditorTextChanged;
            m_ed.BreakpointsChanged -= OnEditorBreakpointsChanged;
            m_ed.ContextMenuRequested -= OnEditorContextMenu;
            m_ed.ErrorMessageClicked -= OnEditorErrorMessageClicked;
            m_ed.ErrorMessageCleared -= OnEditorErrorMessageCleared;

            if (TargetOS.Windows == RhinoCode.TargetOS)
                ((Ed.Eto.Ed)m_ed).OpenNewWindow -= OnEditorOpenNewWindow;
        }

        private void BeginCodeEvents()
        {
            // The subscription covers the current debug controls' breakpoints, and later swaps of
            // those controls are followed through DebugControlsSet.
            Code.Text.Changed += OnCodeTextChanged;
            Code.Diagnostics.Changed += OnCodeDiagnosticsChanged;
            Code.DebugControlsSet += OnCodeDebugControlsSet;
            SubscribeDebugControls(Code.DebugControls);
        }

        private void EndCodeEvents()
        {
            Code.Text.Changed -= OnCodeTextChanged;
            Code.Diagnostics.Changed -= OnCodeDiagnosticsChanged;
            UnsubscribeDebugControls(Code.DebugControls);
            Code.DebugControlsSet -= OnCodeDebugControlsSet;
        }

        // Change callbacks and task run callbacks are called synchronous!!

        private async void OnEditorTextChanged(object _, ContentChangedArgs args)
        {
            // Events before readiness or after disposal are dropped.
            if (!IsReady()) return;
            // A pending count from UpdateTextAsync marks this change as the echo of a
            // code-to-editor write. The count is consumed and nothing is pushed back.
            if (_skipPushTextToCode > 0) Interlocked.Decrement(ref _skipPushTextToCode);
            else
            {
                // This is an async void handler, so exceptions are caught and logged here because
                // nothing awaits it.
                try
                {
                    // Skip on error and concurrency
                    await UpdateCodeText(_pushTextTask.NextToken());
                }
                catch(Exception e)
                {
                    RhinoCode.Logger.Error($"Error calling {nameof(OnEditorTextChanged)} | {e}");
                }
            }
        }

        private async void OnEditorBreakpointsChanged(object _, BreakpointsChangedArgs args)
        {
            if (!IsReady()) return;
            // One count raised by UpdateBreakpointsAsync is consumed per echoed widget change.
            if (_skipPushBreakpointsToCode > 0) Interlocked.Decrement(ref _skipPushBreakpointsToCode);
            else
            {
                try
                {
                    // Skip on error
                    await UpdateCodeBreakpointsAsync(_pushBreakpointTask.NextToken());
                }
                catch(Exception e)
                {
                    RhinoCode.Logger.Error($"Error calling {nameof(OnEditorBreakpointsChanged)} | {e}");
                }
            }
        }

        // Decouple events that might occur on editing

        private void OnCodeTextChanged(Code code, Code.TextChangedArgs args)
        {
            // A count raised by UpdateCodeText marks this as the echo of the widget's own edit.
            // Otherwise the widget update is queued onto the UI thread, and nothing is queued when
            // Application.Instance is null.
            if (_skipPullTextFromCode > 0) Interlocked.Decrement(ref _skipPullTextFromCode);
            else
            {
                // Ignore if monaco is not ready
                Application.Instance?.InvokeAsync(() =>
                {
                    if(!IsReady()) return Task.CompletedTask;
                    // Readiness is checked again when the queued call runs, and the code's text at
                    // that moment is used.
                    return UpdateTextAsync(code.Text, _pullTextTask.NextToken());
                });
            }
        }

        private void OnCodeDiagnosticsChanged(Code code)
        {
            // Ignore if monaco is not ready
            Application.Instance?.InvokeAsync(() =>
            {
                if(!IsReady()) return Task.CompletedTask;
                // Diagnostics flow only from code to widget here, so no skip counter is involved.
                return UpdateDiagnoseAsync(code.Diagnostics);
            });
        }

        private void OnCodeBreakpointsChanged(DebugBreakpointSet breakpoints)
        {
            // A count raised by UpdateCodeBreakpointsAsync is consumed here. Otherwise the new set
            // is reconciled into the widget on the UI thread.
            if (_skipPullBreakpointsFromCode > 0) Interlocked.Decrement(ref _skipPullBreakpointsFromCode);
            else
            {
                // Ignore if monaco is not ready
                Application.Instance?.InvokeAsync(() =>
                {
                    if(!IsReady()) return Task.CompletedTask;
                    return UpdateBreakpointsAsync(breakpoints, _pullBreakpointTask.NextToken());
                });
            }
        }

        private void OnCodeDebugControlsSet(Code code, Code.DebugControlsSetEventArgs args)
        {
            // Before readiness the swap is ignored, and BeginCodeEvents later subscribes to
            // whatever controls exist then.
            if (!IsReady()) return;
            // The breakpoint subscription moves from the previous controls to the current ones,
            // and the helpers skip null controls on either side.
            UnsubscribeDebugControls(args.Previous);
            SubscribeDebugControls(Code.DebugControls);
        }

        private void SubscribeDebugControls(IDebugControls controls)
        {
            if (controls is null) return;
            controls.Breakpoints.Changed += OnCodeBreakpointsChanged;
        }

        private void UnsubscribeDebugControls(IDebugControls controls)
        {
            if (controls is null) return;
            controls.Breakpoints.Changed -= OnCodeBreakpointsChanged;
        }

        private void OnEditorContextMenu(object sender, ContextMenuArgs e)
        {
            if (!IsReady()) return;
            // The widget's selection coordinates and click position become a TextRange and screen
            // point for the base context menu handling.
            OnContextMenu(new EditorContextMenuEventArgs(
                new TextRange(e.StartLine, e.StartCharacter, e.EndLine, e.EndCharacter), e.X, e.Y));
        }

        private void OnEditorErrorMessageClicked(object sender, EventArgs e)
        {
            if (!IsReady()) return;
            OnErrorClicked();
        }

        private void OnEditorErrorMessageCleared(object sender, EventArgs e)
        {
            if (!IsReady()) return;
            OnErrorCleared();
        }

        private void OnEditorOpenNewWindow(object sender, WebViewNewWindowEventArgs e)
        {
            // Links the widget asks to open in a new window are passed to OpenUrl, with an empty
            // string for a missing Uri.
            if (!IsReady()) return;
            (e.Uri?.ToString() ?? string.Empty).OpenUrl();
        }

        ////////////////////////////////
        // Readiness
        ////////////////////////////////

        protected Task<bool> Yield()
        {
            // Once readiness is known the answer returns at once. Before that, callers share the
            // pending initialization task and resume when it completes with true or false.
            if (_isReady.HasValue)
                return Task.FromResult(_isReady.Value);
            return _isInitd.Task;
        }

        /// <summary>
        /// Unlike Yield this never waits, and null readiness counts as not ready.
        /// </summary>
        protected bool IsReady() => _isReady.HasValue && _isReady.Value;

        private async void OnEditorInitialized(object _1, EventArgs _2)
        {
            // The event path is always on the GUI thread!
            try
            {
                // This is an async void handler, so exceptions from initialization are logged
                // rather than propagated.
                await OnEditorInitialized();
            }
            catch(Exception ex)
            {
                RhinoCode.Logger.Error($"Error calling {nameof(OnEditorInitialized)} | {ex}");
            }
        }

        private async Task OnEditorInitialized()
        {
            RhinoCode.Logger.Debug($"Begin init monaco for {Code.Title}");
            // Marks initialization as started, so Dispose leaves completing _isInitd to this
            // method.
            _isInitializing = true;
            if (null != m_ed && !m_ed.IsDisposed)
            {
                // Settings are pushed one at a time, in order, before the text. Scrollbars are
                // sized to 8, and the vertical one is hidden while the minimap shows.
                if (m_theme.Font is { } font) await SetMonacoFont(font);
                
                var minimap = m_options.MiniMap ?? false;
                await m_ed.SetMinimapAsync(minimap);
                await m_ed.SetVerticalScrollbarSizeAsync(8);
                await m_ed.SetHorizontalScrollbarSizeAsync(8);
                await m_ed.SetVerticalScrollbarAsync(!minimap);
                await m_ed.SetHorizontalScrollbarAsync(true);

                // Only true values are sent here, so an explicit false leaves the widget's own
                // default.
                if (m_options.CompleteOptions.WordBased ?? true) await m_ed.SetWordBasedAutoCompleteAsync(true);
                if (m_options.CompleteOptions.Nested ?? true) await m_ed.SetNestedAutoCompleteAsync(true);

                await m_ed.SetWhitespacesAsync(m_options.WhiteSpaces ?? false);
                await m_ed.SetGuidesAsync(m_options.IndentationGuides ?? false);

                // Update editor
                await m_ed.SetTextAsync(Code.Text);
                // The text is loaded first, and marker regions are folded afterwards, as the
                // FoldRegions command does.
                await m_ed.FoldAllMarkerRegionsAsync();

                // Update breakpoints on editor
                if (Code.HasDebugControls)
                {
                    await UpdateBreakpointsAsync(Code.DebugControls.Breakpoints, CancellationToken.None);
                    // Widget events are not subscribed yet, so the counts raised by
                    // UpdateBreakpointsAsync would never be consumed. Resetting to zero keeps the
                    // first real breakpoint change in the widget from being swallowed.
                    _skipPushBreakpointsToCode = 0;
                }

                // Begin callbacks
                BeginCodeEvents();
                // Events start only after the initial state is written, so none of those writes
                // counts as a user change.
                BeginEditorEvents();

                // Add completions
                if (m_options.Completion ?? true) await BeginSupport();

                // Stays false if this context was disposed while initializing.
                _isReady ??= true;
            }
            else
            {
                // A disposed or missing widget leaves the context permanently not ready.
                _isReady = false;
            }
            // Releases every Yield waiter with the final readiness. DisposeAsync also waits on
            // this task before tearing anything down.
            _isInitd.SetResult(_isReady.Value);
            m_ed.SetFocus();
            RhinoCode.Logger.Debug($"Monaco initialized for {Code.Title}");
        }

        ////////////////////////////////
        // Dispose
        ////////////////////////////////

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                // Setting not-ready first makes handlers and later Yield calls bail out at once,
                // and makes a running initialization keep false through its ??= assignment.
                _isReady = false;
                m_ed.EditorInitialized -= OnEditorInitialized;
                // Initialization will no longer run, so callers waiting in Yield are released.
                if (!_isInitializing) _isInitd.TrySetResult(false);
                // Started without awaiting, since Dispose is synchronous. The teardown itself runs
                // only after initialization has completed.
                DisposeAsync();
            }
            base.Dispose(disposing);
        }

        private async Task DisposeAsync()
        {
            // Waiting here means providers and subscriptions added by a running initialization
            // exist before they are removed.
            await _isInitd.Task;
            await EndSupport();
            EndEditorEvents();
            EndCodeEvents();

            // The token sources are disposed only after the event handlers that request tokens are
            // detached.
            _pullTextTask.Dispose();
            _pullBreakpointTask.Dispose();
            _pushTextTask.Dispose();
            _pushBreakpointTask.Dispose();

            m_ed.Dispose();
            RhinoCode.Logger.Debug($"Disposed monaco...");
        }

        ////////////////////////////////
        // Helper class
        ////////////////////////////////

        protected class PositionSetter : IDisposable
        {
            /// <summary>
            /// One setter is shared by every instance of the enclosing class. While it exists,
            /// later CreateAsync calls get the same instance and Goto redirects it. Its PositionSet
            /// handler clears this field when it is disposed.
            /// </summary>
            private static PositionSetter s_current;

            protected IEd m_monaco;
            protected bool m_overridden;

            public static async Task<PositionSetter> CreateAsync(IEd monaco)
            {
                // Only the first caller creates the setter and waits for the current cursor to be
                // read. Later callers get the existing instance immediately.
                if (s_current is null)
                {
                    s_current = new PositionSetter(monaco);
                    s_current.PositionSet += OnPositionSet;
                    await s_current.Ready();
                }
                return s_current;
            }

            public static bool CanSetPosition(TextPosition position)
            {
                // Returns false when no setter exists. Otherwise Set records the position and
                // reports true.
                return s_current?.Set(position) ?? false;
            }

            private static void OnPositionSet(PositionSetter setter)
            {
                // Clearing the static reference lets the next CreateAsync start a fresh setter.
                setter.PositionSet -= OnPositionSet;
                s_current = null;
            }
            
            public delegate void PositionSetHandler(PositionSetter setter);

            public event PositionSetHandler PositionSet;
            
            protected int lno = 1;
            protected int cno = 1;

            protected PositionSetter(IEd monaco)
            {
                m_monaco = monaco;
            }

            protected async Task Ready()
            {
                var (lno, cno) = await m_monaco.GetCurrentPositionAsync();
                // A position recorded by Set while the read was pending wins over the one just
                // read.
                if (m_overridden) return;
                this.lno = lno;
                this.cno = cno;
            }

            public bool Set(TextPosition position)
            {
                m_overridden = true;
                lno = position.LineNumber;
                cno = position.ColumnNumber;
                return true;
            }

            public void Dispose()
            {
                // Moves the cursor to the stored position without awaiting the widget call. It
                // then drops the widget reference and raises PositionSet so the static slot is
                // cleared.
                m_monaco.SetAndRevealCursorPositionAsync(lno, cno);
                m_monaco = null;
                PositionSet?.Invoke(this);
                GC.SuppressFinalize(this);
            }
        }
    }
}
