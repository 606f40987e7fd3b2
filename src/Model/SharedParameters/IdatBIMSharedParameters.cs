/*
 * Works with Revit parameter definitions by name; EnsureDefinition takes a ParameterType and
 * returns one.
 */
using Autodesk.Revit.DB;

namespace sydeTro.RevitPlugin.Model.SharedParameters {
    internal interface IdatBIMSharedParameters {
        ParameterType EnsureDefinition(string name, ParameterType type);

        Definition RetrieveParameterDefinition(string name);
    }
}
