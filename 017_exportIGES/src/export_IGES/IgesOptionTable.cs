/*
 * Keeps an ordered list of named IGES export presets, reads and writes it through Rhino
 * PersistentSettings, and tracks which entry is current. ReadFromSettings fills the list from an
 * "IgesFlavors" child, or from the built-in presets when that child is missing or empty. It then
 * assigns OptionIndex, whose setter pushes the chosen preset into the export library through
 * SetOptionInLib. Within this class, entries are appended through AddOption, which stamps each
 * with its list position. They are retired by setting Deleted rather than by removing them, so the
 * code here never shifts positions. AddOption refuses the first entry's name, and name lookups are
 * exact string comparisons that normally skip deleted entries.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.DocObjects.Tables;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace export_IGES
{
    /// <summary>
    /// Derives from List&lt;IgesOptions&gt;, so a list position is the index used by OptionAt,
    /// OptionIndex and the Index/SortIndex values AddOption assigns. Inherited List members such as
    /// Remove, Insert or Clear bypass the checks in this class and do shift positions.
    /// </summary>
    public class IgesOptionTable : List<IgesOptions>
    {
      /// <summary>
      /// Private shorthand for Count, used by the range checks below.
      /// </summary>
      int OptionCount()
      {
        return this.Count;
      }

      /// <summary>
      /// Returns the entry at position 0, or null when the table is empty. The Deleted flag is not
      /// consulted, so a first entry that has been deleted is still returned.
      /// </summary>
      public IgesOptions DefaultOption()
      {
        return (0 < OptionCount()) ? this[0] : null;
      }

      /// <summary>
      /// Forgiving lookup: any index outside 0..Count-1 falls back to the first entry instead of
      /// throwing, and only an empty table yields null. Example: with 5 entries, OptionAt(7) and
      /// OptionAt(-1) both return entry 0. Deleted entries are returned like any other, so callers
      /// test Deleted themselves, as ModifyOption and DeleteOption do.
      /// </summary>
      public IgesOptions OptionAt(int idx)
      {
        if (0 < OptionCount())
        {
          if (0 > idx || OptionCount() <= idx)
            return this[0];
          return this[idx];
        }
        return null;
      }

      /// <summary>
      /// Position of the current entry, backed by m_n_current. It is a position rather than a name,
      /// and it keeps pointing at the same entry because deletion in this class only flags entries.
      /// </summary>
      public int OptionIndex
      {
        get
        {
          return m_n_current;
        }
        set
        {
          // Out-of-range values are clamped to 0 rather than rejected, and on an empty table every
          // value becomes 0. Example: with 3 entries, assigning 5 stores 0 and entry 0 is the one
          // applied.
          if (0 > value || OptionCount() <= value)
            m_n_current = 0;
          else
            m_n_current = value;
          // Runs on every assignment, even when the value is unchanged, and on every
          // ReadFromSettings, so loading settings also applies a preset to the export library. On
          // an empty table OptionAt returns null and no preset is applied.
          IgesOptions current = OptionAt(m_n_current);
          // Neither the clamp nor this check looks at Deleted, so a deleted entry can still be
          // made current and applied.
          if (null != current)
            current.SetOptionInLib();
        }
      }

      /// <summary>
      /// Strict counterpart of OptionAt: it returns null, not entry 0, when m_n_current is outside
      /// the list. Because the setter clamps, that only happens if the list shrinks after the index
      /// was set, for example through an inherited List method. An empty table also gives null.
      /// </summary>
      public IgesOptions CurrentOption()
      {
        if (0 < OptionCount())
        {
          if (0 > m_n_current || OptionCount() <= m_n_current)
            return null;
          return this[m_n_current];
        }
        return null;
      }

      /// <summary>
      /// Linear scan returning the position of the first entry whose Name equals optionName, using
      /// ordinal, case-sensitive string equality, or -1 if there is none. With includeDeleted
      /// false, flagged entries are invisible, which lets a live entry reuse a deleted entry's
      /// name. With true, every entry counts, which Unnamed and AddOption's first search rely on.
      /// Null or empty names always give -1.
      /// </summary>
      public int FindOption(string optionName, bool includeDeleted)
      {
        if (string.IsNullOrEmpty(optionName))
          return -1;

        int cnt = OptionCount();
        for (int i = 0; cnt > i; i++ )
        {
          // The Deleted test comes before the name test. A deleted entry therefore never matches
          // when includeDeleted is false, and the scan goes on to any later live entry with the
          // same name.
          if (this[i].Deleted && !includeDeleted)
            continue;
          if (optionName == this[i].Name)
            return i;
        }
        return -1;
      }

      /// <summary>
      /// Produces the first name of the form "&lt;localized Unnamed&gt;-i", counting i up from 0,
      /// that no entry uses, deleted ones included. Example: if Unnamed-0 and Unnamed-1 exist
      /// (untranslated text), the loop rejects 0 and 1 and returns Unnamed-2. Each i gives a
      /// distinct name, so at most Count + 1 candidates are tried before the loop returns.
      /// </summary>
      public void Unnamed(out string str)
      {
        for(int i = 0; true; i++)
        {
          str = string.Format("{0}-{1}", Localization.LocalizeString("Unnamed", 20), i);
          // Uses includeDeleted true, so a name held only by a deleted entry is also skipped and a
          // generated name never duplicates any entry.
          if (0 > FindOption(str, true))
            return;
        }        
      }

      /// <summary>
      /// Populates the table from settings and then selects the stored current index. Entries are
      /// appended to whatever the table already holds; nothing is cleared first, so on a filled
      /// table AddOption quietly drops name clashes. Returns false only for null settings; entries
      /// that fail to read are skipped and do not change the result.
      /// </summary>
      public bool ReadFromSettings(PersistentSettings settings)
      {
        if (null == settings)
          return false;

        PersistentSettings child;
        // A missing IgesFlavors child and one with no keys both fall back to the built-in presets.
        // Both cases therefore end with the same list.
        if (settings.TryGetChild("IgesFlavors", out child) && null != child)
        {
          if (child.ChildKeys.Count == 0)
          {
            CreateDefaultOptionList();
          }
          else
          {
            // Each child key is one saved entry. Entries are added in the order ChildKeys yields
            // them, and that order decides each entry's position, its Index and which one becomes
            // entry 0.
            foreach (string option in child.ChildKeys)
            {
              PersistentSettings sub;
              if (child.TryGetChild(option, out sub) && null != sub)
              {
                // A fresh IgesOptions is filled from the sub-node. If its ReadFromSettings reports
                // failure, the object is dropped rather than added half-read.
                IgesOptions io = new IgesOptions();
                if (io.ReadFromSettings(sub))
                {
                  // Added quietly: a name equal to entry 0's or to a live entry's is discarded
                  // without a dialog, and an empty name gets an Unnamed-i name.
                  AddOption(io, true);
                }
              }
            }
          }          
        }
        else
        {
          CreateDefaultOptionList();
        }

        // Runs after the list is built so the setter's clamp sees the final Count. A missing
        // CurrentIndex key gives 0, and a stored index past the end is also clamped to 0.
        OptionIndex = settings.GetInteger("CurrentIndex", 0);
        return true;
      }

      /// <summary>
      /// Writes each entry as a child of an IgesFlavors node and stores OptionIndex as
      /// CurrentIndex. Returns false for null settings or when AddChild yields null, otherwise
      /// true; the result of each entry's own WriteToSettings is ignored.
      /// </summary>
      public bool WriteToSettings(PersistentSettings settings)
      {
        if (null == settings)
          return false;

        // Every entry below is written under the node this call returns.
        PersistentSettings child = settings.AddChild("IgesFlavors");
        if (null == child)
          return false;
        // The loop does not test Deleted, so flagged entries are written as well.
        for (int i = 0, cnt = this.Count; cnt > i; i++)
        {
          // An entry whose name equals IgesOptions.LocalizedDefaultName() is left out, wherever it
          // sits in the list.
          if (IgesOptions.LocalizedDefaultName().Equals(this[i].Name))
            continue; // skip default entry
          // The entry's Name becomes its child key, so saved entries are keyed by name rather than
          // by position.
          this[i].WriteToSettings(child.AddChild(this[i].Name));
        }
        // Stores the position as the in-memory list holds it, with skipped entries counted.
        settings.SetInteger("CurrentIndex", OptionIndex);
        return true;
      }

      /// <summary>
      /// Appends an entry after checking its name and returns its new position, or -1 if it is
      /// refused. An empty name is replaced by a generated Unnamed-i name. A name equal to entry
      /// 0's is refused even when entry 0 is deleted, and so is a live entry's name. A name held
      /// only by deleted entries past position 0 is accepted, leaving two entries with that name.
      /// bQuiet only suppresses the warning dialogs; the return value is the same either way.
      /// </summary>
      public int AddOption(IgesOptions option, bool bQuiet)
      {
        if (null == option)
        {
          return -1;
        }
        string optionName = option.Name;
        if (0 == optionName.Length)
        {
          // The generated name still goes through the checks below, and since Unnamed avoided
          // every existing name it passes both.
          Unnamed(out optionName);
        }

        // Including deleted entries here is what lets the position-0 test catch a deleted first
        // entry. The later search excludes them, so matches found only among deleted entries past
        // position 0 fall through to the add.
        int index = FindOption(optionName, true);
        if (0 <= index)
        {
          if (0 == index)
          {
            if (!bQuiet)
            {
              Dialogs.ShowMessage(Localization.LocalizeString("Add IGES option error.\nCan't use default option name.", 2),
                                  Localization.LocalizeString("IgesOptionsTable", 3),
                                  ShowMessageButton.OK,
                                  ShowMessageIcon.Warning);
            }
            return -1;
          }
          else if (0 <= FindOption(optionName, false))
          {
            if (!bQuiet)
            {
              Dialogs.ShowMessage(Localization.LocalizeString("Add IGES option error.\nName already in use.", 4),
                                  Localization.LocalizeString("IgesOptionsTable", 5),
                                  ShowMessageButton.OK,
                                  ShowMessageIcon.Warning);
            }
            return -1;
          }
        }
        // The caller's object itself is renamed, numbered and stored by reference, so the caller's
        // variable sees the generated name and the assigned index.
        option.Name = optionName;
        int cnt = this.Count;
        // Both fields get the position the entry is about to occupy, which is the count before
        // Add. Example: with 3 entries, the new one lands at position 3, both fields become 3, and
        // 3 is returned.
        option.SortIndex = option.Index = cnt;
        Add(option);
        return option.Index;
      }

      /// <summary>
      /// Puts a different object into an existing slot after validation and returns true on
      /// success. It refuses an out-of-range index, a deleted target, an empty name, and a name
      /// used by another live entry. The slot's own current name and names held only by deleted
      /// entries are allowed. Unlike AddOption, entry 0's name gets no special treatment, and the
      /// replacement keeps whatever Index and SortIndex it already carries.
      /// </summary>
      public bool ModifyOption(IgesOptions option, int index, bool bQuiet)
      {
        // Checked before OptionAt so that a bad index is reported as such, rather than OptionAt
        // silently falling back to entry 0.
        if (0 > index || Count <= index)
        {
          if (!bQuiet)
          {
            Dialogs.ShowMessage(Localization.LocalizeString("Modify option error, invalid index.", 6),
              Localization.LocalizeString("IgesOptionsTable", 7),
                                ShowMessageButton.OK, 
                                ShowMessageIcon.Warning);
          }
          return false;
        }

        // OptionAt runs only after the range check, so its fall-back to entry 0 never applies
        // here.
        if (OptionAt(index).Deleted)
        {
          if (!bQuiet)
          {
            Dialogs.ShowMessage(Localization.LocalizeString("Modify option error, deleted option.", 8), 
                                Localization.LocalizeString("IgesOptionsTable", 9),
                                ShowMessageButton.OK, 
                                ShowMessageIcon.Warning);
          }
          return false;
        }

        // Unlike AddOption, an empty name is refused rather than replaced with a generated one.
        if (0 == option.Name.Length)
        {
          if (!bQuiet)
          {
            Dialogs.ShowMessage(Localization.LocalizeString("Name can't be blank.", 10),
              Localization.LocalizeString("IgesOptionsTable", 11), 
              ShowMessageButton.OK,
              ShowMessageIcon.Warning);           
          }
          return false;
        }

        int i = FindOption(option.Name, false);
        // Matching its own slot is allowed, so an entry can keep its name while other fields
        // change. Example: with A at 0 and B at 1, modifying index 1 named B passes (i is 1),
        // while naming it A fails (i is 0).
        if (-1 != i && i != index)
        {
          if (!bQuiet)
          {
            Dialogs.ShowMessage(Localization.LocalizeString("Name already in use.", 12), 
                                Localization.LocalizeString("IgesOptionsTable", 13),
                                ShowMessageButton.OK, 
                                ShowMessageIcon.Warning);
          }
          return false;
        }

        // Only the list slot changes; SetOptionInLib is not called. When index is the current
        // entry, the new values reach the export library only on the next OptionIndex assignment.
        this[index] = option;
        return true;
      }

      /// <summary>
      /// Soft delete: the entry stays in the list with Deleted set, so later positions do not
      /// shift. OptionIndex and each entry's Index keep pointing at the same objects. Returns true
      /// when the entry is, or already was, deleted, and false for an out-of-range index or the
      /// current entry. Entry 0 can be deleted when it is not current.
      /// </summary>
      public bool DeleteOption(int index, bool bQuiet)
      {
        if (0 > index || Count <= index)
        {
          if (!bQuiet)
          {
            Dialogs.ShowMessage(Localization.LocalizeString("Delete option error, invalid index.", 14),
              Localization.LocalizeString("IgesOptionsTable", 15), 
              ShowMessageButton.OK, 
              ShowMessageIcon.Warning);
          }
          return false;
        }
        else if (OptionAt(index).Deleted)
        {
          // Deleting twice counts as success and shows no dialog, even with bQuiet false.
          return true;
        }
        else if (index == OptionIndex)
        {
          if (!bQuiet)
          {
            Dialogs.ShowMessage(Localization.LocalizeString("Can't delete current option.", 16),
              Localization.LocalizeString("IgesOptionsTable", 17), 
              ShowMessageButton.OK,
              ShowMessageIcon.Warning);
          }
          return false;
        }
        else
        {
          // Only the flag changes. The object keeps its position and can still be fetched through
          // OptionAt or selected through OptionIndex.
          OptionAt(index).Deleted = true;
          return true;
        }
      }

      /// <summary>
      /// Appends the built-in presets in a fixed order through AddOption. On an empty table the
      /// first one becomes entry 0, which is the entry DefaultOption returns and whose name
      /// AddOption reserves. Each block sets a subset of a new IgesOptions' properties, and any
      /// property a block omits keeps the value a new IgesOptions starts with. Names pass through
      /// Localization.LocalizeString, and if two localized names came out equal the later preset
      /// would be dropped.
      /// </summary>
      void CreateDefaultOptionList()
      {
        // 143
        IgesOptions option = new IgesOptions();
        // First preset added. It sets Igv52 with Lf line ends, no degree caps, no simplifying or
        // rational fitting, and clamped end knots on curves and surfaces. Surfaces are Srf143, and
        // polysurfaces and solids are written separately; many later presets vary this set in one
        // or two places.
        option.Name = Localization.LocalizeString("IGES 143", 48);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Lf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        // Every call in this method passes bQuiet true, so a name clash is dropped without a
        // dialog. The returned position is not used.
        AddOption(option, true);

        // 144
        option = new IgesOptions();
        // Identical to the preceding preset except that SurfaceType is Srf144 instead of Srf143.
        option.Name = Localization.LocalizeString("IGES 144", 97);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Lf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // 3DS MAX 3.0
        option = new IgesOptions();
        // Starts from the first preset's values but uses Crlf line ends and leaves end knots
        // unclamped on both curves and surfaces.
        option.Name = Localization.LocalizeString("3DS MAX 3.0", 98);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = false;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // 3DS MAX 5.0
        option = new IgesOptions();
        // Differs from the preceding preset by Lf line ends and Srf144 surfaces. It also writes
        // composite curves as single B-splines and simplifies curves, while end knots stay
        // unclamped.
        option.Name = Localization.LocalizeString("3DS MAX 5.0", 99);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Lf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = true;
        option.SimplifyCurves=true;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = false;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Alias V8.x
        option = new IgesOptions();
        // Every setting matches the preceding preset, so until one of them is edited the two
        // entries differ only in name.
        option.Name = Localization.LocalizeString("Alias V8.x", 100);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Lf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = true;
        option.SimplifyCurves=true;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = false;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Ashlar Vellum
        option = new IgesOptions();
        // First preset to cap curve degree (Md3) and fit rational curves. It simplifies curves and
        // surfaces, keeps clamped end knots, and uses Crlf with Srf143. Surface degree stays
        // uncapped and rational surfaces are not fitted.
        option.Name = Localization.LocalizeString("Ashlar Vellum", 101);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.Md3;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = true;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // AUTOFORM
        option = new IgesOptions();
        // Matches the second preset (Srf144, clamped knots, nothing simplified or fitted) except
        // for Crlf line ends. This exact set recurs in several later presets.
        option.Name = Localization.LocalizeString("AUTOFORM", 102);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Autoship
        option = new IgesOptions();
        // Same as the preceding preset except that composite curves are written as single
        // B-splines.
        option.Name = Localization.LocalizeString("Autoship", 103);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = true;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Breault Research's ASAP
        option = new IgesOptions();
        // Uses Igv53 instead of Igv52 and is the first preset to set the label, Bezier-knot and
        // dependent-flag properties. Bezier knots are forced on both curves and surfaces, but only
        // surfaces get FlagDependentSurfacesAs03. Polysurfaces and solids are unordered groups,
        // and end knots are unclamped while curves and surfaces are simplified.
        option.Name = Localization.LocalizeString("Breault Research's ASAP", 104);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv53;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = false;
        option.UseParentLabelOnCurves = true;
        option.ForceBezierKnotsOnCurves = true;
        option.FlagDependentCurvesAs03 = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfUnorderedGroup;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldUnorderedGroup;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = false;
        option.UseParentLabelOnSurfaces = true;
        option.ForceBezierKnotsOnSurfaces = true;
        option.FlagDependentSurfacesAs03 = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // CADCEUS
        option = new IgesOptions();
        // Runs curves through every step: composite curves as single B-splines, simplifying,
        // rational fitting and clamping. Surfaces are fitted and clamped but not simplified, using
        // Srf143. Parent labels are on, and Bezier knots and dependent flags are off.
        option.Name = Localization.LocalizeString("CADCEUS", 105);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = true;
        option.SimplifyCurves=true;
        option.FitRationalCurves = true;
        option.ClampCurveEndKnots = true;
        option.UseParentLabelOnCurves = true;
        option.ForceBezierKnotsOnCurves = false;
        option.FlagDependentCurvesAs03 = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = true;
        option.ClampSurfaceEndKnots = true;
        option.UseParentLabelOnSurfaces = true;
        option.ForceBezierKnotsOnSurfaces = false;
        option.FlagDependentSurfacesAs03 = false;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // CamSoft
        option = new IgesOptions();
        // Same values as the Crlf, Srf144, clamped preset earlier in the list that adds single
        // B-spline composites; only the name differs.
        option.Name = Localization.LocalizeString("CamSoft", 106);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = true;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // CATIA surfaces
        option = new IgesOptions();
        // First preset with HideDependentObjects true, ForceTrimmedSurfaces true and a
        // CatiaVersion, set to 4. It simplifies and clamps curves and surfaces without fitting,
        // with Srf143 and Lf line ends.
        option.Name = Localization.LocalizeString("CATIA surfaces", 107);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Lf;
        option.Scale = 1.0;
        option.HideDependentObjects=true;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.UseParentLabelOnCurves = true;
        option.ForceBezierKnotsOnCurves = false;
        option.FlagDependentCurvesAs03 = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.UseParentLabelOnSurfaces = true;
        option.ForceBezierKnotsOnSurfaces = false;
        option.FlagDependentSurfacesAs03 = false;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        option.ForceTrimmedSurfaces = true;
        option.CatiaVersion = 4;
        AddOption(option, true);

        // CATIA solids
        option = new IgesOptions();
        // Same as the preceding preset except that dependent surfaces are flagged and closed and
        // bi-polar surfaces are split. Several later surface/solid pairs change the same two split
        // settings between their two blocks.
        option.Name = Localization.LocalizeString("CATIA solids", 108);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Lf;
        option.Scale = 1.0;
        option.HideDependentObjects=true;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.UseParentLabelOnCurves = true;
        option.ForceBezierKnotsOnCurves = false;
        option.FlagDependentCurvesAs03 = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.UseParentLabelOnSurfaces = true;
        option.ForceBezierKnotsOnSurfaces = false;
        option.FlagDependentSurfacesAs03 = true;
        option.SplitClosedSurfaces = true;
        option.SplitBiPolarSurfaces = true;
        option.ForceTrimmedSurfaces = true;
        option.CatiaVersion = 4;
        AddOption(option, true);

        // Cosmos/M
        option = new IgesOptions();
        // Uses the recurring Crlf, Srf144, clamped set with nothing simplified or fitted; only the
        // name sets it apart.
        option.Name = Localization.LocalizeString("Cosmos/M", 109);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Delcam
        option = new IgesOptions();
        // Another copy of the recurring Crlf, Srf144, clamped set with nothing simplified or
        // fitted.
        option.Name = Localization.LocalizeString("Delcam", 110);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Edgecam
        option = new IgesOptions();
        // Crlf, Srf143 and clamped knots, plus DoublesUseE false and the label, Bezier and
        // dependent-flag properties with only parent labels on. SplitClosedSurfaces and
        // SplitBiPolarSurfaces are not set, so they keep a new object's values.
        option.Name = Localization.LocalizeString("Edgecam", 111);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.DoublesUseE = false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.UseParentLabelOnCurves = true;
        option.ForceBezierKnotsOnCurves = false;
        option.FlagDependentCurvesAs03 = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.UseParentLabelOnSurfaces = true;
        option.ForceBezierKnotsOnSurfaces = false;
        option.FlagDependentSurfacesAs03 = false;
        AddOption(option, true);

        // EZ-CAM
        option = new IgesOptions();
        // Same recurring Crlf, Srf144, clamped set with nothing simplified or fitted.
        option.Name = Localization.LocalizeString("EZ-CAM", 112);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // FastShip
        option = new IgesOptions();
        // Sets DoublesUseE true, unlike every other preset that sets it, and leaves end knots
        // unclamped on curves and surfaces. Parent labels are on, Bezier knots and dependent flags
        // are off, and surfaces are Srf143.
        option.Name = Localization.LocalizeString("FastShip", 113);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.DoublesUseE = true;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = false;
        option.UseParentLabelOnCurves = true;
        option.ForceBezierKnotsOnCurves = false;
        option.FlagDependentCurvesAs03 = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = false;
        option.UseParentLabelOnSurfaces = true;
        option.ForceBezierKnotsOnSurfaces = false;
        option.FlagDependentSurfacesAs03 = false;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // FastSURF
        option = new IgesOptions();
        // Crlf with Srf144, and no clamping, simplifying or fitting on curves or surfaces.
        option.Name = Localization.LocalizeString("FastSURF", 114);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = false;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Inventor 5
        option = new IgesOptions();
        // Unclamped and unsimplified like the preceding preset, but with Srf143 and parent labels
        // on. It also sets DoublesUseE, NoZerosInTSection and ForceTrimmedSurfaces false,
        // CatiaVersion 0 and CatiaTolsize 100000.0 explicitly.
        option.Name = Localization.LocalizeString("Inventor 5", 115);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.DoublesUseE = false;
        option.NoZerosInTSection = false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = false;
        option.UseParentLabelOnCurves = true;
        option.ForceBezierKnotsOnCurves = false;
        option.FlagDependentCurvesAs03 = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = false;
        option.UseParentLabelOnSurfaces = true;
        option.ForceBezierKnotsOnSurfaces = false;
        option.FlagDependentSurfacesAs03 = false;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        option.ForceTrimmedSurfaces = false;
        option.CatiaVersion = 0;
        option.CatiaTolsize = 100000.0;
        AddOption(option, true);

        // IronCAD
        option = new IgesOptions();
        // Uses Igv53 and is the first preset with SldManifoldBRep solids. Curves get every step
        // (single B-spline composites, simplify, rational fit, clamp), while surfaces are
        // simplified and clamped but not fitted.
        option.Name = Localization.LocalizeString("IronCAD", 116);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv53;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = true;
        option.SimplifyCurves=true;
        option.FitRationalCurves = true;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldManifoldBRep;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Integrity Ware
        option = new IgesOptions();
        // Crlf, Srf143 and clamped knots, with composite curves written as single B-splines as the
        // only curve step.
        option.Name = Localization.LocalizeString("Integrity Ware", 117);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = true;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // LUSAS
        option = new IgesOptions();
        // Uses Srf128 surfaces; the rest is the recurring Crlf, clamped, nothing-simplified set.
        option.Name = Localization.LocalizeString("LUSAS", 118);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf128;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Mastercam X
        option = new IgesOptions();
        // Only the name is set, so every other property keeps the value a new IgesOptions starts
        // with. Its export behaviour therefore comes from IgesOptions itself rather than from this
        // list.
        option.Name = Localization.LocalizeString("Mastercam X", 119);
        AddOption(option, true);

        // Mastercam
        option = new IgesOptions();
        // Crlf and Srf144, with curves and surfaces simplified and clamped but not rationally
        // fitted. Later presets reuse this exact set.
        option.Name = Localization.LocalizeString("Mastercam", 120);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Maxsurf
        option = new IgesOptions();
        // As with the earlier name-only preset, nothing but the name is set.
        option.Name = Localization.LocalizeString("Maxsurf", 121);
        AddOption(option, true);

        // Maya
        option = new IgesOptions();
        // Same settings as the two earlier Lf presets that use single B-spline composites,
        // simplified curves, Srf144 and unclamped knots.
        option.Name = Localization.LocalizeString("Maya", 122);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Lf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = true;
        option.SimplifyCurves=true;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = false;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // ME30 surfaces
        option = new IgesOptions();
        // Lf version of the simplify-and-clamp Srf144 set, with ForceTrimmedSurfaces true. The
        // next block is its solids counterpart.
        option.Name = Localization.LocalizeString("ME30 surfaces", 123);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Lf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        option.ForceTrimmedSurfaces = true;
        AddOption(option, true);

        // ME30 solids
        option = new IgesOptions();
        // Same as the preceding preset except that closed and bi-polar surfaces are split.
        option.Name = Localization.LocalizeString("ME30 solids", 124);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Lf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = true;
        option.SplitBiPolarSurfaces = true;
        option.ForceTrimmedSurfaces = true;
        AddOption(option, true);

        // Mechanical Desktop surfaces
        option = new IgesOptions();
        // Crlf, Srf143 and SldManifoldBRep, with curves and surfaces simplified and clamped but
        // not fitted.
        option.Name = Localization.LocalizeString("Mechanical Desktop surfaces", 125);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldManifoldBRep;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Mechanical Desktop solids
        option = new IgesOptions();
        // Same as the preceding preset plus split closed and bi-polar surfaces and
        // ForceTrimmedSurfaces true.
        option.Name = Localization.LocalizeString("Mechanical Desktop solids", 126);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldManifoldBRep;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = true;
        option.SplitBiPolarSurfaces = true;
        option.ForceTrimmedSurfaces = true;
        AddOption(option, true);

        // Microstation
        option = new IgesOptions();
        // Every setting matches the earlier Crlf, Srf144, simplify-and-clamp preset; only the name
        // differs.
        option.Name = Localization.LocalizeString("Microstation", 127);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Multisurf 3.1
        option = new IgesOptions();
        // Second preset using Srf128. Unlike the first, it writes composite curves as single
        // B-splines.
        option.Name = Localization.LocalizeString("Multisurf 3.1", 128);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = true;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf128;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Multisurf 5
        option = new IgesOptions();
        // Matches the earlier Srf143, unclamped, parent-label preset that also set CatiaVersion
        // and CatiaTolsize, but leaves those two properties at a new object's values.
        option.Name = Localization.LocalizeString("Multisurf 5", 129);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.DoublesUseE = false;
        option.NoZerosInTSection = false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = false;
        option.UseParentLabelOnCurves = true;
        option.ForceBezierKnotsOnCurves = false;
        option.FlagDependentCurvesAs03 = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = false;
        option.UseParentLabelOnSurfaces = true;
        option.ForceBezierKnotsOnSurfaces = false;
        option.FlagDependentSurfacesAs03 = false;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        option.ForceTrimmedSurfaces = false;
        AddOption(option, true);

        // NASA GridTool
        option = new IgesOptions();
        // The only preset with PointType PoSets and NoZerosInTSection true. It is otherwise
        // unclamped and unsimplified, with Srf144 and parent labels on, and the split properties
        // are not set.
        option.Name = Localization.LocalizeString("NASA GridTool", 130);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.DoublesUseE = false;
        option.NoZerosInTSection = true;
        option.PointType = IgesOptions.PointObjects.PoSets;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = false;
        option.UseParentLabelOnCurves = true;
        option.ForceBezierKnotsOnCurves = false;
        option.FlagDependentCurvesAs03 = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = false;
        option.UseParentLabelOnSurfaces = true;
        option.ForceBezierKnotsOnSurfaces = false;
        option.FlagDependentSurfacesAs03 = false;
        AddOption(option, true);

        // Okino NuGraf/PolyTrans
        option = new IgesOptions();
        // The only preset with a mesh type other than MeshNone, here Mesh10613. Polysurfaces and
        // solids are unordered groups, with Crlf, Srf144 and clamped knots.
        option.Name = Localization.LocalizeString("Okino NuGraf/PolyTrans", 131);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfUnorderedGroup;
        option.MeshType = IgesOptions.Meshes.Mesh10613;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldUnorderedGroup;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // OptiCAD
        option = new IgesOptions();
        // Every setting matches the earlier Crlf, Srf143 preset with single B-spline composites
        // and clamped knots; only the name differs.
        option.Name = Localization.LocalizeString("OptiCAD", 132);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = true;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Pro/E Windows surfaces
        option = new IgesOptions();
        // Caps curve and surface degree at Md3, fits rational curves and surfaces, simplifies and
        // clamps both, and writes solids as Sld184. Four consecutive presets share this set and
        // differ only in line endings and splitting.
        option.Name = Localization.LocalizeString("Pro/E Windows surfaces", 133);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.Md3;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = true;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.Md3;
        option.SolidType = IgesOptions.Solids.Sld184;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = true;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Pro/E UNIX surfaces
        option = new IgesOptions();
        // Same as the preceding preset except for Lf line ends.
        option.Name = Localization.LocalizeString("Pro/E UNIX surfaces", 134);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Lf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.Md3;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = true;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.Md3;
        option.SolidType = IgesOptions.Solids.Sld184;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = true;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Pro/E Windows solids
        option = new IgesOptions();
        // Same as the Crlf Md3 preset two blocks up, plus split closed and bi-polar surfaces and
        // ForceTrimmedSurfaces true.
        option.Name = Localization.LocalizeString("Pro/E Windows solids", 135);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.Md3;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = true;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.Md3;
        option.SolidType = IgesOptions.Solids.Sld184;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = true;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = true;
        option.SplitBiPolarSurfaces = true;
        option.ForceTrimmedSurfaces = true;
        AddOption(option, true);

        // Pro/E UNIX solids
        option = new IgesOptions();
        // Same as the preceding preset except for Lf line ends.
        option.Name = Localization.LocalizeString("Pro/E UNIX solids", 136);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Lf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.Md3;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = true;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.Md3;
        option.SolidType = IgesOptions.Solids.Sld184;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = true;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = true;
        option.SplitBiPolarSurfaces = true;
        option.ForceTrimmedSurfaces = true;
        AddOption(option, true);

        // SDRC's I-DEAS surfaces
        option = new IgesOptions();
        // Lf, Srf143 and SldManifoldBRep, with nothing clamped, simplified or fitted.
        option.Name = Localization.LocalizeString("SDRC's I-DEAS surfaces", 137);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Lf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldManifoldBRep;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = false;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // SDRC's I-DEAS solids
        option = new IgesOptions();
        // Same as the preceding preset plus split closed and bi-polar surfaces and
        // ForceTrimmedSurfaces true.
        option.Name = Localization.LocalizeString("SDRC's I-DEAS solids", 138);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Lf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldManifoldBRep;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = false;
        option.SplitClosedSurfaces = true;
        option.SplitBiPolarSurfaces = true;
        option.ForceTrimmedSurfaces = true;
        AddOption(option, true);

        // Softimage
        option = new IgesOptions();
        // The recurring Crlf, Srf144, clamped set with nothing simplified or fitted; only the name
        // sets it apart.
        option.Name = Localization.LocalizeString("Softimage", 139);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Solid Concept
        option = new IgesOptions();
        // The only preset that caps curve and surface degree at Md5. It forces Bezier knots, fits
        // rational geometry and clamps on both curves and surfaces, and writes composite curves as
        // single B-splines. CatiaVersion 0 and CatiaTolsize 100000.0 are set.
        option.Name = Localization.LocalizeString("Solid Concept", 140);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.DoublesUseE = false;
        option.NoZerosInTSection = false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.Md5;
        option.CompositeCurvesAsSingleBsplines = true;
        option.SimplifyCurves=false;
        option.FitRationalCurves = true;
        option.ClampCurveEndKnots = true;
        option.UseParentLabelOnCurves = true;
        option.ForceBezierKnotsOnCurves = true;
        option.FlagDependentCurvesAs03 = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.Md5;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = true;
        option.ClampSurfaceEndKnots = true;
        option.UseParentLabelOnSurfaces = true;
        option.ForceBezierKnotsOnSurfaces = true;
        option.FlagDependentSurfacesAs03 = false;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        option.ForceTrimmedSurfaces = false;
        option.CatiaVersion = 0;
        option.CatiaTolsize = 100000.0;
        AddOption(option, true);

        // Solid Edge surfaces
        option = new IgesOptions();
        // Same values as the earlier Crlf, Srf144, simplify-and-clamp presets, with
        // ForceTrimmedSurfaces set false explicitly.
        option.Name = Localization.LocalizeString("Solid Edge surfaces", 141);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        option.ForceTrimmedSurfaces = false;
        AddOption(option, true);

        // Solid Edge solids
        option = new IgesOptions();
        // Same as the preceding preset but with split closed and bi-polar surfaces and
        // ForceTrimmedSurfaces true.
        option.Name = Localization.LocalizeString("Solid Edge solids", 142);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = true;
        option.SplitBiPolarSurfaces = true;
        option.ForceTrimmedSurfaces = true;
        AddOption(option, true);

        // SolidDesigner 6
        option = new IgesOptions();
        // Crlf and Srf143, unclamped and unsimplified, with DoublesUseE false and parent labels
        // on. The next preset differs from it only in SolidType.
        option.Name = Localization.LocalizeString("SolidDesigner 6", 143);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.DoublesUseE = false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = false;
        option.UseParentLabelOnCurves = true;
        option.ForceBezierKnotsOnCurves = false;
        option.FlagDependentCurvesAs03 = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = false;
        option.UseParentLabelOnSurfaces = true;
        option.ForceBezierKnotsOnSurfaces = false;
        option.FlagDependentSurfacesAs03 = false;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // SolidDesigner 7
        option = new IgesOptions();
        // Same as the preceding preset except that solids are SldUnorderedGroup.
        option.Name = Localization.LocalizeString("SolidDesigner 7", 144);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.DoublesUseE = false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = false;
        option.UseParentLabelOnCurves = true;
        option.ForceBezierKnotsOnCurves = false;
        option.FlagDependentCurvesAs03 = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf143;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldUnorderedGroup;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = false;
        option.UseParentLabelOnSurfaces = true;
        option.ForceBezierKnotsOnSurfaces = false;
        option.FlagDependentSurfacesAs03 = false;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // SolidWorks surfaces
        option = new IgesOptions();
        // The only preset that splits bi-polar surfaces but not closed ones; otherwise it is the
        // recurring Crlf, Srf144, clamped set.
        option.Name = Localization.LocalizeString("SolidWorks surfaces", 145);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = true;
        AddOption(option, true);

        // SolidWorks solids
        option = new IgesOptions();
        // Same as the preceding preset but splitting closed surfaces too and with
        // ForceTrimmedSurfaces true.
        option.Name = Localization.LocalizeString("SolidWorks solids", 146);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = true;
        option.SplitBiPolarSurfaces = true;
        option.ForceTrimmedSurfaces = true;
        AddOption(option, true);

        // Surfacer 9.0
        option = new IgesOptions();
        // Every setting matches the second preset in this list; only the name differs.
        option.Name = Localization.LocalizeString("Surfacer 9.0", 147);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Lf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // HyperFORM OPEN MIND
        option = new IgesOptions();
        // Simplifies and rationally fits curves, fits but does not simplify surfaces, and clamps
        // both. It splits closed and bi-polar surfaces and forces trimmed surfaces, and forces
        // Bezier knots on curves only. CatiaVersion 0 and CatiaTolsize 100000.0 are set.
        option.Name = Localization.LocalizeString("HyperFORM OPEN MIND", 148);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.DoublesUseE = false;
        option.NoZerosInTSection = false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = true;
        option.ClampCurveEndKnots = true;
        option.UseParentLabelOnCurves = true;
        option.ForceBezierKnotsOnCurves = true;
        option.FlagDependentCurvesAs03 = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = true;
        option.ClampSurfaceEndKnots = true;
        option.UseParentLabelOnSurfaces = true;
        option.ForceBezierKnotsOnSurfaces = false;
        option.FlagDependentSurfacesAs03 = false;
        option.SplitClosedSurfaces = true;
        option.SplitBiPolarSurfaces = true;
        option.ForceTrimmedSurfaces = true;
        option.CatiaVersion = 0;
        option.CatiaTolsize = 100000.0;
        AddOption(option, true);

        // Tebis Windows
        option = new IgesOptions();
        // Same as the preceding preset except that Bezier knots are not forced on curves.
        option.Name = Localization.LocalizeString("Tebis Windows", 149);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.DoublesUseE = false;
        option.NoZerosInTSection = false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = true;
        option.ClampCurveEndKnots = true;
        option.UseParentLabelOnCurves = true;
        option.ForceBezierKnotsOnCurves = false;
        option.FlagDependentCurvesAs03 = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = true;
        option.ClampSurfaceEndKnots = true;
        option.UseParentLabelOnSurfaces = true;
        option.ForceBezierKnotsOnSurfaces = false;
        option.FlagDependentSurfacesAs03 = false;
        option.SplitClosedSurfaces = true;
        option.SplitBiPolarSurfaces = true;
        option.ForceTrimmedSurfaces = true;
        option.CatiaVersion = 0;
        option.CatiaTolsize = 100000.0;
        AddOption(option, true);

        // Tebis UNIX
        option = new IgesOptions();
        // Same as the preceding preset except for Lf line ends.
        option.Name = Localization.LocalizeString("Tebis UNIX", 150);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Lf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.DoublesUseE = false;
        option.NoZerosInTSection = false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = true;
        option.ClampCurveEndKnots = true;
        option.UseParentLabelOnCurves = true;
        option.ForceBezierKnotsOnCurves = false;
        option.FlagDependentCurvesAs03 = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = true;
        option.ClampSurfaceEndKnots = true;
        option.UseParentLabelOnSurfaces = true;
        option.ForceBezierKnotsOnSurfaces = false;
        option.FlagDependentSurfacesAs03 = false;
        option.SplitClosedSurfaces = true;
        option.SplitBiPolarSurfaces = true;
        option.ForceTrimmedSurfaces = true;
        option.CatiaVersion = 0;
        option.CatiaTolsize = 100000.0;
        AddOption(option, true);

        // TekSoft
        option = new IgesOptions();
        // The recurring Crlf, Srf144, clamped set with nothing simplified or fitted.
        option.Name = Localization.LocalizeString("TekSoft", 151);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Unigraphics surfaces
        option = new IgesOptions();
        // Same as the earlier Lf, Srf144, simplify-and-clamp surfaces preset except that
        // ForceTrimmedSurfaces is false here.
        option.Name = Localization.LocalizeString("Unigraphics surfaces", 152);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Lf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        option.ForceTrimmedSurfaces = false;
        AddOption(option, true);

        // Unigraphics solids
        option = new IgesOptions();
        // Every setting matches the earlier Lf, Srf144 solids preset that splits closed and
        // bi-polar surfaces; only the name differs.
        option.Name = Localization.LocalizeString("Unigraphics solids", 153);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Lf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = true;
        option.SplitBiPolarSurfaces = true;
        option.ForceTrimmedSurfaces = true;
        AddOption(option, true);

        // SUM 3D
        option = new IgesOptions();
        // Every setting matches the earlier Crlf, Srf144 preset with nothing clamped, simplified
        // or fitted; only the name differs.
        option.Name = Localization.LocalizeString("SUM 3D", 154);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=false;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = false;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // SURFCAM
        option = new IgesOptions();
        // The recurring Crlf, Srf144, simplify-and-clamp set without rational fitting.
        option.Name = Localization.LocalizeString("SURFCAM", 155);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Crlf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = false;
        option.ClampCurveEndKnots = true;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=true;
        option.FitRationalSurfaces = false;
        option.ClampSurfaceEndKnots = true;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);

        // Yamaha ESPRi
        option = new IgesOptions();
        // Caps curve and surface degree at Md3 like the four Sld184 presets, but keeps SldSeparate
        // and Srf144 and uses Lf. It fits rational curves and surfaces and simplifies only curves.
        option.Name = Localization.LocalizeString("Yamaha ESPRi", 156);
        option.IgesVersion = IgesOptions.IgeswVersion.Igv52;
        option.EolType = IgesOptions.Eol.Lf;
        option.Scale = 1.0;
        option.HideDependentObjects=false;
        option.DoublesUseE = false;
        option.PointType = IgesOptions.PointObjects.PoSeparate;
        option.CurveMaxDegree = IgesOptions.MaxDegree.Md3;
        option.CompositeCurvesAsSingleBsplines = false;
        option.SimplifyCurves=true;
        option.FitRationalCurves = true;
        option.ClampCurveEndKnots = true;
        option.UseParentLabelOnCurves = true;
        option.ForceBezierKnotsOnCurves = false;
        option.FlagDependentCurvesAs03 = false;
        option.SurfaceType = IgesOptions.Surfaces.Srf144;
        option.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
        option.MeshType = IgesOptions.Meshes.MeshNone;
        option.MaxSurfaceDegree = IgesOptions.MaxDegree.Md3;
        option.SolidType = IgesOptions.Solids.SldSeparate;
        option.SimplifySurfaces=false;
        option.FitRationalSurfaces = true;
        option.ClampSurfaceEndKnots = true;
        option.UseParentLabelOnSurfaces = true;
        option.ForceBezierKnotsOnSurfaces = false;
        option.FlagDependentSurfacesAs03 = false;
        option.SplitClosedSurfaces = false;
        option.SplitBiPolarSurfaces = false;
        AddOption(option, true);
      }

    /// <summary>
    /// Starts empty with m_n_current at 0. Until entries are added, DefaultOption, OptionAt and
    /// CurrentOption all return null.
    /// </summary>
    public IgesOptionTable() { }

    /// <summary>
    /// Position of the current entry. Only the OptionIndex setter writes it, and it clamps the
    /// value to 0..Count-1 at the time of writing.
    /// </summary>
    private int m_n_current = 0;
  }
}
