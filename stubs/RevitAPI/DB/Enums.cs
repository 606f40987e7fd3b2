// Stand-in for Revit's API (Revit cannot be had here): the enumerations the add-in names.
// Values are this stand-in's own; BuiltInCategory values equal the Id.IntegerValue of their Category.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        OST_Walls = -2000101,
        OST_StairsRailing = -2000102,
        OST_Rooms = -2000103,
        OST_Parking = -2000104,
        OST_Windows = -2000105,
        OST_Roofs = -2000106,
        OST_Floors = -2000107,
        OST_CommunicationDevices = -2000108,
        OST_Doors = -2000109,
        OST_Stairs = -2000110,
        OST_ElectricalEquipment = -2000111,
        OST_SpecialityEquipment = -2000112,
        OST_SecurityDevices = -2000113,
        OST_DuctSystem = -2000114,
        OST_PlumbingFixtures = -2000115,
        OST_MechanicalEquipment = -2000116,
        OST_PipingSystem = -2000117,
        OST_DuctTerminal = -2000118,
        OST_Site = -2000119,
        OST_GenericModel = -2000120,
        OST_DoorTags = -2000121,
        OST_Materials = -2000700,
    }

    public enum BuiltInParameter
    {
        FAMILY_HEIGHT_PARAM = -1900001,
        FAMILY_WIDTH_PARAM = -1900002,
        FAMILY_THICKNESS_PARAM = -1900003,
        ALL_MODEL_MANUFACTURER = -1900004,
        ALL_MODEL_MODEL = -1900005,
        ROOM_DEPARTMENT = -1900006,
    }

    /// <summary>
    /// Revit's StorageType also has an ElementId member for parameters that hold an element id.
    /// This stub has none, so no parameter here can store one.
    /// </summary>
    public enum StorageType
    {
        None,
        Integer,
        Double,
        String,
    }

    /// <summary>
    /// Parameter data types. A type with units pairs with the spec whose id is "UT_" + its name.
    /// </summary>
    public enum ParameterType
    {
        Invalid,
        Text,
        Integer,
        Number,
        Length,
        Area,
        Volume,
        Mass,
        YesNo,
        URL,
    }

    public enum MaterialFunctionAssignment
    {
        None = 0,
        Structure = 1,
        Substrate = 2,
        Insulation = 3,
        Finish1 = 4,
        Finish2 = 5,
        Membrane = 6,
    }

    public enum ShellLayerType
    {
        Exterior,
        Interior,
    }

    public enum EndCapCondition
    {
        NoEndCap,
        Interior,
    }

    public enum ThermalMaterialType
    {
        Undefined,
        Solid,
        Gas,
        Liquid,
    }

    public enum StructuralAssetClass
    {
        Undefined,
        Basic,
        Generic,
        Metal,
        Concrete,
        Wood,
        Liquid,
        Gas,
        Plastic,
    }

    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        RolledBack,
        Committed,
    }
}
