using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;


namespace sydeTro.RevitPlugin.Model.UnitsAndConvertion
{
    static class UnitToParameterType
    {
        /// <summary>
        /// Keys ignore case, so "MM" and "mm" share one entry. Misses are cached as null too.
        /// </summary>
        static Dictionary<string,Tuple<ParameterType,ForgeTypeId>> _cache
            = new Dictionary<string, Tuple<ParameterType, ForgeTypeId>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Returns the parameter type and the unit whose symbol label matches, or null. The unit
        /// must not be null, as Dictionary rejects null keys.
        /// </summary>
        public static Tuple<ParameterType, ForgeTypeId> UnitAsParameterType(this string unit)
        {
            if (_cache.ContainsKey(unit)) return _cache[unit];

            // Specs pair with ParameterTypes as in HasDisplayUnit. The first spec holding a
            // matching label wins, so the result follows the order GetAllSpecs returns.
            foreach (var kvpair1 in UnitUtils.GetAllSpecs()
                   .Join(Enum.GetValues(typeof(ParameterType)).OfType<ParameterType>(), a => a.ToString().Replace("_", "").ToUpper(), b => $"UT{b.ToString().Replace("_", "").ToUpper()}", (a, b) => new { Spec = a, ParameterType = b }))
            {
                //To get symbol valid and return ONLY symbol match we need
                //To get CanHaveSymbol
                var validUnits = UnitUtils.GetValidUnits(kvpair1.Spec)
                       .Where(Z => FormatOptions.CanHaveSymbol(Z));
                //Then from valid unit search all symbol and match with symbol
                var match = validUnits
                       .Where(Z => FormatOptions.GetValidSymbols(Z)
                           .Where(Y => Y != SymbolTypeId.Custom)
                           .Where(Y => string.Equals(LabelUtils.GetLabelForSymbol(Y), unit, StringComparison.OrdinalIgnoreCase))
                           .Count() > 0)
                       .FirstOrDefault();

                if (match != null)
                {
                    _cache.Add(unit, new Tuple<ParameterType, ForgeTypeId>(kvpair1.ParameterType, match));
                    return _cache[unit];
                }
            }
            //If not found, maybe it s due to the special character encoded for revit but present in system
            foreach (var kvpair2 in UnitUtils.GetAllSpecs()
              .Join(Enum.GetValues(typeof(ParameterType)).OfType<ParameterType>(), a => a.ToString().Replace("_", "").ToUpper(), b => $"UT{b.ToString().Replace("_", "").ToUpper()}", (a, b) => new { Spec = a, ParameterType = b }))
            {
                //To get symbol valid and return ONLY symbol match we need
                //To get CanHaveSymbol
                var validUnits = UnitUtils.GetValidUnits(kvpair2.Spec)
                  .Where(Z => FormatOptions.CanHaveSymbol(Z));
                //Then from valid unit search all symbol and match with symbol
                var match = validUnits
                  .Where(Z => FormatOptions.GetValidSymbols(Z)
                      .Where(Y => Y != SymbolTypeId.Custom)
                      .Where(Y => string.Equals(LabelUtils.GetLabelForSymbol(Y).Replace('²', '2').Replace('³', '3'), unit, StringComparison.OrdinalIgnoreCase))
                      .Count() > 0)
                  .FirstOrDefault();

                if (match != null)
                {
                    _cache.Add(unit, new Tuple<ParameterType, ForgeTypeId>(kvpair2.ParameterType, match));
                    return _cache[unit];
                }
            }

            // Caching null keeps an unknown unit from repeating both scans.
            _cache.Add(unit, null);
            return _cache[unit]; //null
        }
    }
}
