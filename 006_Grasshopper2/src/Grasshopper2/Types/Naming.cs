/*
 * Maps .NET types to readable English names with singular, plural and indefinite-article forms,
 * for use in prose shown to users. A shared table holds one Name record per type; the static
 * constructor fills it with defaults and AddName extends it. Format looks a type up, builds and
 * usually caches a fallback when it is missing, then adds an article, picks the grammatical number
 * and applies casing. Methods that register names take a lock, while Format reads and caches
 * through the concurrent dictionary without it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Rhino.Geometry;

namespace Grasshopper2.Types
{
    public static class Naming
    {
        #region types & statics

        /// <summary>
        /// Immutable record of the words used for one type. Plural and article are filled in from
        /// the singular when not given, so every stored entry carries all three forms.
        /// </summary>
        private sealed class Name
        {
            internal Name(Type type, string singular, string plural, string indefiniteArticle)
            {
                if (type == null) throw new ArgumentNullException(nameof(type));
                // A null or whitespace singular throws, because the plural and article defaults
                // are both derived from it.
                if (string.IsNullOrWhiteSpace(singular)) throw new ArgumentNullException(nameof(singular));
                if (string.IsNullOrWhiteSpace(plural)) plural = Prose.ToPlural(singular);
                if (string.IsNullOrWhiteSpace(indefiniteArticle)) indefiniteArticle = Prose.DefaultArticle(singular);

                Type = type;
                Singular = singular;
                Plural = plural;
                Article = indefiniteArticle;
            }

            internal Type Type { get; }
            internal string Singular { get; }
            internal string Plural { get; }
            internal string Article { get; }
        }

        /// <summary>
        /// Keyed by exact Type: a derived type does not use its base type's entry and gets its own
        /// fallback when first formatted.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Name> _table;
        /// <summary>
        /// Serialises the bulk default load and AddName; lookups and caching in Format do not take
        /// it.
        /// </summary>
        private static readonly object _lock;

        #endregion

        static Naming()
        {
            _table = new ConcurrentDictionary<Type, Name>();
            _lock = new object();

            // Runs after the table is created, because AddType writes straight into it.
            AddDefaultTypes();
        }

        /// <summary>
        /// Gets a value that indicates whether a type is included in the dictionary of known types.
        /// </summary>
        public static bool ContainsName(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return _table.ContainsKey(type);
        }


        /// <summary>
        /// Entries are written through the indexer. Calling this again therefore restores the
        /// defaults over any name later registered for these types, and leaves other entries in
        /// place.
        /// </summary>
        internal static void AddDefaultTypes()
        {
            lock (_lock)
            {
                #region Primitives

                AddType<byte>("byte");

                AddType<float>("imprecise number");
                AddType<decimal>("decimal number");

                AddType<char>("character");

                AddType<Uri>("uri");

                AddType<global::Eto.Drawing.Color>("colour (RGB)");
                #endregion

                #region Math types
                AddType<GeometryBase>("geometry");
                AddType<Matrix>("matrix");
                AddType<Quaternion>("quaternion");
                AddType<Point2f>("imprecise point2");
                AddType<Point3f>("imprecise point3");
                AddType<Point4d>("weighted point");
                AddType<Point>("point object");
                AddType<PointCloud>("pointcloud");
                AddType<PointCloudItem>("pointcloud sample");
                AddType<Vector3f>("imprecise vector");
                AddType<ControlPoint>("control point");
                AddType<Ellipse>("ellipse");
                AddType<Ray3d>("ray");
                AddType<NurbsCurve>("NURBS curve");
                AddType<ArcCurve>("arc curve");
                AddType<LineCurve>("line curve");
                AddType<PolylineCurve>("polyline curve");
                AddType<BezierCurve>("bezier curve");
                AddType<PolyCurve>("polycurve");
                AddType<Cone>("cone");
                AddType<Cylinder>("cylinder");
                AddType<Torus>("torus");
                AddType<PlaneSurface>("plane surface");
                AddType<SumSurface>("sum surface");
                AddType<RevSurface>("revolution surface");
                AddType<NurbsSurface>("NURBS surface");
                AddType<Hatch>("hatch");
                AddType<BrepFace>("face");
                AddType<BrepEdge>("edge");
                AddType<BrepTrim>("trim");
                AddType<BrepLoop>("loop");
                AddType<Extrusion>("extrusion");
                AddType<BoundingBox>("bounding box");
                #endregion

                AddType<Fraction>("fraction");
                AddType<PowerMultiple>("exponent");
            }
        }

        private static void AddType<T>(string singular)
        {
            // Null plural and article make Name derive both from the singular.
            AddType<T>(singular, null, null);
        }

        private static void AddType<T>(string singular, string plural, string article)
        {
            _table[typeof(T)] = new Name(typeof(T), singular, plural, article);
        }

        /// <summary>
        /// Produces one line per stored type: the capitalised singular with its indefinite article,
        /// padded, then the capitalised plural. Lines follow the dictionary's enumeration order,
        /// which is not sorted.
        /// </summary>
        internal static string WriteCompleteNameTable()
        {
            int maxWidth = 10;
            List<string> singulars = new List<string>(_table.Count);
            List<string> plurals = new List<string>(_table.Count);

            foreach (var index in _table.Values)
            {
                string singular = Format(index.Type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.Indefinite, Prose.GrammarCasing.Upper);
                string plural = Format(index.Type, Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Upper);

                singulars.Add(singular);
                plurals.Add(plural);

                maxWidth = Math.Max(maxWidth, singular.Length);
            }

            // The first column is as wide as the longest singular, but never less than 10, plus a
            // 5-space gap. For example, if the longest singular has 19 characters, maxWidth
            // becomes 24, and a 6-character singular gets 18 spaces of padding.
            maxWidth += 5;

            var build = new StringBuilder();

            for (int i = 0; i < singulars.Count; i++)
            {
                int padding = maxWidth - singulars[i].Length;
                string line = singulars[i] + new string(' ', padding) + plurals[i];
                build.AppendLine(line);
            }

            return build.ToString();
        }

        public static void AddName(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            // Uses the lower-cased CLR type name as the singular, so a type named BoxFrame becomes
            // 'boxframe'; plural and article are derived. Any existing entry for the type is
            // replaced.
            AddName(type, type.Name.ToLowerInvariant(), null, null);
        }

        public static void AddName(Type type, string singular, string plural, string indefiniteArticle)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            lock (_lock)
            {
                _table[type] = new Name(type, singular, plural, indefiniteArticle);
            }
        }

        public static string Format<T>(Prose.GrammarNumber number = Prose.GrammarNumber.Singular, Prose.GrammarArticle article = Prose.GrammarArticle.None, Prose.GrammarCasing casing = Prose.GrammarCasing.Lower)
        {
            return Format(typeof(T), number, article, casing);
        }

        /// <summary>
        /// Extension method, so callers can write typeof(X).Format(...). With the defaults it
        /// returns the bare singular exactly as stored.
        /// </summary>
        public static string Format(this Type type, Prose.GrammarNumber number = Prose.GrammarNumber.Singular, Prose.GrammarArticle article = Prose.GrammarArticle.None, Prose.GrammarCasing casing = Prose.GrammarCasing.Lower)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));

            if (!_table.TryGetValue(type, out Name name))
            {
                // Pear types get a name built from their first generic argument, which is
                // formatted recursively in its default singular form. These names are rebuilt on
                // every call and are not stored in the table.
                if (typeof(IPear).IsAssignableFrom(type))
                {
                    var args = type.GenericTypeArguments;

                    if (args.IsNullOrEmpty())
                    {
                        // typeof(IPear) itself has no generic arguments, so it is named 'pear';
                        // asking for Indefinite with Upper casing returns 'A pear'.
                        name = new Name(type, "pear", "pears", "a");
                    }
                    else
                    {
                        name = new Name(type, "pear of " + Format(args[0]), "pears of " + Format(args[0]), "a");
                    }
                }
                else
                {
                    // Any other unknown type takes the name of a matching type assistant if one is
                    // found, otherwise the raw CLR type name with its original capitals. The
                    // result is cached, so ContainsName reports true for the type afterwards.
                    var ass = TypeAssistantServer.FindByType(type);
                    if (ass != null)
                        name = new Name(type, ass.Name, null, null);
                    else
                        name = new Name(type, type.Name, null, null);

                    _table[type] = name;
                }
            }

            string readable = string.Empty;

            switch (article)
            {
                // Definite and Indefinite set the article prefix and then jump into the None case,
                // which appends the noun. The goto is needed because C# does not allow implicit
                // fall-through between non-empty cases.
                case Prose.GrammarArticle.Definite:
                    readable = "the ";
                    goto case Prose.GrammarArticle.None;
                case Prose.GrammarArticle.Indefinite:
                    readable = name.Article + " ";
                    goto case Prose.GrammarArticle.None;
                case Prose.GrammarArticle.None:
                    switch (number)
                    {
                        case Prose.GrammarNumber.Singular:
                            readable += name.Singular;
                            break;
                        case Prose.GrammarNumber.Plural:
                            readable += name.Plural;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(number), number, null);
                    }

                    // Guards the first-character access in the Upper case against an empty string.
                    if (readable.Length == 0) return readable;

                    switch (casing)
                    {
                        // Upper capitalises only the first character of the whole phrase, so with
                        // an article it is the article that changes: 'the pears' becomes 'The
                        // pears'. Lower, like any other casing value, leaves the stored text as is
                        // and does not lower-case names such as 'NURBS curve'.
                        case Prose.GrammarCasing.Upper:
                            string first = readable[0].ToString();
                            string last = readable.Substring(1);
                            readable = first.ToUpperInvariant() + last;
                            break;
                        case Prose.GrammarCasing.AllUpper:
                            readable = readable.ToUpperInvariant();
                            break;
                        case Prose.GrammarCasing.Lower:
                            break;
                    }

                    return readable;

                default:
                    throw new ArgumentOutOfRangeException(nameof(article), article, null);
            }
        }
    }
}
