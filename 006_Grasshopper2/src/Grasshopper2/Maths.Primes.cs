using System;
using System.Collections.Generic;

namespace Grasshopper2
{
  public static partial class Maths
  {
    #region primes
    /// <summary>
    /// The number of primes held in the table behind <see cref="NthPrime"/>.
    /// </summary>
    public const int PrimeCount = 10000;

    private static int[] _primes;

    /// <summary>
    /// The first PrimeCount primes, sieved once on first use.
    /// </summary>
    private static int[] Primes
    {
      get
      {
        var primes = _primes;
        if (primes != null) return primes;

        // The 10000th prime is 104729.
        const int limit = 104730;
        var composite = new bool[limit];
        primes = new int[PrimeCount];
        int count = 0;
        for (int i = 2; i < limit && count < PrimeCount; i++)
        {
          if (composite[i]) continue;
          primes[count++] = i;
          for (long j = (long)i * i; j < limit; j += i)
            composite[j] = true;
        }

        _primes = primes;
        return primes;
      }
    }

    /// <summary>
    /// The prime at a one-based index: 1 gives 2, 2 gives 3, 3 gives 5; 0 gives 1, which is not a prime.
    /// </summary>
    public static int NthPrime(int index)
    {
      if (index < 0) throw new ArgumentOutOfRangeException(nameof(index), "Prime indices cannot be negative.");
      if (index == 0) return 1;
      if (index <= PrimeCount) return Primes[index - 1];

      // Beyond the table, primes are found by trial division.
      int candidate = Primes[PrimeCount - 1];
      for (int i = PrimeCount; i < index;)
      {
        candidate += 2;
        if (IsPrime(candidate)) i++;
      }
      return candidate;
    }

    public static bool IsPrime(int n)
    {
      if (n < 2) return false;
      if (n < 4) return true;
      if (n % 2 == 0 || n % 3 == 0) return false;
      for (long d = 5; d * d <= n; d += 6)
        if (n % d == 0 || n % (d + 2) == 0) return false;
      return true;
    }

    /// <summary>
    /// The prime factors of n with their multiplicities, smallest first. Numbers below 2 have none.
    /// </summary>
    public static (int prime, int count)[] PrimeFactors(int n)
    {
      var factors = new List<(int, int)>();
      long m = Math.Abs((long)n);
      for (long p = 2; p * p <= m; p++)
      {
        int count = 0;
        while (m % p == 0)
        {
          m /= p;
          count++;
        }
        if (count > 0) factors.Add(((int)p, count));
      }
      if (m > 1) factors.Add(((int)m, 1));
      return factors.ToArray();
    }
    #endregion
  }
}
