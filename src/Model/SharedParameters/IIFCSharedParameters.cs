/*
 * Checks whether a parameter name is known, and fetches its Revit ExternalDefinition.
 */
using Autodesk.Revit.DB;

namespace sydeTro.RevitPlugin.Model.SharedParameters {
    internal interface IIFCSharedParameters {
        bool IsKnownSharedParameter(string parameter);
        ExternalDefinition FetchIfcSharedParameter(string parameter);
    }
}
