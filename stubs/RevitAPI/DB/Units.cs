// Stand-in for Revit's API (Revit cannot be had here): the few specs, units and symbols that product
// data uses. A spec's id reads "UT_" + the ParameterType it pairs with; internal units are feet, square
// feet, cubic feet and kilograms.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId(string typeId)
        {
            TypeId = typeId;
        }

        public string TypeId { get; }

        public bool Equals(ForgeTypeId other) => !ReferenceEquals(other, null) && other.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
        public override string ToString() => TypeId;
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    /// <summary>
    /// Revit's ForgeTypeId strings for specs, units and symbols are longer schema identifiers. The
    /// short "UT_", "unit:" and "symbol:" ids exist only in this stub, so code that compares TypeId
    /// text with them works only here.
    /// </summary>
    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("UT_Length");
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("unit:millimeters");
    }

    public static class SymbolTypeId
    {
        public static ForgeTypeId Custom { get; } = new ForgeTypeId("symbol:custom");
    }

    public static class UnitUtils
    {
        /// <summary>
        /// Spec, unit, factor to internal units, symbol (null: the unit has none).
        /// </summary>
        internal static readonly List<Tuple<ForgeTypeId, ForgeTypeId, double, string>> Units = new List<Tuple<ForgeTypeId, ForgeTypeId, double, string>>
        {
            Unit("UT_Length", "millimeters", 1 / 304.8, "mm"),
            Unit("UT_Length", "centimeters", 1 / 30.48, "cm"),
            Unit("UT_Length", "meters", 1 / 0.3048, "m"),
            Unit("UT_Length", "feet", 1, "ft"),
            Unit("UT_Area", "squareMeters", 1 / 0.09290304, "m²"),
            Unit("UT_Area", "squareFeet", 1, "ft²"),
            Unit("UT_Volume", "cubicMeters", 1 / 0.028316846592, "m³"),
            Unit("UT_Mass", "kilograms", 1, "kg"),
            Unit("UT_Number", "general", 1, null),
        };

        public static IList<ForgeTypeId> GetAllSpecs() => Units.Select(X => X.Item1).Distinct().ToList();

        /// <summary>
        /// A spec without units throws.
        /// </summary>
        public static IList<ForgeTypeId> GetValidUnits(ForgeTypeId specTypeId)
        {
            var units = Units.Where(X => X.Item1 == specTypeId).Select(X => X.Item2).ToList();
            if (units.Count == 0) throw new ArgumentException($"{specTypeId} is not a measurable spec.");
            return units;
        }

        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value * Find(unitTypeId).Item3;

        internal static Tuple<ForgeTypeId, ForgeTypeId, double, string> Find(ForgeTypeId unitTypeId)
        {
            return Units.FirstOrDefault(X => X.Item2 == unitTypeId) ?? throw new ArgumentException($"{unitTypeId} is not a unit.");
        }

        private static Tuple<ForgeTypeId, ForgeTypeId, double, string> Unit(string spec, string unit, double factor, string symbol)
        {
            var unitId = unit == "millimeters" ? UnitTypeId.Millimeters : new ForgeTypeId("unit:" + unit);
            var specId = spec == SpecTypeId.Length.TypeId ? SpecTypeId.Length : new ForgeTypeId(spec);
            return Tuple.Create(specId, unitId, factor, symbol);
        }
    }

    public static class FormatOptions
    {
        /// <summary>
        /// SymbolTypeId.Custom comes first, then the unit's own symbol when it has one.
        /// </summary>
        public static IList<ForgeTypeId> GetValidSymbols(ForgeTypeId unitTypeId)
        {
            var symbol = UnitUtils.Find(unitTypeId).Item4;
            var symbols = new List<ForgeTypeId> { SymbolTypeId.Custom };
            if (symbol != null) symbols.Add(new ForgeTypeId("symbol:" + symbol));
            return symbols;
        }

        public static bool CanHaveSymbol(ForgeTypeId unitTypeId) => UnitUtils.Find(unitTypeId).Item4 != null;
    }

    public static class LabelUtils
    {
        /// <summary>
        /// The text of a symbol id, e.g. "mm".
        /// </summary>
        public static string GetLabelForSymbol(ForgeTypeId symbolTypeId)
        {
            if (!symbolTypeId.TypeId.StartsWith("symbol:") || symbolTypeId == SymbolTypeId.Custom)
                throw new ArgumentException($"{symbolTypeId} has no label.");
            return symbolTypeId.TypeId.Substring("symbol:".Length);
        }
    }

    internal static class ParameterTypeExtension
    {
        public static StorageType Storage(this ParameterType type)
        {
            switch (type)
            {
                case ParameterType.Text:
                case ParameterType.URL:
                    return StorageType.String;
                case ParameterType.Integer:
                case ParameterType.YesNo:
                    return StorageType.Integer;
                case ParameterType.Invalid:
                    return StorageType.None;
                default:
                    return StorageType.Double;
            }
        }

        public static ForgeTypeId Spec(this ParameterType type) => UnitUtils.GetAllSpecs().FirstOrDefault(X => X.TypeId == "UT_" + type);
    }
}
