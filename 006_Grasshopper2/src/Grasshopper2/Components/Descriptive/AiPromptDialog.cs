using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.Components.Descriptive
{
    /// <summary>
    /// Modal dialog for editing the prompt attached to an AI description component. The dialog
    /// holds the prompt text and returns it on Send, or null on Cancel or Stop.
    /// The dialog subscribes to the live <see cref="InteractionStatistics"/> so a Stop button and
    /// a cancellation banner appear while a request is in flight.
    /// </summary>
    sealed class AiPromptDialog : Dialog<string>
    {
        /// <summary>
        /// liveStats may be null. In that case the banner and Stop button stay hidden and no event
        /// subscription is made.
        /// </summary>
        public AiPromptDialog(string initialPrompt, InteractionStatistics liveStats)
        {
            Title = "Component Prompt";
            MinimumSize = new Size(300, 200);
            Size = new Size(550, 300);
            Resizable = true;
            Padding = new Padding(12);

            var prompt = new TextArea
            {
                Text = initialPrompt ?? string.Empty,
                Font = StandardFonts.Sans(FontSize.Large),
                Wrap = true,
            };

            // Surfaced only while a request is in flight. The user still has Send (cancel and
            // start a new request), Cancel (close without sending) or Stop (cancel without sending).
            var banner = new Label
            {
                Text = "A previous request is still running for this component. Pressing Send will " +
                       "cancel it and start a new one. Press Stop to cancel without re-prompting.",
                TextColor = OpenColor.Orange8,
                Wrap = WrapMode.Word,
                Visible = liveStats?.IsBusy ?? false,
            };

            var send = new Button { Text = "Send" };
            // An empty prompt returns "" rather than null, so the caller can tell Send with no
            // text apart from Cancel or Stop.
            send.Click += (s, e) => Close(prompt.Text ?? string.Empty);

            var cancel = new Button { Text = "Cancel" };
            cancel.Click += (s, e) => Close(null);

            var stop = new Button { Text = "Stop", Visible = liveStats?.IsBusy ?? false };
            stop.Click += (s, e) =>
            {
                // The run is cancelled first, and then the dialog returns null just like Cancel.
                // The caller cannot tell Stop from Cancel by the result alone.
                liveStats?.CancelCurrentRun();
                Close(null);            // discard the prompt edit; user explicitly asked to stop
            };

            // Eto fires DefaultButton on Enter and AbortButton on Escape.
            DefaultButton = send;
            AbortButton = cancel;

            if (liveStats != null)
            {
                liveStats.Changed += OnLiveStatsChanged;
                // Unsubscribing on close stops the stats object from holding the dialog and
                // updating controls after it has gone.
                Closed += OnClosed;
            }

            // The leading null cell soaks up spare width, which pushes the three buttons to the
            // right edge.
            var buttonRow = new TableLayout
            {
                Spacing = new Size(8, 0),
                Rows =
                {
                    new TableRow(null, stop, cancel, send)
                }
            };

            Content = new TableLayout
            {
                Spacing = new Size(8, 8),
                Rows =
                {
                    new TableRow(new Label
                    {
                        Text = "Describe the component of your dreams, using " +
                               "natural language. Results tend to be better when using standard Grasshopper nomenclature."
                    }),
                    new TableRow(new TableCell(prompt, true)) { ScaleHeight = true },
                    new TableRow(banner),
                    new TableRow(buttonRow),
                }
            };

            // Marshal Eto.Forms UI updates onto the UI thread regardless of which thread fires
            // the Changed event.
            void OnLiveStatsChanged(object sender, EventArgs e)
            {
                // IsBusy is read inside the queued action, so the controls show the state at the
                // time the action runs, not when the event fired.
                Application.Instance.AsyncInvoke(() =>
                {
                    var busy = liveStats.IsBusy;
                    banner.Visible = busy;
                    stop.Visible = busy;
                });
            }

            void OnClosed(object sender, EventArgs e)
            {
                liveStats.Changed -= OnLiveStatsChanged;
            }
        }
    }
}
