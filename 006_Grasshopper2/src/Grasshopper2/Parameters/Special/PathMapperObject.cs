using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Special
{
  /// <summary>
  /// Provides a flexible parameter that can remap paths.
  /// </summary>
  [IoId("00000000-9380-4199-b7e9-675f9eef6f13")]
  [Author("ObleDor")]
  public sealed class PathMapperObject : Parameter
  {
    /// <summary>
    /// Parsed maps are cached here and rebuilt lazily by Mappings; null means the cache is stale
    /// and must be rebuilt from NotationPerMap.
    /// </summary>
    private Data.PathMappings? _mappings;
    private string _notation = string.Empty;


    public PathMapperObject() : base(
      new Nomen("Path Mapper", "Apply custom path and item mapping rules to all the values in a data tree.", "Params", "Util"),
      Access.Tree)
    {
      UserName = "map";
      Requirement = Requirement.MayBeMissing;
      // Setting the property rather than the field also fills NotationPerMap, so the default
      // starts as one blanket identity map.
      Notation = "{*} -> {*}";
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.String("Notation", Notation);
      writer.Boolean("OmitUnaffected", OmitUnaffected);
      writer.Boolean("WarnAboutPaths", WarnAboutPaths);
      writer.Boolean("WarnAboutSites", WarnAboutSites);
    }

    public PathMapperObject(IReader reader) : base(reader)
    {
      Notation = reader.String("Notation");
      OmitUnaffected = reader.Boolean("OmitUnaffected");
      WarnAboutPaths = reader.Boolean("WarnAboutPaths");
      WarnAboutSites = reader.Boolean("WarnAboutSites");
    }

    protected override IAttributes CreateAttributes()
    {
      return new PathMapperAttributes(this);
    }

    public override Types.Assistant.ITypeAssistant TypeAssistantWeak => null!;

    #region Auxiliaries

    /// <summary>
    /// Whether unaffected values should be removed from the result, or kept in place.
    /// </summary>
    public bool OmitUnaffected { get; set; }

    public bool WarnAboutPaths { get; set; }

    public bool WarnAboutSites { get; set; }


    /// <summary>
    /// Gets or sets the multi-line notation.
    /// </summary>
    public string Notation
    {
      get => _notation;
      set
      {
        // Null is stored as an empty string, so Notation never returns null and SplitLines always
        // gets a string.
        value ??= string.Empty;

        void expire()
        {
          // An identical notation leaves the parsed cache and per-line results in place; any
          // change clears both so Mappings reparses on next access.
          if (string.Equals(value, _notation)) return;
          _notation = value;
          _mappings = null;
          NotationPerMap = value.SplitLines();
          ResultPerMap = null;
        }

        expire();
      }
    }
    #endregion

    #region Evaluation

    /// <summary>
    /// One entry per line of Notation, kept in line order so ResultPerMap entries line up with the
    /// lines they came from.
    /// </summary>
    internal string[] NotationPerMap { get; private set; }

    /// <summary>
    /// Stays null until Mappings is read after a notation change.
    /// </summary>
    internal Result<Data.PathMap>[] ResultPerMap { get; private set; }

    public Data.PathMappings Mappings
    {
      get
      {
        var mappings = _mappings;
        if (mappings is null)
        {
          // NotationPerMap is null if no notation was ever assigned, which gives an empty mapping
          // set.
          var mapsNotations = NotationPerMap ?? System.Array.Empty<string>();
          var maps = new Result<Data.PathMap>[mapsNotations.Length];
          var l = new System.Collections.Generic.List<Data.PathMap>(mapsNotations.Length);
          for (var i = 0; i < mapsNotations.Length; i++)
          {
            // Blank lines and lines starting with "#" count as comments; they get a successful
            // result with a null value so every line has an entry, but they add no map.
            if (string.IsNullOrWhiteSpace(mapsNotations[i]) || mapsNotations[i].Trim().StartsWith("#"))
            {
              maps[i] = Result<Data.PathMap>.Succeed(null!, mapsNotations[i], 0, int.MaxValue);
              continue;
            }

            // Lines that fail to parse keep their failed result in ResultPerMap and are left out
            // of the applied mappings; the remaining maps still apply.
            maps[i] = Data.PathMap.TryParse(mapsNotations[i]);
            if (maps[i].Success) l.Add(maps[i].Value);
          }

          // ResultPerMap is filled before the cache is set, so whoever reads Mappings also gets
          // current per-line results.
          ResultPerMap = maps;
          mappings = new Data.PathMappings(l.ToArray());
          _mappings = mappings;
        }

        return mappings;
      }
    }
    #endregion

    #region Behaviour

    public override bool DisplayCapable => false;
    #endregion

    #region Custom input panel support

    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendOptions(panel);
      AppendMaps(panel);
      AppendDefaults(panel);
    }

    private void AppendOptions(InputPanel panel)
    {
      using var _ = panel.BeginCategory("Options");

      var bar = panel.AddBar(false, 24);

      var omitUntouched = AbstractIcon.FromName("OmitUntouched");
      var warnPaths = AbstractIcon.FromName("WarnAboutPaths");
      var warnSites = AbstractIcon.FromName("WarnAboutSites");

      var omitUntouchedNick = new Nomen("Omit Unaffected", "Omit all values in the tree which were not affected by any of the maps.");
      var warnPathNick = new Nomen("Warn About Paths", "Show warnings for all paths which were not affected by any of the maps.");
      var warnSiteNick = new Nomen("Warn About Sites", "Show warnings for all sites which were not affected by any of the maps.");

      bar.AddRadioToggle(omitUntouched, omitUntouchedNick, OmitUnaffected, undo =>
      {
        AddUndoRecord(new VerbNoun("Toggle", "Omit Unaffected"), new PropertyAction(this, nameof(OmitUnaffected), Undo.Effects.ExpireSolution));
        OmitUnaffected = !OmitUnaffected;
        Document?.Solution.DelayedExpire(this);
      }
      , null).OnColour = OpenColor.Lime3;
      bar.AddSpacer();

      bar.AddRadioToggle(warnPaths, warnPathNick, WarnAboutPaths, undo =>
      {
        AddUndoRecord(new VerbNoun("Toggle", "Path Warnings"), new PropertyAction(this, nameof(WarnAboutPaths), Undo.Effects.ExpireSolution));
        WarnAboutPaths = !WarnAboutPaths;
        Document?.Solution.DelayedExpire(this);
      }
      , null).OnColour = OpenColor.Yellow3;

      bar.AddRadioToggle(warnSites, warnSiteNick, WarnAboutSites, undo =>
      {
        AddUndoRecord(new VerbNoun("Toggle", "Site Warnings"), new PropertyAction(this, nameof(WarnAboutSites), Undo.Effects.ExpireSolution));
        WarnAboutSites = !WarnAboutSites;
        Document?.Solution.DelayedExpire(this);
      }
      , null).OnColour = OpenColor.Yellow4;
    }

    private void AppendMaps(InputPanel panel)
    {
      using var _ = panel.BeginCategory("Maps");
    }

    private void AppendDefaults(InputPanel panel)
    {
      using var _ = panel.BeginCategory("Standard Maps");

      // Identity (blanket)
      panel.AddBar(false)
        .AddPushButton(null, new Nomen("Identity (Blanket)", "Create a blanket identity mapping."), () =>
        {
          // Like every preset, this replaces the whole notation rather than appending to it.
          ApplyStandardMapping("{*} -> {*}");
        });

      // Identity (specific)
      panel.AddBar(false)
        .AddPushButton(null, new Nomen("Identity (Specific)", "Create specific identity mappings tailored for the current tree."), () =>
        {
          // The paths come from the last solved tree; before any solution this is empty, and the
          // tailored presets then yield an empty notation.
          var paths = GetCurrentTreePaths();
          var existing = new System.Collections.Generic.List<int>();
          var maps = new System.Collections.Generic.List<string>();
          foreach (var path in paths)
          {
            // One rule per distinct path depth. For example, paths {0;1}, {2;3} and {4} give only
            // two rules, one for depth 2 and one for depth 1.
            if (existing.Contains(path.Length)) continue;
            existing.Add(path.Length);
            var chars = GenerateCharArray(path.Length);
            var branch = "{" + string.Join(";", chars) + "}";
            maps.Add(branch + " -> " + branch);
          }

          ApplyStandardMapping(maps.ToArray());
        });

      // Flatten to {0}
      panel.AddBar(false)
        .AddPushButton(null, new Nomen("Flatten to {0}", "Create a flattening mapping."), () =>
        {
          ApplyStandardMapping("{*} -> {0}");
        });

      // Graft
      panel.AddBar(false)
        .AddPushButton(null, new Nomen("Graft", "Create a graft mapping tailored for the current tree."), () =>
        {
          var paths = GetCurrentTreePaths();
          var existing = new System.Collections.Generic.List<int>();
          var maps = new System.Collections.Generic.List<string>();
          foreach (var path in paths)
          {
            if (existing.Contains(path.Length)) continue;
            existing.Add(path.Length);
            var chars = GenerateCharArray(path.Length);
            // For depth 2 this gives "{AA;AB}[i] -> {AA;AB;i}", so each item moves into its own
            // branch.
            var branchSrc = "{" + string.Join(";", chars) + "}[i]";
            var branchTgt = "{" + string.Join(";", chars.Append("i")) + "}";
            maps.Add(branchSrc + " -> " + branchTgt);
          }

          ApplyStandardMapping(maps.ToArray());
        });

      // Flip Last
      panel.AddBar(false)
        .AddPushButton(null, new Nomen("Flip Last", "Create a flip mapping, which exchanges all final path elements with the item indices."), () =>
        {
          var paths = GetCurrentTreePaths();
          var existing = new System.Collections.Generic.List<int>();
          var maps = new System.Collections.Generic.List<string>();
          foreach (var path in paths)
          {
            if (existing.Contains(path.Length)) continue;
            existing.Add(path.Length);
            var chars = GenerateCharArray(path.Length);
            var branchSrc = "{" + string.Join(";", chars) + "}[i]";
            var last = chars.Last();
            // For depth 2 this gives "{AA;AB}[i] -> {AA;i}[AB]": the last path element and the
            // item index swap places.
            chars[chars.Length - 1] = "i";
            var branchTgt = "{" + string.Join(";", chars) + "}[" + last + "]";
            maps.Add(branchSrc + " -> " + branchTgt);
          }

          ApplyStandardMapping(maps.ToArray());
        });

      // Reverse Paths
      panel.AddBar(false)
        .AddPushButton(null, new Nomen("Reverse Paths", "Create a path reverser mapping tailored for the current tree."), () =>
        {
          var paths = GetCurrentTreePaths();
          var existing = new System.Collections.Generic.List<int>();
          var maps = new System.Collections.Generic.List<string>();
          foreach (var path in paths)
          {
            if (existing.Contains(path.Length)) continue;
            existing.Add(path.Length);
            var chars = GenerateCharArray(path.Length);
            var branchSrc = "{" + string.Join(";", chars) + "}";
            var branchTgt = "{" + string.Join(";", ArrayEx.Reverse(chars)) + "}";
            maps.Add(branchSrc + " -> " + branchTgt);
          }

          ApplyStandardMapping(maps.ToArray());
        });

      // Promote Last
      panel.AddBar(false)
        .AddPushButton(null, new Nomen("Promote Last", "Create a promotion mapping which moves the final path element to the front."), () =>
        {
          // Unlike the others, this rule does not depend on the current tree, so it works before
          // any solution.
          ApplyStandardMapping("{*;A} -> {A;*}");
        });
    }
    #endregion

    #region Process results for custom input

    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      var tree = intermediateResult.Tree();
      // Empty or missing trees skip mapping entirely and are passed to the base class unchanged.
      if (tree is not null && tree.PathCount > 0)
      {
        // The pre-mapping paths are kept so the tailored presets see the incoming tree structure,
        // not the remapped one.
        var inPaths = tree.Paths;
        var mapped = Mappings.Apply(tree, OmitUnaffected, out var untouchedPaths, out var untouchedSites);
        intermediateResult.SetTree(mapped);

        if (WarnAboutPaths && !untouchedPaths.IsNullOrEmpty())
        {
          foreach (var path in untouchedPaths)
            intermediateResult.AddMessage(Grasshopper2.Doc.Message.Warning("Untouched Paths", $"The {path} path was not affected by any of the mappings."));
        }

        if (WarnAboutSites && !untouchedSites.IsNullOrEmpty())
        {
          foreach (var site in untouchedSites)
            intermediateResult.AddMessage(Grasshopper2.Doc.Message.Warning("Untouched Sites", $"The {site} site was not affected by any of the mappings."));
        }

        // GetCurrentTreePaths reads this "Paths" entry.
        intermediateResult.CustomData.Set("Paths", inPaths);
        return intermediateResult;
      }

      return base.ProcessResult(solution, intermediateResult);
    }
    #endregion

    #region Input panel helpers

    private Data.Paths GetCurrentTreePaths()
    {
      var data = State?.Data;
      if (data is null) return Data.Paths.Empty;
      if (data.CustomData is null) return Data.Paths.Empty;
      data.CustomData.Get<Data.Paths>("Paths", out var paths);
      return paths ?? Data.Paths.Empty;
    }

    internal static System.Collections.Generic.IEnumerable<string> GenerateCharPool()
    {
      // AA  AB  AC  AD  AE  AF  AG  AH  AJ  AK  AL  AM  AN  AP  AQ  AR  AS  AT  AU  AV  AW  AX  AY  AZ
      // BA  BB  BC  BD  BE  BF  BG  BH  BJ  BK  BL  BM  BN  BP  BQ  BR  BS  BT  BU  BV  BW  BX  BY  BZ
      // CA  CB  CC  CD  CE  CF  CG  CH  CJ  CK  CL  CM  CN  CP  CQ  CR  CS  CT  CU  CV  CW  CX  CY  CZ
      // DA  DB  DC  DD  DE  DF  DG  DH  DJ  DK  DL  DM  DN  DP  DQ  DR  DS  DT  DU  DV  DW  DX  DY  DZ
      // EA  EB  EC  ED  EE  EF  EG  EH  EJ  EK  EL  EM  EN  EP  EQ  ER  ES  ET  EU  EV  EW  EX  EY  EZ
      // FA  FB  FC  FD  FE  FF  FG  FH  FJ  FK  FL  FM  FN  FP  FQ  FR  FS  FT  FU  FV  FW  FX  FY  FZ
      // GA  GB  GC  GD  GE  GF  GG  GH  GJ  GK  GL  GM  GN  GP  GQ  GR  GS  GT  GU  GV  GW  GX  GY  GZ
      // HA  HB  HC  HD  HE  HF  HG  HH  HJ  HK  HL  HM  HN  HP  HQ  HR  HS  HT  HU  HV  HW  HX  HY  HZ
      // JA  JB  JC  JD  JE  JF  JG  JH  JJ  JK  JL  JM  JN  JP  JQ  JR  JS  JT  JU  JV  JW  JX  JY  JZ
      // AAA, AAB, AAC, ... AAZ, ABA, ABB, ..., ABZ, ACA, ACB, etc, YZZ, ZAA, ZAB, ..., ZZZ

      const string pool = "ABCDEFGHJKLMNPQRSTUVWXYZ";

      // Starting at -1 lets the first increment produce AA, because a carry out of the first digit
      // inserts a new leading digit.
      var indices = new System.Collections.Generic.List<int> { -1 };
      while (true)
      {
        int i;
        for (i = indices.Count - 1; i >= 0; i--)
        {
          indices[i]++;
          // Without a carry the loop stops here. Otherwise the digit wraps to 0 and carries left,
          // and when it wraps at position 0 the name grows by one letter.
          if (indices[i] < pool.Length) break;
          indices[i] = 0;  // Reset and carry over to the previous
          if (i == 0)
          {
            indices.Insert(0, 0);
            break;
          }
        }

        var chars = new char[indices.Count];
        for (var j = 0; j < indices.Count; j++)
          chars[j] = pool[indices[j]];

        yield return new string(chars);
      }
    }

    /// <summary>
    /// Returns the first count names, for example 3 gives AA, AB, AC. The early break is needed
    /// because the pool never ends. A count of 0 still takes one name and writes it into an empty
    /// array, which throws.
    /// </summary>
    internal static string[] GenerateCharArray(int count)
    {
      var arr = new string[count];
      var i = 0;
      foreach (var ch in GenerateCharPool())
      {
        arr[i++] = ch;
        if (i >= count) break;
      }
      return arr;
    }

    private void ApplyStandardMapping(params string[] maps)
    {
      var notation = string.Join(System.Environment.NewLine, maps);
      // Reapplying the same notation adds no undo record and causes no re-solve.
      if (string.Equals(notation, Notation)) return;
      AddUndoRecord(new VerbNoun("Standard", "Mapping"), new Undo.Actions.PropertyAction(this, nameof(Notation), Undo.Effects.ExpireSolution));
      Notation = notation;
      Document?.Solution.DelayedExpire(this);
    }
    #endregion
  }
}
