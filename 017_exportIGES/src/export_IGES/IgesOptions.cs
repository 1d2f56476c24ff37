using System;
using Rhino.Runtime.InteropWrappers;
using Rhino;

namespace export_IGES
{
    /// <summary>
    /// Wraps a native IGES options object; every property reads or writes that object directly, so
    /// an instance is unusable once Dispose has run.
    /// </summary>
    public class IgesOptions : IDisposable
    {
        /// <summary>
        /// Handle owned by this instance; it is released only in Dispose and set to zero
        /// afterwards.
        /// </summary>
        private IntPtr m_ptr;

        /// <summary>
        /// Values are passed to the native writer as plain ints, so each number must keep matching
        /// the native constant named beside it.
        /// </summary>
        public enum Eol
        {
            Crlf = 1, // IGES_EOL_CRLF
            Cr   = 2, // IGES_EOL_CR
            Lf   = 3, // IGES_EOL_LF
        };

        public enum IgeswVersion
        {
            Igv52 = 1, // IGES_VERSION_5_2
            Igv53 = 2, // IGES_VERSION_5_3
        };

        /// <summary>
        /// Shared by curve and surface degree limits; zero means no limit rather than degree zero.
        /// </summary>
        public enum MaxDegree
        {
            MdNoLimit = 0, // IGES_DEGREE_NO_LIMIT
            Md3 = 3,       // IGES_DEGREE_3
            Md5 = 5,       // IGES_DEGREE_5
        };

        /// <summary>
        /// The numeric values are the native mesh constants, not a count or an index.
        /// </summary>
        public enum Meshes
        {
            MeshNone    = 0,   // IGES_MESH_NONE
            Mesh10612   = 12,  // IGES_MESH_126_12
            Mesh10613   = 13,  // IGES_MESH_126_13
        };

        public enum PointObjects
        {
            /// <summary>
            /// The numeric values match the native point constants; reordering or renumbering would
            /// change what the writer receives.
            /// </summary>
            PoSeparate = 116,  // IGES_POINT_116
            PoSets     = 106,  // IGES_POINT_106_12
        };

        public enum PolySurfaces
        {
            /// <summary>
            /// Zero means each item is written separately; 402 matches the native group constant.
            /// </summary>
            PsrfSeparate       = 0, // IGES_POLYSRF_SEPARATE
            PsrfUnorderedGroup = 402, // IGES_POLYSRF_402_18
        };

        /// <summary>
        /// Zero means separate output; the other values match the native solid constants.
        /// </summary>
        public enum Solids
        {
            SldSeparate       = 0,   // IGES_SOLID_SEPARATE
            Sld184            = 184, // IGES_SOLID_184
            SldManifoldBRep   = 186, // IGES_SOLID_MANIFOLD_BREP
            SldUnorderedGroup = 402, // IGES_SOLID_402_18
        };

        /// <summary>
        /// These numbers match the native surface constants, so declaration order carries no
        /// meaning.
        /// </summary>
        public enum Surfaces
        {
            Srf143 = 143, // IGES_SURFACE_143
            Srf144 = 144, // IGES_SURFACE_144
            Srf128 = 128, // IGES_SURFACE_128
        };

        /// <summary>
        /// Index, SortIndex and Deleted live only in managed memory, not in the native object; only
        /// Deleted is saved and loaded by the settings methods.
        /// </summary>
        public int Index { get; set; }
        public int SortIndex { get; set; }
        public bool Deleted { get; set; }


        /// <summary>
        /// Returns the localized name of the default options
        /// </summary>
        /// <returns>
        /// The localized name of the default options
        /// </returns>
        public static string LocalizedDefaultName()
        {
            // The numeric argument identifies the localization entry and must stay paired with
            // this string.
            return Rhino.UI.Localization.LocalizeString("Default", 157);
        }

        public IgesOptions()
        {
            // Each instance creates its own native object, which must be freed through Dispose.
            m_ptr = UnsafeNativeMethods.CreateIgesOptions();
        }

        /// <summary>
        /// Builds a separate native object from the source's handle, so the source must not be
        /// disposed yet; a null source throws before any native call.
        /// </summary>
        public IgesOptions(IgesOptions src)
        {
            m_ptr = UnsafeNativeMethods.CreateIgesOptionsFromIgesOptions(src.m_ptr);
        }

        // We need to explicitly dispose of the native options

        public void Dispose()
        {
            // There is no finalizer, so a native object that is never disposed is never freed.
            // Calling Dispose twice passes a zero handle to the native delete.
            UnsafeNativeMethods.DeleteIgesOptions(m_ptr);
            m_ptr = System.IntPtr.Zero;
        }

        /// <summary>
        /// Missing keys fall back to the defaults given here; a null settings object leaves every
        /// property unchanged and returns false.
        /// </summary>
        public bool ReadFromSettings(PersistentSettings optionsettings)
        {
            if (null == optionsettings)
                return false;

            Name = optionsettings.GetString("Name", "");
            Deleted = optionsettings.GetBool("Deleted", false);

            // Export options
            double version = optionsettings.GetDouble("IgesVersion", 5.2);

            // Any stored version other than exactly 5.2 loads as 5.3, so a malformed value such as
            // 6.0 becomes Igv53.
            IgesVersion = version != 5.2? IgeswVersion.Igv53: IgeswVersion.Igv52;
            // The EOL name is matched without regard to case; any unknown text, including an empty
            // string, falls back to CRLF.
            string savedEndOfLine = optionsettings.GetString("EOL", "CRLF");

            if (savedEndOfLine.Equals("LF", StringComparison.OrdinalIgnoreCase))
                EolType = Eol.Lf;
            else if (savedEndOfLine.Equals("CR", StringComparison.OrdinalIgnoreCase))
                EolType = Eol.Cr;
            else
                EolType = Eol.Crlf;

            Scale = optionsettings.GetDouble("Scale", 1.0);
            HideDependentObjects = optionsettings.GetBool("HideDependentObjects", false);
            DoublesUseE = optionsettings.GetBool("DoublesUseE", false);
            NoZerosInTSection = optionsettings.GetBool("NoZerosInTSection", false);

            // Enum values are stored through RhinoCommon's enum helpers, so they must keep
            // matching the numbers written by WriteToSettings.
            PointType = optionsettings.GetEnumValue("Points", PointObjects.PoSeparate);
            CurveMaxDegree = optionsettings.GetEnumValue("MaxCurveDegree", MaxDegree.MdNoLimit);

            CompositeCurvesAsSingleBsplines = optionsettings.GetBool("CurvesAsSingleBspline", false);
            SimplifyCurves = optionsettings.GetBool("SimplifyCurves", false);
            FitRationalCurves = optionsettings.GetBool("FitRationalCurves", false);
            ClampCurveEndKnots = optionsettings.GetBool("ClampCurveEndKnots", false);
            UseParentLabelOnCurves = optionsettings.GetBool("UseParentLabelOnCurves", true);
            ForceBezierKnotsOnCurves = optionsettings.GetBool("ForceBezierKnotsOnCurves", false);
            FlagDependentCurvesAs03 = optionsettings.GetBool("FlagDependentCurvesAs03", false);

            WriteNonPlanarUnitNormal = optionsettings.GetBool("WriteNonPlanarUnitNormal", true);

            SurfaceType = optionsettings.GetEnumValue("Surfaces", Surfaces.Srf143);
            PolySurfaceType = optionsettings.GetEnumValue("PolySurfaces", PolySurfaces.PsrfSeparate);
            MaxSurfaceDegree = optionsettings.GetEnumValue("MaxSurfaceDegree", MaxDegree.MdNoLimit);
            SolidType = optionsettings.GetEnumValue("Solids", Solids.SldSeparate);
            MeshType = optionsettings.GetEnumValue("Meshes", Meshes.MeshNone);

            SimplifySurfaces = optionsettings.GetBool("SimplifySurfaces", false);
            FitRationalSurfaces = optionsettings.GetBool("FitRationalSurfaces", false);
            ClampSurfaceEndKnots = optionsettings.GetBool("ClampSurfaceEndKnots", false);
            UseParentLabelOnSurfaces = optionsettings.GetBool("UseParentLabelOnSurfaces", true);
            ForceBezierKnotsOnSurfaces = optionsettings.GetBool("ForceBezierKnotsOnSurfaces", false);
            FlagDependentSurfacesAs03 = optionsettings.GetBool("FlagDependentSurfacesAs03", false);
            SplitClosedSurfaces = optionsettings.GetBool("SplitClosedSurfaces", false);
            SplitBiPolarSurfaces = optionsettings.GetBool("SplitBiPolarSurfaces", false);
            ForceTrimmedSurfaces = optionsettings.GetBool("ForceTrimmedSurfaces", false);

            // Key names here must match WriteToSettings exactly, or values saved earlier are
            // silently replaced by defaults.
            CatiaVersion = optionsettings.GetInteger("CATIAVersion", 0);

            CatiaTolsize = optionsettings.GetDouble("CATIA_TOLSIZE", 100000.0);

            return true;
        }

        /// <summary>
        /// A preset with an empty name is never written and returns false, so unnamed presets
        /// cannot be persisted.
        /// </summary>
        public bool WriteToSettings(PersistentSettings optionsettings)
        {
            if (null == optionsettings || Name.Length == 0)
                return false;

            optionsettings.SetString("Name", Name);
            optionsettings.SetBool("Deleted", Deleted);

            // Export options

            double version = 5.2;
            // Versions are saved as decimal numbers rather than enum values; ReadFromSettings
            // turns them back, with 5.2 the only value that loads as Igv52.
            if (IgeswVersion.Igv53 == IgesVersion)
                version = 5.3;

            optionsettings.SetDouble("IgesVersion", version);

            string eol;
            // Written as text so that ReadFromSettings can parse it back; an out-of-range enum
            // value is saved as CRLF.
            switch (EolType)
            {
            case Eol.Cr:
                eol = "CR";
                break;

            case Eol.Lf:
                eol = "LF";
                break;

            case Eol.Crlf:
            default:
                eol = "CRLF";
                break;
            }

            optionsettings.SetString("EOL", eol);
            optionsettings.SetDouble("Scale", Scale);

            optionsettings.SetBool("HideDependentObjects", HideDependentObjects);
            optionsettings.SetBool("DoublesUseE", DoublesUseE);
            optionsettings.SetBool("NoZerosInTSection", NoZerosInTSection);

            optionsettings.SetEnumValue("Points", PointType);
            optionsettings.SetEnumValue("MaxCurveDegree", CurveMaxDegree);

            optionsettings.SetBool("CurvesAsSingleBspline", CompositeCurvesAsSingleBsplines);
            optionsettings.SetBool("SimplifyCurves", SimplifyCurves);
            optionsettings.SetBool("FitRationalCurves", FitRationalCurves);
            optionsettings.SetBool("ClampCurveEndKnots", ClampCurveEndKnots);
            optionsettings.SetBool("UseParentLabelOnCurves", UseParentLabelOnCurves);
            optionsettings.SetBool("ForceBezierKnotsOnCurves", ForceBezierKnotsOnCurves);
            optionsettings.SetBool("FlagDependentCurvesAs03", FlagDependentCurvesAs03);

            optionsettings.SetBool("WriteNonPlanarUnitNormal", WriteNonPlanarUnitNormal);

            optionsettings.SetEnumValue("Surfaces", SurfaceType);
            optionsettings.SetEnumValue("PolySurfaces", PolySurfaceType);
            optionsettings.SetEnumValue("MaxSurfaceDegree", MaxSurfaceDegree);
            optionsettings.SetEnumValue("Solids", SolidType);
            optionsettings.SetEnumValue("Meshes", MeshType);

            optionsettings.SetBool("SimplifySurfaces", SimplifySurfaces);
            optionsettings.SetBool("FitRationalSurfaces", FitRationalSurfaces);
            optionsettings.SetBool("ClampSurfaceEndKnots", ClampSurfaceEndKnots);
            optionsettings.SetBool("UseParentLabelOnSurfaces", UseParentLabelOnSurfaces);
            optionsettings.SetBool("ForceBezierKnotsOnSurfaces", ForceBezierKnotsOnSurfaces);
            optionsettings.SetBool("FlagDependentSurfacesAs03", FlagDependentSurfacesAs03);
            optionsettings.SetBool("SplitClosedSurfaces", SplitClosedSurfaces);
            optionsettings.SetBool("SplitBiPolarSurfaces", SplitBiPolarSurfaces);
            optionsettings.SetBool("ForceTrimmedSurfaces", ForceTrimmedSurfaces);

            optionsettings.SetInteger("CATIAVersion", CatiaVersion);

            optionsettings.SetDouble("CATIA_TOLSIZE", CatiaTolsize);

            return true;
        }

        public bool SetOptionInLib()
        {
            // Sends this instance's native options to the writer library; the result is whatever
            // the native call reports.
            return UnsafeNativeMethods.SetIgesOptions(m_ptr);
        }

        /// <summary>
        /// The name that will be displayed in the combo box for the predefined IGES settings
        /// </summary>
        public string Name
        {
            get
            {
                // The holder receives the native string and is disposed once it has been copied
                // into a managed string.
                using (StringHolder sh = new StringHolder())
                {
                    IntPtr pString = sh.NonConstPointer();
                    UnsafeNativeMethods.IgesOptionsGetName(m_ptr, pString);
                    return sh.ToString();
                }
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetName(m_ptr, value);
            }
        }

        /// <summary>
        /// IGES version to write, default = IgeswVersion.Igv52
        /// </summary>
        public IgeswVersion IgesVersion
        {
            get
            {
                int version = UnsafeNativeMethods.IgesOptionsGetVersion(m_ptr);
                // The native int is cast without checking, so an unexpected native value yields an
                // enum value with no name.
                return (IgeswVersion)version;
            }
            set
            {
                int version = (int)value;
                UnsafeNativeMethods.IgesOptionsSetVersion(m_ptr, version);
            }
        }

        /// <summary>
        /// IGES end-of-line type to use, default = Eol.Crlf
        /// </summary>
        public Eol EolType
        {
            get
            {
                int eol = UnsafeNativeMethods.IgesOptionsGetEol(m_ptr);
                return (Eol)eol;
            }
            set
            {
                int eol = (int)value;
                UnsafeNativeMethods.IgesOptionsSetEol(m_ptr, eol);
            }
        }

        /// <summary>
        /// IGES model space scale factor, default = 1.0
        /// </summary>
        public double Scale
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetScale(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetScale(m_ptr, value);
            }
        }

        /// <summary>
        /// Hide all dependent intersection objects in IGES export.
        /// That is, only write independent objects.
        /// Default = false;
        /// </summary>
        public bool HideDependentObjects
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetHideDependentObjects(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetHideDependentObjects(m_ptr, value);
            }
        }

        /// <summary>
        /// IGES option to include double before the e in scientific notation.
        /// By default, setting this to false will cause doubles in scientific notation to be represented like 5e-11.
        /// If set to true, doubles will be represented as 5.e-11
        /// The latter syntax supports fabricators that use Monarch 308 milling machines
        /// </summary>
        public bool DoublesUseE
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetDoublesUseE(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetDoublesUseE(m_ptr, value);
            }
        }

        /// <summary>
        ///  Sets whether to not write zero exponents in the T section. For example: 1e-20 instead of 1e-020
        ///  Note that turning this option on with lead to IGES files that do not conform the specification.
        /// </summary>
        public bool NoZerosInTSection
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetNoZerosInTSection(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetNoZerosInTSection(m_ptr, value);
            }
        }

        /// <summary>
        /// Determines how point objects are represented in IGES export, default = PointObjects.PoSeparate
        /// </summary>
        public PointObjects PointType
        {
            get
            {
                int ret = UnsafeNativeMethods.IgesOptionsGetPointObjects(m_ptr);
                return (PointObjects)ret;
            }
            set
            {
                int v = (int)value;
                UnsafeNativeMethods.IgesOptionsSetPointObjects(m_ptr, v);
            }
        }

        /// <summary>
        /// Restricts the exported curve geometry to not exceed these degrees.
        /// Default = MaxDegree.MdNoLimit
        /// </summary>
        public MaxDegree CurveMaxDegree
        {
            get
            {
                int ret = UnsafeNativeMethods.IgesOptionsGetCurveMaxDegree(m_ptr);
                return (MaxDegree)ret;
            }
            set
            {
                int v = (int)value;
                UnsafeNativeMethods.IgesOptionsSetCurveMaxDegree(m_ptr, v);
            }
        }

        /// <summary>
        /// When an open polycurve is exported as a IGES Composite Curve object (102) and
        /// every segment is a line, arc or NURBS curve and every segment has unit parameterization
        /// (C0 NURBS curves with degree 1 and knots 0,1,2,3...) then no smoothing is allowed because
        /// the Iges 102 object cannot represent G2 continuity.
        /// Setting this option to true causes Rhino to smooth the polycurve to C2 continuity and then
        /// write the Iges 104 B-Spline Curve object instead of the Iges 102 Composite Curve object.
        /// @since Rhino 6.5
        /// </summary>
        public bool CompositeCurvesAsSingleBsplines
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetCompositeCurvesAsSingleBsplines(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetCompositeCurvesAsSingleBsplines(m_ptr, value);
            }
        }

        /// <summary>
        /// Merges all non kink joints of curve segments into exported polycurves up to a tolerance of 1.0e-4.
        /// @since Rhino 6.5
        /// </summary>
        public bool SimplifyCurves
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetSimplifyCurves(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetSimplifyCurves(m_ptr, value);
            }
        }

        /// <summary>
        /// Refits all rational exported curves in order to try to get a lower degrees and fewer knots.
        /// Note that this function may modify the curve geometry locally upto a tolerance of 1.0e-4.
        /// @since Rhino 6.5
        /// </summary>
        public bool FitRationalCurves
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetFitRationalCurves(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetFitRationalCurves(m_ptr, value);
            }
        }

        /// <summary>
        /// This option will insert multiple end knots if necessary, so the curve end condition is C1 continuous
        /// at the end of the curve.
        /// The option is applicable to NURBS curves and polycurves exported in B-Spline format.
        /// Consider a 5-degree NURBS curve. In B-Spline format, at the end of a curve, there needs to be
        /// 5 equal valued knots and the 5 end control points will be collapsed.
        /// If this option is set to false, 4 end know multiplicity and 5 knot multiplicity are verboten.
        /// @since Rhino 7
        /// </summary>
        public bool ClampCurveEndKnots
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetClampCurveEndKnots(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetClampCurveEndKnots(m_ptr, value);
            }
        }

        /// <summary>
        /// Gets whether Rhino curves should use their parent name for the Label or not.
        /// @since Rhino 8
        /// </summary>
        public bool UseParentLabelOnCurves
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetUseParentLabelOnCurves(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetUseParentLabelOnCurves(m_ptr, value);
            }
        }

        /// <summary>
        /// This option is used for backwards compatibility.  Beginning with V5, Rhino writes
        /// matching knots at Bezier spans, which may not be compatible with legacy importers.
        /// Setting this to true will write uniformly expanded knots at Bezier span points,
        /// as done in Rhino 4 and V5 earlier release.
        /// @since Rhino 6
        /// </summary>
        public bool ForceBezierKnotsOnCurves
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetForceBezierKnotsOnCurves(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetForceBezierKnotsOnCurves(m_ptr, value);
            }
        }

        /// <summary>
        /// Controls whether intersection curves are exported as independent or dependent.
        /// The dependent status flag is part of the standard and will be written regardless of this option.
        /// Only set this to true if you're sure the receiving application respects the dependent status flag,
        /// @since Rhino 6.19
        /// </summary>
        public bool FlagDependentCurvesAs03
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetFlagDependentCurvesAs03(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetFlagDependentCurvesAs03(m_ptr, value);
            }
        }

        /// <summary>
        /// Persisted under the key WriteNonPlanarUnitNormal, which defaults to true when loading.
        /// </summary>
        public bool WriteNonPlanarUnitNormal
        {
          get
          {
            return UnsafeNativeMethods.IgesOptionsGetWriteNonPlanarUnitNormal(m_ptr);
          }

          set
          {
            UnsafeNativeMethods.IgesOptionsSetWriteNonPlanarUnitNormal(m_ptr, value);
          }
        }

        /// <summary>
        /// Controls the surface type to be exported.
        /// Default = Surfaces.Srf143
        /// </summary>
        public Surfaces SurfaceType
        {
            get
            {
                int surfaces = UnsafeNativeMethods.IgesOptionsGetSurfaces(m_ptr);
                return (Surfaces)surfaces;
            }
            set
            {
                int surfaces = (int)value;
                UnsafeNativeMethods.IgesOptionsSetSurfaces(m_ptr, surfaces);
            }
        }

        /// <summary>
        /// Controls the polysurface type to be exported.
        /// Default = PolySurfaces.PsrfSeparate
        /// </summary>
        public PolySurfaces PolySurfaceType
        {
            get
            {
                int polysrf = UnsafeNativeMethods.IgesOptionsGetPolySurfaces(m_ptr);
                return (PolySurfaces)polysrf;
            }
            set
            {
                int polysrf = (int)value;
                UnsafeNativeMethods.IgesOptionsSetPolySurfaces(m_ptr, polysrf);
            }
        }


        /// <summary>
        /// Controls the meshes to be exported.
        /// Default = Meshes.MeshNone
        /// </summary>
        public Meshes MeshType
        {
            get
            {
                int meshes = UnsafeNativeMethods.IgesOptionsGetMeshes(m_ptr);
                return (Meshes)meshes;
            }
            set
            {
                int meshes = (int)value;
                UnsafeNativeMethods.IgesOptionsSetMeshes(m_ptr, meshes);
            }
        }

        /// <summary>
        /// Controls the solids to be exported.
        /// Default = Solids.SldSeparate
        /// </summary>
        public Solids SolidType
        {
            get
            {
                int solids = UnsafeNativeMethods.IgesOptionsGetSolids(m_ptr);
                return (Solids)solids;
            }
            set
            {
                int solids = (int)value;
                UnsafeNativeMethods.IgesOptionsSetSolids(m_ptr, solids);
            }
        }

        /// <summary>
        /// Restricts the exported surface geometry to not exceed these degrees.
        /// Default = MaxDegree.MdNoLimit
        /// </summary>
        public MaxDegree MaxSurfaceDegree
        {
            get
            {
                int degree = UnsafeNativeMethods.IgesOptionsGetMaxSurfaceDegree(m_ptr);
                return (MaxDegree)degree;
            }
            set
            {
                int degree = (int)value;
                UnsafeNativeMethods.IgesOptionsSetMaxSurfaceDegree(m_ptr, degree);
            }
        }

        /// <summary>
        /// Merges all non kink joints of surface edges into exported surfaces up to a tolerance of 1.0e-4.
        /// @since Rhino 6.5
        /// </summary>
        public bool SimplifySurfaces
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetSimplifySurfaces(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetSimplifySurfaces(m_ptr, value);
            }
        }

        /// <summary>
        /// Refits all rational exported surfaces in order to try to get a lower degrees and fewer knots.
        /// Note that this function may modify the surface geometry locally upto a tolerance of 1.0e-4.
        /// @since Rhino 6.5
        /// </summary>
        public bool FitRationalSurfaces
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetFitRationalSurfaces(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetFitRationalSurfaces(m_ptr, value);
            }
        }

        /// <summary>
        /// This option will insert multiple end knots if necessary, so the surface end condition is C1 continuous
        /// at the end of the surface.
        /// The option is applicable to NURBS surfaces exported in B-Spline format.
        /// Consider a 5-degree NURBS surface. In B-Spline format, at the end of a surface, there needs to be
        /// 5 equal valued knots and the 5 end control points will be collapsed.
        /// If this option is set to false, 4 end know multiplicity and 5 knot multiplicity are verboten.
        /// @since Rhino 7
        /// </summary>
        public bool ClampSurfaceEndKnots
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetClampSurfaceEndKnots(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetClampSurfaceEndKnots(m_ptr, value);
            }
        }

        /// <summary>
        /// Gets whether Rhino surfaces should use their parent name for the Label or not.
        /// @since Rhino 8
        /// </summary>
        public bool UseParentLabelOnSurfaces
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetUseParentLabelOnSurfaces(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetUseParentLabelOnSurfaces(m_ptr, value);
            }
        }

        /// <summary>
        /// This option is used for backwards compatibility.  Beginning with V5, Rhino writes
        /// matching knots at Bezier spans, which may not be compatible with legacy importers.
        /// Setting this to true will write uniformly expanded knots at Bezier span points,
        /// as done in Rhino 4 and V5 earlier release.
        /// @since Rhino 6
        /// </summary>
        public bool ForceBezierKnotsOnSurfaces
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetForceBezierKnotsOnSurfaces(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetForceBezierKnotsOnSurfaces(m_ptr, value);
            }
        }

        /// <summary>
        /// Controls whether intersection surfaces are exported as independent or dependent.
        /// The dependent status flag is part of the standard and will be written regardless of this option.
        /// Only set this to true if you're sure the receiving application respects the dependent status flag,
        /// @since Rhino 6.19
        /// </summary>
        public bool FlagDependentSurfacesAs03
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetFlagDependentSurfacesAs03(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetFlagDependentSurfacesAs03(m_ptr, value);
            }
        }

        /// <summary>
        /// Splits closed surfaces in order to prevent closed surfaces in IGES files.
        /// IGES is allergic to closed surfaces due to ambiguity in (u,v) parameter space.
        /// </summary>
        public bool SplitClosedSurfaces
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetSplitClosedSurfaces(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetSplitClosedSurfaces(m_ptr, value);
            }
        }

        /// <summary>
        /// Splits bi-polar surfaces in order to prevent them from needing a singular BRep-face.
        /// This ensures unambiguous parameter space and coedge handling.
        /// I.e. splits at the maximum parameter wise circle on the surface.
        /// Note that setting this option to false, may lead to singular BRep faces and unusual IGES files.
        /// </summary>
        public bool SplitBiPolarSurfaces
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetSplitBiPolarSurfaces(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetSplitBiPolarSurfaces(m_ptr, value);
            }
        }

        /// <summary>
        /// Forces total containment of surface underlays, it is really a trim-clean.
        /// </summary>
        public bool ForceTrimmedSurfaces
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetForceTrimmedSurfaces(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetForceTrimmedSurfaces(m_ptr, value);
            }
        }

        /// <summary>
        /// Loaded with a default of 0 when the key is missing.
        /// </summary>
        public int CatiaVersion
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetCATIAVersion(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetCATIAVersion(m_ptr, value);
            }
        }

        /// <summary>
        /// Loaded with a default of 100000.0 when the key is missing.
        /// </summary>
        public double CatiaTolsize
        {
            get
            {
                return UnsafeNativeMethods.IgesOptionsGetCATIA_TOLSIZE(m_ptr);
            }
            set
            {
                UnsafeNativeMethods.IgesOptionsSetCATIA_TOLSIZE(m_ptr, value);
            }
        }
    }
}
