/*
 * Holds a pair of preview styles, one for ordinary and one for selected geometry, and fills in
 * every resolved slot of both as soon as it is built. The standard style falls back to Defaults
 * and then along a chain inside itself with ResolveSoft. The selected style resolves only along
 * its own chain with ResolveHard. Standard and Selected cannot be reassigned, so WithStandard and
 * WithSelected build new instances that run the chain again. The Library region saves and loads
 * whole instances as named .ghdisplay files in the settings folder through the storable IO layer.
 */
#nullable enable

using System;
using System.IO;
using System.Collections.Generic;
using GrasshopperIO;

namespace Grasshopper.Preview {
    [IoId("00000000-6ad7-4315-8852-32959a4b89a6")]
    public sealed class Semblances : IStorable {
        /// <summary>
        /// A non-null ResolvedPoints marks a semblance that has already gone through
        /// CreateFallbacks, such as the Selected that WithStandard passes back in. It is replaced
        /// by its Duplicate() before the resolved slots are written again.
        /// </summary>
        public Semblances(Semblance? standard, Semblance? selected) {
            Standard = standard ?? Defaults.Standard;
            Selected = selected ?? Defaults.Selected;
            if (Standard.ResolvedPoints != null) Standard = Standard.Duplicate();
            if (Selected.ResolvedPoints != null) Selected = Selected.Duplicate();
            CreateFallbacks();
        }

        /// <summary>
        /// The order of these lines matters. Each ResolveSoft or ResolveHard call reads Resolved
        /// values written on earlier lines, for example ResolvedPlanes from ResolvedCurves and
        /// ResolvedInnerTrims from ResolvedNakedTrims. Moving a line above the one it depends on
        /// would make it read a stale or null slot.
        /// </summary>
        private void CreateFallbacks() {
            Standard.ResolvedPoints = PointSemblance.ResolveSoft(Standard.Points, Defaults.StandardPoints);
            Standard.ResolvedCurves = CurveSemblance.ResolveSoft(Standard.Curves, Defaults.StandardCurves);
            // Curves are resolved twice: first against the default curve style, then against the
            // already resolved points.
            Standard.ResolvedCurves = CurveSemblance.ResolveSoft(Standard.ResolvedCurves, Standard.ResolvedPoints);
            Standard.ResolvedPlanes = PlaneSemblance.ResolveSoft(Standard.Planes, Standard.ResolvedCurves);
            Standard.ResolvedNakedEdges = CurveSemblance.ResolveSoft(Standard.NakedEdges, Standard.ResolvedCurves);
            Standard.ResolvedInnerEdges = CurveSemblance.ResolveSoft(Standard.InnerEdges, Standard.ResolvedNakedEdges);
            Standard.ResolvedNakedTrims = CurveSemblance.ResolveSoft(Standard.NakedTrims, Standard.ResolvedNakedEdges);
            Standard.ResolvedInnerTrims = CurveSemblance.ResolveSoft(Standard.InnerTrims, Standard.ResolvedNakedTrims);
            Standard.ResolvedNonManifold = CurveSemblance.ResolveSoft(Standard.NonManifold, Standard.ResolvedNakedEdges);
            // When isocurves are absent or AllUnused, the resolved slot stays null instead of
            // inheriting from naked edges.
            if (Standard.Isocurves == null || Standard.Isocurves.AllUnused) Standard.ResolvedIsocurves = null; else Standard.ResolvedIsocurves = CurveSemblance.ResolveSoft(Standard.Isocurves, Standard.ResolvedNakedEdges);
            Standard.ResolvedPlanarNatural = FaceSemblance.ResolveSoft(Standard.PlanarNatural, Standard.ResolvedPoints);
            Standard.ResolvedCurvedNatural = FaceSemblance.ResolveSoft(Standard.CurvedNatural, Standard.ResolvedPlanarNatural);
            Standard.ResolvedPlanarTrimmed = FaceSemblance.ResolveSoft(Standard.PlanarTrimmed, Standard.ResolvedPlanarNatural);
            Standard.ResolvedCurvedTrimmed = FaceSemblance.ResolveSoft(Standard.CurvedTrimmed, Standard.ResolvedPlanarTrimmed);

            // The selected chain has no Defaults fallback. Its root is the given points, or else a
            // point semblance with unset values and every use flag false.
            Selected.ResolvedPoints = Selected.Points ?? new PointSemblance(Defaults.UnsetColour, false, Defaults.UnsetNumber, false, Eto.Drawing.Symbol.None, false);
            Selected.ResolvedCurves = CurveSemblance.ResolveHard(Selected.Curves, Selected.ResolvedPoints);
            Selected.ResolvedPlanes = PlaneSemblance.ResolveHard(Selected.Planes, Selected.ResolvedCurves);
            Selected.ResolvedNakedEdges = CurveSemblance.ResolveHard(Selected.NakedEdges, Selected.ResolvedCurves);
            Selected.ResolvedInnerEdges = CurveSemblance.ResolveHard(Selected.InnerEdges, Selected.ResolvedNakedEdges);
            Selected.ResolvedNakedTrims = CurveSemblance.ResolveHard(Selected.NakedTrims, Selected.ResolvedNakedEdges);
            Selected.ResolvedInnerTrims = CurveSemblance.ResolveHard(Selected.InnerTrims, Selected.ResolvedNakedTrims);
            Selected.ResolvedNonManifold = CurveSemblance.ResolveHard(Selected.NonManifold, Selected.ResolvedNakedEdges);
            if (Selected.Isocurves == null || Selected.Isocurves.AllUnused) Selected.ResolvedIsocurves = null; else Selected.ResolvedIsocurves = CurveSemblance.ResolveHard(Selected.Isocurves, Selected.ResolvedNakedEdges);
            // Planar natural faces start the face chain in the same way: the given value, or else
            // an all-unset face semblance, which is then resolved hard against the points.
            Selected.ResolvedPlanarNatural = Selected.PlanarNatural ?? new FaceSemblance(Defaults.UnsetColour, false, Defaults.UnsetNumber, false, FaceHatching.None, false);
            Selected.ResolvedPlanarNatural = FaceSemblance.ResolveHard(Selected.ResolvedPlanarNatural, Selected.ResolvedPoints);
            Selected.ResolvedCurvedNatural = FaceSemblance.ResolveHard(Selected.CurvedNatural, Selected.ResolvedPlanarNatural);
            Selected.ResolvedPlanarTrimmed = FaceSemblance.ResolveHard(Selected.PlanarTrimmed, Selected.ResolvedPlanarNatural);
            Selected.ResolvedCurvedTrimmed = FaceSemblance.ResolveHard(Selected.CurvedTrimmed, Selected.ResolvedPlanarTrimmed);
        }

        /// <summary>
        /// The reader may return null for either key. The main constructor then substitutes the
        /// default style for that key.
        /// </summary>
        public Semblances(IReader reader) : this(reader.Storable<Semblance>("Standard"), reader.Storable<Semblance>("Selected")) { }
        public void Store(IWriter writer) {
            writer.Storable("Standard", Standard);
            writer.Storable("Selected", Selected);
        }

        public Semblance Standard { get; }
        public Semblance Selected { get; }
        /// <summary>
        /// A null argument means the default style. The other, already resolved style is passed
        /// back in and gets duplicated by the constructor.
        /// </summary>
        public Semblances WithStandard(Semblance? standard) => new Semblances(standard ?? Defaults.Standard, Selected);
        public Semblances WithSelected(Semblance? selected) => new Semblances(Standard, selected ?? Defaults.Selected);

        #region Library

        public static string SemblanceFolder => Folders.SettingsFolder + "Preview Styles" + Path.DirectorySeparatorChar;
        static string SemblanceFilePath(string name) => SemblanceFolder + name + ".ghdisplay";
        static string SemblanceFileName(string path) => Path.GetFileNameWithoutExtension(path);

        /// <summary>
        /// Because this is an iterator, the folder is only read when enumeration starts. It yields
        /// bare names without folder or extension, which is the form LoadByName and SaveByName
        /// take.
        /// </summary>
        public IEnumerable<string> AvailableSemblances {
            get {
                string directory = SemblanceFolder;
                foreach (string path in Directory.EnumerateFiles(directory, "*.ghdisplay")) yield return SemblanceFileName(path);
            }
        }
        public Semblances? LoadByName(string name) => LoadByPath(SemblanceFilePath(name));
        /// <summary>
        /// Any exception is logged and turned into null. A file holding some other storable type
        /// also yields null through the 'as' cast.
        /// </summary>
        public Semblances? LoadByPath(string path) {
            try {
                return IO.ReadStorableFromFile(path) as Semblances;
            } catch (Exception err) {
                Diagnostics.Logger.Add(err, $@"Semblances.LoadByPath(""{path}"")");
                return null;
            }
        }
        public bool SaveByName(string name, Semblances? semblances) => SaveByPath(SemblanceFilePath(name), semblances);
        /// <summary>
        /// In sandbox mode this returns false without touching the disk. A null semblances deletes
        /// the file instead of writing it. The result is true on success and false after a logged
        /// exception.
        /// </summary>
        public bool SaveByPath(string path, Semblances? semblances) {
            if (Settings.SandBox) return false;
            try {
                if (semblances == null) File.Delete(path);
                else IO.WriteStorableToFile(semblances, path);
                return true;
            } catch (Exception err) {
                Diagnostics.Logger.Add(err, $@"Semblances.SaveByPath(""{path}"")");
                return false;
            }
        }

        #endregion
    }
}
