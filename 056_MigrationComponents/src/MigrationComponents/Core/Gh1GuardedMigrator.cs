/*
 * Adjusts how one Grasshopper 1 component is migrated by wrapping a shared migration rule. The
 * builder methods fill five lists and return the same instance, so they chain, and they must all
 * run before Migrate reads the lists. Migrate works in a fixed order: it rejects a wired Wrap
 * input, checks the guards, runs the rule, and then applies emptying, index wrapping, negated
 * flags and mapped flags to the result. MappingFlag and NegatingFlag also call Dropping on the
 * wrapped rule itself. The result is either the rule's own object or a MultiObjectWrapper holding
 * the replacement under the name "main".
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;

using DataComponents.Filter;

namespace MigrationComponents.Core
{
    /*
      One Grasshopper 1 component, carried exactly, or not at all.

      Wraps a migration rule and refuses the component when one of its
      inputs holds a value the Grasshopper 2 replacement cannot reproduce.
      After the rule has run, it adjusts the replacement: emptied inputs,
      the indexing of wrapped indices, negated flags and flags mapped onto
      one of two values.
    */
    internal sealed class Gh1GuardedMigrator : IMigrateComponent
    {
        /// <summary>
        /// Does the actual migration; this class only checks the input before it and adjusts the
        /// result after it.
        /// </summary>
        private readonly Gh1MigrationRule _rule;

        /// <summary>
        /// A null Expected means the input must be empty. Any other value is compared after
        /// converting the stored value to the type of Expected.
        /// </summary>
        private readonly List<(int Gh1, object Expected)> _guards =
            new List<(int Gh1, object Expected)>();

        /// <summary>
        /// The Grasshopper 2 input is cleared only when the paired Grasshopper 1 input is both
        /// unwired and empty.
        /// </summary>
        private readonly List<(int Gh1, int Gh2)> _emptied =
            new List<(int Gh1, int Gh2)>();

        /*
          A Grasshopper 1 Wrap input whose value sets the indexing of a
          Grasshopper 2 integer input.
        */
        private readonly List<(int Gh1, int Gh2, bool Fallback)> _wrapping =
            new List<(int Gh1, int Gh2, bool Fallback)>();

        /*
          A flag that chooses between two values. When nothing is connected
          the new input takes the chosen value directly. When something is,
          an ItemFromIndex component holds the pair as its list and the flag
          picks the item.
        */
        private readonly List<(int Gh1, int Gh2, object WhenTrue, object WhenFalse, bool Fallback)> _flags =
            new List<(int Gh1, int Gh2, object WhenTrue, object WhenFalse, bool Fallback)>();

        /*
          A flag whose meaning is reversed on the Grasshopper 2 side. A wired
          driver stays wired and the boolean input negates its values; an
          unwired one has its negated value written to the input directly.
        */
        private readonly List<(int Gh1, int Gh2, bool Fallback)> _negated =
            new List<(int Gh1, int Gh2, bool Fallback)>();

        internal Gh1GuardedMigrator(Gh1MigrationRule rule)
        {
            // A null rule is rejected here so that Migrate and the builder methods can use it
            // without checks.
            _rule = rule ?? throw new ArgumentNullException(nameof(rule));
        }

        /// <summary>
        /// Taken from the rule, so this migrator replaces the same component that the rule would.
        /// </summary>
        public Guid Grasshopper1Id => _rule.Grasshopper1Id;

        /// <summary>
        /// A wired or empty input passes any guard. An unwired input with a value must match: an
        /// expected int 0 accepts a stored double 0.0, because 0.0 converts to 0.
        /// </summary>
        internal Gh1GuardedMigrator Requiring(int gh1Input, object expected)
        {
            _guards.Add((gh1Input, expected));
            return this;
        }

        /*
          The input may hold no persistent data unless it is wired.
        */
        internal Gh1GuardedMigrator RequiringEmpty(int gh1Input)
        {
            _guards.Add((gh1Input, null));
            return this;
        }

        internal Gh1GuardedMigrator Emptying(int gh1Input, int gh2Input)
        {
            _emptied.Add((gh1Input, gh2Input));
            return this;
        }

        internal Gh1GuardedMigrator WrappingIndex(int gh1Wrap, int gh2Index, bool fallback)
        {
            _wrapping.Add((gh1Wrap, gh2Index, fallback));
            return this;
        }

        internal Gh1GuardedMigrator MappingFlag(
          int gh1Input,
          int gh2Input,
          object whenTrue,
          object whenFalse,
          bool fallback)
        {
            _flags.Add((gh1Input, gh2Input, whenTrue, whenFalse, fallback));
            _rule.Dropping(gh1Input);
            return this;
        }

        internal Gh1GuardedMigrator NegatingFlag(int gh1Input, int gh2Input, bool fallback)
        {
            _negated.Add((gh1Input, gh2Input, fallback));
            _rule.Dropping(gh1Input);
            return this;
        }

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
        {
            // Checked before the guards and before the rule runs, because one wired value cannot
            // become a fixed index modifier. An index beyond the input count is ignored.
            foreach ((int gh1, int _, bool _) in _wrapping)
            {
                if (gh1 < component.InputCount && component.Input(gh1).SourceCount > 0)
                    throw new MigrationException(
                      $"The Wrap input of Grasshopper 1 component {Grasshopper1Id} is wired, " +
                      $"which a Grasshopper 2 index modifier cannot reproduce.");
            }

            foreach ((int gh1, object expected) in _guards)
            {
                // Only inputs in range, unwired and holding data reach the checks below.
                if (gh1 < 0 || gh1 >= component.InputCount)
                    continue;

                IGH_Param param = component.Input(gh1);
                if (param.SourceCount > 0 || Gh1Persistent.IsEmpty(param))
                    continue;

                if (expected is null)
                    throw new MigrationException(
                      $"Input {gh1} of Grasshopper 1 component {Grasshopper1Id} holds data " +
                      $"which Grasshopper 2 has no place for.");

                // A value that cannot be read is refused just like one that does not match.
                if (!Gh1Persistent.TryRead(param, out object value) || !Matches(value, expected))
                    throw new MigrationException(
                      $"Input {gh1} of Grasshopper 1 component {Grasshopper1Id} holds a value " +
                      $"which Grasshopper 2 cannot reproduce.");
            }

            // Runs only after every guard has passed, so a refused component throws before any
            // replacement is built.
            IDocumentObject replaced = ((IMigrateComponent)_rule).Migrate(component);

            // With no adjustments, the rule's result is returned as it is, whatever its type.
            if (_emptied.Count == 0 &&
                _wrapping.Count == 0 &&
                _flags.Count == 0 &&
                _negated.Count == 0)
                return replaced;

            // The adjustments need the replacement component: either the result itself or the
            // wrapper entry named "main".
            Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper = replaced as Grasshopper2.Doc.Migration.MultiObjectWrapper;
            if (!(replaced is Component main))
                main = wrapper?.Find("main") as Component;

            if (main is null)
                throw new MigrationException(
                  $"Grasshopper 1 component {Grasshopper1Id} did not migrate onto a " +
                  $"component this migrator can adjust.");

            foreach ((int gh1, int gh2) in _emptied)
            {
                // Indices beyond either component are skipped silently.
                if (gh1 >= component.InputCount || gh2 >= main.Parameters.InputCount)
                    continue;

                IGH_Param param = component.Input(gh1);
                if (param.SourceCount != 0 || !Gh1Persistent.IsEmpty(param))
                    continue;

                main.Parameters.Input(gh2).PersistentDataWeak = null;
            }

            // Wired Wrap inputs were refused earlier, so here the stored value is read, or the
            // fallback is used when the input does not exist.
            foreach ((int gh1, int gh2, bool fallback) in _wrapping)
            {
                bool wrap = gh1 < component.InputCount
                  ? Gh1Persistent.Read(component.Input(gh1), fallback)
                  : fallback;

                if (gh2 >= main.Parameters.InputCount)
                    continue;

                // A target that is not an integer input keeps its indexing.
                if (main.Parameters.Input(gh2) is IntegerParameter parameter)
                    parameter.Indexing = wrap
                      ? IndexModifier.Wrap
                      : IndexModifier.None;
            }

            foreach ((int gh1, int gh2, bool fallback) in _negated)
            {
                if (gh1 >= component.InputCount || gh2 >= main.Parameters.InputCount)
                    continue;

                if (!(main.Parameters.Input(gh2) is BooleanParameter needle))
                    throw new MigrationException(
                      $"Input {gh2} of the Grasshopper 2 replacement for " +
                      $"{Grasshopper1Id} is not a boolean and cannot be negated.");

                IGH_Param driver = component.Input(gh1);

                // A wired driver moves to the new input. NegateValues is toggled, not set, so a
                // needle that already negated goes back to passing values through.
                if (driver.SourceCount > 0)
                {
                    component.TransferInputs(main, (gh1, gh2));
                    needle.NegateValues = !needle.NegateValues;
                    continue;
                }

                // XOR with Invert gives the value Grasshopper 1 actually used. Example: stored
                // true and inverted gives false, so true is written.
                bool needleValue = Gh1Persistent.Read(driver, fallback)
                                   ^ IsInverted(driver);

                IGH_Param.SetPersistent(needle, (object)!needleValue);
                // Cleared so the written value is not negated a second time.
                needle.NegateValues = false;
            }

            // Numbers the selectors flag0, flag1 and so on, so their names in the wrapper stay
            // unique.
            int order = 0;
            foreach ((int gh1, int gh2, object whenTrue, object whenFalse, bool fallback)
                     in _flags)
            {
                if (gh1 >= component.InputCount || gh2 >= main.Parameters.InputCount)
                    continue;

                IGH_Param flag = component.Input(gh1);

                if (flag.SourceCount == 0)
                {
                    IGH_Param.SetPersistent(
                      main.Parameters.Input(gh2),
                      Gh1Persistent.Read(flag, fallback) ? whenTrue : whenFalse);
                    continue;
                }

                var select = new ItemFromIndex();
                // The list holds whenFalse at index 0 and whenTrue at index 1, and the wired flag
                // becomes the index in input 1.
                IGH_Param.SetPersistent(select.Parameters.Input(0), whenFalse, whenTrue);

                component.TransferInputs(select, (gh1, 1));

                // Created only when a wired flag needs a second object. The replacement is added
                // as "main" so that the connection names below resolve.
                if (wrapper is null)
                {
                    wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
                    wrapper.Add("main", main);
                }

                var name = $"flag{order++}";
                wrapper.Add(name, select);
                // Output 0 of the selector drives input gh2 of the replacement.
                wrapper.Connect($"{name}[0]", $"main[{gh2}]", 0, true);
            }

            // The wrapper when one exists, otherwise the bare replacement.
            return (IDocumentObject)wrapper ?? main;
        }

        /*
          Reads the Invert flag of the Grasshopper 1 parameter by late
          binding; a parameter without it counts as not inverted.
        */
        private static bool IsInverted(IGH_Param input)
        {
            try
            {
                // Any failure, such as a missing member or a value that is not a boolean, falls
                // through to the catch.
                return (bool)((dynamic)((IGH_DocumentObject)input).UnderlyingObject).Invert;
            }
            catch
            {
                return false;
            }
        }

        private static bool Matches(object value, object expected)
        {
            try
            {
                // Converts with the invariant culture, so a stored string "True" matches an
                // expected true. A failed conversion counts as a mismatch.
                return Equals(Convert.ChangeType(
                  value, expected.GetType(), CultureInfo.InvariantCulture), expected);
            }
            catch
            {
                return false;
            }
        }
    }
}
