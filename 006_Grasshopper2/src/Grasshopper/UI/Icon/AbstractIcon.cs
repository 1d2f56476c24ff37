/*
 * Provides the shared base for icons. Static factory methods build icons from files, streams,
 * bitmaps, embedded resources or compiled C# code. Resource lookups are cached in a dictionary
 * shared by all instances and keyed by assembly full name plus the requested name. Each instance
 * keeps an ordered array of named states: adding a state, or any state raising Changed, marks the
 * array dirty, and the next Draw whose context has a control solves every state before calling the
 * subclass's DrawInternal. Draw sets a half pixel offset while the subclass draws, turns a failing
 * DrawInternal into an error overlay and then restores the previous offset. DrawToBitmap and
 * DrawDropShadow both render into new bitmaps through Draw.
 */
using Eto.Drawing;
using Grasshopper.Expressions;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Icon.Vector;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.UI.Icon
{
    public abstract class AbstractIcon : IIcon
    {
        /// <summary>
        /// Shared by every thread that loads resources. Each access locks the dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, IIcon> _memory = new Dictionary<string, IIcon>();

        /// <summary>
        /// Starts empty. AddState replaces the field with the array returned by Insert instead of
        /// growing it in place.
        /// </summary>
        private IconState[] _states = new IconState[0];
        /// <summary>
        /// Starts true so that the first Draw with a control solves all states. It is set again
        /// whenever a state is added or raises Changed.
        /// </summary>
        private bool _statesDirty = true;

        protected AbstractIcon(IconType type)
        {
            Type = type;
        }

        public IconType Type { get; }

        protected abstract void DrawInternal(IconContext context);

        #region Creation

        public static IIcon FromFile(string fileName)
        {
            // The stream is disposed once reading ends. A missing file throws from the FileStream
            // constructor instead of returning null, because only FromStream's read is wrapped in
            // a try.
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                return FromStream(stream);
        }

        public static IIcon FromStream(Stream stream)
        {
            try
            {
                // Yields null when the deserialised object is not an IIcon. A read exception is
                // logged and also yields null, so callers must check for null.
                return IO.ReadStorableFromStream(stream) as IIcon;
            }
            catch (Exception e)
            {
                Logger.Add(e, "AbstractIcon.FromStream(Stream)");
                return null;
            }
        }

        public static IIcon FromBitmap(params Bitmap[] bitmaps)
        {
            // A null array and an empty array both raise ArgumentNullException.
            if (bitmaps.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(bitmaps));

            return new PixelIcon(bitmaps);
        }

        public static IIcon FromResource(Type type)
        {
            // The resource name is the type's simple name, searched in the assembly that defines
            // the type.
            return FromResource(type.Name, type.Assembly);
        }

        internal static IIcon FromName(string name)
        {
            // Searches the assembly that contains Instances.
            return FromResource(name, typeof(Instances));
        }

        public static IIcon FromResource(string name, Type type)
        {
            return FromResource(name, type.Assembly);
        }

        public static IIcon FromResource(string name, Assembly assembly)
        {
            // The key is built before ".ghicon" is appended, so "Foo" and "Foo.ghicon" are cached
            // under separate keys even though both load the same resource.
            var secureName = assembly.FullName + name;
            // A cache hit returns the same shared instance and no resource is read.
            var icon = RecallIcon(secureName);
            if (icon != null)
                return icon;

            try
            {
                // The check ignores case, so "Arrow" becomes "Arrow.ghicon" while "Arrow.GHICON"
                // is left as it is.
                if (!name.EndsWith(".ghicon", StringComparison.OrdinalIgnoreCase))
                    name += ".ghicon";

                // The extension of the returned resource name picks the loader. A .ghicon or
                // unknown extension goes through FromStream, and bmp, png, jpg or jpeg becomes a
                // PixelIcon.
                var resourceName = Folders.TryFindResourceUri(assembly, name);
                if (resourceName == null)
                {
                    Logger.Add(Diagnostics.Level.Error, $"Could not extract '{name}' icon from resources in '{assembly.FullName}'.");
                    return null;
                }

                if (resourceName.EndsWith(".ghicon", StringComparison.OrdinalIgnoreCase))
                {
                    // FromStream catches its own exceptions, so a corrupt resource arrives here as
                    // null and is logged. The null then reaches RememberIcon, which ignores it.
                    icon = FromStream(assembly.GetManifestResourceStream(resourceName));
                    if (icon == null)
                        Logger.Add(Diagnostics.Level.Error, $"Could not load '{name}' icon from resource stream in '{assembly.FullName}'.");
                }
                else if (resourceName.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase) ||
                    resourceName.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ||
                    resourceName.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
                    resourceName.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase))
                {
                    // Any exception from decoding the image is caught below, so the method returns
                    // null and nothing is cached.
                    var bitmap = new Bitmap(assembly.GetManifestResourceStream(resourceName));
                    icon = FromBitmap(bitmap);
                }
                else
                {
                    icon = FromStream(assembly.GetManifestResourceStream(resourceName));
                }
            }
            catch (Exception e)
            {
                Logger.Add(e, $"{nameof(StandardIcons)}.{nameof(FromResource)}(\"{name}\")");
                return null;
            }

            // Reached only when no exception occurred. RememberIcon decides whether this icon may
            // be shared.
            RememberIcon(secureName, icon);
            return icon;
        }

        internal static IIcon FromResourceLazy(string name, Type type)
        {
            // Nothing is read here. The lookup is left to LazyResourceIcon.
            return new LazyResourceIcon(type, name);
        }

        private static IIcon RecallIcon(string secureName)
        {
            lock (_memory)
            {
                _memory.TryGetValue(secureName, out var icon);
                return icon;
            }
        }

        private static void RememberIcon(string secureName, IIcon icon)
        {
            // A failed load is never cached, so the next call tries the resource again.
            if (icon == null)
                return;

            // Only pixel icons and vector icons without states are cached. A vector icon with
            // states, or any other icon type, is returned without caching, so each call builds a
            // new instance.
            if (icon is VectorIcon vector)
            {
                if (!vector._states.IsNullOrEmpty())
                    return;
            }
            else if (!(icon is PixelIcon))
                return;

            lock (_memory)
            {
                // Dictionary.Add throws on a duplicate key. That can happen when two threads miss
                // the cache for the same key and both load the icon, so the existing entry is
                // removed first and the later icon wins.
                if (_memory.ContainsKey(secureName))
                    _memory.Remove(secureName);

                _memory.Add(secureName, icon);
            }
        }

        public static IIcon FromCode(string code)
        {
            // Discards the compiler's warnings and errors.
            return FromCode(code, out _, out _);
        }

        /// <summary>
        /// Compiles an icon object from C# code.
        /// </summary>
        /// <param name="code">C# code which should return an IIcon object.</param>
        /// <param name="warnings">Any warnings generated by the compiler.</param>
        /// <param name="errors">Any errors generated by the compiler.</param>
        /// <returns>An IIcon instance if everything went well.</returns>
        public static IIcon FromCode(string code, out CodeDiagnostic[] warnings, out CodeDiagnostic[] errors)
        {
            // The compiler is always assigned before compiling starts. It is unset only when
            // FromCode throws on empty code, in which case these lines never run.
            var icon = FromCode(code, out CodeCompiler compiler);
            warnings = compiler.GetCachedWarnings;
            errors = compiler.GetCachedErrors;
            return icon;
        }

        public static IIcon FromCode(string code, out CodeCompiler compiler)
        {
            // Null or empty code throws. Whitespace-only code is still handed to the compiler.
            if (string.IsNullOrEmpty(code))
                throw new ArgumentNullException(nameof(code));

            compiler = new CodeCompiler("Icon");

            // A failed compile returns null instead of throwing. Its diagnostics stay cached on
            // the compiler for the overload above to read.
            var assembly = compiler.CompileCSharpCode(code, out _, out _);
            if (assembly is null)
                return null;

            // A class implementing IIcon takes precedence over a static factory method.
            var icon = TryFromIconClass(assembly);
            if (icon != null)
                return icon;

            icon = TryFromStaticMethod(assembly);
            if (icon != null)
                return icon;

            // Reached only when compiling succeeded but the assembly exposed neither form.
            throw new IconException("Assembly contained neither a static method which returned IIcon, not an implementation of IIcon.");
        }

        private static IIcon TryFromStaticMethod(Assembly assembly)
        {
            var availableTypes = assembly.ExportedTypes;

            foreach (var type in availableTypes)
            {
                if (!type.IsClass)
                    continue;

                // Only public static methods on exported classes are considered. A candidate must
                // return a type assignable to IIcon and take no parameters.
                var staticMethods = type.GetMethods(BindingFlags.Static | BindingFlags.Public);
                foreach (var method in staticMethods)
                {
                    if (!typeof(IIcon).IsAssignableFrom(method.ReturnType) ||
                        method.GetParameters().Length != 0)
                        continue;

                    // The first method that returns a non-null IIcon is used, and a null result
                    // moves on to the next candidate. Exceptions thrown by the invoked method are
                    // not caught here.
                    if (method.Invoke(null, null) is IIcon icon)
                        return icon;
                }
            }

            return null;
        }

        private static IIcon TryFromIconClass(Assembly assembly)
        {
            var implementations = assembly.AllPublicClassImplementations(typeof(IIcon), true);

            foreach (var type in implementations)
            {
                // Each type is created through Activator with no arguments, and the first instance
                // that is an IIcon is returned.
                if (Activator.CreateInstance(type) is IIcon icon)
                    return icon;
            }

            return null;
        }

        #endregion

        #region States

        protected void AddState(IconState state)
        {
            // Names are compared with IsNameEqual. A duplicate throws before any field changes, so
            // the icon is left intact.
            for (int i = 0; i < _states.Length; i++)
            {
                if (_states[i].IsNameEqual(state.Name))
                {
                    throw new ArgumentException($"A state called '{state.Name}' is already defined in this icon.");
                }
            }

            _statesDirty = true;
            _states = _states.Insert(_states.Length, state);
            // After subscribing, a change to the state sets the dirty flag and calls
            // HandleStateChange.
            state.Changed += StateChangedHandler;
        }

        private void StateChangedHandler(object sender, IconStateEventArgs e)
        {
            _statesDirty = true;
            HandleStateChange(e.State);
        }

        /// <summary>
        /// Overridable hook that runs after the dirty flag has been set.
        /// </summary>
        protected virtual void HandleStateChange(IconState state) { }

        public IEnumerable<IconState> States
        {
            get
            {
                // Yields states lazily in the order they were added.
                for (int i = 0; i < _states.Length; i++)
                    yield return _states[i];
            }
        }

        public IconState FindState(string name)
        {
            // A null name is treated as empty, so calls that use the default name find the state
            // whose name matches the empty string under IsNameEqual.
            if (name is null)
                name = string.Empty;
            for (int i = 0; i < _states.Length; i++)
                if (_states[i].IsNameEqual(name))
                    return _states[i];

            return null;
        }

        public void SetState(double value, string name = null)
        {
            var state = FindState(name);
            // An unknown name does nothing and raises no error.
            state?.Set(value);
        }

        public void MoveState(double value, string name = null, Duration? duration = null, Motion? motion = null)
        {
            var state = FindState(name);
            if (state is null)
                return;

            // Ensure we initialize the motion:
            motion = motion ?? state.ValueUx.Motion;

            // With no duration, the one-argument Move is used and the resolved motion is not
            // passed on. Motion only matters when a duration is given.
            if (duration.HasValue)
                state.Move(value, duration.Value, motion.Value);
            else
                state.Move(value);
        }

        #endregion


        /// <summary>
        /// Draw this icon to an Eto bitmap.
        /// </summary>
        /// <param name="size">Size of the interior drawing area.</param>
        /// <param name="padding">Padding around the interior drawing area. The interior drawing area is defined as size - 2*padding, both in x and y.</param>
        /// <param name="background">Background for the entire image</param>
        /// <returns>A new Bitmap instance.</returns>
        public Bitmap DrawToBitmap(Size size, int padding, Color background)
        {
            // Both checks run before any bitmap is allocated.
            if (padding < 0)
                throw new ArgumentException("Padding may not be negative.");
            if (size.Width <= 0 || size.Height <= 0)
                throw new ArgumentException("Icon image width and height must be positive values.");

            // Padding is added on every side. For example, a size of 24x24 with padding 4 gives a
            // 32x32 bitmap with the frame at (4,4,24,24).
            int w = size.Width + 2 * padding;
            int h = size.Height + 2 * padding;

            var image = new Bitmap(new Size(w, h), PixelFormat.Format32bppRgba);
            using (var graphics = new Eto.Drawing.Graphics(image))
            {
                // The image is cleared to transparent. The background colour is not painted here;
                // it only travels to the icon inside IconContext.
                graphics.Clear(Colors.Transparent);
                graphics.AntiAlias = true;
                graphics.ImageInterpolation = ImageInterpolation.High;

                var context = Context.CreateFromBitmap(image, graphics);
                var frame = new Rectangle(padding, padding, size.Width, size.Height);

                var icon = new IconContext(context, frame, background);
                Draw(icon);
            }

            return image;
        }

        public void Draw(IconContext context)
        {
            // If the context has no control, the states stay unsolved and the dirty flag stays set
            // until a later Draw that has one.
            var control = context.Context.Control;

            // Detect state changes:
            if (_statesDirty && control != null)
            {
                // The flag is cleared before solving, so a state that changes while being solved
                // marks the icon dirty again.
                _statesDirty = false;
                foreach (var state in _states)
                    state.Solve(control);
            }

            var mode = context.Context.Graphics.PixelOffsetMode;
            context.Context.Graphics.PixelOffsetMode = PixelOffsetMode.Half;

            Exception failure = null;
            try
            {
                // Exceptions from the subclass are caught, so a broken icon draws an overlay
                // instead of aborting the caller's paint. The pixel offset is restored below in
                // either case.
                DrawInternal(context);
            }
            catch (Exception e)
            {
                failure = e;
            }

            if (failure != null)
                DrawErrorOverlay(context, failure);

            context.Context.Graphics.PixelOffsetMode = mode;
        }

        /// <summary>
        /// Draws an error presentation overlay over the icon.
        /// </summary>
        private void DrawErrorOverlay(IconContext context, Exception exception)
        {
            if (exception is null)
                return;

            try
            {
                // The frame is filled pink with a black border. Two joined strokes then run down
                // the centre from 10% to 70% of the height. The pen is 20% of the frame width,
                // truncated: a 24-wide frame gives (int)4.8 = 4.
                context.Context.Graphics.FillRectangle(OpenColor.Pink8, context.Frame);
                context.Context.Graphics.DrawRectangle(Colors.Black, context.Frame);

                using (var pen = new Pen(OpenColor.Pink1, (int)(0.2f * context.Frame.Width)))
                {
                    var top    = context.Frame.PointAt(0.50f, 0.10f).Round();
                    var middle = context.Frame.PointAt(0.50f, 0.60f).Round();
                    var bottom = context.Frame.PointAt(0.50f, 0.70f).Round();

                    pen.LineCap = PenLineCap.Round;
                    context.Context.Graphics.DrawLine(pen, top, middle);
                    context.Context.Graphics.DrawLine(pen, middle, bottom);
                }
            }
            catch (Exception e)
            {
                // The exception from DrawInternal is logged only when the overlay itself fails.
                // Otherwise it is shown on screen but not logged.
                Logger.Add(exception, "AbstractIcon.DrawInternal()");
                Logger.Add(e, "AbstractIcon.Draw{__catch.block}");
            }
        }


        #region Image Utilities

        /// <summary>
        /// Draw a blurred shadow representation of this icon.
        /// </summary>
        /// <param name="size">Size of the frame (interior) area for the icon.</param>
        /// <param name="blur">Amount of blur.</param>
        /// <param name="strength">Maximum transparency of the shadow [0.0 .. 1.0]</param>
        /// <returns>A new Bitmap instance.</returns>
        public Bitmap DrawDropShadow(Size size, int blur, float strength)
        {
            // Strength outside the 0 to 1 range is clamped, so for example 1.5 acts as 1.
            strength = strength.Clip(0.0F, 1.0F);

            // Blur doubles as padding, which gives the blurred shadow room to spread past the
            // frame.
            var image = DrawToBitmap(size, blur, Colors.White);
            using (var data = image.Lock())
            {
                for (int x = 0; x < image.Width; x++)
                for (int y = 0; y < image.Height; y++)
                {
                    var pixel = data.GetPixel(x, y);
                    // Every pixel becomes black with its alpha scaled by strength, so the icon's
                    // silhouette survives. For example, alpha 1.0 with strength 0.5 gives
                    // half-transparent black, and fully transparent pixels stay transparent.
                    data.SetPixel(x, y, new Color(0, 0, 0, strength * pixel.A));
                }

                // Blurring runs after recolouring, while the bitmap data is still locked.
                data.Blur(BlurProfile.Gaussian, blur, blur, 1);
            }

            return image;
        }

        #endregion
    }
}
