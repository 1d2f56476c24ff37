/*
 * Fetches an integer sequence by its numeric identifier from the Online Encyclopedia of Integer
 * Sequences and outputs its name and terms. Process first checks Rhino's internet permission, then
 * formats the identifier into an A-number search and downloads the JSON reply synchronously. The
 * reply is deserialised into a list of OeisEntry objects, and the first entry's comma-separated
 * data is split into BigInteger terms. Each check that fails adds an error and returns before
 * either output is set.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using Rhino;
using System.Numerics;

namespace MathsComponents.NumberTheory
{
    [IoId("00000000-7683-4c61-ad88-23b7c02ea8ab")]
    [Author("ObleDor")]
    public sealed class OEISLookup : Component
    {
        public OEISLookup() : base(new Nomen("OEIS Lookup", "Retrieve an integer sequence from the Online Encyclopedia of Integer Sequences.", "Maths", "Seq", 2, Rank.Normal))
        { }
        public OEISLookup(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            var input0 = inputs.AddInteger("Sequence Identifier", "ID", "Sequence identifier.")
                .Set(27);

            // Each preset pairs a label and description with the bare number of a sequence; the A
            // prefix and zero padding are added later in Process.
            input0.Presets.Add(
                "Integers",
                "The positive integers.",
                27);

            input0.Presets.Add(
                "Fibonacci",
                "The Fibonacci sequence with seeds 0 and 1.",
                45);

            input0.Presets.Add(
                "Lucas Numbers",
                "The Fibonacci sequence with seeds 2 and 1.",
                32);

            input0.Presets.Add(
                "Catalan",
                "The Catalan numbers.",
                108);

            input0.Presets.Add(
                "Squares",
                "The square numbers.",
                290);

            input0.Presets.Add(
                "Triangulars",
                "The triangular numbers.",
                217);

            input0.Presets.Add(
                "Factorials",
                "The factorials of n.",
                142);

            input0.Presets.Add(
                "Pascal's Triangle",
                "The rows of Pascal's triangle.",
                7318);

            input0.Presets.Add(
                @"Euler Totient",
                @"Totient function counting the steps between primes.",
                10);

            input0.Presets.Add(
                @"Permutation Groups",
                @"Number of primitive permutation groups of degree n.",
                19);

            input0.Presets.Add(
                @"Order-n Groups",
                @"Number of groups of order n.",
                1);

            input0.Presets.Add(
                @"Divisors",
                @"The number of divisors of n.",
                5);

            input0.Presets.Add(
                @"Look-and-Say",
                @"The sequence where each term reads the previous term out loud.",
                5150);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddText(
                "Name", "Nm", "Name and short description of the sequence.");

            var output1 = outputs.AddNumeric(
                "Sequence", "Sq", "First elements in the sequence.", Access.Twig);
            output1.ExoticFilter = Grasshopper2.Parameters.Standard.NumericFilter.BigInteger;
        }
        protected override void Process(IDataAccess access)
        {
            if (!RhinoApp.IsInternetAccessAllowed)
            {
                access.AddError(@"No Internet", @"Rhino isn't allowed to access the internet on this computer.");
                return;
            }

            access.GetItem(0, out int id);
            access.RectifyPositive(ref id, nameof(id));

            // The 000000 format pads the number to six digits, so an id of 45 is sent as A000045
            // and 7318 as A007318.
            string url = $@"https://oeis.org/search?q=id:A{id:000000}&fmt=json";

            using System.Net.WebClient client = new();
            // The serializer expects a JSON array of objects. Only the name and data members
            // mapped on OeisEntry are read, and other members are ignored.
            System.Runtime.Serialization.Json.DataContractJsonSerializer serializer = new(typeof(List<OeisEntry>));
            using System.IO.MemoryStream stream = new(client.DownloadData(url));

            // A reply that is not a list, or a list with no entries, is reported as no response.
            // Only the first entry is used after this point.
            if (serializer.ReadObject(stream) is not List<OeisEntry> entries || entries.Count == 0)
            {
                access.AddError(@"No response", @"The OEIS did not respond.");
                return;
            }

            var entry = entries[0];

            if (string.IsNullOrWhiteSpace(entry.Data))
            {
                access.AddError(@"Empty Response", @"The OEIS returned an empty sequence.");
                return;
            }

            // RemoveEmptyEntries drops empty pieces, such as one after a trailing comma, so
            // "0,1,1,2," yields four terms.
            string[] parts = entry.Data.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            BigInteger[] wrote = new BigInteger[parts.Length];

            for (int i = 0; i < parts.Length; i++)
            {
                // TryParse accepts signed terms of any size. The first term that fails to parse
                // aborts the whole solution, so a partly parsed sequence is never output.
                if (BigInteger.TryParse(parts[i], out BigInteger bi))
                    wrote[i] = bi;

                else
                {
                    access.AddError(@"Invalid Sequence", @"The OEIS returned a sequence with non-integer values.");
                    return;
                }
            }

            // The outputs are written only once every term has parsed: the name as text and all
            // terms as one twig.
            access.SetItem(0, entry.Name);
            access.SetTwig<BigInteger>(1, wrote, null, null);
        }
    }

    /// <summary>
    /// Data contract for one search result; the DataMember names bind the lowercase JSON keys to
    /// these properties.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class OeisEntry
    {
        [System.Runtime.Serialization.DataMember(Name = @"name")]
        public string Name { get; set; }
        [System.Runtime.Serialization.DataMember(Name = @"data")]
        public string Data { get; set; }
    }
}
