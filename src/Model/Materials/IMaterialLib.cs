/*
 * Given an Entity and a Revit UIApplication, returns a material's ElementId.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using sydeTro.RevitPlugin.Model.Entities;

namespace sydeTro.RevitPlugin.Model.Materials {
    internal interface IMaterialLib {
        ElementId EnsureMaterial(Entity entity, UIApplication app);
    }
}
