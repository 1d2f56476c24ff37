/*
 * SelectValuePrompt is a single-line input prompt: a label above a search-style text field whose
 * text is bound to the Input of an IGetterAspect<V> DataContext. Enter submits and Escape cancels.
 * The model's messages and errors appear in the label, in the default or error colour. Unlike the
 * item prompt, the layout is built once in the constructor and stays fixed.
 */
using System;
using Eto.Forms;
using Eto.Drawing;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
    /// <summary>
    /// Represents an abstract prompt that parses text field input.
    /// </summary>
    /// <typeparam name="V">The type of value to parse.</typeparam>
    public abstract class SelectValuePrompt<V> : PromptForm
    {
        /// <summary>
        /// The label shows pushed messages. Its theme colour is replaced by the default or error
        /// colour whenever a message arrives.
        /// </summary>
        protected readonly Label m_label = new Label
        {
            TextAlignment = TextAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
        };

        protected readonly SearchBox m_field = new SearchBox(100);

        public SelectValuePrompt(Window owner)
            : base(owner)
        {
            // The bound field text follows the model's Input, so Submit can use whatever the user
            // typed.
            m_field.TextBinding.BindDataContext((IGetterAspect<V> m) => m.Input);

            m_field.ThemeBinding.Bind(this, c => c.Theme);

            // Other keys, including Up and Down, are left to the field.
            m_field.KeyDown += (s, e) =>
            {
                switch (e.Key)
                {
                    case Keys.Enter:
                        e.Handled = true;
                        Submit();
                        break;

                    case Keys.Escape:
                        e.Handled = true;
                        Cancel();
                        break;
                }
            };
            MessagesBinding.BindDataContext((IGetterAspect<V> m) => m.Messages);

            m_bg.Content = new TableLayout()
            {
                BackgroundColor = Colors.Transparent,
                Spacing = new Size(0, 5),
                Rows =
                {
                    m_label,
                    m_field,
                }
            };

            Content = m_bg;
        }

        /// <summary>
        /// Chaining to the first constructor means every binding exists before the getter is
        /// assigned as DataContext.
        /// </summary>
        public SelectValuePrompt(Window owner, IGetterAspect<V> getter)
            : this(owner)
        {
            this.DataContext = getter;
        }

        protected IGetterAspect<V> GetModel()
        {
            return DataContext as IGetterAspect<V>;
        }

        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();

            // A later theme change resets the label to the tray colour, replacing any message or
            // error colour.
            m_label.TextColor = Theme.TrayTextColor;
            m_label.Font = Theme.FontMedium;
        }

        protected override void OnMessagePushed(string message)
        {
            base.OnMessagePushed(message);
            {
                m_label.TextColor = m_defaultTextColor;
                m_label.Text = message;
            }
        }

        protected override void OnErrorPushed(string message)
        {
            base.OnErrorPushed(message);
            {
                m_label.TextColor = m_errorTextColor;
                m_label.Text = message;
            }
        }

        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);

            // Default focus on the search box.
            m_field.Focus();
        }
    }
}
