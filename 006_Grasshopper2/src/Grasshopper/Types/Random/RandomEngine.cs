using System;

using GrasshopperIO;

namespace Grasshopper.Types.Random {
    /// <summary>
    /// The IoId identifies this type in stored files; changing it leaves earlier saved data
    /// unreadable.
    /// </summary>
    [IoId ("00000000-4208-446C-B1B3-46C97D6E51E4")]
    public readonly struct RandomEngine : IStorable, IEquatable<RandomEngine>, IComparable<RandomEngine> {

        /// <summary>
        /// Gets a new random engine using the Xoshiro256* algorithm and
        /// auto-seed.
        /// </summary>
        public static RandomEngine Default => new RandomEngine (Maths.Engine.Xoshiro256, 0);

        /// <summary>
        /// Create a new engine with the specified properties.
        /// </summary>
        /// <param name="algorithm">The algorithm that powers this engine.</param>
        /// <param name="seed">The seed on which this engine is established.</param>
        public RandomEngine (Maths.Engine algorithm, int seed) {
            Algorithm = algorithm;
            Seed = seed;
        }

        /// <summary>
        /// Gets a value that describes which algorithm is powering this engine.
        /// </summary>
        public Maths.Engine Algorithm { get; }

        /// <summary>
        /// Gets the seed used to initialise this engine.
        /// </summary>
        public int Seed { get; }

        /// <summary>
        /// Creates a new random engine instance with engine properties.
        /// </summary>
        public System.Random CreateInstance () {
            return Maths.PseudoRandom.CreateRandomEngine (Algorithm, Seed);
        }


        // STANDARD LIBRARY

        /// <summary>
        /// Gets a string describing the random number generator.
        /// </summary>
        public override string ToString () {
            string name = Maths.PseudoRandom.FormatEngineAlgorithm (Algorithm);
            return $"{name} ({Seed})";
        }

        /// <summary>
        /// Two engines are equal when both algorithm and seed match.
        /// </summary>
        public override bool Equals (object obj) {
            if (obj is RandomEngine other)
                return Equals (other);
            else
                return false;
        }

        public bool Equals (RandomEngine other) {
            return Algorithm == other.Algorithm && Seed == other.Seed;
        }

        /// <summary>
        /// Orders by algorithm first, then seed.
        /// </summary>
        public int CompareTo (RandomEngine other) {
            int val = Algorithm.CompareTo (other.Algorithm);
            if (val == 0) val = Seed.CompareTo (other.Seed);
            return val;
        }

        public override int GetHashCode () {
            // The +139 offset keeps seed 0 from leaving the algorithm value alone in the hash.
            return (int) Algorithm ^ (Seed + 139).GetHashCode ();
        }

        // PARSING

        public static bool TryParse (string text, out RandomEngine engine, out Assistant.ParseFailure failure) {
            // Text without brackets parses with seed 0.
            int seed = 0;

            // Select the seeding value.
            int ib = text.IndexOf ('(');
            // A bracket at index 0 fails this test, so the whole text goes to algorithm lookup and
            // fails there.
            if (ib > 0) {
                int ie = text.IndexOf (')', ib + 1);
                if (ie < 0) {
                    failure = new Assistant.ParseFailure ("Engine seed must be an integer inside brackets.", ib, text.Length);
                    engine = default;
                    return false;
                }
                // Only whitespace may follow the closing bracket.
                if (!string.IsNullOrWhiteSpace (text.Substring (ie + 1))) {
                    failure = new Assistant.ParseFailure ("Nothing may follow the engine seed.", ie + 1, text.Length);
                    engine = default;
                    return false;
                }
                if (!Maths.Parse (text.Substring (ib + 1, ie - ib - 1), out seed)) {
                    failure = new Assistant.ParseFailure ("Seed cannot be converted into an integer.", ib, ie);
                    engine = default;
                    return false;
                }
                // Strips the seed part so only the algorithm name is looked up.
                text = text.Substring (0, ib);
            }

            // Look up the engine.
            if (!Maths.PseudoRandom.ParseEngineAlgorithm (text, out var algorithm)) {
                // The reported span runs from 0 to the last index of the name part.
                failure = new Assistant.ParseFailure ($"'{text.Trim ()}' is not a recognised random engine.", 0, text.Length - 1);
                engine = default;
                return false;
            }

            engine = new RandomEngine (algorithm, seed);
            failure = null;
            return true;
        }

        // SERIALISATION

        public RandomEngine (IReader reader) {
            // Keys are the property names; renaming Algorithm or Seed breaks reading stored
            // engines.
            Algorithm = (Maths.Engine) reader.Integer32 (nameof (Algorithm));
            Seed = reader.Integer32 (nameof (Seed));
        }

        public void Store (IWriter writer) {
            writer.Integer32 (nameof (Algorithm), (int) Algorithm);
            writer.Integer32 (nameof (Seed), Seed);
        }
    }
}
