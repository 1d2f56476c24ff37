/*
 * Exposes the component icons as bitmaps, loaded by name from the MathComponents.Resources
 * resource set in this assembly. One ResourceManager is created lazily and shared by every
 * property. Each property asks it for its named object with the shared culture and casts the
 * result to Bitmap.
 */
namespace MathComponents.My.Resources {
    /// <summary>
    ///   A strongly-typed resource class for the component icons; the icon images themselves
    ///   (MathComponents.Resources) are not in the repository.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::Microsoft.VisualBasic.HideModuleNameAttribute()]
    internal sealed class Resources {
        
        /// <summary>
        /// Built on the first read of ResourceManager and reused by every later icon lookup.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Never assigned in this class, so it stays null and GetObject falls back to the current
        /// UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the embedded resource set, or every icon lookup
                    // throws MissingManifestResourceException.
                    resourceMan = new global::System.Resources.ResourceManager("MathComponents.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        /// GetObject returns null for an unknown name, so the cast returns null then. A stored
        /// object that is not a Bitmap throws InvalidCastException.
        /// </summary>
        internal static System.Drawing.Bitmap Decompose2DIntervalNumeric_24x24 {
            get {
                object obj = ResourceManager.GetObject("Decompose2DIntervalNumeric_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Divide2DInterval_24x24 {
            get {
                object obj = ResourceManager.GetObject("Divide2DInterval_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap DivideInterval_24x24 {
            get {
                object obj = ResourceManager.GetObject("DivideInterval_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap EvaluateExpression_24x24 {
            get {
                object obj = ResourceManager.GetObject("EvaluateExpression_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Expression_24x24 {
            get {
                object obj = ResourceManager.GetObject("Expression_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap FindInterval_24x24 {
            get {
                object obj = ResourceManager.GetObject("FindInterval_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Sort_24x24 {
            get {
                object obj = ResourceManager.GetObject("Sort_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
