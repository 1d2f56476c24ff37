/*
 * Stores a sequence of RegisFragment values, each a fragment type and an instruction string. Its
 * NextMatch overload forwards to the four-argument version and discards that version's last out
 * value.
 */
using System;
using Grasshopper.Extensions;

namespace Grasshopper.Regis
{
    public sealed class RegisFragment
    {
        public FragmentType Type { get; }
        public string Instruction { get; }
    }

    public sealed partial class Regis
    {
        private readonly RegisFragment[] _fragments;

        private Regis(RegisFragment[] fragments)
        {
            // Input for which IsNullOrEmpty holds is swapped for a new empty array before it is
            // stored.
            if (fragments.IsNullOrEmpty())
                fragments = new RegisFragment[0];

            _fragments = fragments;
        }

        public bool NextMatch(string text, int index, out int start)
        {
            return NextMatch(text, index, out start, out _);
        }
    }
}
