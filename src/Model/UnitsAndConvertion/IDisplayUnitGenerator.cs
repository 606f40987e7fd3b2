using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace sydeTro.RevitPlugin.Model.UnitsAndConvertion
{
    /// <summary>
    /// Implementations list a unit's symbol choices, each ForgeTypeId paired with text.
    /// </summary>
    interface IDisplayUnitGenerator
    {
        // Fetch symbols for a given unit
        List<Tuple<ForgeTypeId, string>> FetchSymbols(ForgeTypeId unit);
    }
}
