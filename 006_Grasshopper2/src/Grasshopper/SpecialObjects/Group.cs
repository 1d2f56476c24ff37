/*
 * Implements a canvas group: a document object that records the instance ids of other objects as
 * its content, carries its own pins and a colour family, and round-trips all three through IReader
 * and IWriter. Content changes go through AddContent and RemoveContent, which lock on the group,
 * refuse ids that would nest a group inside itself or that belong to one of its own pins, and
 * reassign the id array rather than resizing it. Membership queries walk nested groups through the
 * document's FindGroup. The input panel adds buttons that add or remove the current selection,
 * plus a three-row colour picker.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper.Doc;
using Grasshopper.Doc.Actions;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.Parameters;
using Grasshopper.Properties;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Toolbar;
using GrasshopperIO;

namespace Grasshopper.SpecialObjects
{
    [IoId("00000000-a510-4750-84a8-2494cf1a3b17")]
    public sealed class Group : DocumentObject, IGuidAware, IPinCushion
    {
        /// <summary>
        /// Result of ValidateGroupContent. AddContent refuses only NestedGroup and AttachedPin, so
        /// Untestable, which is returned when there is no document yet, still lets an id in.
        /// </summary>
        private enum GroupValidity
        {
            Valid,

            Untestable,

            NestedGroup,
            AttachedPin
        }


        /// <summary>
        /// Ids of the grouped objects. Entries may name objects that are no longer in the document;
        /// Content skips those when it resolves them.
        /// </summary>
        private Guid[] _contentIds = new Guid[0];

        /// <summary>
        /// A new group starts with its own pin collection and the Teal family. The other
        /// constructors either chain here or set both themselves.
        /// </summary>
        public Group() : base(new UI.Nomen("Group", "A grouping frame around a set of objects.", "Params", "Util", 1, UI.Rank.Obscure))
        {
            Pins = new Pins(this);
            GroupColour = OpenColor.Family.Teal;
        }

        /// <summary>
        /// Ids are passed one by one through AddContent, so duplicates are dropped. Until a
        /// document is set, the nesting check in ValidateGroupContent cannot run.
        /// </summary>
        public Group(OpenColor.Family colour, params Guid[] content) : this()
        {
            GroupColour = colour;
            foreach (var id in content)
                AddContent(id);
        }

        public Group(OpenColor.Family colour, params IDocumentObject[] content)
            : this(colour, content.Convert(obj => obj.InstanceId))
        { }

        /// <summary>
        /// Restores the state written by Store. A missing or null Content item leaves an empty
        /// array, a missing Pins reader gives fresh pins, and a missing or unparsable colour name
        /// falls back to Teal.
        /// </summary>
        public Group(IReader reader) : base(reader)
        {
            if (reader.HasItem("Content"))
                _contentIds = reader.GuidArray("Content") ?? new Guid[0];

            var reader1 = reader.FindReader("Pins");
            if (reader1 != null) Pins = new Pins(this, reader1);
            else Pins = new Pins(this);

            GroupColour = OpenColor.Family.Teal;
            if (reader.HasItem("GroupColour") && Enum.TryParse(reader.String("GroupColour"), out OpenColor.Family family))
                GroupColour = family;
        }

        public override void Store(IWriter writer)
        {
            base.Store(writer);

            writer.GuidArray("Content", _contentIds);
            writer.Storable("Pins", Pins);

            // The colour is saved as the enum member name so that the reading constructor can
            // parse it back with Enum.TryParse.
            writer.String("GroupColour", GroupColour.ToString());
        }

        protected override IAttributes CreateAttributes()
        {
            return new GroupAttributes(this);
        }

        public IEnumerable<Guid> SupportedPins => ObjectProxies.Pins;
        public Pins Pins { get; }
        public override ObjectSolutionState State => ObjectSolutionState.Irrelevant;
        /// <summary>
        /// Builds a new connectivity record that holds only this group's id, each time the property
        /// is read.
        /// </summary>
        public override IObjectConnectivity Connectivity => new ObjectConnectivity(InstanceId);

        public OpenColor.Family GroupColour { get; set; }

        public override void AppendToInputPanel(InputPanel panel)
        {
            AppendUserNameInput(panel);
            AppendContentModifiers(panel);
            AppendDisplayModifiers(panel);
        }


        private void AppendContentModifiers(InputPanel panel)
        {
            using (panel.BeginCategory("Name"))
            {
                var bar = new Bar();
                var onnmInc = new UI.Nomen("Add Selection", "Add all selected objects to this group.",
                    "Content", "Content");

                var onnmExc = new UI.Nomen("Remove Selection", "Remove all selected objects from this group.",
                    "Content", "Content");

                var butInc = bar.AddPushButton(StandardIcons.Add(), onnmInc, AddSelection);
                var butExc = bar.AddPushButton(StandardIcons.Delete(), onnmExc, RemoveSelection);

                // Both enabled states are computed once here, from whatever is selected while the
                // panel is being built.
                butInc.Enabled = IncludeEnabled();
                butExc.Enabled = ExcludeEnabled();

                bar.Style = bar.Style.WithCategories();
                panel.Add(new BarControl(bar));

                void AddSelection()
                {
                    var doc = Document;
                    if (doc == null) return;

                    // Each selected object is checked again for Selected and for qualification,
                    // and objects that fail are skipped silently. Attributes and display are
                    // refreshed once, after the loop.
                    foreach (var obj in doc.Objects.SelectedObjects)
                        if (obj.Selected && QualifiesForContentInclusion(doc, obj.InstanceId))
                            AddContent(obj.InstanceId);

                    Attributes.Invalidate();
                    OnDisplayChanged();
                }

                void RemoveSelection()
                {
                    var doc = Document;
                    if (doc == null) return;

                    foreach (var obj in doc.Objects.SelectedObjects)
                        if (obj.Selected && QualifiesForContentExclusion(doc, obj.InstanceId))
                            RemoveContent(obj.InstanceId);

                    Attributes.Invalidate();
                    OnDisplayChanged();
                }

                // Returns true as soon as one selected object could be added. A null document
                // disables the button.
                bool IncludeEnabled()
                {
                    var doc = Document;
                    if (doc == null) return false;

                    foreach (var obj in doc.Objects.SelectedObjects)
                        if (QualifiesForContentInclusion(doc, obj.InstanceId))
                            return true;

                    return false;
                }

                bool ExcludeEnabled()
                {
                    var doc = Document;
                    if (doc == null) return false;

                    foreach (var obj in doc.Objects.SelectedObjects)
                        if (QualifiesForContentExclusion(doc, obj.InstanceId))
                            return true;

                    return false;
                }
            }
        }

        private void AppendDisplayModifiers(InputPanel panel)
        {
            // Twelve families are laid out in three bars of four, with index i going to bar i / 4.
            // For example, Blue at i = 4 opens the second row and Yellow at i = 11 ends the third.
            var families = new OpenColor.Family[]
            {
                OpenColor.Family.Lime,
                OpenColor.Family.Green,
                OpenColor.Family.Teal,
                OpenColor.Family.Cyan,
                OpenColor.Family.Blue,
                OpenColor.Family.Indigo,
                OpenColor.Family.Violet,
                OpenColor.Family.Grape,
                OpenColor.Family.Pink,
                OpenColor.Family.Red,
                OpenColor.Family.Orange,
                OpenColor.Family.Yellow
            };
            var buttons = new PushOption[families.Length];
            var bars = new Bar[]
            {
                new Bar(), new Bar(), new Bar()
            };
            using (panel.BeginCategory("Display"))
            {
                for (var i = 0; i < families.Length; i++)
                {
                    var family = families[i];
                    var onnm = new UI.Nomen(
                        $"{family}",
                        $"Set the group colour to '{family}'.",
                        "Group Colour", $"{i / 4}");

                    // Each option starts on only if it matches the current GroupColour. The
                    // handler captures the whole buttons array, which is fully filled by the time
                    // the panel can be clicked.
                    buttons[i] = bars[i / 4].AddPushOption(null, onnm,
                        GroupColour == family,
                        state =>
                        {
                            // Switching one option on turns every other option off, across all
                            // three bars. All bars are then redrawn, because the buttons that
                            // changed may sit on different rows.
                            if (state)
                            {
                                for (var j = 0; j < families.Length; j++)
                                {
                                    if (families[j] == family)
                                        continue;
                                    buttons[j].SetState(false);
                                }
                            }

                            foreach (var bar in bars)
                                bar.Control?.ScheduleRedraw();

                            GroupColour = family;
                            OnDisplayChanged();
                        });

                    buttons[i].OnColour = OpenColor.Create(family, 4);
                    buttons[i].OffColour = OpenColor.Create(family, 9);

                    buttons[i].Optional = false;
                }

                foreach (var bar in bars)
                {
                    bar.Style = bar.Style.WithoutCategories();
                    bar.ElementHeight = 16;
                    panel.Add(new BarControl(bar));
                }
            }
        }

        /// <summary>
        /// Returns false when ValidateGroupContent refuses the id or the id is already present.
        /// Otherwise it invalidates the attributes and appends the id. The lock serialises this
        /// method with RemoveContent.
        /// </summary>
        public bool AddContent(Guid id)
        {
            lock (this)
            {
                var validity = ValidateGroupContent(id);
                if (validity == GroupValidity.NestedGroup || validity == GroupValidity.AttachedPin)
                    return false;

                if (_contentIds == null)
                    _contentIds = new[] { id };
                else
                {
                    if (_contentIds.FirstIndexOf(id) >= 0)
                        return false;
                }

                Attributes.Invalidate();
                _contentIds = _contentIds.Append(id);
                return true;
            }
        }

        /// <summary>
        /// Removes the first matching index, which is the only one because AddContent rejects
        /// duplicates. Returns false when the id is absent or the array is null.
        /// </summary>
        public bool RemoveContent(Guid id)
        {
            lock (this)
            {
                if (_contentIds == null)
                    return false;

                var index = _contentIds.FirstIndexOf(id);
                if (index < 0)
                    return false;

                Attributes.Invalidate();
                _contentIds = _contentIds.RemoveAt(index);
                return true;
            }
        }

        /// <summary>
        /// The checks run in order. An id of one of this group's own pins is refused even without a
        /// document, and without a document nothing further can be tested. After that, the group
        /// itself, or any group already containing this group at some depth, would create a
        /// containment cycle.
        /// </summary>
        private GroupValidity ValidateGroupContent(Guid id)
        {
            foreach (var pin in Pins.AboveAndBelow)
                if (pin.InstanceId == id)
                    return GroupValidity.AttachedPin;

            var doc = Document;
            if (doc == null)
                return GroupValidity.Untestable;

            if (id == InstanceId)
                return GroupValidity.NestedGroup;

            // Example: if group B contains group A, then adding B to A finds B,
            // B.IsContentRecursive(A) returns true, and the add is refused.
            var grp = doc.Objects.FindGroup(id);
            if (grp != null && grp.IsContentRecursive(InstanceId))
                return GroupValidity.NestedGroup;

            return GroupValidity.Valid;
        }

        public bool IsContent(Guid objectId)
        {
            for (var i = 0; i < _contentIds.Length; i++)
                if (_contentIds[i] == objectId)
                    return true;

            return false;
        }

        /// <summary>
        /// Performs a depth-first search through the content ids that resolve to groups in the
        /// document. Without a document, only direct content is checked. The search ends only if
        /// groups do not contain each other in a cycle, which is what AddContent's nesting check
        /// guards against.
        /// </summary>
        public bool IsContentRecursive(Guid objectId)
        {
            if (IsContent(objectId))
                return true;

            var doc = Document;
            if (doc != null)
            {
                for (var i = 0; i < _contentIds.Length; i++)
                {
                    var grp = doc.Objects.FindGroup(_contentIds[i]);
                    if (grp == null)
                        continue;

                    if (grp.IsContentRecursive(objectId))
                        return true;
                }
            }

            return false;
        }

        public IEnumerable<Guid> ContentIds => _contentIds;

        /// <summary>
        /// Resolves ids lazily against the document and skips ids that no longer exist. With no
        /// document, iterating yields nothing. The array reference is taken first, so an AddContent
        /// or RemoveContent that reassigns the field does not change the array an ongoing iteration
        /// walks.
        /// </summary>
        public IEnumerable<IDocumentObject> Content
        {
            get
            {
                var ids = _contentIds;
                if (ids == null)
                    yield break;

                var doc = Document;
                if (doc == null)
                    yield break;

                for (var i = 0; i < ids.Length; i++)
                {
                    var obj = doc.Objects.Find(ids[i]);
                    if (obj != null)
                        yield return obj;
                }
            }
        }

        /// <summary>
        /// Expiring the group itself does nothing. ExpireDueToPin below passes pin-driven expiry on
        /// to the content.
        /// </summary>
        public override void Expire()
        { }

        /// <summary>
        /// Looks at each content object that is a pin cushion supporting the given pin type and has
        /// no pin of that type of its own. Such an object is expired, or, if it is a subgroup, the
        /// same rule is applied again one level down. Objects with their own pin of that type are
        /// left alone.
        /// </summary>
        public void ExpireDueToPin(Guid pinTypeId)
        {
            foreach (var obj in Content)
            {
                if (!(obj is IPinCushion cushion))
                    continue;

                foreach (var p in cushion.SupportedPins)
                {
                    if (p != pinTypeId)
                        continue;

                    if (cushion.Pins.IsPinned(pinTypeId, out _))
                        continue;

                    if (obj is Group subgroup)
                        subgroup.ExpireDueToPin(pinTypeId);
                    else obj.Expire();
                }
            }
        }

        #region IGuidAware Members

        /// <summary>
        /// Rewrites content ids after an id remapping, leaving ids that are absent from the map
        /// unchanged. It edits the existing array in place and takes no lock.
        /// </summary>
        void IGuidAware.ApplyIdMap(Dictionary<Guid, Guid> map)
        {
            for (var i = 0; i < _contentIds.Length; i++)
                if (map.TryGetValue(_contentIds[i], out var newId))
                    _contentIds[i] = newId;
        }

        #endregion

        #region input panel UI stuff

        /// <summary>
        /// Mirrors ValidateGroupContent for the panel buttons. It also refuses ids that are already
        /// members, ids that no longer resolve, and pins already attached to this group.
        /// </summary>
        private bool QualifiesForContentInclusion(Document doc, Guid id)
        {
            if (InstanceId == id)
                return false;

            if (IsContent(id))
                return false;

            var obj = doc.Objects.Find(id);
            if (obj == null)
                return false;

            if (obj is IPin pin)
            {
                if (Pins.IsPinned(pin, out _))
                    return false;
            }

            if (obj is Group grp)
            {
                // Don't allow recursive containment.
                if (grp.IsContentRecursive(InstanceId))
                    return false;
            }

            return true;
        }

        private bool QualifiesForContentExclusion(Document doc, Guid id)
        {
            // Only direct members can be removed; members of nested groups do not qualify.
            if (!IsContent(id))
                return false;

            return true;
        }

        #endregion
    }
}
