// Stand-in for Revit's API (Revit cannot be had here): elements, element types, categories and
// materials held in memory by their Document. The public constructors are for a host (the example,
// the tests) that builds a document; in Revit these objects come from the model.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(int id)
        {
            IntegerValue = id;
        }

        public static ElementId InvalidElementId { get; } = new ElementId(-1);

        public int IntegerValue { get; }

        public bool Equals(ElementId other) => !ReferenceEquals(other, null) && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString();
        public static bool operator ==(ElementId a, ElementId b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class Category
    {
        private static readonly Dictionary<BuiltInCategory, Category> categories = new Dictionary<BuiltInCategory, Category>();

        /// <summary>
        /// The names are fixed French strings here, while Revit gives category names in the
        /// language of the running session.
        /// </summary>
        private static readonly Dictionary<BuiltInCategory, string> names = new Dictionary<BuiltInCategory, string>
        {
            { BuiltInCategory.OST_Walls, "Murs" }, { BuiltInCategory.OST_StairsRailing, "Garde-corps" },
            { BuiltInCategory.OST_Rooms, "Pièces" }, { BuiltInCategory.OST_Parking, "Parking" },
            { BuiltInCategory.OST_Windows, "Fenêtres" }, { BuiltInCategory.OST_Roofs, "Toits" },
            { BuiltInCategory.OST_Floors, "Sols" }, { BuiltInCategory.OST_CommunicationDevices, "Appareils de communication" },
            { BuiltInCategory.OST_Doors, "Portes" }, { BuiltInCategory.OST_Stairs, "Escaliers" },
            { BuiltInCategory.OST_ElectricalEquipment, "Equipement électrique" }, { BuiltInCategory.OST_SpecialityEquipment, "Equipements spécialisés" },
            { BuiltInCategory.OST_SecurityDevices, "Dispositifs de sécurité" }, { BuiltInCategory.OST_DuctSystem, "Réseaux de gaines" },
            { BuiltInCategory.OST_PlumbingFixtures, "Installations de plomberie" }, { BuiltInCategory.OST_MechanicalEquipment, "Equipement mécanique" },
            { BuiltInCategory.OST_PipingSystem, "Réseaux de canalisations" }, { BuiltInCategory.OST_DuctTerminal, "Bouches d'aération" },
            { BuiltInCategory.OST_Site, "Site" }, { BuiltInCategory.OST_GenericModel, "Modèles génériques" },
            { BuiltInCategory.OST_DoorTags, "Etiquettes de porte" }, { BuiltInCategory.OST_Materials, "Matériaux" },
        };

        private Category(BuiltInCategory category)
        {
            Id = new ElementId((int)category);
            Name = names[category];
            IsTagCategory = category == BuiltInCategory.OST_DoorTags;
            AllowsBoundParameters = !IsTagCategory;
        }

        public ElementId Id { get; }
        public string Name { get; }
        public Category Parent => null;
        public bool IsTagCategory { get; }
        public bool AllowsBoundParameters { get; }

        /// <summary>
        /// The stand-in shares one Category object per BuiltInCategory between documents.
        /// </summary>
        public static Category GetCategory(Document document, BuiltInCategory category) => Of(category);

        internal static Category Of(BuiltInCategory category)
        {
            lock (categories)
            {
                if (!categories.TryGetValue(category, out var found))
                    categories.Add(category, found = new Category(category));
                return found;
            }
        }
    }

    public class Element
    {
        private readonly Dictionary<int, Parameter> builtInParameters = new Dictionary<int, Parameter>();
        private Dictionary<string, Parameter> boundParameters = new Dictionary<string, Parameter>(StringComparer.Ordinal);
        private readonly string name;

        protected Element(Document document, string name, Category category)
        {
            Document = document;
            this.name = name;
            Category = category;
            document.Add(this);
        }

        public Document Document { get; }
        public ElementId Id { get; internal set; }
        public Category Category { get; }

        /// <summary>
        /// Read-only here, while Revit's Element.Name also has a setter for elements that can be
        /// renamed.
        /// </summary>
        public string Name => name;

        public Parameter get_Parameter(BuiltInParameter parameter) => builtInParameters.TryGetValue((int)parameter, out var found) ? found : null;

        /// <summary>
        /// A shared parameter exists on the element while the document binds its definition to the
        /// element's category: a type binding for element types, an instance binding otherwise.
        /// </summary>
        public Parameter LookupParameter(string name)
        {
            // Only shared parameters bound through the document's binding map are found here,
            // while Revit's LookupParameter also matches built-in and family parameters by their
            // displayed names.
            var definition = Document.ParameterBindings.FindDefinition(this, name);
            if (definition == null) return null;
            if (!boundParameters.TryGetValue(definition.Name, out var found))
                boundParameters.Add(definition.Name, found = new Parameter(this, definition.ParameterType.Storage(), definition.ParameterType.Spec()));
            return found;
        }

        /// <summary>
        /// For a host: gives the element a built-in parameter, without a transaction.
        /// </summary>
        public Parameter AddParameter(BuiltInParameter parameter, StorageType storageType, ForgeTypeId spec = null)
        {
            var added = new Parameter(this, storageType, spec);
            builtInParameters[(int)parameter] = added;
            return added;
        }

        internal void CopyParametersTo(Element target)
        {
            foreach (var pair in builtInParameters) target.builtInParameters[pair.Key] = pair.Value.CopyTo(target);
            target.boundParameters = boundParameters.ToDictionary(X => X.Key, X => X.Value.CopyTo(target));
        }
    }

    public class ElementType : Element
    {
        public ElementType(Document document, BuiltInCategory category, string familyName, string name)
            : base(document, name, Category.Of(category))
        {
            FamilyName = familyName;
            AddParameter(BuiltInParameter.ALL_MODEL_MANUFACTURER, StorageType.String);
            AddParameter(BuiltInParameter.ALL_MODEL_MODEL, StorageType.String);
        }

        public string FamilyName { get; }

        /// <summary>
        /// Copies the type with its parameter values. A name already used in the family throws.
        /// </summary>
        public ElementType Duplicate(string name)
        {
            if (new FilteredElementCollector(Document).OfType<ElementType>().Any(X => X.FamilyName == FamilyName && X.Name == name))
                throw new ArgumentException($"The name '{name}' is already in use.");
            Document.Modify(null);
            var copy = CreateCopy(name);
            CopyParametersTo(copy);
            return copy;
        }

        protected virtual ElementType CreateCopy(string name) => new ElementType(Document, (BuiltInCategory)Category.Id.IntegerValue, FamilyName, name);
    }

    public class HostObjAttributes : ElementType
    {
        private CompoundStructure structure;

        public HostObjAttributes(Document document, BuiltInCategory category, string familyName, string name, CompoundStructure structure = null)
            : base(document, category, familyName, name)
        {
            this.structure = structure;
        }

        public CompoundStructure GetCompoundStructure() => structure?.Copy();

        public void SetCompoundStructure(CompoundStructure structure)
        {
            var old = this.structure;
            Document.Modify(() => this.structure = old);
            this.structure = structure.Copy();
        }

        protected override ElementType CreateCopy(string name) => new HostObjAttributes(Document, (BuiltInCategory)Category.Id.IntegerValue, FamilyName, name, structure?.Copy());
    }

    public class Family : Element
    {
        private readonly List<ElementId> symbols = new List<ElementId>();

        /// <summary>
        /// Every family here is a generic model, while in Revit a loaded family takes its category
        /// from the family file.
        /// </summary>
        internal Family(Document document, string name, IEnumerable<string> typeNames)
            : base(document, name, Category.Of(BuiltInCategory.OST_GenericModel))
        {
            foreach (var typeName in typeNames)
                symbols.Add(new ElementType(document, BuiltInCategory.OST_GenericModel, name, typeName).Id);
        }

        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(symbols);
    }

    public class Material : Element
    {
        private ElementId thermalAssetId = ElementId.InvalidElementId;
        private ElementId structuralAssetId = ElementId.InvalidElementId;
        private string materialClass;

        private Material(Document document, string name)
            : base(document, name, Category.Of(BuiltInCategory.OST_Materials))
        {
            // The material parameters the add-in's material mapping writes.
            foreach (var id in new[] { -1010103, -1010106, -1010108, -1010109, -1010104, -1140422, -1001203 })
                AddParameter((BuiltInParameter)id, StorageType.String);
            AddParameter((BuiltInParameter)(-1001205), StorageType.Double);
        }

        /// <summary>
        /// A name already used by another material throws.
        /// </summary>
        public static ElementId Create(Document document, string name)
        {
            if (new FilteredElementCollector(document).OfClass(typeof(Material)).Any(X => X.Name == name))
                throw new ArgumentException($"The material name '{name}' is already in use.");
            document.Modify(null);
            return new Material(document, name).Id;
        }

        public ElementId ThermalAssetId
        {
            get => thermalAssetId;
            set { var old = thermalAssetId; Document.Modify(() => thermalAssetId = old); thermalAssetId = value; }
        }

        public ElementId StructuralAssetId
        {
            get => structuralAssetId;
            set { var old = structuralAssetId; Document.Modify(() => structuralAssetId = old); structuralAssetId = value; }
        }

        public string MaterialClass
        {
            get => materialClass;
            set { var old = materialClass; Document.Modify(() => materialClass = old); materialClass = value; }
        }
    }

    public class ThermalAsset
    {
        public ThermalAsset(string name, ThermalMaterialType type)
        {
            Name = name;
            ThermalMaterialType = type;
        }

        public string Name { get; }
        public ThermalMaterialType ThermalMaterialType { get; }
    }

    public class StructuralAsset
    {
        public StructuralAsset(string name, StructuralAssetClass structuralAssetClass)
        {
            Name = name;
            StructuralAssetClass = structuralAssetClass;
        }

        public string Name { get; }
        public StructuralAssetClass StructuralAssetClass { get; }
    }

    /// <summary>
    /// Element holding a thermal or a structural asset, with the asset parameters the add-in's
    /// material mapping writes (density, conductivity or Young modulus, description).
    /// </summary>
    public class PropertySetElement : Element
    {
        private readonly ThermalAsset thermalAsset;
        private readonly StructuralAsset structuralAsset;

        private PropertySetElement(Document document, string name, ThermalAsset thermal, StructuralAsset structural, int valueParameter)
            : base(document, name, null)
        {
            thermalAsset = thermal;
            structuralAsset = structural;
            AddParameter((BuiltInParameter)(-1152313), StorageType.Double);
            AddParameter((BuiltInParameter)valueParameter, StorageType.Double);
            AddParameter((BuiltInParameter)(-1150481), StorageType.String);
        }

        public static PropertySetElement Create(Document document, ThermalAsset asset)
        {
            document.Modify(null);
            return new PropertySetElement(document, asset.Name, asset, null, -1152308);
        }

        public static PropertySetElement Create(Document document, StructuralAsset asset)
        {
            document.Modify(null);
            return new PropertySetElement(document, asset.Name, null, asset, -1140401);
        }

        public ThermalAsset GetThermalAsset() => thermalAsset;
        public StructuralAsset GetStructuralAsset() => structuralAsset;
    }

    /// <summary>
    /// The body is empty here, while Revit's ElementSet is a collection of elements with insertion,
    /// removal, size and enumeration.
    /// </summary>
    public class ElementSet
    {
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : Element
    {
        public Room(Document document, string name)
            : base(document, name, Category.Of(BuiltInCategory.OST_Rooms))
        {
            AddParameter(BuiltInParameter.ROOM_DEPARTMENT, StorageType.String);
        }
    }
}
