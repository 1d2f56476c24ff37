using System;
using System.Collections.Generic;
using System.Text;
using Eto.Forms;
using Grasshopper2;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.InputPanel;
using GrasshopperIO;

namespace MetaComponents.Create;

/// <summary>Parameter for inputting multiple display related values.</summary>
[IoId("00000000-f19c-4d18-8852-f0685549101a")]
[Author("ObleDor")]
public sealed class DisplayMetaObject : Parameter<MetaData>
{
	/// <summary>
	/// Holds the properties that are written into the result. It is persisted as a comma-separated
	/// list of enum names under the "Visibility" custom value.
	/// </summary>
	private readonly HashSet<DisplayProperty> _visible = new HashSet<DisplayProperty>();
	private Colour _colour;
	private int _symbol;
	private Angle _angle;
	private double _size;
	private double _stroke;
	private double _dashes;
	private Colour _diffuse;
	private double _glow;

	/// <summary>Creates a new instance with a default display name.</summary>
	public DisplayMetaObject()
		: this("dis") { }

	/// <summary>Creates a new instance with a custom display name.</summary>
	public DisplayMetaObject(string userName)
		: base(new Nomen("Display Properties", "Manually pick display related meta data.", "Data", "Meta", 120,
			Rank.Normal))
	{
		UserName = userName;
		LoadPropertiesFromCustomValues();
	}

	/// <summary>Initializes a new instance from IO reader.</summary>
	public DisplayMetaObject(IReader reader)
		: base(reader) =>
		LoadPropertiesFromCustomValues();

	/// <inheritdoc />
	protected override IAttributes CreateAttributes() =>
		new DisplayMetaAttributes(this);

	/// <summary>Load all visible properties from custom values.</summary>
	internal void LoadPropertiesFromCustomValues()
	{
		// Only Colour is visible when nothing is stored. The names are matched case-insensitively,
		// and an unknown name makes Enum.Parse throw.
		var visiblePropertyNames =
			CustomValues.Get("Visibility", $"{DisplayProperty.Colour}")
				.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		// Clear first so a reload replaces the set rather than merging into it.
		this._visible.Clear();
		foreach (string propertyName in visiblePropertyNames)
		{
			object property = Enum.Parse(typeof(DisplayProperty), propertyName, true);
			_visible.Add((DisplayProperty)property);
		}

		// The defaults here decide what a fresh or older file shows until the user edits a value.
		_colour = CustomValues.Get("MetaColour", Colour.FromEto(OpenColor.Lime7));
		_stroke = CustomValues.Get("MetaStroke", 2.0);
		_dashes = CustomValues.Get("MetaDashes", 4.0);
		_symbol = CustomValues.Get("MetaSymbol", 4);
		_size = CustomValues.Get("MetaSize", 8.0);
		_angle = CustomValues.Get("MetaAngle", Angle.FromDegrees(0.0));
		_diffuse = CustomValues.Get("MetaDiffuse", Colour.FromEto(OpenColor.Lime5));
		_glow = CustomValues.Get("MetaGlow", 0.2);
	}

	/// <inheritdoc />
	public override void AppendToInputPanel(InputPanel panel) =>
		AppendUserNameInput(panel);

	/// <summary>Is a particular property visible.</summary>
	internal bool IsVisible(DisplayProperty property) =>
		_visible.Contains(property);

	/// <summary>Toggles visibility of a particular property.</summary>
	internal void ToggleVisibility(DisplayProperty property)
	{
		// HashSet.Add returns false when the item is already present, so one call both adds a
		// missing property and removes a present one.
		if (!_visible.Add(property)) _visible.Remove(property);

		// The order of the joined names follows the set's enumeration, not AllProperties. That is
		// harmless, since loading only tests membership.
		var sb = new StringBuilder();
		foreach (var visibleProperty in _visible)
		{
			if (sb.Length > 0) sb.Append(',');
			sb.Append(visibleProperty.ToString());
		}

		CustomValues.Set("Visibility", sb.ToString());
		// The output depends on which properties are visible, so the solution must be expired for
		// the change to show.
		Document?.Solution.DelayedExpire(this);
	}

	/// <summary>Colour to insert into the result when applicable.</summary>
	public Colour MetaColour
	{
		get => _colour;
		// The assignment expression updates the field and the stored custom value in one step,
		// which keeps them equal. Later loads then reproduce the value.
		set => CustomValues.Set("MetaColour", _colour = value);
	}

	/// <summary>Symbol shape to insert into the result when applicable.</summary>
	public int MetaSymbol
	{
		get => _symbol;
		set => CustomValues.Set("MetaSymbol", _symbol = value);
	}

	/// <summary>Symbol orientation to insert into the result when applicable.</summary>
	public Angle MetaAngle
	{
		get => _angle;
		set => CustomValues.Set("MetaAngle", _angle = value);
	}

	/// <summary>Visual size to insert into the result when applicable.</summary>
	public double MetaSize
	{
		get => _size;
		set => CustomValues.Set("MetaSize", _size = value);
	}

	/// <summary>Precise visual width to insert into the result when applicable.</summary>
	public double MetaStroke
	{
		get => _stroke;
		set => CustomValues.Set("MetaStroke", _stroke = value);
	}

	/// <summary>Visual cutouts to insert into the result when applicable.</summary>
	public double MetaDashes
	{
		get => _dashes;
		set => CustomValues.Set("MetaDashes", _dashes = value);
	}

	/// <summary>Polygon mesh render diffuse colour to insert into the result when applicable.</summary>
	public Colour MetaDiffuse
	{
		get => _diffuse;
		set => CustomValues.Set("MetaDiffuse", _diffuse = value);
	}

	/// <summary>Visual emissivity to insert into the result when applicable.</summary>
	public double MetaGlow
	{
		get => _glow;
		set => CustomValues.Set("MetaGlow", _glow = value);
	}

	/// <inheritdoc />
	protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
	{
		// Each visible property adds one entry. With nothing visible the output is a single empty
		// record, not an empty tree.
		MetaData result = MetaData.Empty;
		if (IsVisible(DisplayProperty.Colour))
			result = result.Add(StandardNames.Display.Colour, this.MetaColour);
		if (IsVisible(DisplayProperty.Stroke))
			result = result.Add(StandardNames.Display.Stroke, this.MetaStroke);
		if (IsVisible(DisplayProperty.Dashes))
			result = result.Add(StandardNames.Display.Dashes, this.MetaDashes);
		if (IsVisible(DisplayProperty.Symbol))
			result = result.Add(StandardNames.Display.Symbol, this.MetaSymbol);
		if (IsVisible(DisplayProperty.Size))
			result = result.Add(StandardNames.Display.Size, this.MetaSize);
		if (IsVisible(DisplayProperty.Angle))
			result = result.Add(StandardNames.Display.SymbolAngle, this.MetaAngle);
		if (IsVisible(DisplayProperty.Diffuse))
			result = result.Add(StandardNames.Display.Diffuse, this.MetaDiffuse);
		if (IsVisible(DisplayProperty.Glow))
			result = result.Add(StandardNames.Display.Glow, this.MetaGlow);

		// The result is always one item, whatever the intermediate result held.
		Tree<MetaData> tree = Garden.TreeFromList(new[] { result }, null, null);
		intermediateResult.SetTree(tree);
		return intermediateResult;
	}

	internal IEnumerable<DisplayProperty> VisibleProperties => this._visible;

	internal int VisibleCount => this._visible.Count;

	/// <summary>
	/// This fixed order is the canonical listing of properties, and it matches the order entries
	/// are added in ProcessResult.
	/// </summary>
	internal static IEnumerable<DisplayProperty> AllProperties
	{
		get
		{
			yield return DisplayProperty.Colour;
			yield return DisplayProperty.Stroke;
			yield return DisplayProperty.Dashes;
			yield return DisplayProperty.Symbol;
			yield return DisplayProperty.Size;
			yield return DisplayProperty.Angle;
			yield return DisplayProperty.Diffuse;
			yield return DisplayProperty.Glow;
		}
	}
}
