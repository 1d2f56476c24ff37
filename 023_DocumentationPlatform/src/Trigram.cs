using System;
using System.Collections.Generic;

namespace DocumentationPlatform
{
    /// <summary>
    /// Represents a character-based trigram <code>[X][Y][Z]</code>.
    /// </summary>
    internal sealed class Trigram : IComparable<Trigram>, IEquatable<Trigram>
    {
        /// <summary>
        /// These fields must not change after construction. Hash is computed once from them, and
        /// equality, ordering and hashing rely on all three agreeing.
        /// </summary>
        public char A, B, C;
        public int Hash;

        /// <summary>
        /// Initializes a new instance of <see cref="Trigram"/>.
        /// </summary>
        /// <param name="a">Element 1.</param>
        /// <param name="b">Element 2.</param>
        /// <param name="c">Element 3.</param>
        public Trigram(char a, char b, char c)
        {
            // Upper-casing makes equality, ordering and hashing case-insensitive: ('a','b','c')
            // equals ('A','B','C').
            A = Char.ToUpperInvariant(a);
            B = Char.ToUpperInvariant(b);
            C = Char.ToUpperInvariant(c);
            // Multiplication binds tighter than ^, so this is (17*A) ^ (1481*B) ^ (6173*C) over
            // each character's hash.
            Hash = 17 * A.GetHashCode() ^ 1481 * B.GetHashCode() ^ 6173 * C.GetHashCode();
        }

        /// <summary>
        /// Compares the current instance with another <see cref="Trigram"/>.
        /// </summary>
        /// <param name="other">The <see cref="Trigram"/> to compare.</param>
        /// <returns>
        /// - A value less than zero if this collection should appear earlier in a sort than the <paramref name="other"/>.
        /// - Zero if this collection is equivalent to <paramref name="other"/> in a sort.
        /// - A value greater than zero if this collection should appear later in a sort than <paramref name="other"/>.
        /// </returns>
        int IComparable<Trigram>.CompareTo(Trigram other)
        {
            // Ordinal order by A, then B, then C. Returns 0 exactly when Equals is true.
            int result = A.CompareTo(other.A);
            if(result != 0)
            {
                return result;
            }

            result = B.CompareTo(other.B);
            if(result != 0)
            {
                return result;
            }

            result = C.CompareTo(other.C);
            if(result != 0)
            {
                return result;
            }
            return 0;
        }

        /// <summary>
        /// Gets whether the current instance is equal to the <paramref name="other"/> <see cref="Trigram"/>.
        /// </summary>
        /// <param name="other">The <see cref="Trigram"/> to compare.</param>
        /// <returns><see langword="true"/> if the <see cref="Trigram"/>s are equal; <see langword="false"/> otherwise.</returns>
        bool IEquatable<Trigram>.Equals(Trigram other)
        {
            return A == other.A && B == other.B && C == other.C;
        }

        /// <summary>
        /// Gets whether the current instance is equal to the <paramref name="obj"/> object.
        /// </summary>
        /// <param name="obj">The <see cref="Trigram"/> to compare.</param>
        /// <returns><see langword="true"/> if the <see cref="Trigram"/>s are equal; <see langword="false"/> otherwise.</returns>
        public override bool Equals(object obj)
        {
            return obj is Trigram trigram && A == trigram.A && B == trigram.B && C == trigram.C;
        }

        /// <summary>
        /// Gets a <see cref="string"/> representation of the <see cref="Trigram"/>.
        /// </summary>
        /// <returns>A <see cref="string"/> representation of the <see cref="Trigram"/>.</returns>
        public override string ToString()
        {
            return string.Format("[{0}{1}{2}]", A, B, C);
        }

        /// <summary>
        /// Gets the hash code of the <see cref="Trigram"/>.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            return Hash;
        }

        /// <summary>
        /// Converts the current <see cref="Trigram"/> to a unit-length three
        /// dimensional vector by projecting the character codes of the
        /// characters onto a 3D sphere.
        /// </summary>
        public (double x, double y, double z) ToVector()
        {
            double x = A, y = B, z = C;
            // Character codes are non-negative, so every component is at least 0. Example: [AAA]
            // gives about (0.577, 0.577, 0.577). Three NUL characters would divide by zero and
            // yield NaN.
            double w = 1.0 / Math.Sqrt(x * x + y * y + z * z);
            // Use the normalised vector of the trigram.
            x *= w;
            y *= w;
            z *= w;
            return (x, y, z);
        }

        /// <summary>
        /// Gets the cosine distance between two trigrams. The value will
        /// range between [0, 1].
        /// </summary>
        /// <param name="a">First trigram.</param>
        /// <param name="b">Second trigram.</param>
        /// <returns>The cosine distane.</returns>
        public static double CosineDistance(Trigram a, Trigram b)
        {
            (var ax, var ay, var az) = a.ToVector();
            (var bx, var by, var bz) = b.ToVector();
            // Plain dot product of unit vectors. Identical trigrams give 1, and the non-negative
            // components keep the result within [0, 1].
            return ax * bx + ay * by + az * bz;
        }

        /// <summary>
        /// Generates every character-based <see cref="Trigram"/> of the <paramref name="source"/>.
        /// </summary>
        /// <param name="source">Some string.</param>
        /// <returns>A <see cref="IEnumerable{Trigram}"/> containig the <see cref="Trigram"/>s.</returns>
        public static IEnumerable<Trigram> AllGrams(string source)
        {
            int i = 0;
            // Strings shorter than three characters yield nothing.
            while(i < source.Length - 2)
            {
                // Skip any unnecessary characters.
                char ch1 = source[i];
                if(Skip(ch1))
                {
                    i++;
                    continue;
                }

                char ch2 = default;
                int j = i + 1;
                while(j < source.Length - 1)
                {
                    ch2 = source[j];
                    if(!Skip(ch2))
                    {
                        break;
                    }
                    j++;
                }

                // Reached when the inner loop never ran or the text holds a NUL, which also ends
                // enumeration.
                if(ch2 == default)
                {
                    yield break;
                }

                char ch3 = default;
                int k = j + 1;
                while(k < source.Length)
                {
                    ch3 = source[k];
                    if(!Skip(ch3))
                    {
                        break;
                    }
                    k++;
                }

                // k at the end means every character after ch2 was skipped, and ch3 then holds a
                // skipped character.
                if(ch3 == default || k >= source.Length)
                {
                    yield break;
                }

                yield return new Trigram(ch1, ch2, ch3);
                // Restart at the second character, so trigrams overlap by two: "a.bcd" yields
                // [ABC] and [BCD].
                i = j;
            }
        }

        /// <summary>
        /// Only these seven marks are ignored. Whitespace and all other characters take part, so
        /// "ab c" gives [AB ] and [B C].
        /// </summary>
        private static bool Skip(char c)
        {
            if (c == ',')
                return true;
            if (c == '.')
                return true;
            if (c == '*')
                return true;
            if (c == '_')
                return true;
            if (c == '#')
                return true;
            if (c == '-')
                return true;
            if (c == '|')
                return true;
            return false;
        }
    }
}
