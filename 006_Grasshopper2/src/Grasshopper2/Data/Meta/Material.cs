using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Grasshopper2.UI;

namespace Grasshopper2.Data.Meta
{
  /// <summary>
  /// Member order fixes the underlying integer values, so inserting or reordering members changes
  /// which material a stored number maps to.
  /// </summary>
  public enum Material
  {
    // ========================
    // METALS AND ALLOYS
    // ========================
    /// <summary>A general-purpose steel alloy used broadly in buildings for its strength, affordability, and versatility.</summary>
    [UiName("Mild Steel")][UiTint("Gray5")]
    MildSteel,
    /// <summary>Hardened, heat-treated steel used in cutting tools and industrial machinery for its extreme hardness.</summary>
    [UiName("Tool Steel")][UiTint("Gray5")]
    ToolSteel,
    /// <summary>Corrosion-resistant austenitic steel widely used for structural members and building components like railings and facades.</summary>
    [UiName("Stainless 304")][UiTint("Gray5")]
    StainlessSteel304,
    /// <summary>Higher-grade stainless steel with added molybdenum for improved resistance, suited for marine and coastal architecture.</summary>
    [UiName("Stainless 316")][UiTint("Gray5")]
    StainlessSteel316,
    /// <summary>Iron-carbon cast alloy, brittle but cheap and durable; traditionally used for ornate building elements and fencing.</summary>
    [UiName("Cast Iron")][UiTint("Gray7")]
    CastIron,
    /// <summary>Historically notable for its fibrous structure that resists corrosion better than steel; found in heritage buildings.</summary>
    [UiName("Wrought Iron")][UiTint("Gray7")]
    WroughtIron,
    /// <summary>Versatile aluminium alloy with excellent corrosion resistance, widely used in building profiles, cladding, and façades.</summary>
    [UiName("Aluminium 6061")][UiTint("Gray3")]
    Aluminium6061,
    /// <summary>High-strength aluminium alloy with zinc, used in structural aluminium applications where weight savings are critical.</summary>
    [UiName("Aluminium 7075")][UiTint("Gray3")]
    Aluminium7075,
    /// <summary>Pure aluminium with excellent formability and corrosion resistance, used for decorative metalwork and flashing.</summary>
    [UiName("Aluminium 1100")][UiTint("Gray3")]
    Aluminium1100,
    /// <summary>Pure, highly conductive, and ductile metal used in electrical wiring, roofing, and plumbing (copper pipe).</summary>
    [UiName("Copper")][UiTint("Yellow8")]
    Copper,
    /// <summary>Copper-zinc alloy with a warm gold colour, widely used for ornamental metalwork, door handles, and hardware.</summary>
    [UiName("Brass")][UiTint("Yellow7")]
    Brass,
    /// <summary>Copper-tin alloy that weathers to a distinctive green patina; used historically for statues and decorative architectural details.</summary>
    [UiName("Bronze")][UiTint("Yellow6")]
    Bronze,
    /// <summary>Commercially pure titanium used in corrosive environments such as coastal and chemical facilities.</summary>
    [UiName("Titanium (Grade 2)")][UiTint("Gray2")]
    TitaniumGrade2,
    /// <summary>Titanium alloy with aluminium and vanadium offering very high strength-to-weight ratio for demanding structural applications.</summary>
    [UiName("Titanium (Grade 5)")][UiTint("Gray2")]
    TitaniumGrade5,
    /// <summary>Soft, bluish-white metal used in galvanising and as a roofing material, prized for its corrosion resistance.</summary>
    [UiName("Zinc")][UiTint("Gray2")]
    Zinc,
    /// <summary>Dense, malleable heavy metal historically used as a soundproofing and radiation shielding material.</summary>
    [UiName("Lead")][UiTint("Gray2")]
    Lead,
    /// <summary>Lustrous transition metal with excellent corrosion resistance, used in alloys, coatings, and decorative architectural work.</summary>
    [UiName("Nickel")][UiTint("Gray2")]
    Nickel,
    /// <summary>Lightweight metal with good machinability, used in castings and automotive components; reactive in corrosive environments.</summary>
    [UiName("Magnesium")][UiTint("Gray2")]
    Magnesium,

    // ========================
    // PLASTICS
    // ========================
    /// <summary>Tough, impact-resistant thermoplastic widely used for pipes, fittings, and moulded components in building drainage.</summary>
    [UiName("ABS")][UiTint("Blue8")]
    ABS,
    /// <summary>Clear, rigid thermoplastic with excellent optical clarity, widely used as a glazing alternative and for rooflights.</summary>
    [UiName("Acrylic PMMA")][UiTint("Blue8")]
    AcrylicPMMA,
    /// <summary>Strong, impact-resistant thermoplastic used in load-bearing glazing, chemical facilities, and safety barriers.</summary>
    [UiName("Polycarbonate")][UiTint("Blue8")]
    Polycarbonate,
    /// <summary>High-density polyethylene, durable and chemically resistant; used for pipes and geomembranes in construction.</summary>
    [UiName("Polyethylene HDPE")][UiTint("Blue8")]
    PolyethyleneHDPE,
    /// <summary>Flexible, low-density polyethylene used in packaging films, liners, and wrapping materials on construction sites.</summary>
    [UiName("Polyethylene LDPE")][UiTint("Blue8")]
    PolyethyleneLDPE,
    /// <summary>Versatile, recyclable thermoplastic used in pipes, insulation, and roofing membranes.</summary>
    [UiName("Polypropylene")][UiTint("Blue8")]
    Polypropylene,
    /// <summary>Extremely low-friction, chemically inert PTFE; used for sealants, roofing membranes, and anti-stick coatings.</summary>
    [UiName("PTFE Teflon")][UiTint("Blue8")]
    PTFE_Teflon,
    /// <summary>Rigid, clear thermoplastic polyester used in sheet form for signage, parapet fillers, and decorative panels.</summary>
    [UiName("PET")][UiTint("Blue8")]
    PET,
    /// <summary>Amorphous glycol-modified PET with improved clarity and thermoformability, used in curved signage and glazing.</summary>
    [UiName("PETG")][UiTint("Blue8")]
    PETG,
    /// <summary>Polylactic acid, a bio-based thermoplastic used in 3D printing and biodegradable packaging and prototyping.</summary>
    [UiName("PLA")][UiTint("Blue8")]
    PLA,
    /// <summary>UV-resistant thermoplastic similar to ABS, widely used for exterior trim, roofing tiles, and deck boards.</summary>
    [UiName("ASA")][UiTint("Blue8")]
    ASA,
    /// <summary>High-impact polystyrene, opaque and easily thermoformed; used for point-of-sale display models and industrial signs.</summary>
    [UiName("HIPS")][UiTint("Blue8")]
    HIPS,
    /// <summary>Flexible normal thermoplastic polyurethane, shock-absorbent and durable, used in seals and protective linings.</summary>
    [UiName("TPU")][UiTint("Blue8")]
    TPU,
    /// <summary>Nylon 6, strong and tough, used in fasteners, cable ties, and moulded mechanical components.</summary>
    [UiName("Nylon 6")][UiTint("Blue6")]
    Nylon6,
    /// <summary>Nylon 6/6, a high-strength engineering thermoplastic used in gears, bearings, and structural connectors.</summary>
    [UiName("Nylon 66")][UiTint("Blue6")]
    Nylon66,
    /// <summary>High-performance PEEK for demanding architectural metalwork such as butt spider glazing connections.</summary>
    [UiName("PEEK")][UiTint("Blue6")]
    PEEK,
    /// <summary>The second most produced plastic in the world, widely used in construction for window frames, doors, flooring, pipes, cables, gutters, and roofing.</summary>
    [UiName("PVC")][UiTint("Blue6")]
    PVC,
    /// <summary>Lightweight, rigid foam plastic with good thermal insulation; used in interior finishes and lightweight prototyping.</summary>
    [UiName("Polystyrene")][UiTint("Gray0")]
    Polystyrene,

    // ========================
    // SYNTHESIS RESINS
    // ========================
    /// <summary>Self-applied 2-part epoxy that adheres to any architectural material including timber, concrete, steel, masonry,
    /// glass, and slate, forming a smooth matte waterproof finish in any colour.</summary>
    [UiName("Epoxy Resin")][UiTint("Teal8")]
    EpoxyResin,
    /// <summary>Phenol-formaldehyde resin, a thermoset with excellent heat resistance; used as a binder in insulation and laminates.</summary>
    [UiName("Phenolic Resin")][UiTint("Teal7")]
    PhenolicResin,
    /// <summary>Formaldehyde-based thermosetting resin used to produce durable, surface-resistant decorative laminates.</summary>
    [UiName("Melamine")][UiTint("Teal6")]
    Melamine,

    // ========================
    // WOOD AND TIMBER
    // ========================
    /// <summary>Hard, durable temperate hardwood with prominent grain, widely used for flooring and high-quality joinery.</summary>
    [UiName("Oak")][UiTint("Orange5")]
    Oak,
    /// <summary>Pale hardwood noted for its density and smooth finish, used in furniture and interior architectural details.</summary>
    [UiName("Maple")][UiTint("Orange5")]
    Maple,
    /// <summary>Golden brown, naturally water-resistant hardwood from South Asia, traditionally valued for ships and premium decking.</summary>
    [UiName("Teak")][UiTint("Orange5")]
    Teak,
    /// <summary>Dark, rich-toned hardwood prized for cabinetry and interior timber panelling.</summary>
    [UiName("Walnut")][UiTint("Orange5")]
    Walnut,
    /// <summary>Widely used softwood for framing and general construction; light in colour and relatively soft.</summary>
    [UiName("Pine")][UiTint("Orange4")]
    Pine,
    /// <summary>Lightweight softwood with a high strength-to-weight ratio, preferred for framing and sound-boarding.</summary>
    [UiName("Spruce")][UiTint("Orange4")]
    Spruce,
    /// <summary>Aromatic softwood with natural rot resistance, traditionally used for shingles, cladding, and boxing.</summary>
    [UiName("Cedar")][UiTint("Orange4")]
    Cedar,
    /// <summary>Hardwood with pale, fine grain used in plywood, flooring, and turned components.</summary>
    [UiName("Birch")][UiTint("Orange4")]
    Birch,
    /// <summary>Hardwood widely used for structural timber engineering, furniture, and interior panelling in Europe.</summary>
    [UiName("Beech")][UiTint("Orange4")]
    Beech,
    /// <summary>Hollow giant grass with extraordinary tensile strength, increasingly used as a sustainable structural material in construction.</summary>
    [UiName("Bamboo")][UiTint("Orange3")]
    Bamboo,
    /// <summary>Lightweight bark material harvested from cork oak, valued for vibration damping, insulation, and flooring.</summary>
    [UiName("Cork")][UiTint("Orange2")]
    Cork,

    // ========================
    // MASONRY AND NATURAL STONE
    // ========================
    /// <summary>Metamorphic calcite rock polished for floors, cladding, and worktops; appreciated for its veining and aesthetic qualities.</summary>
    [UiTint("AntiqueBrown")]
    Marble,
    /// <summary>Sedimentary sandstone, hard when dense, used for paving, kerbs, and ashlar masonry in heritage and modern architecture.</summary>
    [UiTint("Sand")]
    Sandstone,
    /// <summary>Baked clay brick, the foundational bonded-masonry module from antiquity, used for load-bearing walls, infill panels, and building facades.</summary>
    [UiTint("BrickRed")]
    BrickClay,
    /// <summary>Sedimentary calcium carbonate rock, used as building stone and as a source of lime for historic mortars and render.</summary>
    [UiTint("Gray3")]
    Limestone,
    /// <summary>Hard crystalline igneous rock used for paving, cobbles, and structural masonry walls.</summary>
    [UiTint("Gray4")]
    Granite,
    /// <summary>Fine-grained metamorphic rock split into thin sheets, traditionally used for roofing tiles and landscape paving.</summary>
    [UiTint("Gray5")]
    Slate,
    /// <summary>Dense dark volcanic rock used for cobblestones, kerbs, and as a broken aggregate in concrete.</summary>
    [UiTint("Gray6")]
    Basalt,
    /// <summary>Portland cement concrete with normal compressive strength (20–40 MPa), used for foundations, slabs, and general structural members.</summary>
    [UiName("Concrete (Normal)")][UiTint("Gray7")]
    ConcreteNormal,
    /// <summary>High-performance concrete with compressive strength above 60 MPa, used in columns, bridge decks, and precast elements.</summary>
    [UiName("Concete (High Strength)")][UiTint("Gray8")]
    ConcreteHighStrength,

    // ========================
    // GLASS
    // ========================
    /// <summary>Standard soda-lime glass produced by the float process, used broadly in architectural glazing, windows, and storefronts.</summary>
    [UiName("Float Glass")][UiTint("Cyan8")]
    FloatGlass,
    /// <summary>Soda-lime float glass heat-treated to increase strength and impact resistance; used where safety glazing is required.</summary>
    [UiName("Tempered Glass")][UiTint("Cyan8")]
    TemperedGlass,
    /// <summary>Two or more glass panes bonded by an interlayer (PVB or EVA), retaining fragments on impact and used in safety and acoustic applications.</summary>
    [UiName("Laminated Glass")][UiTint("Cyan8")]
    LaminatedGlass,
    /// <summary>Chemically durable glass with low thermal expansion, used in scientific instruments, specialist windows, and oven panels.</summary>
    [UiName("Borosilicate Glass")][UiTint("Cyan7")]
    BorosilicateGlass,
    /// <summary>Transparent thermoplastic polymer (polymethyl methacrylate) used as a lightweight glazing alternative in skylights and vandal-resistant windows.</summary>
    [UiName("Acrylic Glass")][UiTint("Cyan6")]
    AcrylicGlass,

    // ========================
    // CERAMICS
    // ========================
    /// <summary>Vitrified white ceramic fired above 1300°C, durable and impervious; used for sanitaryware, tiling, and electrical insulators.</summary>
    [UiName("Porcelain")][UiTint("Grey0")]
    Porcelain,
    /// <summary>Dense, vitrified stoneware fired at 1100–1300°C, used for drainage pipes, tiles, and durable decorative work.</summary>
    [UiName("Stoneware")][UiTint("Grey0")]
    Stoneware,
    /// <summary>Low-fired porous ceramic, the ancestor of brick, used for terracotta roof tiles and decorative plaques.</summary>
    [UiName("Earthenware")][UiTint("Grey0")]
    Earthenware,
    /// <summary>Technical ceramic of aluminium oxide, extremely hard and corrosion resistant; used for liners and grinding media.</summary>
    [UiName("Alumina Ceramic")][UiTint("Grey0")]
    AluminaCeramic,
    /// <summary>Extremely hard technical ceramic resistant to heat and wear; used for grinding, abrasives, and corrosion-resistant components.</summary>
    [UiName("Silicon Carbide")][UiTint("Grey0")]
    SiliconCarbide,
    /// <summary>High-toughness technical ceramic with excellent wear resistance, used in cutting tools, valves, and medical devices.</summary>
    [UiName("Zirconia Ceramic")][UiTint("Grey0")]
    ZirconiaCeramic,

    // ========================
    // COMPOSITES AND ENGINEERED MATERIALS
    // ========================
    /// <summary>Carbon-fibre-reinforced polymer with very high strength-to-weight ratio, used in structural strengthening and facade systems.</summary>
    [UiName("CFRP Carbon Fibre")][UiTint("Pink9")]
    CFRP_CarbonFiber,
    /// <summary>Glass-fibre-reinforced polymer, a widely used composite for cladding panels, pultruded sections, and moulded components.</summary>
    [UiName("GFRP Fibreglass")][UiTint("Pink8")]
    GFRP_Fiberglass,
    /// <summary>High-tensile aramid fibre used in ballistic protection, structural reinforcement, and civil engineering textiles.</summary>
    [UiName("Kevlar")][UiTint("Pink7")]
    Kevlar,
    /// <summary>Medium-density fibreboard of wood fibres bonded with resin, uniform in density and easily machined for interior fitouts.</summary>
    [UiName("MDF")][UiTint("Pink6")]
    MDF,
    /// <summary>Layered wood veneer panel glued with alternating grain directions, used for sheathing, shelving, and cabinet sub-structure.</summary>
    [UiName("Plywood")][UiTint("Pink5")]
    Plywood,
    /// <summary>Engineered panel of wood strands bonded with resin under pressure, used for wall sheathing, roof decking, and formwork.</summary>
    [UiName("OSB")][UiTint("Pink4")]
    OSB,

    // ========================
    // INSULATION AND LINING MATERIALS
    // ========================
    /// <summary>Fine-grained mineral plaster of calcium sulfate, traditional interior render used for plastering and sculpting ornament.</summary>
    [UiName("Gypsum Plaster")][UiTint("Red8")]
    GypsumPlaster,
    /// <summary>Plasterboard of gypsum sandwiched between paper liners, the dominant internal wall and ceiling lining in modern construction.</summary>
    [UiName("Gypsum Board")][UiTint("Red7")]
    GypsumBoard,
    /// <summary>Woven glass fibre batts used for thermal and acoustic insulation in wall cavities, roof spaces, and floor voids.</summary>
    [UiName("Fibreglass Insulation")][UiTint("Red6")]
    FiberglassInsulation,
    /// <summary>Fibrous insulation material spun from molten volcanic rock or glass, offering excellent fire resistance and acoustic performance.</summary>
    [UiName("Mineral Wool")][UiTint("Red5")]
    MineralWool,

    // ========================
    // RUBBERS AND ELASTOMERS
    // ========================
    /// <summary>Elastic polymer from latex tree sap, used in seals, gaskets, anti-vibration pads, and waterproofing membranes.</summary>
    [UiName("Rubber (Natural)")][UiTint("Gray9")]
    NaturalRubber,
    /// <summary>Elastomeric synthetic polymer (EPDM, neoprene, nitrile) used in gaskets, expansion joints, door seals, and roofing membranes.</summary>
    [UiName("Rubber (Synthetic)")][UiTint("Gray9")]
    SyntheticRubber
  }
}
