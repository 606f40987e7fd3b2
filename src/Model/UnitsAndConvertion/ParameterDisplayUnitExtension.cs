/*
 * Decides whether a ParameterType has display units by pairing it with a Revit spec by name,
 * caching each answer per type.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;


namespace sydeTro.RevitPlugin.Model.UnitsAndConvertion
{
    static class ParameterDisplayUnitExtension
    {
        static Dictionary<ParameterType, bool> _resultCache = new Dictionary<ParameterType, bool>();
        public static bool HasDisplayUnit(this ParameterType parameter)
        {
            if (!_resultCache.ContainsKey(parameter))
            {
                try
                {
                    // Pairs a spec with a ParameterType when the type's name, with underscores
                    // removed, upper-cased and prefixed with "UT", equals the spec's string form
                    // with the same treatment. For example, ParameterType Length gives "UTLENGTH".
                    var guidAndTypeId = UnitUtils.GetAllSpecs()
                   .Join(Enum.GetValues(typeof(ParameterType)).OfType<ParameterType>(), a => a.ToString().Replace("_", "").ToUpper(), b => $"UT{b.ToString().Replace("_", "").ToUpper()}", (a, b) => new { a, b })
                   .Where(X => X.b == parameter)
                   .FirstOrDefault();

                    // This early return stores nothing, so a type with no paired spec repeats the
                    // whole lookup on every call.
                    if (guidAndTypeId == null) return false;

                    _resultCache.Add(parameter, UnitUtils.GetValidUnits(guidAndTypeId.a).Count() > 0);
                }
                catch
                {
                    // Any exception during the lookup counts as having no display unit and is
                    // cached as such.
                    _resultCache.Add(parameter, false);
                }
            }
            return _resultCache[parameter];

        }
    }
}
