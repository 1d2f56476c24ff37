/*
 * Collects the GH2 objects produced while upgrading a single GH1 object, so an upgrader can build
 * a small network and hand it back as one IDocumentObject. Callers register objects under names
 * with Add, then wire and configure them by name through Connect, Extract, AddAngle and the Find
 * overloads; names can carry a "[index]" suffix that picks a component parameter. The Objects
 * getter returns a filtered and deduplicated list, plus a green group when a title was given. The
 * wrapper itself never computes, and it throws if it is ever placed into a document.
 */
using Grasshopper2.Components;
using Grasshopper2.Diagnostics;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.SpecialObjects;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using GrasshopperIO;
using System;
using OCD = Grasshopper2.Doc.OCD;

namespace Grasshopper2.Doc
{
    /// <summary>
    /// Used for upgrade purposes. Do not use directly. A MultiObjectWrapper acts as a container
    /// for new or emitted objects while upgrading. 
    /// </summary>
    public sealed class MultiObjectWrapper : DocumentObject
    {
        /// <summary>
        /// Holds objects in the order they were added and may contain nulls or repeats; only the
        /// Objects getter filters them.
        /// </summary>
        private IDocumentObject[] _objects;

        /// <summary>
        /// Initializes a MultiObjectWrapper. 
        /// </summary>
        /// <param name="title"></param>
        /// <param name="objects"></param>
        public MultiObjectWrapper(string title, params IDocumentObject[] objects)
            : base(UI.Nomen.Empty)
        {
            // The title lives in CustomValues rather than a field; the Objects getter reads it
            // back to decide whether to build a group.
            if (string.IsNullOrWhiteSpace(title) == false)
            {
                CustomValues.Set("Title", title);
            }

            // A null or empty params array becomes an empty array, so Append and the loops below
            // never see null.
            if (objects.IsNullOrEmpty())
            {
                _objects = new IDocumentObject[] { };
            }
            else
            {
                _objects = objects;
            }

            // Subscribed here so that any later move into a real document raises an
            // UpgradeException.
            DocumentChanged += DocumentChangedHandler;
        }

        /// <summary>
        /// Gets the encapsulated objects. 
        /// </summary>
        public IDocumentObject[] Objects
        {
            get
            {
                // Removals and the appended group are reassigned to result, never to _objects, so
                // repeated reads start from the same stored list.
                IDocumentObject[] result = _objects.Duplicate();

                // Cleanup nulls or irrelevant objects

                for (var i = result.Length - 1; i >= 0; i--)
                {
                    // The loop walks backwards so that removing index i leaves the indices still
                    // to be visited unchanged; objects whose FoundingObject is not themselves are
                    // dropped.
                    if (result[i] == null || !ReferenceEquals(result[i], result[i].FoundingObject))
                        result = result.RemoveAt(i);
                }

                // Cleanup duplicate entries. 

                for (var outer = result.Length - 1; outer > 0; outer--)
                    for (var inner = outer - 1; inner >= 0; inner--)
                        if (ReferenceEquals(result[outer], result[inner]))
                        {
                            // The later copy is removed and the earliest kept, e.g. [A, B, A]:
                            // outer=2 matches inner=0, index 2 goes and [A, B] remains.
                            result = result.RemoveAt(outer);
                            break;
                        }

                // Build group if so desired. 

                var title = CustomValues.Get("Title", string.Empty);

                // The group wraps the filtered objects and is appended last, so it is never one of
                // its own members.
                if (string.IsNullOrWhiteSpace(title) == false)
                {
                    var group = new GroupObject(OpenColor.Family.Green, result)
                    {
                        UserName = title
                    };
                    result = result.Append(group);
                }

                return result;
            }
        }

        /// <summary>
        /// The name is stored under the key "MultiObjectWrapperName"; a blank name leaves the
        /// object unnamed, and if names repeat, the Find overloads return the first match.
        /// </summary>
        public void Add(string name, IDocumentObject obj)
        {
            if (string.IsNullOrWhiteSpace(name) == false)
            {
                obj.CustomValues.Set(nameof(MultiObjectWrapper) + "Name", name);
            }

            _objects = _objects.Append(obj);
        }
        
        /// <summary>
        /// A suffix on source picks an output and a suffix on target picks an input, e.g.
        /// Connect("A[1]", "B[0]") wires output 1 of A to input 0 of B. An object that is itself an
        /// IParameter is used directly and its suffix is ignored.
        /// </summary>
        public void Connect(string source, string target, OCD.Fixed fix = OCD.Fixed.Left, int verticalMotion = 0)
        {
            source = ParseName(source, out var inputIndex);
            target = ParseName(target, out var outputIndex);

            var sourceObj = Find(source);
            var targetObj = Find(target);

            var sourceParam = sourceObj as IParameter ?? Find(source, inputIndex);
            var targetParam = targetObj as IParameter ?? Find(outputIndex, target);

            Connections.Connect(sourceParam, targetParam, null);

            // For visualization only.
            OCD.AlignObjects(sourceParam, targetParam, OCD.Fixed.Left);

            // fix only decides which object is shifted: Fixed.Right moves the source object,
            // anything else moves the target object.
            if (verticalMotion != 0)
            {
                if (fix == OCD.Fixed.Right)
                    sourceObj.Attributes.Move(0, verticalMotion);
                else
                    targetObj.Attributes.Move(0, verticalMotion);
            }
        }

        /// <summary>
        /// For example, "Mult[2]" gives "Mult" and index 2, while a name without a trailing "]" is
        /// returned unchanged with index -1. A non-numeric suffix makes int.Parse throw.
        /// </summary>
        private string ParseName(string name, out int index)
        {
            index = -1;

            if (name.EndsWith("]"))
            {
                var i = name.LastIndexOf('[');
                index = int.Parse(name.Substring(i + 1, name.Length - i - 2));
                name = name.Substring(0, i);
            }

            return name;
        }

        /// <summary>
        /// Finds the named output and transfers the settings of the source onto it. 
        /// If the source has modifiers or an expression, a new parameter of the same 
        /// type is connected to the output and receives the settings instead.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="source"></param>
        public IParameter Extract(string name, IGH_Param source)
        {
            var modifiers = source.Modifiers;
            var expression = source.Expression;

            name = ParseName(name, out var index);
            var target = Find(name, index);

            // A helper parameter is tried only when the GH1 parameter carries modifiers or an
            // expression. If no IO id exists for the target's type, or nothing is emitted for it,
            // the settings go onto the target itself.
            if (modifiers.IsEmpty == false || string.IsNullOrWhiteSpace(expression) == false)
            {
                var type = target.GetType();

                if (IO.TryGetIoId(type, out var id, false))
                {
                    var sliderParam = ObjectProxies.TryEmit<IParameter>(id);
                    if (sliderParam != null)
                    {
                        // The helper is registered without a name, so the name-based Find
                        // overloads never return it.
                        Add(null, sliderParam);

                        source.Transfer(sliderParam);
                        // The found output feeds the helper, which then carries the transferred
                        // modifiers or expression.
                        Connections.Connect(target, sliderParam, null);
                        
                        OCD.AlignObjects(target, sliderParam, OCD.Fixed.Left);
                        
                        return sliderParam;
                    }
                }
            }

            source.Transfer(target);
            return target;
        }

        /// <summary>
        /// Returns the first object whose stored name equals name, or null if none matches. Objects
        /// added without a name are stored as string.Empty.
        /// </summary>
        public IDocumentObject Find(string name)
        {
            var objs = _objects;

            for (var i = 0; i < objs.Length; i++)
            {
                var obj = objs[i];

                if (string.Equals(obj.CustomValues.Get(nameof(MultiObjectWrapper) + "Name", string.Empty), name))
                {
                    return obj;
                }
            }

            return null;
        }

        /// <summary>
        /// Argument order tells the overloads apart: (name, index) returns an output and (index,
        /// name) returns an input. A named object that is not a Component is skipped, so the result
        /// is null.
        /// </summary>
        public IParameter Find(string name, int outputIndex)
        {
            var objs = _objects;

            for (var i = 0; i < objs.Length; i++)
            {
                var obj = objs[i];

                if (obj is Component container)
                {
                    if (string.Equals(obj.CustomValues.Get(nameof(MultiObjectWrapper) + "Name", string.Empty), name))
                    {
                        return container.Parameters.Output(outputIndex);
                    }
                }
            }

            return null;
        }

        public IParameter Find(int inputIndex, string name)
        {
            var objs = _objects;

            for (var i = 0; i < objs.Length; i++)
            {
                var obj = objs[i];

                if (obj is Component container)
                {
                    if (string.Equals(obj.CustomValues.Get(nameof(MultiObjectWrapper) + "Name", string.Empty), name))
                    {
                        return container.Parameters.Input(inputIndex);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Adds an angle component. Chosen version depends on whether we're working
        /// in degrees or in radians. 
        /// </summary>
        public Component AddAngle(string name, IGH_Param source)
        {
            // The first Guid is used unless the GH1 object reports UseDegrees as true, in which
            // case the second is used.
            var found = new System.Guid("00000000-D78A-4771-9C11-7FF4B7D3B668");

            try
            {
                dynamic dynamicParamGh1 = source.UnderlyingObject;

                // UseDegrees is read through dynamic; the empty catch swallows any binding
                // failure, leaving the first Guid chosen.
                if (dynamicParamGh1.UseDegrees)
                {
                    found = new System.Guid("00000000-F423-4FFE-AAF2-D1B8A024B445");
                }
            }
            catch { }

            var item = ObjectProxies.FindById(found)?.Emit(null) as Component;

            if (item != null)
            {
                name = ParseName(name, out var index);
                // Here the suffix selects an input of the named component, which receives output 0
                // of the new angle component.
                var target = Find(index, name);

                // The GH1 settings land on input 0 of the angle component rather than on the
                // target input.
                source.Transfer(item.Parameters.Input(0));
                Connections.Connect(item.Parameters.Output(0), target, null);

                OCD.AlignObjects(item, target, OCD.Fixed.Right);
                
                return item;
            }

            return null;
        }
        
        public override ObjectSolutionState State { get { return ObjectSolutionState.Irrelevant; } }

        private void DocumentChangedHandler(object sender, ObjectDocumentEventArgs e)
        {
            // Only a non-null NewDocument triggers the error, so detaching from a document is
            // allowed.
            if (e.NewDocument != null)
            {
                var msg = "MultiObjectWrapper objects may never be added to documents.";

                Logger.Add(Level.Error, msg);
                throw new UpgradeException(msg);
            }
        }

        public override IObjectConnectivity Connectivity
        {
            // A fresh connectivity object is built on every read from the wrapper's InstanceId.
            get { return new ObjectConnectivity(InstanceId); }
        }

        public override SolutionData Compute(Solution solution, CallStack stack)
        {
            // Wrappers should never be compute-able. 

            return null;
        }

        public override void Expire()
        {
        }

        protected override IAttributes CreateAttributes()
        {
            return new LocalAttributes(this);
        }
        
        #region Attributes

        private sealed class LocalAttributes : Attributes<MultiObjectWrapper>
        {
            public LocalAttributes(MultiObjectWrapper owner)
                : base(owner)
            {
                // The fixed 30 by 30 bounds persist because Layout and InvalidateLayout do
                // nothing.
                Bounds = new global::Eto.Drawing.RectangleF(0, 0, 30, 30);
            }

            protected override void Draw(Context context, Skin skin, Capsule capsule)
            {
                context.Graphics.DrawShape(capsule.Slab, OpenColor.Grape6);
            }

            public override void InvalidateLayout()
            {
            }

            public override void Layout(Shape shape)
            {
            }

            protected override void PivotMoved(global::Eto.Drawing.PointF oldPivot, global::Eto.Drawing.PointF newPivot)
            {
                base.PivotMoved(oldPivot, newPivot);
            }
        }

        #endregion
    }
}
