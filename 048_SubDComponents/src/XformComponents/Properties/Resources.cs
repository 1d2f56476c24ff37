/*
 * Looks up bitmaps by name in the assembly's resource set "XformComponents.Properties.Resources".
 * Every property goes through one shared ResourceManager, which the first property read creates.
 * Each getter asks that manager for one key and casts the result to Bitmap. No call order is
 * required. The culture argument stays null because nothing here assigns it, so each lookup uses
 * the thread's current UI culture.
 */
namespace XformComponents.Properties {
    /// <summary>
    ///   A strongly-typed resource class for the component icons; the icon images themselves
    ///   (XformComponents.Properties.Resources) are not in the repository.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        /// <summary>
        /// Created on first use by ResourceManager and reused by every later lookup, so the
        /// resource set is opened once per process.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Never assigned in this class, so it stays null and every GetObject call falls back to
        /// the current UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Lazy creation means merely loading the class does not touch the resources; they
                // are first opened when an icon is read.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the embedded resource set's full name inside this
                    // assembly, or every lookup returns null.
                    resourceMan = new global::System.Resources.ResourceManager("XformComponents.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap ApplyTransform_24x24 {
            get {
                // The key string must equal the resource entry's name exactly; a key with no entry
                // gives null rather than an exception.
                object obj = ResourceManager.GetObject("ApplyTransform_24x24", resourceCulture);
                // The cast passes null through unchanged, but an entry that is not a Bitmap throws
                // InvalidCastException here.
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap CompoundTransformation_24x24 {
            get {
                // Each read calls GetObject again, so callers get whatever the manager returns for
                // this key each time.
                object obj = ResourceManager.GetObject("CompoundTransformation_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap InverseTransform_24x24 {
            get {
                object obj = ResourceManager.GetObject("InverseTransform_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Kaleidoscope_24x24 {
            get {
                object obj = ResourceManager.GetObject("Kaleidoscope_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshFromSubD_24x24 {
            get {
                // Same lookup pattern as the other getters: one key, the shared manager and the
                // null culture.
                object obj = ResourceManager.GetObject("MeshFromSubD_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PolarArray_24x24 {
            get {
                object obj = ResourceManager.GetObject("PolarArray_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap QuadRemeshComponent_24x24 {
            get {
                // The key matches the property name, including the _24x24 suffix that most keys
                // here carry.
                object obj = ResourceManager.GetObject("QuadRemeshComponent_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap QuadRemeshPropertiesParameter_24x24 {
            get {
                object obj = ResourceManager.GetObject("QuadRemeshPropertiesParameter_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap QuadRemeshSettings_24x24 {
            get {
                object obj = ResourceManager.GetObject("QuadRemeshSettings_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Rotate3D_24x24 {
            get {
                object obj = ResourceManager.GetObject("Rotate3D_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RotateAxis_24x24 {
            get {
                object obj = ResourceManager.GetObject("RotateAxis_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SplitTransformation_24x24 {
            get {
                object obj = ResourceManager.GetObject("SplitTransformation_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SubDControlPolygon_24x24 {
            get {
                // A missing SubDControlPolygon_24x24 entry makes this property null, which callers
                // must tolerate.
                object obj = ResourceManager.GetObject("SubDControlPolygon_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SubDEdgeTags_24x24 {
            get {
                object obj = ResourceManager.GetObject("SubDEdgeTags_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SubDEdges_24x24 {
            get {
                object obj = ResourceManager.GetObject("SubDEdges_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SubDFromMesh_24x24 {
            get {
                object obj = ResourceManager.GetObject("SubDFromMesh_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SubDToNURBS_24x24 {
            get {
                // Same lookup pattern; the key is the property name spelled as it stands.
                object obj = ResourceManager.GetObject("SubDToNURBS_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SubDVertexTags_24x24 {
            get {
                object obj = ResourceManager.GetObject("SubDVertexTags_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SubDVertices_24x24 {
            get {
                object obj = ResourceManager.GetObject("SubDVertices_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap TransformComponentsLibrary {
            get {
                // Unlike the other keys, this one has no _24x24 suffix, so the entry is looked up
                // under the bare name.
                object obj = ResourceManager.GetObject("TransformComponentsLibrary", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Widget_Linear_24x24 {
            get {
                // The underscore in Widget_Linear_24x24 is part of the key, and the resource entry
                // must carry it too.
                object obj = ResourceManager.GetObject("Widget_Linear_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Widget_Rotation_24x24 {
            get {
                // Last of the icon getters; it behaves exactly like the others, with a null result
                // when the entry is absent.
                object obj = ResourceManager.GetObject("Widget_Rotation_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
