/*
 * Shows a read-only, unwrapped, monospaced log in which each AddMessage call appends one line
 * built from coloured and optionally bold or italic fragments. The simpler AddMessage overloads
 * all feed the styled-fragment overload. That overload inserts the joined text at the end of the
 * buffer and then styles each fragment's character range in turn. The inner RichTextArea is the
 * sole content and is resized to match on every SizeChanged.
 */
using Eto.Drawing;
using Eto.Forms;
using System;
using System.Linq;

namespace Grasshopper.UI
{
    public sealed class FeedbackArea : Drawable
    {
        /// <summary>
        /// Holds all displayed text; ReadOnly and Font forward straight to it.
        /// </summary>
        private readonly RichTextArea _area;

        public FeedbackArea()
        {
            _area = new RichTextArea()
            {
                Font = Fonts.Monospace(10),
                BackgroundColor = SystemColors.Control,
                Wrap = false,
                ReadOnly = true
            };
            Content = _area;
            SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            _area.Width = Width;
            _area.Height = Height;
        }

        public bool ReadOnly
        {
            get => _area.ReadOnly;
            set => _area.ReadOnly = value;
        }
        public Font Font
        {
            get => _area.Font;
            set => _area.Font = value;
        }

        /// <summary>
        /// Current end of the text, used as the insert position so each message lands after
        /// everything already shown.
        /// </summary>
        private int Length => _area.Text.Length;

        public void Clear()
        {
            _area.Buffer.Clear();
        }
        public void AddMessage(string message)
        {
            AddMessage(message, SystemColors.ControlText);
        }
        public void AddMessage(string message, Color colour)
        {
            AddMessage(new[] { (message, colour) });
        }
        public void AddMessage(params (string message, Color colour)[] fragments)
        {
            // Plain fragments get FontStyle.None, so the styled overload explicitly clears bold
            // and italic on their ranges.
            var styledFragments = new (string message, Color colour, FontStyle style)[fragments.Length];
            for (int i = 0; i < fragments.Length; i++)
                styledFragments[i] = (fragments[i].message, fragments[i].colour, FontStyle.None);
            AddMessage(styledFragments);
        }
        public void AddMessage(params (string message, Color colour, FontStyle style)[] fragments)
        {
            // At least one fragment is required, because fragments[0] is read unconditionally. The
            // fragments are concatenated and one newline appended, so each call yields exactly one
            // line.
            string finalMessage = fragments[0].message;
            for (int i = 1; i < fragments.Length; i++)
                finalMessage += fragments[i].message;
            finalMessage += Environment.NewLine;

            int start = Length;

            var b = _area.Buffer;
            b.Insert(start, finalMessage);
            int fragmentStart = start;
            for (int i = 0; i < fragments.Length; i++)
            {
                // The range end is the fragment's last character, so a 5-character fragment
                // inserted at 12 covers 12 to 16.
                int fragmentEnd = fragmentStart + Math.Max(0, fragments[i].message.Length - 1);
                b.SetForeground(new Range<int>(fragmentStart, fragmentEnd), fragments[i].colour);
                b.SetBold(new Range<int>(fragmentStart, fragmentEnd), (fragments[i].style & FontStyle.Bold) == FontStyle.Bold);
                b.SetItalic(new Range<int>(fragmentStart, fragmentEnd), (fragments[i].style & FontStyle.Italic) == FontStyle.Italic);
                // The next fragment starts just after this fragment's last character.
                fragmentStart += fragments[i].message.Length;
            }
        }
    }
}
