using Grasshopper2.Extensions;

namespace Grasshopper2.Collections
{
    /// <summary>
    /// Represents a data object that can contain either one of two instances. It's possible that both are present.
    /// </summary>
    /// <typeparam name="Ta">The type of the first instance.</typeparam>
    /// <typeparam name="Tb">The type of the second instance.</typeparam>
    public readonly struct EitherOr<Ta, Tb>
    {
        /// <summary>
        /// The default struct value has both flags false, so it holds neither instance.
        /// </summary>
        private readonly bool A_present;
        private readonly bool B_present;
        private readonly Ta A_value;
        private readonly Tb B_value;

        /// <summary>
        /// Initializes a new instance of the <see cref="EitherOr{Ta,Tb}"/> class containing only the first instance.
        /// </summary>
        /// <param name="a">The first instance.</param>
        public EitherOr(Ta a)
        {
            A_present = true;
            B_present = false;

            A_value = a;
            B_value = default;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EitherOr{Ta,Tb}"/> class containing only the second instance.
        /// </summary>
        /// <param name="b">The second instance.</param>
        public EitherOr(Tb b)
        {
            A_present = false;
            B_present = true;

            A_value = default;
            B_value = b;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EitherOr{Ta,Tb}"/> class containing both instances.
        /// </summary>
        /// <param name="a">The first instance.</param>
        /// <param name="b">The second instance.</param>
        public EitherOr(Ta a, Tb b)
        {
            A_present = true;
            B_present = true;

            A_value = a;
            B_value = b;
        }

        /// <summary>
        /// Equality check.
        /// </summary>
        /// <param name="x">The leftmost instance to test.</param>
        /// <param name="y">The rightmost instance to test.</param>
        /// <returns>True if the contents of the instances are the same; false otherwise.</returns>
        public static bool operator ==(EitherOr<Ta, Tb> x, EitherOr<Ta, Tb> y)
        {
            // Presence is compared first; values are only compared for the parts both sides have,
            // so absent values never affect equality.
            if (x.HasA != y.HasA) return false;
            if (x.HasB != y.HasB) return false;

            if (x.HasA)
            {
                // Equals is called on the left value, so a present but null reference value
                // throws.
                if (!x.A.Equals(y.A)) return false;
            }

            if (x.HasB)
            {
                if (!x.B.Equals(y.B)) return false;
            }

            return true;
        }

        /// <summary>
        /// Inequality check.
        /// </summary>
        /// <param name="x">The leftmost instance to test.</param>
        /// <param name="y">The rightmost instance to test.</param>
        /// <returns>False if the contents of the instances are the same; true otherwise.</returns>
        public static bool operator !=(EitherOr<Ta, Tb> x, EitherOr<Ta, Tb> y)
        {
            // This mirrors the equality operator exactly and must stay its negation.
            if (x.HasA != y.HasA) return true;
            if (x.HasB != y.HasB) return true;

            if (x.HasA)
            {
                if (!x.A.Equals(y.A)) return true;
            }

            if (x.HasB)
            {
                if (!x.B.Equals(y.B)) return true;
            }

            return false;
        }

        /// <summary>
        /// The get hash code method returns a value that is computed solely based on the current object instance.
        /// </summary>
        /// <returns>A hash code value.</returns>
        public override int GetHashCode()
        {
            // When both parts are present only A feeds the hash; equal instances still hash
            // equally because A is always compared.
            if (HasA) return Maths.NthPrime(300) ^ A.GetHashCode();
            if (HasB) return Maths.NthPrime(400) ^ B.GetHashCode();
            // An instance holding neither part always hashes to zero.
            return 0;
        }

        /// <summary>
        /// The equals method compares the current instance with a provided instance.
        /// </summary>
        /// <param name="obj">The instance to compare to.</param>
        /// <returns>True if equal; false otherwise.</returns>
        public override bool Equals(object obj)
        {
            if (obj is EitherOr<Ta, Tb> other)
            {
                return this == other;
            }

            return false;
        }

        /// <summary>
        /// Gets a value indicating whether the instance contains any instances.
        /// </summary>
        public bool HasAny => HasA || HasB;

        /// <summary>
        /// Gets a value indicating whether the instance contains no instances.
        /// </summary>
        public bool HasNeither => !HasA && !HasB;

        /// <summary>
        /// Gets a value indicating whether the instance contains the first instance.
        /// </summary>
        public bool HasA => A_present;

        /// <summary>
        /// Gets a value indicating whether the instance contains the second instance.
        /// </summary>
        public bool HasB => B_present;

        /// <summary>
        /// Gets the first instance.
        /// </summary>
        public Ta A => A_value;

        /// <summary>
        /// Gets the second instance.
        /// </summary>
        public Tb B => B_value;

        /// <summary>
        /// Creates a new instance containing the second instance of the current instance, if any, as well as a new first instance.
        /// </summary>
        /// <param name="a">The new first instance.</param>
        /// <returns>A new instance.</returns>
        public EitherOr<Ta, Tb> AddA(Ta a)
        {
            // An existing B is kept; any previous A is replaced.
            return HasB ? new EitherOr<Ta, Tb>(a, B) : new EitherOr<Ta, Tb>(a);
        }

        /// <summary>
        /// Creates a new instance containing the first instance of the current instance, if any, as well as a new second instance.
        /// </summary>
        /// <param name="b">The new second instance.</param>
        /// <returns>A new instance.</returns>
        public EitherOr<Ta, Tb> AddB(Tb b)
        {
            return HasA ? new EitherOr<Ta, Tb>(A, b) : new EitherOr<Ta, Tb>(b);
        }

        /// <summary>
        /// Creates a new instance containing only the new A instance.
        /// </summary>
        /// <param name="a">The A instance.</param>
        /// <returns>The new 'EitherOr' instance.</returns>
        public EitherOr<Ta, Tb> WithA(Ta a) => new EitherOr<Ta, Tb>(a);

        /// <summary>
        /// Creates a new instance containing only the new B instance.
        /// </summary>
        /// <param name="b">The B instance.</param>
        /// <returns>The new 'EitherOr' instance.</returns>
        public EitherOr<Ta, Tb> WithB(Tb b) => new EitherOr<Ta, Tb>(b);
    }
}
