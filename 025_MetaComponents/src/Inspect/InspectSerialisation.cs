/*
 * Reports whether the runtime type of one value can be written to and read from files, and by
 * which mechanism. The IStorable route is tried first; when its implementation validates, the call
 * ends there with the type's IO id. Otherwise the type assistant registered for the type is
 * consulted. Warnings flag the cases where a mechanism exists but is incomplete.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MetaComponents.Inspect
{
    /// <summary>
    /// Inspect serialisation.
    /// </summary>
    [IoId("00000000-8ae8-4a4d-b6c4-bb1fd5974fc8")]
    [Author("JDoe")]
    public sealed class InspectSerialisation : Component
    {
        /// <summary>Deserializing constructor.</summary>
        public InspectSerialisation(IReader reader)
            : base(reader)
        {
        }

        /// <summary>Promoting constructor.</summary>
        public InspectSerialisation()
            : base(new Nomen("Inspect Serialisation", "Determine whether data of a given type can be serialised and deserialised.", "Data", "Metric", 2, Rank.Normal))
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Data", "Dt", "Data to inspect.");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddBoolean("Serialisable", "Sr", "True if data of this type can be stored in and written from files.");
            outputs.AddText("Mechanism", "Mc", "The mechanism by which the data can be serialised.");
            outputs.AddGuid("IO Id", "Id", "Specifies whether data of this type can be serialised by the Grasshopper 2 standard IO mechanism, and gives the ID of the type.");
        }

        protected override void Process(IDataAccess access)
        {
            // Inputs

            access.GetItem(0, out object val);

            // Processing

            Type type = val.GetType();

            // The check uses the runtime type, so a value whose actual class implements IStorable
            // counts even if other values of the parameter do not.
            if (typeof(IStorable).IsAssignableFrom(type))
            {
                // If the type is IStorable but does not have the right static 'structural' metadata implemented,
                // Grasshopper will have dropped it. This is simply a better message.
                if (!IO.ValidateIStorable(type, out string message))
                {
                    // An invalid IStorable does not end the call: after the warning the type
                    // assistant route is still tried.
                    access.AddWarning("Invalid IStorable.", "Invalid IStorable implementation on type " + type.FullName + ".");
                }
                else
                {
                    // ioid stays at its default when TryGetIoId finds none, and that default is
                    // what the IO Id output receives.
                    Guid ioid = default;
                    IO.TryGetIoId(type, out ioid);

                    access.SetItem(0, true);
                    access.SetItem(1, "IStorable");
                    access.SetItem(2, ioid);
                    return;
                }
            }

            var assistant = TypeAssistantServer.FindByType(type);
            // Both an assistant and its read/write support are required; the IO Id output is only
            // ever set on the IStorable path.
            if (assistant is not null && assistant.ZupportsReadWrite)
            {
                access.SetItem(0, true);
                access.SetItem(1, "Type Assistant");
            }
            else
            {
                // Only an assistant lacking read/write support is warned about; a type with no
                // assistant at all just reports false and "None".
                if (assistant is not null)
                {
                    access.AddWarning("Unimplemented type assistant.", "Type assistant for " + type.FullName + " does not provide a read/write implementation.");
                }

                access.SetItem(0, false);
                access.SetItem(1, "None");
            }
        }
    }
}
