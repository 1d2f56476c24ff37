/*
 * Supplies Grasshopper's type services for Field values: equality, ordering, text, storage,
 * parsing and transformation. Same and Sort check for nulls and the runtime class before comparing
 * printed forms, so fields of different classes never match, and they group by class name when
 * sorted. Format, FormatPartial and DescribePrimary all use the field's own Format. Parsing from
 * scratch builds fields only from a number or a vector. ParsePartial first lets an existing field
 * interpret edited text, then falls back to Parse.
 */
using System;
using Grasshopper.Data;
using Grasshopper.Display;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Fields;
using Grasshopper.Types.Fields.Standard;
using GrasshopperIO;
using Prose;
using Rhino.Geometry;

namespace Grasshopper.Types.Assistants
{
    public sealed class FieldTypeAssistant : TypeAssistant<Field>
    {
        #region constructors

        public FieldTypeAssistant() : base("Field") { }

        #endregion

        #region equality

        public override bool Same(Field a, Field b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            if (a.GetType() != b.GetType()) return false;
            // Two fields are the same when they share a runtime class and have the same ordinal
            // ToString text.
            return string.Equals(a.ToString(), b.ToString(), StringComparison.Ordinal);
        }

        #endregion

        #region sorting

        public override int Sort(Field a, Field b)
        {
            if (ReferenceEquals(a, b)) return 0;
            // Null sorts before any field.
            if (a is null) return -1;
            if (b is null) return 1;
            // Fields of different classes are ordered by full type name, so each class forms one
            // block. Within a class, the ToString text decides.
            if (a.GetType() != b.GetType()) return string.CompareOrdinal(a.GetType().FullName, b.GetType().FullName);

            return string.CompareOrdinal(a.ToString(), b.ToString());
        }

        #endregion

        #region formatting

        public override Text Text(Field instance)
        {
            // The text form is the printed field prefixed with field:.
            return "field:" + instance.ToString()!;
        }

        #endregion

        #region core

        public override Field Copy(Field instance)
        {
            // The same reference is returned, so a copy shares its source object.
            return instance;
        }

        #endregion

        #region serialisation

        public override bool Write(IWriter writer, Name location, Field instance)
        {
            // Stored as a storable object, and Write always reports success.
            writer.Storable(location, instance);
            return true;
        }

        public override bool Read(IReader reader, Name location, out Field instance)
        {
            instance = reader.Storable<Field>(location);
            // A null result from the reader counts as a failed read.
            return instance != null;
        }

        #endregion

        #region test

        public override bool Test(Field instance, out string invalidReason)
        {
            // No field is ever rejected.
            invalidReason = null;
            return true;
        }

        #endregion

        #region descriptions

        public override string DescribePrimary(Pear<Field> pear)
        {
            return Format(pear.Item);
        }

        public override string DescribeSecondary(Pear<Field> pear)
        {
            // The secondary line shows the field's Name.
            return pear.Item.Name;
        }

        #endregion

        #region formatting

        public override string Format(Field instance)
        {
            return instance.Format();
        }

        public override bool Parse(string text, out Field instance, out ParseFailure failure)
        {
            // Numbers are tried first, so text such as 5 becomes a field through Field's explicit
            // conversion from double.
            if (Maths.Parse(text, out double number))
            {
                instance = (Field)number;
                failure = null;
                return true;
            }

            // Otherwise the registered Vector3d assistant parses the text. Its own failure detail,
            // inner, is not passed on.
            if (TypeAssistantServer.Find<Vector3d>().Parse(text, out Vector3d vector, out var inner))
            {
                instance = (Field)vector;
                failure = null;
                return true;
            }

            instance = null;
            failure = "Only constant scalar and vector fields can be created from scratch via text.";
            return false;
        }

        #endregion

        #region partial formatting / parsing

        public override string FormatPartial(Field instance)
        {
            return instance.Format();
        }

        public override bool ParsePartial(string text, Field existing, out Field instance, out ParseFailure failure)
        {
            // Without an existing field, the text is parsed from scratch.
            if (existing is null)
                return Parse(text, out instance, out failure);

            try
            {
                // The existing field gets the first chance to interpret the text. A true result
                // with a null instance still falls through to the next step.
                if (existing.TryParse(text, out instance, out failure) && instance != null)
                {
                    failure = null;
                    return true;
                }

                // Next the text is tried as a fresh field. If that also fails, the failure message
                // from Parse is replaced with a generic one.
                if (Parse(text, out instance, out failure))
                    return true;

                failure = "Field could not be modified.";
                return false;
            }
            catch (Exception x)
            {
                instance = null;
                // Any exception thrown while parsing becomes a failed result that carries the
                // exception's message.
                failure = x.Message;
                return false;
            }
        }

        #endregion

        #region transformation

        public override object Transform(Field instance, Transform matrix)
        {
            // The field is wrapped, together with the matrix, in a TransformField rather than
            // changed.
            return new TransformField(instance, matrix);
        }

        #endregion
    }
}
