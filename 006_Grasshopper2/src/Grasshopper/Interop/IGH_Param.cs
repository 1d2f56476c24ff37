/*
 * Wraps an underlying object and reads its parameter settings (source wiring, optional flag, data
 * mapping, expression), returning a neutral default whenever reading the wrapped object throws.
 * The Transfer methods copy those settings onto an IParameter. Most steps first check CustomValues
 * for a DoNotUpgrade marker: if it is present, they delete it and skip that step, so each marker
 * works only once. Persistent data is fetched by passing this wrapper to Grasshopper1.Instance.
 */
using Grasshopper.Data;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using System;
using System.Linq;

namespace Grasshopper.Interop
{
    public sealed class IGH_Param : IGH_DocumentObject
    {
        public IGH_Param(object underlyingObject) : base(underlyingObject)
        {
        }

        /// <summary>
        /// Any exception while reading yields 0, so a failed read looks the same as a parameter
        /// with no sources.
        /// </summary>
        public int SourceCount
        {
            get
            {
                try
                {
                    return UnderlyingObject.SourceCount;
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Counts the wrapped object's Recipients, with 0 on any failure.
        /// </summary>
        public int TargetCount
        {
            get
            {
                try
                {
                    return UnderlyingObject.Recipients.Count;
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Copies the InstanceGuid of each of the first SourceCount entries in Sources. If any
        /// lookup throws, the whole result is an empty array, never a partial one.
        /// </summary>
        public Guid[] SourceIds
        {
            get
            {
                try
                {
                    var count = UnderlyingObject.SourceCount;

                    Guid[] ids = new Guid[count];
                    for (int i = 0; i < count; i++)
                    {
                        ids[i] = UnderlyingObject.Sources[i].InstanceGuid;
                    }
                    return ids;
                }
                catch
                {
                    return new Guid[0];
                }
            }
        }

        public bool Optional
        {
            get
            {
                try
                {
                    return UnderlyingObject.Optional;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// DataMapping is compared as an int: 1 adds flatten, 2 adds grafting, and any other value
        /// adds neither. Reverse and simplify are added independently. A throw partway keeps the
        /// flags already added: for example, mapping 2 and then a failure reading Reverse gives
        /// grafting only.
        /// </summary>
        public Modifiers Modifiers
        {
            get
            {
                var modify = Modifiers.Empty;

                try
                {
                    if ((int)UnderlyingObject.DataMapping == 1) modify = modify.WithFlatten();
                    if ((int)UnderlyingObject.DataMapping == 2) modify = modify.WithGrafting();
                    if (UnderlyingObject.Reverse) modify = modify.WithReverse();
                    if (UnderlyingObject.Simplify) modify = modify.WithSimplify();
                }
                catch { }

                return modify;
            }
        }

        /// <summary>
        /// Blank or whitespace-only text and read failures both come back as null.
        /// </summary>
        public string Expression
        {
            get
            {
                try
                {
                    string expr = UnderlyingObject.Expression;
                    if (!string.IsNullOrWhiteSpace(expr))
                    {
                        return expr;
                    }
                }
                catch { }

                return null;
            }
        }

        /// <summary>
        /// Runs each step in turn, and each step checks its own marker, so one step can be
        /// suppressed without suppressing the others.
        /// </summary>
        public void Transfer(IParameter parameter)
        {
            TransferModifiers(parameter);
            TransferExpression(parameter);
            TransferRequirement(parameter);
            TransferPersistentData(parameter);
            TransferInstanceId(parameter);
        }
        public void TransferRequirement(IParameter parameter)
        {
            try
            {
                // Deleting the marker means a later transfer onto the same parameter will set the
                // requirement.
                if (parameter.CustomValues.IsDefined("DoNotUpgradeRequirement"))
                {
                    parameter.CustomValues.Delete("DoNotUpgradeRequirement");
                }
                else
                {
                    // Because Optional returns false on failure, an unreadable object ends up as
                    // MustExist.
                    if (Optional)
                        parameter.Requirement = Requirement.MayBeMissing;
                    else
                        parameter.Requirement = Requirement.MustExist;
                }
            }
            catch
            {
            }
        }
        public void TransferModifiers(IParameter parameter)
        {
            // Unlike the other steps, this marker check sits outside any try, so an exception from
            // CustomValues reaches the caller.
            if (parameter.CustomValues.IsDefined("DoNotUpgradeModifiers"))
            {
                parameter.CustomValues.Delete("DoNotUpgradeModifiers");
                return;
            }

            var modify = Modifiers.Empty;

            try
            {
                if ((int)UnderlyingObject.DataMapping == 1) modify = modify.WithFlatten();
                if ((int)UnderlyingObject.DataMapping == 2) modify = modify.WithGrafting();
                if (UnderlyingObject.Reverse) modify = modify.WithReverse();
                if (UnderlyingObject.Simplify) modify = modify.WithSimplify();
            }
            catch { }

            // Assigned even when reading failed, so existing modifiers are replaced by Empty or by
            // the partial set.
            parameter.Modifiers = modify;

            // Type-specific flags are copied only for these parameter kinds. Each read is guarded
            // separately, so one failing member does not block the others.
            if (parameter is BooleanParameter boolParam)
            {
                try
                {
                    boolParam.NegateValues = UnderlyingObject.Invert;
                }
                catch { }
            }

            if (parameter is VectorParameter vecParam)
            {
                try
                {
                    vecParam.NormaliseValues = UnderlyingObject.Unitize;
                }
                catch { }
            }

            if (parameter is CurveParameter curveParam)
            {
                try
                {
                    curveParam.NormaliseDomains = UnderlyingObject.Reparameterize;
                }
                catch { }
            }
        }
        public void TransferExpression(IParameter parameter)
        {
            try
            {
                if (parameter.CustomValues.IsDefined("DoNotUpgradeExpression"))
                {
                    parameter.CustomValues.Delete("DoNotUpgradeExpression");
                    return;
                }

                // ExpressionText is bound at run time through dynamic. If the parameter has no
                // settable member of that name, the binder exception is swallowed and nothing
                // changes.
                var expr = Expression;
                if (string.IsNullOrWhiteSpace(expr))
                    expr = null;

                ((dynamic)parameter).ExpressionText = expr;
            }
            catch { }
        }
        public void TransferPersistentData(IParameter parameter)
        {
            try
            {
                if (parameter.CustomValues.IsDefined("DoNotUpgradePersistent"))
                {
                    parameter.CustomValues.Delete("DoNotUpgradePersistent");
                }
                else
                {
                    // Any exception from the call leaves PersistentDataWeak unassigned, and the
                    // marker branch above leaves it untouched too.
                    parameter.PersistentDataWeak = Grasshopper1.Instance.ParameterPersistentData(this);
                }
            }
            catch
            {
            }
        }
    }
}
