/*
 * Lists each valid unit of a spec, paired with the label of every symbol that unit may show.
 * Results are cached per spec, so Revit is queried once per spec for each instance.
 */
using Autodesk.Revit.DB;

using System;
using System.Collections.Generic;
using System.Linq;

namespace sydeTro.RevitPlugin.Model.UnitsAndConvertion
{
    class DisplayUnitGenerator : IDisplayUnitGenerator
    {
        /// <summary>
        /// Cached lists are returned as the same instance each time, so a caller that modifies one
        /// changes later results too.
        /// </summary>
        private Dictionary<ForgeTypeId, List<Tuple<ForgeTypeId, string>>> symbolCache = new Dictionary<ForgeTypeId, List<Tuple<ForgeTypeId, string>>>();

        public List<Tuple<ForgeTypeId, string>> FetchSymbols(ForgeTypeId unit)
        {
            if (!symbolCache.ContainsKey(unit))
                symbolCache.Add(unit, GenerateSymbols(unit));

            return symbolCache[unit];
        }

        private List<Tuple<ForgeTypeId, string>> GenerateSymbols(ForgeTypeId unit)
        {
            // Custom symbols are skipped, and a unit with two other symbols yields two tuples with
            // the same unit.
            return UnitUtils.GetValidUnits(unit)
                .SelectMany(X => FormatOptions.GetValidSymbols(X)
                .Where(Y => Y != SymbolTypeId.Custom),
                (X, Y) => Tuple.Create(X, LabelUtils.GetLabelForSymbol(Y)))
                .ToList();
        }
    }
}
