using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using sydeTro.RevitPlugin.Model.Entities;
using sydeTro.RevitPlugin.Model.Types;
using System.Collections.Generic;
using System.Linq;

namespace sydeTro.RevitPlugin.Model.Materials
{
    /// <summary>
    /// Gives each layer entity a material of the active document, named after the entity.
    /// </summary>
    internal class MaterialLib : IMaterialLib
    {
        /// <summary>
        /// Layer keys that build the compound structure (thickness, function, position) instead of
        /// being written as material parameters.
        /// </summary>
        public static IEnumerable<string> ForcedExclusion { get; } = new[] { "THICKNESS", "LayerFunction", "LAYERPOSITION" };

        /// <summary>
        /// An existing material of that name is reused as it is; a new one gets the entity's
        /// material properties.
        /// </summary>
        public ElementId EnsureMaterial(Entity entity, UIApplication app)
        {
            var document = app.ActiveUIDocument.Document;
            var name = entity.Name.StripOutIllegalCharsRevit();
            var material = new FilteredElementCollector(document).OfClass(typeof(Material)).OfType<Material>().FirstOrDefault(X => X.Name == name);
            if (material != null) return material.Id;

            material = (Material)document.GetElement(Material.Create(document, name));
            material.MapKnownMaterialProperties(entity, document);
            return material.Id;
        }
    }
}
