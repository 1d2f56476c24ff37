/*
 * Drives a language-loading screen in an editor panel. ShowLanguages gathers the languages
 * matching the given specs and records one Progress entry for each. When tracking, it also
 * subscribes to their status events and starts a looping caret animation. Status events are
 * handled on the UI thread: they update the matching entry and call CheckCompleted. CheckCompleted
 * ends the caret loop once every entry reaches full progress and starts a ping-pong error
 * animation if any entry failed. A click on a failed entry requests error details; other clicks
 * and file drops act only while the panel is dismissable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Panels
{
    internal sealed class UpsideDownPanel : EditorPanelDrawable, IPicture
    {
        /// <summary>
        /// One entry per language. Status is refreshed from status events, and OnMouseUp tests
        /// clicks against Bounds.
        /// </summary>
        private sealed class Progress
        {
            public Rectangle Bounds;
            public ILanguage Language;
            public string Header;
            public ILanguageStatus Status;
        }

        private readonly RCE _rce;
        private readonly List<Progress> _progresses = new List<Progress>();
        private enum BlockColor { D, M, L, E }
        /// <summary>
        /// Each block pairs a rectangle with one of four color keys, which GetRColor and GetLColor
        /// map to theme colors.
        /// </summary>
        private sealed class B { public Rectangle R; public BlockColor C; };
        private readonly int _totalBocksWidth = 1;
        private static readonly Padding s_padding = new Padding(0, 50, 0, 50);
        private static readonly string s_readyMessage = LOC.STR("Ready");
        private static readonly string s_errorMessage = LOC.STR("Failed Initializing {0}");
        private static readonly string s_inspectMessage = LOC.STR("Inspect Error Message");
        private static readonly int s_caretWidth = 6;
        private static readonly Size s_blockSize = new Size(384, 300);

        /// <summary>
        /// Fixed block layout within s_blockSize: every block is 12 px tall, row tops step by 18
        /// px, and no rectangle extends past 384 by 300.
        /// </summary>
        private static readonly B[] s_blocks =
       {
new B{R = new Rectangle(66, 0, 66, 12), C = BlockColor.M},
new B{R = new Rectangle(42, 18, 90, 12), C = BlockColor.D},
new B{R = new Rectangle(60, 36, 72, 12), C = BlockColor.D},
new B{R = new Rectangle(72, 54, 54, 12), C = BlockColor.D},
new B{R = new Rectangle(72, 72, 48, 12), C = BlockColor.D},
new B{R = new Rectangle(60, 90, 54, 12), C = BlockColor.D},
new B{R = new Rectangle(6, 108, 96, 12), C = BlockColor.M},
new B{R = new Rectangle(0, 126, 174, 12), C = BlockColor.M},
new B{R = new Rectangle(0, 144, 30, 12), C = BlockColor.D},
new B{R = new Rectangle(42, 144, 90, 12), C = BlockColor.M},
new B{R = new Rectangle(90, 162, 48, 12), C = BlockColor.D},
new B{R = new Rectangle(108, 180, 30, 12), C = BlockColor.D},
new B{R = new Rectangle(126, 198, 18, 12), C = BlockColor.D},
new B{R = new Rectangle(138, 216, 12, 12), C = BlockColor.D},
new B{R = new Rectangle(156, 18, 18, 12), C = BlockColor.M},
new B{R = new Rectangle(156, 36, 30, 12), C = BlockColor.M},
new B{R = new Rectangle(150, 54, 48, 12), C = BlockColor.M},
new B{R = new Rectangle(144, 72, 66, 12), C = BlockColor.M},
new B{R = new Rectangle(138, 90, 78, 12), C = BlockColor.M},
new B{R = new Rectangle(126, 108, 72, 12), C = BlockColor.L},
new B{R = new Rectangle(192, 126, 36, 12), C = BlockColor.L},
new B{R = new Rectangle(150, 144, 84, 12), C = BlockColor.M},
new B{R = new Rectangle(156, 162, 132, 12), C = BlockColor.M},
new B{R = new Rectangle(156, 180, 6, 12), C = BlockColor.L},
new B{R = new Rectangle(156, 198, 12, 12), C = BlockColor.L},
new B{R = new Rectangle(156, 216, 36, 12), C = BlockColor.L},
new B{R = new Rectangle(180, 234, 120, 12), C = BlockColor.M},
new B{R = new Rectangle(210, 252, 48, 12), C = BlockColor.M},
new B{R = new Rectangle(228, 270, 54, 12), C = BlockColor.M},
new B{R = new Rectangle(246, 288, 12, 12), C = BlockColor.L},
new B{R = new Rectangle(174, 180, 18, 12), C = BlockColor.E},
new B{R = new Rectangle(198, 180, 78, 12), C = BlockColor.M},
new B{R = new Rectangle(210, 198, 126, 12), C = BlockColor.M},
new B{R = new Rectangle(204, 216, 108, 12), C = BlockColor.M},
new B{R = new Rectangle(270, 252, 24, 12), C = BlockColor.L},
new B{R = new Rectangle(282, 144, 12, 12), C = BlockColor.L},
new B{R = new Rectangle(300, 180, 48, 12), C = BlockColor.L},
new B{R = new Rectangle(324, 162, 36, 12), C = BlockColor.L},
new B{R = new Rectangle(348, 144, 30, 12), C = BlockColor.L},
new B{R = new Rectangle(372, 126, 12, 12), C = BlockColor.L},
};

        private const int PBAR_HEIGHT = 6;
        private const int ERRORBAR_HEIGHT = 24;
        private const ulong CARET_ANIM_DURATION = 10000;
        private const ulong ERROR_ANIM_DURATION = 200;
        private Loop _caretAnim;
        private Pong _errorAnim;
        private Icon _inspectIcon;

        /// <summary>
        /// The caret loop is checked first; the error animation counts only once the caret loop is
        /// null.
        /// </summary>
        public bool HasFrames => _caretAnim?.HasSteps ?? _errorAnim?.HasSteps ?? false;

        public void NextFrame() => Invalidate();

        public event EventHandler Dismissed;
        public event EventHandler ErrorDetailsRequested;
        /// <summary>
        /// Set only by ShowLanguages and cleared by HideLanguages or the first dismissing click, so
        /// Dismissed fires at most once per showing.
        /// </summary>
        private bool _isDismissable = false;

        public UpsideDownPanel(RCE rce)
        {
            _rce = rce;
            // grab the width once.
            _totalBocksWidth = s_blocks.Sum(b => b.R.Width);
            AllowDrop = true;
        }

        public void ShowLanguages(IEnumerable<LanguageSpec> specs, bool trackProgress, bool allowDismiss)
        {
            // Set up a manual status tracker.
            foreach (var l in GetLanguages(specs))
            {
                // Only languages still loading are subscribed; languages already ready or errored
                // are recorded with their current status.
                if (trackProgress && !l.Status.IsReady && !l.Status.IsErrored)
                    l.Status.StatusChanged += LanguageStatusChanged;
                
                var p = new Progress
                {
                    Language = l,
                    Header = l.Id.GetNameWithMajorMinor(),
                    Status = l.Status,
                };

                // Entries accumulate across calls until HideLanguages clears the list.
                _progresses.Add(p);
            }

            if (trackProgress && _progresses.Count != 0)
            {
                // Progress reaches this panel through the StatusChanged handlers, not through this
                // call's result.
                RhinoCode.Languages.WaitStatusCompleteAsync(specs);

                _caretAnim = new Loop(CARET_ANIM_DURATION);

                PictureProcessor.Instance.Draw(this);

                // Checked at once because every language may already be done, which ends the caret
                // loop right away.
                CheckCompleted();
            }

            _isDismissable = allowDismiss;
        }

        public void HideLanguages()
        {
            _isDismissable = false;
            // Clearing the list also stops hit-testing for errors; the error animation is left as
            // it is.
            _progresses.Clear();
            _caretAnim = null;
        }

        public override void UpdateStyle(RCE rce)
        {
            base.UpdateStyle(rce);

            var theme = ThemeRegistry.ActiveTheme;
            var isDark = theme.Appearance == Appearance.Dark;

            _bdark = theme.LogoDark;
            _bmedium = theme.LogoMedium;
            _blight = theme.LogoLight;
            // The line and busy-bar base colors use the dark logo shade on dark themes and the
            // light one otherwise.
            _bline = isDark ? _bdark : _blight;
            _caret = theme.LogoAccent;

            _text = theme.TextColor;
            _errText = theme.MessageTextColor;

            _busyProgressBase = isDark ? _bdark : _blight;
            _busyProgress = theme.MessageBusyColor;
            _success = theme.MessageOkColor;
            _error = theme.MessageErrorColor;
            // A variant of the error color, adjusted for the theme appearance by a factor of 0.65.
            _errorDark = _error.AdjustByTheme(theme.Appearance, 0.65f);

            // If the theme has no inspect icon, the previous icon is kept.
            if (theme.TryGetIcon("controls.inspect", out var icon,
                IconStyle.Default, IconSize.Compact))
                _inspectIcon = icon;
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);

            // Project URIs go to the project command and anything else goes to the code-open
            // command.
            if (!_isDismissable) return;

            if (ProjectOpenCommand.IsProjectUri(e))
                ProjectOpenCommand.UpdateFromDragArgs(_rce, e);
            else
                CodeOpenTargetCodeCommand.UpdateFromDragArgs(_rce, e);
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);

            // Same routing as OnDragEnter, but this opens the dropped item.
            if (!_isDismissable) return;

            if (ProjectOpenCommand.IsProjectUri(e))
                ProjectOpenCommand.OpenFromDragArgs(_rce, e);
            else
                CodeOpenTargetCodeCommand.OpenFromDragArgs(_rce, e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // If there's an error...
            foreach (var p in _progresses)
            {
                // A click on a failed entry only requests details and never dismisses the panel,
                // even when it is dismissable.
                if (p.Status.IsErrored && p.Bounds.Contains(e.Location))
                {
                    ErrorDetailsRequested?.Invoke(this, new EventArgs());
                    return;
                }
            }

            if (_isDismissable)
            {
                // Cleared before raising, so later clicks no longer dismiss.
                _isDismissable = false;
                Dismissed?.Invoke(this, new EventArgs());
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Stores the pointer position and requests a repaint on every move.
            _mouse = e.Location;
            Invalidate();
        }

        private Color _bdark = Colors.Black;
        private Color _bmedium = Colors.Black;
        private Color _blight = Colors.Black;
        private Color _bline = Colors.Black;
        private Color _caret = Colors.Red;
        private Color _text = Colors.White;
        private Color _errText = Colors.White;
        private Color _busyProgressBase = Colors.White;
        private Color _busyProgress = Colors.Black;
        private Color _success = Colors.Red;
        private Color _error = Colors.Red;
        private Color _errorDark = Colors.Red;
        private Point _mouse = Point.Empty;

        /// <summary>
        /// D is dark in both mappings, while the two mappings swap medium and light for M versus E
        /// and L; E always maps the same as L.
        /// </summary>
        private Color GetRColor(BlockColor blockColor) => blockColor switch
        {
            BlockColor.D => _bdark,

            BlockColor.M => _bmedium,

            BlockColor.E => _blight,
            BlockColor.L => _blight,

            _ => Colors.Transparent
        };

        private Color GetLColor(BlockColor blockColor) => blockColor switch
        {
            BlockColor.D => _bdark,

            BlockColor.M => _blight,

            BlockColor.E => _bmedium,
            BlockColor.L => _bmedium,

            _ => Colors.Transparent
        };

        private void LanguageStatusChanged(ILanguage language, ProgressChangedEventArgs args)
        {
            // Runs through Application.Instance.Invoke so the list update and the repaint happen
            // on the UI thread.
            Application.Instance.Invoke(() =>
            {
                var progress = _progresses.FirstOrDefault(p => p.Language.Equals(language));
                if (progress != null)
                    progress.Status = language.Status;
                
                // Unsubscribes once the language completes or fails, so no further events reach
                // this handler for it.
                if (language.Status.IsComplete || language.Status.IsErrored)
                    language.Status.StatusChanged -= LanguageStatusChanged;

                CheckCompleted();
                Invalidate();
            });
        }

        /// <summary>
        /// Switches from busy state to error-or-complete, based on languages list.
        /// Call this on every language status update.
        /// </summary>
        private void CheckCompleted()
        {
            // Example: with progress values 1 and 0.4 the method returns and the caret keeps
            // looping; once both reach 1, the busy state ends.
            if (_progresses.Any(p => p.Status.Progress.Value < 1))
                return;
                    
            // Starts the error animation if any entry failed; otherwise drops any earlier one.
            if (_progresses.Any(p => p.Status.IsErrored))
                _errorAnim = new Pong(ERROR_ANIM_DURATION);
            else
                _errorAnim = null;

            _caretAnim = null;
            PictureProcessor.Instance.Draw(this);
        }

        private sealed class LanguageIdentityComparer : IComparer<LanguageIdentity>
        {
            public int Compare(LanguageIdentity x, LanguageIdentity y)
            {
                // Languages of the same family sort by version; across families, python sorts
                // after the other family.
                if (x.Taxon.Family == y.Taxon.Family)
                    return x.Version.CompareTo(y.Version);

                if (x.Taxon.Family == "python")
                    return 1;

                return -1;
            }
        }
        
        private static IEnumerable<ILanguage> GetLanguages(IEnumerable<LanguageSpec> specs)
        {
            // The set removes languages matched by more than one spec, so each one appears only
            // once.
            var unique = new HashSet<ILanguage>();

            foreach (var spec in specs)
                unique.UnionWith(RhinoCode.Languages.WherePasses(spec));

            return unique.OrderBy(l => l.Id, new LanguageIdentityComparer());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _caretAnim = null;
                _errorAnim = null;
                // Drops the content reference on dispose along with the animations.
                Content = null;
            }
            base.Dispose(disposing);
        }
    }
}
