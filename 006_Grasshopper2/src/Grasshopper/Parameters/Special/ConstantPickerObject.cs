/*
 * Defines an item-access parameter whose persistent data is the value of one constant chosen from
 * the global constant list. Assigning the constant rebuilds the persistent data, expires the
 * parameter and starts the document's solution; the attributes' menu assigns it this way. Files
 * store only the constant's nomen, and loading resolves it back to a constant by name.
 */
using Grasshopper.Parameters.Special;
using GrasshopperIO;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.InputPanel;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.UI;
using Grasshopper.UI.Toolbars;
using Grasshopper.Maths;

namespace Grasshopper.Parameters.Special
{
    /// <summary>
    /// A constant picker allows the user to select a predefined constant value from a menu. The selected value is stored as the persistent data of the parameter.
    /// </summary>
    [IoId("00000000-51d2-4352-8323-c2aa593ed027")]
    public sealed class ConstantPickerObject : Parameter, ISolutionPriority
    {
        public ConstantPickerObject()
          : this(userName: "con", Constants.DefaultPi)
        { }

        public ConstantPickerObject(string userName, Constant constant) : base(
            nomen: new Nomen("Constant Picker", "A picker for predefined constant values.", "Params", "Input", 2, Rank.Obscure),
            access: Access.Item)
        {
            this.UserName = userName;
            Constant = constant;
        }

        protected override IAttributes CreateAttributes()
        {
            return new ConstantPickerAttributes(this);
        }
        public override void AppendToInputPanel(InputPanel panel)
        {
            AppendUserNameInput(panel);
        }
        Constant? _constant;
        public Constant Constant
        {
            // A null field falls back to the constant found under the name "Pi".
            get => _constant ?? Constants.TryFind("Pi");
            set
            {
                _constant = value ?? Constants.TryFind("Pi");
                // The constant named "Null" stores a single null pear instead of a value; any
                // other constant stores its Value as the only item of the persistent tree.
                if (Constant.Nomen.Name == "Null")
                {
                    PersistentDataWeak = Garden.ITreeFromIPears(new[]
                    {
                        Pear<object>.Null
                    });
                }
                else
                {
                    PersistentDataWeak = Garden.ITreeFromIPears(new[]
                        {
                            _constant.Value
                        });
                }

                Expire();
                Document?.Solution.Start();
            }
        }

        /// <summary>
        /// Only the stored nomen is read back, and its name is looked up in the constant list; a
        /// null lookup result makes the setter substitute Pi.
        /// </summary>
        public ConstantPickerObject(IReader reader) : base(reader)
        {
            var nomen = reader.Storable<Nomen>("Constant");
            Constant = Constants.TryFind(nomen.Name);
        }
        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Storable("Constant", Constant.Nomen);
        }
    }
}
