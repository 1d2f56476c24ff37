using System;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

using Rhino.Runtime.Code;

#if MAC
using AppKit;
#endif

namespace RhinoCodeEditor.Components
{
    public class KeysArtist : BaseDrawable
    {
        #region Delegate

        public delegate void KeysArtistHandler();

        #endregion

        #region Fields

        protected const int BTN_GAP = 8;
        protected const int BTN_PRESS = 8;
        protected const int BTN_CAP_OFFSET = 16;
        protected const int BTN_SIZE = 48;
        protected const int BTN_RADIUS = 12;
        protected const int BTN_TWO_SIZE = (2 * BTN_SIZE) + BTN_GAP;

        protected const int WHEEL_SIZE = BTN_SIZE + BTN_PRESS + 16;
        protected const int WHEEL_RADIUS = 18;

        protected const int WHEEL_NOTCH_COUNT = 2;
        protected const int WHEEL_NOTCH_SIZE = 16;

        protected const int WHEEL_SPEED = WHEEL_NOTCH_SIZE;
        protected const int WHEEL_GAP = 16;

        protected readonly int m_wheelFont;
        protected readonly int m_btnFont;

        protected readonly bool m_drawKeyboard;

        protected KeysVM m_keysVM;

        protected Keys m_selectedMods;
        protected Keys m_drawKeys;
        protected Keys m_keys;

        protected bool m_hasWheel;

        protected int m_wheelOffset;
        protected int m_wheelNotch;
        #endregion

        #region Fields - Prompter
        protected string m_prompt = string.Empty;
        #endregion

        #region Fields - Hitboxes
        protected Rectangle m_whlHitbox = Rectangle.Empty;
        protected Rectangle m_shfHitbox = Rectangle.Empty;
        protected Rectangle m_ctlHitbox = Rectangle.Empty;
        protected Rectangle m_k01Hitbox = Rectangle.Empty;
        protected Rectangle m_k02Hitbox = Rectangle.Empty;
        protected Point m_mouse = Point.Empty;
        protected bool m_canHaveWheel = true;
        #endregion

        #region Binding - Key

        public BindableBinding<KeysArtist, KeysVM> KeysAspectBinding => new BindableBinding<KeysArtist, KeysVM>(this,
            Binding.Property<KeysVM>("KeysAspect")
            );

        #endregion

        #region Properties - Key

        public KeysVM KeysAspect
        {
            get => m_keysVM;
            set
            {
                if (m_keysVM == value)
                    return;

                m_keysVM = value;

                OnPropertyChanged("KeysAspect");
            }
        }
        #endregion

        #region Binding - Prompter

        public BindableBinding<KeysArtist, string> PromptTextBinding => new BindableBinding<KeysArtist, string>(this,
           Binding.Property<string>("PromptText"));

        #endregion

        #region Properties - Prompter
        public string PromptText
        {
            get => m_prompt;
            set
            {
                string value_ = value ?? string.Empty;

                if (m_prompt == value_)
                    return;

                m_prompt = value_;
                OnPropertyChanged("PromptText");
                Invalidate();
            }
        }
        #endregion

        #region Events
        public event KeysArtistHandler Committed;
        public event KeysArtistHandler Cancelled;
        #endregion

        #region Constructors

        public KeysArtist(bool keyboard)
        {
            m_btnFont = TargetOS.macOS == RhinoCode.TargetOS ? WHEEL_RADIUS : BTN_RADIUS;
            m_wheelFont = TargetOS.macOS == RhinoCode.TargetOS ? WHEEL_RADIUS + 6 : WHEEL_RADIUS;
            m_drawKeyboard = keyboard;
            CanFocus = true;
        }

        #endregion

        #region Methods

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (m_keysVM is null || Theme is null)
                return;

            var g = e.Graphics;

            if (m_drawKeyboard)
                DrawKeyboard(g);
            else
                DrawKeyName(g);
        }

        protected void DrawKeyboard(Graphics g)
        {
            var mods = m_drawKeys & Keys.ModifierMask;
            var keys = m_drawKeys & Keys.KeyMask;
            var valid = m_keysVM.IsKeys(m_drawKeys);
            var mac = TargetOS.macOS == RhinoCode.TargetOS;

            int x = 8, y = 8;

            DrawKey(g, x, y, BTN_TWO_SIZE, BTN_SIZE, BTN_RADIUS, m_btnFont, m_keysVM.GetName(Keys.Shift), (mods & Keys.Shift) > 0, valid, out m_shfHitbox);
            y += BTN_SIZE + BTN_GAP;
            DrawKey(g, x, y, BTN_SIZE, BTN_SIZE, BTN_RADIUS, m_btnFont, m_keysVM.GetName(Keys.Control), (mods & Keys.Control) > 0, valid, out m_ctlHitbox);

            var m01 = mac ? Keys.Alt : Keys.Application;
            var m02 = mac ? Keys.Application : Keys.Alt;

            x += BTN_SIZE + BTN_GAP;
            DrawKey(g, x, y, BTN_SIZE, BTN_SIZE, BTN_RADIUS, m_btnFont, m_keysVM.GetName(m01), (mods & m01) > 0, valid, out m_k01Hitbox);
            x += BTN_SIZE + BTN_GAP;
            DrawKey(g, x, y, BTN_SIZE, BTN_SIZE, BTN_RADIUS, m_btnFont, m_keysVM.GetName(m02), (mods & m02) > 0, valid, out m_k02Hitbox);

            x += BTN_SIZE + BTN_GAP;
            var wheel = new Rectangle(x + 1, y - BTN_SIZE - BTN_GAP + 1, WHEEL_SIZE - 2, BTN_TWO_SIZE - 2);

            using var notch = new SolidBrush(Theme.KeysNotchColor);
            using var pen = new Pen(notch, 2f);
            using var wgPath = wheel.CreateRoundedRectanglePath(WHEEL_RADIUS);
            g.DrawPath(pen, wgPath);

            if (m_hasWheel)
                DrawWheel(g, x, y - BTN_SIZE - BTN_GAP, WHEEL_SIZE, BTN_TWO_SIZE, WHEEL_RADIUS, m_wheelFont, keys, valid, out m_whlHitbox);
            else
                DrawKey(g, x, y - BTN_CAP_OFFSET - BTN_PRESS, WHEEL_SIZE, WHEEL_SIZE, WHEEL_RADIUS, m_wheelFont, m_keysVM.GetName(keys), keys > 0, valid, out m_whlHitbox);
        }

        protected void DrawKeyName(Graphics g)
        {
            if (m_drawKeys != Keys.None)
            {
                var color = m_keysVM.IsKeys(m_drawKeys) ? Theme.TextActiveColor : Theme.GetMessageColor(Rhino.Runtime.Code.Editor.Models.MessageKind.Error);
                DrawStr(g, color, m_keysVM.GetName(m_drawKeys), centered: true);
            }
            else
                DrawStr(g, Theme.TextActiveColor, m_prompt, centered: true);
        }

        protected void DrawWheel(Graphics g, int x, int y, int width, int height, int radius, int font, Keys key, bool valid, out Rectangle hitbox)
        {
            int cap_height = WHEEL_SIZE - BTN_CAP_OFFSET;
            int cap_y = y + Convert.ToInt32((height - cap_height) / 2f);

            hitbox = new Rectangle(x, y, width, height);

            using (var shape = new SolidBrush(valid ? Theme.KeysBodyPressedColor : Theme.KeysBadBodyColor))
            {
                using var wgPath = hitbox.CreateRoundedRectanglePath(radius);
                g.FillPath(shape, wgPath);

                var cap_rect = new Rectangle(x, cap_y, width, cap_height);

                using (var cap = new SolidBrush(valid ? Theme.KeysCapPressedColor : Theme.KeysBadCapColor))
                {
                    using var capPath = cap_rect.CreateRoundedRectanglePath(radius);
                    g.FillPath(cap, capPath);

                    using var pressed_nh = new SolidBrush(Theme.KeysNamePressedColor);
                    using var pressed_fh = new SolidBrush(Theme.KeysNamePressedColor.WithAlpha(0.5f));

                    var fnt = SystemFonts.Default(font);
                    int cap_font_height = Convert.ToInt32(g.MeasureString(fnt, "X").Height);

                    int y_offset = Convert.ToInt32((cap_rect.Height - cap_font_height) / 2f);
                    int y_next = cap_y + y_offset - (4 * WHEEL_NOTCH_SIZE);

                    int id = m_keysVM.ReadPos(key);

                    for (int i = -WHEEL_NOTCH_COUNT; i < WHEEL_NOTCH_COUNT; i++)
                    {
                        _ = m_keysVM.ReadKey(id + i, out string display);
                        float width_offset = g.MeasureString(fnt, display).Width;
                        float x_offset = (width - width_offset) / 2f;
                        g.DrawText(fnt, i == 0 ? pressed_nh : pressed_fh, x + x_offset, y_next, display);
                        y_next += 2 * WHEEL_NOTCH_SIZE;
                    }
                }
            }
        }

        protected void DrawKey(Graphics g, int x, int y, int width, int height, int radius, int fontSize,
            string name, bool pressed, bool valid, out Rectangle hitbox)
        {
            y += pressed ? BTN_PRESS : 0;
            height -= pressed ? BTN_PRESS : 0;

            hitbox = new Rectangle(x, y, width, height);

            using (var body = new SolidBrush(pressed ? valid ? Theme.KeysBodyPressedColor : Theme.KeysBadBodyColor : Theme.KeysBodyColor))
            {
                using var bdyPath = hitbox.CreateRoundedRectanglePath(radius);
                g.FillPath(body, bdyPath);

                var cap_rect = new Rectangle(x, y, width, height - (pressed ? BTN_PRESS : BTN_CAP_OFFSET));

                using (var cap = new SolidBrush(pressed ? valid ? Theme.KeysCapPressedColor : Theme.KeysBadCapColor : Theme.KeysCapColor))
                {
                    using var capPath = cap_rect.CreateRoundedRectanglePath(radius);
                    g.FillPath(cap, capPath);

                    var fnt = SystemFonts.Default(fontSize);

                    var font_size = g.MeasureString(fnt, name);
                    float x_offset = (cap_rect.Width - font_size.Width) / 2f;
                    float y_offset = (cap_rect.Height - font_size.Height) / 2f;

                    var text_color = pressed ? hitbox.Contains(m_mouse) ? Theme.KeysNameColor : Theme.KeysNamePressedColor
                        : hitbox.Contains(m_mouse) ? Theme.KeysNamePressedColor : Theme.KeysNameColor;

                    using var nameColor = new SolidBrush(text_color);

                    g.DrawText(fnt, nameColor, x + x_offset, y + y_offset, name);
                }
            }
        }

        protected void DrawStr(Graphics g, Color color, string text, bool centered)
        {
            using var b = new SolidBrush(color);

            var font = Theme.FontPrimary;
            var size = g.MeasureString(font, text);

            int x = centered ? Convert.ToInt32((this.Size.Width - size.Width) / 2f) : Theme.LayoutPadding;
            int y = Convert.ToInt32((this.Size.Height - size.Height) / 2f);

            g.DrawText(font, b, x, y, text);
        }
        #endregion

        #region Events
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            e.Handled = true;

            if (Keys.Enter == e.Key && (m_keysVM?.IsKeys(m_drawKeys) ?? false))
            {
                SetKeys();
                Committed?.Invoke();

                return;
            }

            var keydata = e.KeyData.CleanModifierScanCodes();
            bool reset = m_keysVM?.IsReset(keydata) ?? true;

            if (((keydata & Keys.ModifierMask) > 0) || reset)
                m_selectedMods = Keys.None;

            m_drawKeys = reset ? Keys.None : m_keysVM?.Snap(keydata) ?? Keys.None;
            m_drawKeys |= m_selectedMods;

            if (reset && Keys.None == m_keys)
                Cancelled?.Invoke();

            Invalidate();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            SetKeys();
        }
        #endregion

        #region Events - Mouse

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            m_mouse = (Point)e.Location;

            if (m_whlHitbox.Contains(m_mouse))
                m_hasWheel = m_canHaveWheel;
            else
                ResetWheel();

            Invalidate();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            m_mouse = Point.Empty;
            ResetWheel();

            Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            if (!m_hasWheel)
                return;

            m_wheelOffset += e.Delta.GetWheelOffset(WHEEL_SPEED, false);

            int notch = m_wheelOffset / WHEEL_SPEED;
            int delnt = notch - m_wheelNotch;
            m_wheelNotch = notch;

            int scalar = -delnt;

            if (m_keysVM?.Rotate(m_drawKeys, scalar, out m_drawKeys, out _) ?? false)
            {
#if MAC
                NSHapticFeedbackManager.DefaultPerformer.PerformFeedback(
                    NSHapticFeedbackPattern.Alignment,
                    NSHapticFeedbackPerformanceTime.Now);
#endif
            }

            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            m_selectedMods |= m_drawKeys & Keys.ModifierMask;

            var hitbox = (Point)e.Location;

            if (m_whlHitbox.Contains(m_mouse))
            {
                m_keysVM?.Rotate(m_drawKeys, 0, out m_drawKeys, out _);
                m_canHaveWheel = !m_canHaveWheel;
                m_hasWheel = !m_hasWheel;
            }

            bool mac = TargetOS.macOS == RhinoCode.TargetOS;

            if (m_shfHitbox.Contains(hitbox))
                m_selectedMods ^= Keys.Shift;

            if (m_ctlHitbox.Contains(hitbox))
                m_selectedMods ^= Keys.Control;

            if (m_k01Hitbox.Contains(hitbox))
                m_selectedMods ^= mac ? Keys.Alt : Keys.Application;

            if (m_k02Hitbox.Contains(hitbox))
                m_selectedMods ^= mac ? Keys.Application : Keys.Alt;

            m_drawKeys &= Keys.KeyMask;
            m_drawKeys |= m_selectedMods;

            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            SetKeys();
        }
        #endregion

        #region Methods - Wheel
        protected void ResetWheel()
        {
            m_canHaveWheel = true;
            m_hasWheel = false;
            m_wheelOffset = 0;
            m_wheelNotch = 0;
        }
        #endregion

        #region Methods - Keys
        protected void SetKeys()
        {
            m_keys = m_drawKeys;
            OnPropertyChanged("Keys");
        }
        #endregion
        #region Binding - Key

        public BindableBinding<KeysArtist, Keys> KeysBinding => new BindableBinding<KeysArtist, Keys>(this,
           Binding.Property<Keys>("Keys"));

        #endregion

        #region Properties - Key
        public Keys Keys
        {
            get => m_keys;
            set
            {
                if (m_keys == value)
                    return;

                m_drawKeys = value;
                m_keys = value;

                OnPropertyChanged("Keys");
            }
        }
        #endregion
    }

    public class KeysFilterBox : KeysArtist
    {
        #region Fields - verbose

        protected string m_placeholder = string.Empty;

        #endregion

        #region Binding - Placeholder

        public BindableBinding<KeysArtist, string> PlaceholderTextBinding => new BindableBinding<KeysArtist, string>(this,
            Binding.Property<string>("PlaceholderText")
            );

        #endregion

        #region Properties - Placeholder

        public string PlaceholderText
        {
            get => m_placeholder;
            set
            {
                string value_ = value ?? string.Empty;

                if (m_placeholder == value_)
                    return;

                m_placeholder = value_;

                OnPropertyChanged("PlaceholderText");
                Invalidate();
            }
        }

        #endregion

        #region Binding - Is Capturing

        public BindableBinding<KeysFilterBox, bool> IsCapturingBinding => new BindableBinding<KeysFilterBox, bool>(this,
            Binding.Property<bool>("IsCapturing")
            );

        #endregion

        #region Fields - Override

        protected bool m_isCapturing;

        #endregion

        #region Properties - Override

        public bool IsCapturing
        {
            get => m_isCapturing;
            protected set
            {
                if (m_isCapturing == value)
                    return;

                m_isCapturing = value;

                OnPropertyChanged("IsCapturing");
                Invalidate();
            }
        }

        #endregion

        #region Constructors

        public KeysFilterBox() : base(keyboard: false) { }

        #endregion

        #region Methods

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (m_keysVM is null || Theme is null)
                return;

            var g = e.Graphics;
            var clip = (Rectangle)e.ClipRectangle;

            using (var field = new SolidBrush(Theme.EntryFieldActiveColor))
            {
                g.FillRectangle(field, e.ClipRectangle);

                if (m_drawKeys != Keys.None)
                    DrawStr(g, Theme.TextActiveColor, m_keysVM.GetName(m_drawKeys), centered: true);
                else if (m_isCapturing)
                    DrawStr(g, Theme.TextActiveColor, m_prompt, centered: true);
                else // text placeholders
                    DrawStr(g, Theme.EntryFieldTipColor, m_placeholder, centered: false);

                // borders for field
                using var clr = new SolidBrush(m_isCapturing ? Theme.EntryFieldBorderActiveColor : Theme.EntryFieldBorderColor);
                using var pen = new Pen(clr, 1f);
                g.DrawRectangle(pen, 0, 0, clip.Width - 1, clip.Height - 1);
            }
        }

        #endregion

        #region Events

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            Focus();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            IsCapturing = false;

            base.OnLostFocus(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            IsCapturing = true;
        }

        #endregion
    }
}
