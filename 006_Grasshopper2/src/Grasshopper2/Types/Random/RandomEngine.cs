using System;
using Grasshopper2.Parsing;
using GrasshopperIO;
using static Grasshopper2.Maths;

namespace Grasshopper2.Types.Random
{
	/// <summary>
	/// Pseudo random number generator configuration.
	/// </summary>
	[IoId("00000000-4208-446C-B1B3-46C97D6E51E4")]
	public readonly struct RandomEngine : IStorable, IEquatable<RandomEngine>, IComparable<RandomEngine>
	{
		/// <summary>
		/// Default algorithm.
		/// </summary>
		public static RandomEngine Default => new RandomEngine(Engine.Xoshiro256, 0);

		/// <summary>
		/// Configure a new pseudo random number generator.
		/// </summary>
		public RandomEngine(Engine algorithm, int seed)
		{
			Algorithm = algorithm;
			Seed      = seed;
		}

		/// <summary>
		/// Underlaying algorithm.
		/// </summary>
		public Engine Algorithm { get; }
		/// <summary>
		/// The number that gets it all started.
		/// </summary>
		public int Seed { get; }

		/// <summary>
		/// Get an actual pseudo random number generator.
		/// </summary>
		public System.Random CreateInstance() => PseudoRandom.CreateRandomEngine(Algorithm, Seed);

		/// <summary>
		/// An instance readout on one line.
		/// </summary>
		public override string ToString()
		{
			string algorithm = PseudoRandom.FormatEngineAlgorithm(Algorithm);
			return $@"{algorithm} ({Seed})";
		}

		/// <summary>
		/// Compare two engines to determine if they're equal.
		/// </summary>
		public override bool Equals(object obj) => obj is RandomEngine rndEngine && Equals(rndEngine);
		/// <summary>
		/// Compare two engines to determine if they're equal.
		/// </summary>
		public bool Equals(RandomEngine other) => Algorithm == other.Algorithm && Seed == other.Seed;

		/// <summary>
		/// Compare two engines to determine which one is larger than the other.
		/// </summary>
		public int CompareTo(RandomEngine other)
		{
			// Ordering is by algorithm first, then by seed, and it agrees with Equals, so equal
			// engines compare as 0.
			int com = Algorithm.CompareTo(other.Algorithm);
			if (com == 0)
				com = Seed.CompareTo(other.Seed);

			return com;
		}

		/// <summary>
		/// Calculate a hashcode for an engine.
		/// </summary>
		public override int GetHashCode() => Algorithm.GetHashCode() ^ (Seed + 139).GetHashCode();

		/// <summary>
		/// Create an engine from text.
		/// </summary>
		public static Result<RandomEngine> TryParse(string text)
		{
			var f   = Fragments.Create(text, Fragmentation.Default);
			// A bare number is read as a seed for the default Xoshiro256 algorithm, so "42"
			// becomes Xoshiro256 with seed 42.
			var num = Interpret.Integer(f);
			if (num.Success && num.Value >= Int32.MinValue && num.Value <= Int32.MaxValue)
				return Result<RandomEngine>.Succeed(new RandomEngine(Engine.Xoshiro256, (int)num.Value), text);

			int seed      = 0;
			// Without a call, the whole trimmed text is taken as the algorithm name and the seed
			// stays 0.
			string name   = f.Reduced.Coverage().Trim();
			int start     = f.Head.Start;
			int after     = f.Tail.Start;
			if (Interpret.IsFunctionCall(f, out var function, out var args))
			{
				var seedNum = Interpret.Integer(args);
				if (!seedNum.Success) return seedNum.WithValue<RandomEngine>(default);
				// Interpret.Integer may return values outside the Int32 range, so the bound is
				// checked before casting.
				if (seedNum.Value < Int32.MinValue || seedNum.Value > Int32.MaxValue) return Result<RandomEngine>.Fail("Random seeds must fit in a 32 bit integer.", text, args.Head.Start, args.Tail.Start);

				seed  = (int)seedNum.Value;
				name  = function.Text;
				start = function.Start;
				after = function.After;
			}

			if (!PseudoRandom.ParseEngineAlgorithm(name, out var alg)) return Result<RandomEngine>.Fail("Unknown random engine name.", text, start, after);

			return Result<RandomEngine>.Succeed(new RandomEngine(alg, seed), text);
		}

		/// <summary>
		/// Deserialize from disk.
		/// </summary>
		public RandomEngine(IReader reader)
		{
			// The field names and their 32-bit widths must match Store exactly, or saved files
			// will not read back.
			Algorithm = (Engine)reader.Integer32("Algorithm");
			Seed      = reader.Integer32("Seed");
		}
		/// <summary>
		/// Serialize to disk.
		/// </summary>
		public void Store(IWriter writer)
		{
			writer.Integer32("Algorithm", (int)Algorithm);
			writer.Integer32("Seed", Seed);
		}
	}
}
