/*
 * Builds English word forms from rules: plurals, third-person verbs, past tense, present
 * participles and adverbs for the last word of a phrase, and "a" or "an" from the first word. Each
 * public To... method trims trailing spaces and tabs, then tries private rule helpers in a fixed
 * order. The first helper that returns true supplies the form; if none matches, a plain suffix is
 * added. The helpers share the static suffix lists and IsVowel, which counts Y as a vowel. No
 * field is written after initialization, so calls share no changing state. Because earlier rules
 * hide later ones, an exception has to be checked before the rule it overrides.
 */
using System;

namespace DocumentationPlatform
{
    /// <summary>
    /// A part of speech, useful for context.
    /// </summary>
    /// <remarks>
    /// This is a crude standalone object to encapsulate a word and associated inflections.
    /// </remarks>
    public static class English
    {
        #region Grammar

        // Words which do not change (often because they are already atomic/absolute)
        private static readonly string[] _zeroPlurals = new string[3] { "DATA", "CRAFT", "SHEEP" };
        /// <summary>
        /// ToPluralLatinateLigatures matches these with EndsWith, so an entry also covers longer
        /// words ending in it. "FORMULA" gives "formulæ", while an unlisted A word such as "area"
        /// falls through to "areas".
        /// </summary>
        private static readonly string[] _latinates = new string[43]
        {
            "ABSCISSA", "AGENDA", "ALGA", "AMOEBA", "ANTENNA", "AQUA", "AURORA", "AULA", "CORONA", "CYCLOPEDIA", "DIARRHEA", "ENCYCLOPEDIA", "FISTULA", "FORMULA", "HERNIA", "HYENA", "HYPERBOLA",
            "LABIA", "LARVA", "NATURA", "MEDIA", "MEDUSA", "FLORA", "FAUNA", "NEBULA", "PANACEA", "PAPILLA", "PARABOLA", "PERSONA", "PUPA", "RETINA", "SALIVA", "SUMMA", "TOGA", "TRACHEA", "URETHRA",
            "UVA", "UVULA", "VAGINA", "VERTEBRA", "VIA", "VULVA", "ZONA"
        };
        /// <summary>
        /// These are exact whole-word matches, case-insensitive, that double the final S before
        /// "es": "gas" becomes "gasses". An all-caps "GAS" never gets here, because the acronym
        /// test claims it first and returns "GASs".
        /// </summary>
        private static readonly string[] _sExceptions = new string[7] { "CANVAS", "GAS", "YES", "BIAS", "PLUS", "CUS", "CHORUS" };
        /// <summary>
        /// ToPluralFricative checks these as suffixes, and a match keeps a plain "s": "roof" gives
        /// "roofs", and any FF word such as "staff" gives "staffs". Other F endings become "ves",
        /// so "leaf" becomes "leaves".
        /// </summary>
        private static readonly string[] _fExceptions = new string[9] { "FF", "GULF", "REEF", "ROOF", "BRIEF", "PROOF", "BELIEF", "CHEF", "CHIEF" };
        /// <summary>
        /// These suffixes take "s" instead of "es" after a consonant in ToPluralConsonantO, and so
        /// also in ToThirdPerson. "photo" gives "photos", while "hero" gives "heroes".
        /// </summary>
        private static readonly string[] _oExceptions = new string[16]
        {
            "RHINO", "RADIO", "PIANO", "MOTTO", "HALO", "MANIFESTO", "PROVISO", "BANJO", "DYNAMO", "DEMO", "KILO", "MEMO", "PHOTO", "CELLO", "SOLO", "LOGO"
        };
        /// <summary>
        /// These suffixes block the change from "um" to "a": "album" stays on the default path as
        /// "albums", while "datum" becomes "data". Because they match as suffixes, "DRUM" also
        /// covers "eardrum".
        /// </summary>
        private static readonly string[] _umExceptions = new string[13]
        {
            "ALBUM", "ALUM", "GUM", "THRUM", "SLUM", "SCUM", "DRUM", "POSSUM", "PLUM", "HOODLUM", "DUMDUM", "CHUM", "CHECKSUM"
        };
        /// <summary>
        /// A word ending in one of these makes ToPluralManEnding return false. "human" then ends at
        /// the default rule as "humans", while "woman" gives "women".
        /// </summary>
        private static readonly string[] _manExceptions = new string[6] { "CAIMAN", "CAYMAN", "DOBERMAN", "HUMAN", "ROMAN", "SHAMAN" };

        /// <summary>
        /// Only the last space-separated word changes, so "blue whale" becomes "blue whales". Runs
        /// of spaces collapse to one, because empty entries are dropped and the words are joined
        /// back with single spaces.
        /// </summary>
        public static string Pluralise(string text)
        {
            // This guard also keeps the split below from coming back empty. Text that is not all
            // whitespace holds a character other than a space, so words[words.Length - 1] always
            // exists.
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            // Divide the text into words, and pluralise the last word
            string[] words = text.Split(new char[1] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            words[words.Length - 1] = ToPlural(words[words.Length - 1]);
            return string.Join(" ", words);
        }

        /// <summary>
        /// The first rule that matches wins, so a word goes to the earliest rule it fits. "focus"
        /// is caught by the special-case OCUS rule as "foci" before the CUS rule sees it. "GAS" is
        /// caught by the acronym test as "GASs" before the sibilant exceptions.
        /// </summary>
        public static string ToPlural(string word)
        {
            // No word means no plural
            if (string.IsNullOrEmpty(word))
                return word;

            // Remove trailing whitespace as it will affect the grammar
            word = word.TrimEnd(' ', '\t');

            // First test standalone
            if (ToPluralACRONYM(word, out string pluralized))
                return pluralized;

            // Next, test full-string special cases
            if (ToPluralSpecialCase(word, out pluralized))
                return pluralized;

            // Next test word endings
            if (ToPluralEseEnding(word, out pluralized))
                return pluralized;

            // This runs before the sibilant rule, which would otherwise add "es" to every S
            // ending. Here "abacus" becomes "abaci".
            if (ToPluralCusEnding(word, out pluralized))
                return pluralized;

            // X is handled before the sibilant rule so that "-ex" and "-ix" words can take "ices"
            // or "ces". Every other X ending gets "es", so "box" becomes "boxes".
            if (ToPluralXEnding(word, out pluralized))
                return pluralized;

            // This covers S, Z, SH and CH endings, so "church" becomes "churches".
            if (ToPluralSibilant(word, out pluralized))
                return pluralized;

            if (ToPluralFricative(word, out pluralized))
                return pluralized;

            // Vowel + Y has to be tested before the next rule, because ToPluralConsonantY turns
            // any remaining Y into "ies". "day" gives "days" here, and "city" gives "cities" at
            // the next rule.
            if (ToPluralVowelY(word, out pluralized))
                return pluralized;

            if (ToPluralConsonantY(word, out pluralized))
                return pluralized;

            if (ToPluralConsonantO(word, out pluralized))
                return pluralized;

            if (ToPluralManEnding(word, out pluralized))
                return pluralized;

            if (ToPluralLatinateUm(word, out pluralized))
                return pluralized;

            // This is the last rule before the default, so any A ending that is not in _latinates
            // takes a plain "s".
            if (ToPluralLatinateLigatures(word, out pluralized))
                return pluralized;

            // If all else fails (most typical result) pluralize with an s
            return word + "s";
        }

        /// <summary>
        /// Returns three phrases in a fixed order: third person, past tense, present participle.
        /// Each is made from the original last word, with the other words kept, so "stop" gives
        /// "stops", "stopped", "stopping". Whitespace-only input gives an empty array, not three
        /// blanks.
        /// </summary>
        public static string[] Conjugate(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return new string[0];

            // Divide the text into words, building with conjugated endings
            string[] words = text.Split(new char[1] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Overwrites the shared last slot and joins straight away, so each phrase becomes its
            // own string before the next call replaces the slot. The array initializer evaluates
            // its elements in order.
            string Rebuild(string form)
            {
                words[words.Length - 1] = form;
                return string.Join(" ", words);
            }

            // This is saved before any Rebuild call, because Rebuild overwrites the last slot and
            // every form must start from the original word.
            string original = words[words.Length - 1];
            return new string[3]
            {
                Rebuild(ToThirdPerson(original)),
                Rebuild(ToPastTense(original)),
                Rebuild(ToPresentParticiple(original))
            };
        }

        /// <summary>
        /// Uses the same split-and-replace approach as Pluralise, so "very happy" becomes "very
        /// happily".
        /// </summary>
        public static string Adverbialise(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            // Divide the text into words, and adverbialise the last word
            string[] words = text.Split(new char[1] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            words[words.Length - 1] = ToAdverb(words[words.Length - 1]);
            return string.Join(" ", words);
        }

        /// <summary>
        /// Reuses the plural Y and O rules but not the noun special cases or the acronym test. "go"
        /// becomes "goes", "carry" becomes "carries" and "play" becomes "plays".
        /// </summary>
        public static string ToThirdPerson(string word)
        {
            // No word means no conjugation
            if (string.IsNullOrEmpty(word))
                return word;

            // Remove trailing whitespace as it will affect the grammar
            word = word.TrimEnd(' ', '\t');

            // Third person singular is almost always a pluralization
            if (ToVerbSibilant(word, out string form))
                return form;

            if (ToPluralVowelY(word, out form))
                return form;

            if (ToPluralConsonantY(word, out form))
                return form;

            if (ToPluralConsonantO(word, out form))
                return form;

            // If all else fails (most typical result) pluralize with an s
            return word + "s";
        }

        /// <summary>
        /// The first matching ending wins. A final E adds only "d" ("bake" to "baked"). Consonant +
        /// Y becomes "ied" ("carry" to "carried"). C adds "ked" ("panic" to "panicked"). A single
        /// vowel + consonant doubles the consonant ("stop" to "stopped"). Anything else adds "ed".
        /// </summary>
        public static string ToPastTense(string word)
        {
            // No word means no conjugation
            if (string.IsNullOrEmpty(word))
                return word;

            // Remove trailing whitespace as it will affect the grammar
            word = word.TrimEnd(' ', '\t');

            // Past Tense has a lot of simple rules to cover a lot of words
            if (word.EndsWith("E", StringComparison.OrdinalIgnoreCase))
                return word + "d";

            if (EndsWithConsonantY(word))
                return TrimLast(word) + "ied";

            if (word.EndsWith("C", StringComparison.OrdinalIgnoreCase))
                return word + "ked";

            // Repeats the word's own last character and keeps its case, so "STOP" gives "STOPPed".
            if (DoublesFinalConsonant(word))
                return word + (word[word.Length - 1]).ToString() + "ed";

            return word + "ed";
        }

        /// <summary>
        /// IE is tested before the single E rule, so "tie" becomes "tying" instead of "tiing". EE,
        /// OE and YE keep the E ("see" to "seeing"). Any other final E is dropped ("bake" to
        /// "baking").
        /// </summary>
        public static string ToPresentParticiple(string word)
        {
            // No word means no conjugation
            if (string.IsNullOrEmpty(word))
                return word;

            // Remove trailing whitespace as it will affect the grammar
            word = word.TrimEnd(' ', '\t');

            // Present Participle has special rules for -E... endings
            if (word.EndsWith("IE", StringComparison.OrdinalIgnoreCase))
                return TrimLast(word, 2) + "ying";

            if (word.EndsWith("EE", StringComparison.OrdinalIgnoreCase) || word.EndsWith("OE", StringComparison.OrdinalIgnoreCase) || word.EndsWith("YE", StringComparison.OrdinalIgnoreCase))
                return word + "ing";

            if (word.EndsWith("E", StringComparison.OrdinalIgnoreCase))
                return TrimLast(word) + "ing";

            // Past Tense has a lot of simple rules to cover a lot of words
            if (word.EndsWith("C", StringComparison.OrdinalIgnoreCase))
                return word + "king";

            // Uses the same doubling test as the past tense: "stop" gives "stopping", while "open"
            // gives "opening".
            if (DoublesFinalConsonant(word))
                return word + (word[word.Length - 1]).ToString() + "ing";

            return word + "ing";
        }

        /// <summary>
        /// Endings are checked in this order. IC adds "ally" ("basic" to "basically"). LL adds "y"
        /// ("full" to "fully"). Consonant + LE swaps the E for Y ("gentle" to "gently"). Consonant
        /// + Y becomes "ily". Anything else adds "ly".
        /// </summary>
        public static string ToAdverb(string word)
        {
            // No word means no conjugation
            if (string.IsNullOrEmpty(word))
                return word;

            // Remove trailing whitespace as it will affect the grammar
            word = word.TrimEnd(' ', '\t');

            // Treatment for ...ic is always -ally
            if (word.EndsWith("IC", StringComparison.OrdinalIgnoreCase))
                return word + "ally";
            
            // Words ending in ll just add y
            if (word.EndsWith("LL", StringComparison.OrdinalIgnoreCase))
                return word + "y";
            
            // Consonant + LE words change to ...ly (not e.g. PL + LE or VL + LE)
            if (word.Length > 2 && word.EndsWith("LE", StringComparison.OrdinalIgnoreCase) && !IsVowel(word[word.Length - 3]))
                return TrimLast(word) + "y";

            // Words ending in consonant+y change to ily
            if (EndsWithConsonantY(word))
                return TrimLast(word) + "ily";

            // After all special cases, standard changes are +ly
            return word + "ly";
        }

        /// <summary>
        /// Unlike ToPluralSibilant, this includes X and has no doubling exceptions, so "buzz" gives
        /// "buzzes" and "fix" gives "fixes".
        /// </summary>
        private static bool ToVerbSibilant(string word, out string form)
        {
            // Following the punctuation rules, words ending in the sibilant sound get punctuated
            if (word.EndsWith("S", StringComparison.OrdinalIgnoreCase) ||
                word.EndsWith("X", StringComparison.OrdinalIgnoreCase) ||
                word.EndsWith("Z", StringComparison.OrdinalIgnoreCase) ||
                word.EndsWith("SH", StringComparison.OrdinalIgnoreCase) ||
                word.EndsWith("CH", StringComparison.OrdinalIgnoreCase))
            {
                form = word + "es";
                return true;
            }

            form = null;
            return false;
        }

        /// <summary>
        /// IsVowel counts Y as a vowel, so a "yy" ending is not consonant + Y. One-letter words are
        /// rejected before word[word.Length - 2] is read.
        /// </summary>
        private static bool EndsWithConsonantY(string word)
        {
            // Words are too short
            if (word.Length < 2)
                return false;

            // Not a Y
            if (!word.EndsWith("Y", StringComparison.OrdinalIgnoreCase))
                return false;

            // It's a Y preceeded by a consonant
            return !IsVowel(word[word.Length - 2]);
        }

        /// <summary>
        /// True only for words of three or more letters that end consonant, vowel, consonant and
        /// have a single vowel group, where the last letter is not a vowel, W, X or Y. "stop"
        /// qualifies. "rain" fails on its vowel pair and "open" has two vowel groups, so both just
        /// add the suffix.
        /// </summary>
        private static bool DoublesFinalConsonant(string word)
        {
            // Words are too short
            if (word.Length < 3)
                return false;

            var w = word[word.Length - 1];

            // Don't double vowels, W, X, or Y endings
            if (IsVowel(w) || w == 'W' || w == 'w' || w == 'X' || w == 'x' || w == 'Y' || w == 'y')
                return false;

            // It ends in a vowel + consonant pattern
            if (!IsVowel(word[word.Length - 2]))
                return false;

            // It does not go vowel + vowel + consonant pattern
            if (IsVowel(word[word.Length - 3]))
                return false;

            // It does not go de-dum, de-dum pattern i.e. vowels heard exactly once
            return CountVowelGroups(word) == 1;
        }

        /// <summary>
        /// Counts runs of consecutive vowels, Y included, so "beat" has one group and "open" has
        /// two. hasPrevious stops a run from being counted more than once.
        /// </summary>
        private static int CountVowelGroups(string word)
        {
            int groups = 0;
            bool hasPrevious = false;

            for (int i = 0; i < word.Length; i++)
            {
                if (IsVowel(word[i]))
                {
                    if (!hasPrevious)
                        groups++;

                    hasPrevious = true;
                }
                else
                {
                    hasPrevious = false;
                }
            }

            return groups;
        }

        /// <summary>
        /// The case is folded first, so both cases match. Y counts as a vowel for every caller,
        /// which is why "day" is not consonant + Y.
        /// </summary>
        private static bool IsVowel(char c)
        {
            switch (char.ToUpperInvariant(c))
            {
                case 'A':
                case 'E':
                case 'I':
                case 'O':
                case 'U':
                case 'Y':
                    return true;
                //
                default:
                    return false;
            }
        }

        // Shortand for trimming one character off the end
        private static string TrimLast(string word)
        {
            return TrimLast(word, 1);
        }

        // Shortand for trimming multiple characters off the end
        private static string TrimLast(string word, int amount)
        {
            // Throws if amount is greater than the length. Every caller trims only after matching
            // a suffix at least that long.
            return word.Substring(0, word.Length - amount);
        }

        /// <summary>
        /// An acronym always takes a bare "s" and no other rule runs, so "API" gives "APIs" and
        /// "CITY" gives "CITYs" rather than "CITIES".
        /// </summary>
        private static bool ToPluralACRONYM(string word, out string plural)
        {
            if (IsAcronym(word))
            {
                plural = word + "s";
                return true;
            }
            plural = null;
            return false;
        }

        /// <summary>
        /// A word is an acronym if it has an uppercase letter that is neither the first character
        /// nor right after '-' or '.'. lastDot starts true so the first letter is exempt. "iPhone"
        /// and "API" count as acronyms; "Paris" and "X-Ray" do not. Any whitespace makes the result
        /// false.
        /// </summary>
        private static bool IsAcronym(string word)
        {
            bool lastDot = true;
            for (int i = 0; i < word.Length; i++)
            {
                char c = word[i];
                if (char.IsWhiteSpace(c))
                    return false;

                if (c == '-' || c == '.')
                {
                    lastDot = true;
                    continue; // flag next letter capital
                }

                if (lastDot)
                {
                    lastDot = false;
                    continue; // ignore the next letter capital flag
                }

                if (char.IsUpper(c))
                    return true; // yes it is
            }
            return false; // no it isnt
        }

        /// <summary>
        /// Zero plurals match as suffixes, so "aircraft" and "metadata" come back unchanged. The
        /// other cases also match suffixes, except OCTOPUS, which must be the whole word. Examples:
        /// "grandchild" to "grandchildren", "axis" to "axes", "criterion" to "criteria", "barefoot"
        /// to "barefeet".
        /// </summary>
        private static bool ToPluralSpecialCase(string word, out string plural)
        {
            foreach (string text in _zeroPlurals)
            {
                if (word.EndsWith(text, StringComparison.OrdinalIgnoreCase))
                {
                    plural = word; // no change;
                    return true;
                }
            }

            if (word.Equals("OCTOPUS", StringComparison.OrdinalIgnoreCase))
            {
                plural = TrimLast(word, 2) + "odes";
                return true;
            }

            if (word.EndsWith("CHILD", StringComparison.OrdinalIgnoreCase))
            {
                plural = word + "ren";
                return true;
            }

            if (word.EndsWith("AXIS", StringComparison.OrdinalIgnoreCase))
            {
                plural = TrimLast(word, 2) + "es";
                return true;
            }

            if (word.EndsWith("CRITERION", StringComparison.OrdinalIgnoreCase))
            {
                plural = TrimLast(word, 2) + "a";
                return true;
            }

            if (word.EndsWith("OCUS", StringComparison.OrdinalIgnoreCase))
            {
                plural = TrimLast(word, 2) + "i";
                return true;
            }

            if (word.EndsWith("FOOT", StringComparison.OrdinalIgnoreCase))
            {
                plural = TrimLast(word, 4) + "feet";
                return true;
            }

            plural = null;
            return false;
        }

        private static bool ToPluralSibilant(string word, out string plural)
        {
            if (word.EndsWith("S", StringComparison.OrdinalIgnoreCase) ||
                word.EndsWith("Z", StringComparison.OrdinalIgnoreCase) ||
                word.EndsWith("SH", StringComparison.OrdinalIgnoreCase) ||
                word.EndsWith("CH", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string text in _sExceptions)
                {
                    // This is a whole-word match, unlike the suffix lists used elsewhere, so "gas"
                    // gives "gasses" but "biogas" gives "biogases".
                    if (string.Equals(word, text, StringComparison.OrdinalIgnoreCase))
                    {
                        plural = word + "ses";
                        return true;
                    }
                }
                plural = word + "es";
                //
                return true;
            }

            plural = null;
            return false;
        }

        private static bool ToPluralFricative(string word, out string plural)
        {
            if (word.EndsWith("F", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string text in _fExceptions)
                {
                    if (word.EndsWith(text, StringComparison.OrdinalIgnoreCase))
                    {
                        plural = word + "s";
                        return true;
                    }
                }
                plural = TrimLast(word) + "ves";
                //
                return true;
            }

            plural = null;
            return false;
        }

        /// <summary>
        /// Called by both ToPlural and ToThirdPerson. It returns true only when plural was set, so
        /// a word that doesn't match reports false with plural left null.
        /// </summary>
        private static bool ToPluralVowelY(string word, out string plural)
        {
            plural = null;
            if (word.EndsWith("AY", StringComparison.OrdinalIgnoreCase) ||
                word.EndsWith("EY", StringComparison.OrdinalIgnoreCase) ||
                word.EndsWith("OY", StringComparison.OrdinalIgnoreCase) ||
                word.EndsWith("IY", StringComparison.OrdinalIgnoreCase) ||
                word.EndsWith("UY", StringComparison.OrdinalIgnoreCase))
            {
                plural = word + "s";
            }
            return plural is object;
        }

        /// <summary>
        /// Checks only for a final Y, so it depends on ToPluralVowelY running first; otherwise
        /// "day" would become "daies".
        /// </summary>
        private static bool ToPluralConsonantY(string word, out string plural)
        {
            plural = null;
            if (word.EndsWith("Y", StringComparison.OrdinalIgnoreCase))
            {
                plural = TrimLast(word) + "ies";
            }
            return plural is object;
        }

        /// <summary>
        /// A vowel before the O, Y included, gives "s" ("radio" to "radios"). Otherwise the
        /// _oExceptions suffixes are checked before the "es" default. The Length &gt; 1 test keeps
        /// word[word.Length - 2] in range for a lone "o".
        /// </summary>
        private static bool ToPluralConsonantO(string word, out string plural)
        {
            if (word.EndsWith("O", StringComparison.OrdinalIgnoreCase) && word.Length > 1)
            {
                char c = char.ToUpperInvariant(word[word.Length - 2]);
                if (c == 'O' || c == 'I' || c == 'E' || c == 'A' || c == 'U' || c == 'Y')
                {
                    plural = word + "s";
                    return true;
                }
                foreach (string text in _oExceptions)
                {
                    if (word.EndsWith(text, StringComparison.OrdinalIgnoreCase))
                    {
                        plural = word + "s";
                        return true;
                    }
                }
                plural = word + "es";
                //
                return true;
            }

            plural = null;
            return false;
        }

        /// <summary>
        /// Every ESE ending is claimed and returned unchanged ("Chinese" stays "Chinese"), except a
        /// CHEESE ending, which adds "s". plural is set before the test, so it is non-null even
        /// when the method returns false.
        /// </summary>
        private static bool ToPluralEseEnding(string word, out string plural)
        {
            plural = word;
            if (!word.EndsWith("ESE", StringComparison.OrdinalIgnoreCase))
                return false;

            if (word.EndsWith("CHEESE", StringComparison.OrdinalIgnoreCase))
                plural = word + "s";

            return true;
        }

        private static bool ToPluralManEnding(string word, out string plural)
        {
            plural = null;
            if (!word.EndsWith("MAN", StringComparison.OrdinalIgnoreCase))
                return false;

            foreach (string text in _manExceptions)
            {
                if (word.EndsWith(text, StringComparison.OrdinalIgnoreCase))
                    return false; // let the main s handler deal with it
            }

            plural = TrimLast(word, 3) + "men";
            return true;
        }

        /// <summary>
        /// Any CUS ending not already caught as OCUS becomes "i", as "abacus" to "abaci". Because
        /// this runs before the sibilant rule, these words never get "es".
        /// </summary>
        private static bool ToPluralCusEnding(string word, out string plural)
        {
            plural = null;
            if (!word.EndsWith("CUS", StringComparison.OrdinalIgnoreCase))
                return false;

            plural = TrimLast(word, 2) + "i";
            return true;
        }

        /// <summary>
        /// VERTEX, INDEX, CODEX and LATEX drop "ex" and add "ices" ("index" to "indices"). Other IX
        /// endings longer than three letters swap the X for "ces" ("matrix" to "matrices").
        /// Everything else, including the three-letter "fix", adds "es".
        /// </summary>
        private static bool ToPluralXEnding(string word, out string plural)
        {
            if (word.EndsWith("X", StringComparison.OrdinalIgnoreCase))
            {
                if (word.EndsWith("VERTEX", StringComparison.OrdinalIgnoreCase) ||
                    word.EndsWith("INDEX", StringComparison.OrdinalIgnoreCase) ||
                    word.EndsWith("CODEX", StringComparison.OrdinalIgnoreCase) ||
                    word.EndsWith("LATEX", StringComparison.OrdinalIgnoreCase))
                {
                    plural = TrimLast(word, 2) + "ices";
                    return true;
                }
                if (word.EndsWith("IX", StringComparison.OrdinalIgnoreCase) && word.Length > 3)
                {
                    plural = TrimLast(word) + "ces";
                    return true;
                }
                plural = word + "es";
                return true;
            }
            plural = null;
            return false;
        }

        /// <summary>
        /// Words of three letters or fewer go to later rules, so "rum" gives "rums". Longer UM
        /// words not in _umExceptions drop "um" and add "a", as "curriculum" to "curricula".
        /// </summary>
        private static bool ToPluralLatinateUm(string word, out string plural)
        {
            plural = null;
            if (word.Length <= 3)
                return false;

            if (!word.EndsWith("UM", StringComparison.OrdinalIgnoreCase))
                return false; ;

            foreach (string text in _umExceptions)
            {
                if (word.EndsWith(text, StringComparison.OrdinalIgnoreCase))
                    return false; // let the main s handler deal with it
            }

            plural = TrimLast(TrimLast(word)) + "a";
            return true;
        }

        /// <summary>
        /// Stops at the first listed suffix. The break leaves plural set, and that is the only way
        /// this method returns true.
        /// </summary>
        private static bool ToPluralLatinateLigatures(string word, out string plural)
        {
            plural = null;
            if (!word.EndsWith("A", StringComparison.OrdinalIgnoreCase))
                return false;

            foreach (string text in _latinates)
            {
                if (word.EndsWith(text, StringComparison.OrdinalIgnoreCase))
                {
                    plural = TrimLast(word) + "æ";
                    break;
                }
            }
            return plural is object;
        }

        /// <summary>
        /// Chooses by the spelling of the first non-blank word. " apple pie" gives "an" through
        /// "apple", "unit" gives "a", "umbrella" gives "an", "hour" gives "an" and "house" gives
        /// "a". Empty or whitespace input gives an empty string.
        /// </summary>
        public static string DefaultArticle(string text)
        {
            // If it's a composite, default to the first word
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            if (text.Contains(" "))
            {
                foreach (string item in text.Split(' '))
                {
                    if (string.IsNullOrWhiteSpace(item))
                        continue;
                    
                    return DefaultArticle(item);
                }
                return string.Empty;
            }

            // Convert to uppercase invariant and clean it up
            string word = text.ToUpperInvariant();
            // Trim removes tabs and other whitespace left after the split on spaces, so word[0]
            // below reads the first real character.
            word = word.Trim();

            // Only the first character picks the branch. Every letter or digit without a case here
            // falls through to "a".
            switch (word[0])
            {
                case '8':
                // All capital A, E, I, O
                case 'A':
                case 'E':
                case 'I':
                case 'O':
                    return "an";

                // Starts with a 'U' (treat this as pronounciation - you have to die these all off individually)
                case 'U':
                    // UNIN has to be tested before the UNI rule below; otherwise "UNINSTALL" would
                    // get "a".
                    if (word.StartsWith("UNIN")) // UNI becomes UN
                        return "an";
                    if (word.StartsWith("U "))
                        return "a";
                    if (word.StartsWith("U-"))
                        return "a";
                    if (word.StartsWith("UFO"))
                        return "a";
                    if (word.StartsWith("UKE"))
                        return "a";
                    if (word.StartsWith("UNANIM")) // UN becomes also end up starting with 'U'
                        return "a";
                    if (word.StartsWith("UNARY"))
                        return "a";
                    if (word.StartsWith("UNI"))
                        return "a";
                    if (word.StartsWith("URA"))
                        return "a";
                    if (word.StartsWith("URE"))
                        return "a";
                    if (word.StartsWith("URI"))
                        return "a";
                    if (word.StartsWith("URO"))
                        return "a";
                    if (word.StartsWith("USA"))
                        return "a";
                    if (word.StartsWith("USE"))
                        return "a";
                    if (word.StartsWith("USU"))
                        return "a";
                    if (word.StartsWith("UTA"))
                        return "a";
                    if (word.StartsWith("UTE"))
                        return "a";
                    if (word.StartsWith("UTI"))
                        return "a";
                    if (word.StartsWith("UTO"))
                        return "a";
                    if (word.StartsWith("UV"))
                        return "a";
                    // A U word that matches none of the prefixes above, such as "UMBRELLA" or
                    // "UNDER", takes "an".
                    return "an";

                // Starts with an 'H' (also treat this as pronounciation)
                case 'H':
                    // Only these H prefixes give "an". Every other H word breaks out to the
                    // default "a".
                    if (word.StartsWith("HOUR"))
                        return "an";
                    if (word.StartsWith("HISTORIC")) // Historically this was an. Accepted usage now is a.
                        return "an";
                    if (word.StartsWith("H-")) // spellings
                        return "an";
                    if (word.StartsWith("H ")) //spellings
                        return "an";

                    // H is a glottal consonant (like K)
                    break;
            }

            // In most circumstances, "A" is the way to go
            return "a";
        }

        #endregion
    }
}
