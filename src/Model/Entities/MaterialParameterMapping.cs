/*
 * Copies property values from an Entity onto a Revit Material, and onto thermal and structural
 * assets it creates for that material. MapKnownMaterialProperties first reads the entity's type
 * properties to create and attach new assets. It then writes mapped values into the built-in
 * parameters of each attached asset element and of the material itself, and finally runs the typed
 * mappings such as the material class. IsKnownMaterialProperty reports whether a key is covered by
 * the three parameter tables, the typed mappings or the forced-exclusion list. Every lookup table
 * here is static and compares names ignoring case.
 */
using Autodesk.Revit.DB;
using sydeTro.RevitPlugin.Model.Materials;
using sydeTro.RevitPlugin.Model.Odthx;
using System;
using System.Collections.Generic;
using System.Linq;

namespace sydeTro.RevitPlugin.Model.Entities
{
    /// <summary>
    /// Providing methods for mapping standart Revit-Visual Properties
    /// </summary>
    static class MaterialParameterMapping
    {
        /// <summary>
        /// Two-level table: the outer key is an entity property name and the inner key is that
        /// property's value. Each action creates a new asset named after the material (for example
        /// "Brick" becomes "Brick_Thermal"), wraps it in a PropertySetElement in the document, and
        /// stores the new element id on the material. Each call therefore adds a new element, so
        /// the caller must already have a Revit transaction open.
        /// </summary>
        static Dictionary<string, Dictionary<string, Action<Document, Material>>> assetGenerator = new Dictionary<string, Dictionary<string, Action<Document, Material>>>(StringComparer.OrdinalIgnoreCase){
            {"Thermal_Type" , new Dictionary<string, Action<Document,Material>>(StringComparer.OrdinalIgnoreCase){
                {"Solid" , (doc, X)=>{X.ThermalAssetId = PropertySetElement.Create(doc, new ThermalAsset(X.Name + "_Thermal", ThermalMaterialType.Solid)).Id;}},
                {"Gas" , (doc, X)=>{X.ThermalAssetId = PropertySetElement.Create(doc, new ThermalAsset(X.Name + "_Thermal", ThermalMaterialType.Gas)).Id;}},
                {"Liquid" , (doc, X)=>{X.ThermalAssetId = PropertySetElement.Create(doc, new ThermalAsset(X.Name + "_Thermal", ThermalMaterialType.Liquid)).Id;}},
                {"Undefined" , (doc, X)=>{X.ThermalAssetId = PropertySetElement.Create(doc, new ThermalAsset(X.Name + "_Thermal", ThermalMaterialType.Undefined)).Id;}},
            } },
            {"Strucural_Type" ,  new Dictionary<string, Action<Document,Material>>(StringComparer.OrdinalIgnoreCase){
                {"Basic" , (doc, X)=>{X.StructuralAssetId = PropertySetElement.Create(doc, new StructuralAsset(X.Name + "_Structural", StructuralAssetClass.Basic)).Id;}},
                {"Concrete" , (doc, X)=>{X.StructuralAssetId = PropertySetElement.Create(doc, new StructuralAsset(X.Name + "_Structural", StructuralAssetClass.Concrete)).Id;}},
                {"Gas" , (doc, X)=>{X.StructuralAssetId = PropertySetElement.Create(doc, new StructuralAsset(X.Name + "_Structural", StructuralAssetClass.Gas)).Id;}},
                {"Generic" , (doc, X)=>{X.StructuralAssetId = PropertySetElement.Create(doc, new StructuralAsset(X.Name + "_Structural", StructuralAssetClass.Generic)).Id;}},
                {"Liquid" , (doc, X)=>{X.StructuralAssetId = PropertySetElement.Create(doc, new StructuralAsset(X.Name + "_Structural", StructuralAssetClass.Liquid)).Id;}},
                {"Metal" , (doc, X)=>{X.StructuralAssetId = PropertySetElement.Create(doc, new StructuralAsset(X.Name + "_Structural", StructuralAssetClass.Metal)).Id;}},
                {"Plastic" , (doc, X)=>{X.StructuralAssetId = PropertySetElement.Create(doc, new StructuralAsset(X.Name + "_Structural", StructuralAssetClass.Plastic)).Id;}},
                {"Undefined" , (doc, X)=>{X.StructuralAssetId = PropertySetElement.Create(doc, new StructuralAsset(X.Name + "_Structural", StructuralAssetClass.Undefined)).Id;}},
                {"Wood" , (doc, X)=>{X.StructuralAssetId = PropertySetElement.Create(doc, new StructuralAsset(X.Name + "_Structural", StructuralAssetClass.Wood)).Id;}},
            } },
        };

        /// <summary>
        /// Returns true as soon as the key is found in the first of the checked tables or lists;
        /// otherwise false. The keys of assetGenerator are not among those checked.
        /// </summary>
        public static bool IsKnownMaterialProperty(this PropertyType property)
        {
            if (materialPropertyset.ContainsKey(property.key))
                return true;
            else if (thermalPropertyset.ContainsKey(property.key))
                return true;
            else if (structuralPropertyset.ContainsKey(property.key))
                return true;
            else if (typedMaterialMapping.ContainsKey(property.key))
                return true;
            else if (MaterialLib.ForcedExclusion.Contains(property.key, StringComparer.OrdinalIgnoreCase))
                return true;
            else
                return false;
        }

        /// <summary>
        /// The order matters: assets are created first, so the thermal and structural values that
        /// follow land on the new assets. If the entity names no type, they land on whatever assets
        /// the material already had.
        /// </summary>
        public static void MapKnownMaterialProperties(this Material material, Entity entity, Document doc)
        {
            // Matches entity property names to assetGenerator keys by upper-casing both sides.
            // Only properties whose value is non-null and whose text is an inner key run an
            // action. Example: "thermal_type" = "gas" matches "Thermal_Type", then finds "Gas"
            // because the inner lookup ignores case, and so creates a gas ThermalAsset. A value
            // with no matching inner key is skipped without error.
            entity.Properties
                .Join(assetGenerator, X => X.ToUpper(), Y => Y.Key.ToUpper(), (X, Y) => new { Prop = X, Y.Value })
                .ToList()
                .Where(X => entity[X.Prop] != null)
                .Where(X => assetGenerator[X.Prop].ContainsKey(entity[X.Prop].ToString()))
                .ToList()
                .ForEach(X => assetGenerator[X.Prop][entity[X.Prop].ToString()].Invoke(doc, material));

            // An invalid id means the material has no thermal asset, so the thermal table is not
            // applied at all.
            if (material.ThermalAssetId != ElementId.InvalidElementId)
            {
                var assetElement = doc.GetElement(material.ThermalAssetId);
                ProcessMapping(assetElement, entity, thermalPropertyset);
            }

            // The structural table is used only when a structural asset is attached. Some ids
            // appear in both this table and the thermal one, and each copy is written to its own
            // asset element.
            if (material.StructuralAssetId != ElementId.InvalidElementId)
            {
                var assetElement = doc.GetElement(material.StructuralAssetId);
                ProcessMapping(assetElement, entity, structuralPropertyset);
            }

            // The general table is written to the Material element itself rather than to an asset.
            ProcessMapping(material, entity, materialPropertyset);

            // Every typed mapping runs regardless of which properties the entity has. Each one
            // checks its own value, and its bool result is discarded here.
            typedMaterialMapping.ToList().ForEach(X => X.Value.Invoke(material, entity));
        }

        /// <summary>
        /// Writes each entity visual property that has an entry in the configuration to the
        /// matching built-in parameter of the target. Names are matched by upper-casing both sides.
        /// Problems are handled by skipping or by printing "failed" to the console, never by
        /// throwing.
        /// </summary>
        private static void ProcessMapping(Element target, Entity source, Dictionary<string, BuiltInParameter> configuration)
        {
            (from visualProperty in source.VisualProperties
             join definition in configuration
             on visualProperty.Item1.ToUpper() equals definition.Key.ToUpper()
             select new { p = visualProperty.Item1, d = definition.Value })
            .ToList()
            .ForEach(map =>
            {
                // A null value leaves the parameter unchanged rather than clearing it.
                var value = source[map.p];

                if (value != null)
                {
                    var key = (from X in source.Odthx.properties
                               where X.key == map.p
                               select X).FirstOrDefault();

                    // get_Parameter returns null when the element does not carry this built-in
                    // parameter. Such entries, and read-only parameters, are skipped silently.
                    var parameter = target.get_Parameter(map.d);

                    if (parameter != null && !parameter.IsReadOnly)
                    {
                        // Storage types without a case here, such as ElementId, fall through and
                        // nothing is written.
                        switch (parameter.StorageType)
                        {
                            case StorageType.Double:
                                // Three attempts, in order. First, the entity's formatted text is
                                // parsed as a display string, units included. Second, the raw
                                // number is parsed followed by the property's unit. Last, the
                                // number is set directly, which Revit reads in its internal units.
                                if (!parameter.SetValueString(source.GetFormatedValue(map.p)))
                                {
                                    // This cast unboxes, so the stored value must really be a
                                    // double. A boxed int or string here throws
                                    // InvalidCastException.
                                    var val = (double)source[map.p];
                                    // Example: 0.8 with unit "W/(m·K)" becomes "0.8 W/(m·K)".
                                    // ToString uses the current culture, so the decimal separator
                                    // can change with locale settings.
                                    if (!parameter.SetValueString(string.Format("{0} {1}", val.ToString(), source.GetOdthxProperty(map.p).unit)))
                                        if (!parameter.Set(val))
                                            Console.Write("failed");
                                }
                                break;
                            case StorageType.Integer:
                                if (!parameter.SetValueString(source.GetFormatedValue(map.p)))
                                {
                                    // Same chain as the double case. The stored value must be a
                                    // boxed int for this unboxing cast.
                                    var val = (int)source[map.p];
                                    if (!parameter.SetValueString(string.Format("{0} {1}", val.ToString(), source.GetOdthxProperty(map.p).unit)))
                                        if (!parameter.Set(val))
                                            Console.Write("failed");
                                }
                                break;
                            case StorageType.String:
                                // String parameters are set as-is, with no unit handling. The
                                // value must be a string for the cast to succeed.
                                if (!parameter.Set((string)value))
                                    Console.Write("failed");
                                break;
                        }
                    }

                }
            });
        }

        #region Mapping Configurations

        /// <summary>
        /// Mappings that assign a Material property directly instead of a built-in parameter. Each
        /// returns false when the entity lacks the value, and true after setting it.
        /// </summary>
        private static Dictionary<string, Func<Material, Entity, bool>> typedMaterialMapping = new Dictionary<string, Func<Material, Entity, bool>>(StringComparer.OrdinalIgnoreCase)
        {
            {"class",
            (m, e) =>
            {
                if (e["class"] == null) return false;

                m.MaterialClass = (string)e["class"];
                return true;
            } }
        };

        /// <summary>
        /// Entity property names mapped to built-in parameter ids on the thermal asset element. The
        /// ids are given as raw numbers cast to BuiltInParameter.
        /// </summary>
        private static Dictionary<string, BuiltInParameter> thermalPropertyset = new Dictionary<string, BuiltInParameter>(StringComparer.OrdinalIgnoreCase)
        {
            {"Thermal_Behavior" ,(BuiltInParameter)(-1140322)},
            {"Thermal_Compressibility" ,(BuiltInParameter)(-1152322)},
            {"Thermal_Density" ,(BuiltInParameter)(-1152313)},
            {"Thermal_Description" ,(BuiltInParameter)(-1150481)},
            {"Thermal_Electrical_Resistivity" ,(BuiltInParameter)(-1152330)},
            {"Thermal_Emissivity" ,(BuiltInParameter)(-1152320)},
            {"Thermal_Gas_Viscosity" ,(BuiltInParameter)(-1152321)},
            {"Thermal_Liquid_Viscosity" ,(BuiltInParameter)(-1152323)},
            {"WATERPERMEABILITY" ,(BuiltInParameter)(-1152327)},
            {"Thermal_Porosity" ,(BuiltInParameter)(-1152328)},
            {"Thermal_Reflectivity" ,(BuiltInParameter)(-1152329)},
            {"Thermal_Source" ,(BuiltInParameter)(-1152340)},
            {"Thermal_Source_URL" ,(BuiltInParameter)(-1152341)},
            {"Thermal_Specific_Heat" ,(BuiltInParameter)(-1152312)},
            {"Thermal_Specific_Heat_of_Vaporization" ,(BuiltInParameter)(-1152324)},
            {"thermalConductivityLambda" ,(BuiltInParameter)(-1152308)},
            {"Thermal_Transmits_Light" ,(BuiltInParameter)(-1152326)},
            {"Thermal_Vapor_Pressure" ,(BuiltInParameter)(-1152325)},
            {"Thermal_Thermal_Conductivity_X" ,(BuiltInParameter)(-1152309)},
            {"Thermal_Thermal_Conductivity_Y" ,(BuiltInParameter)(-1152310)},
            {"Thermal_Thermal_Conductivity_Z" ,(BuiltInParameter)(-1152311)},
            {"Thermal_Keywords" ,(BuiltInParameter)(-1152342)},
            {"Thermal_Subclass" ,(BuiltInParameter)(-1150465)},
        };

        /// <summary>
        /// Entity property names mapped to built-in parameter ids on the structural asset element.
        /// A name listed here only has effect when the material has a structural asset.
        /// </summary>
        private static Dictionary<string, BuiltInParameter> structuralPropertyset = new Dictionary<string, BuiltInParameter>(StringComparer.OrdinalIgnoreCase)
        {
            {"Structural_Behavior" ,(BuiltInParameter)(-1140322)},
            {"Structural_Bending" ,(BuiltInParameter)(-1140414)},
            {"Structural_Compression_parallel_to_grain" ,(BuiltInParameter)(-1140407)},
            {"Structural_Compression_perpendicular_to_grain" ,(BuiltInParameter)(-1140408)},
            {"CompressionResistance" ,(BuiltInParameter)(-1140314)},
            {"Structural_Density" ,(BuiltInParameter)(-1152313)},
            {"Structural_Description" ,(BuiltInParameter)(-1150481)},
            {"Structural_Grade" ,(BuiltInParameter)(-1140417)},
            {"Structural_Lightweight" ,(BuiltInParameter)(-1140323)},
            {"Structural_Minimum_tensile_strength" ,(BuiltInParameter)(-1140319)},
            {"Structural_Minimum_yield_stress" ,(BuiltInParameter)(-1140318)},
            {"Structural_Poisson_ratio" ,(BuiltInParameter)(-1140412)},
            {"Structural_Poisson_Ratio_12" ,(BuiltInParameter)(-1152303)},
            {"Structural_Poisson_Ratio_23" ,(BuiltInParameter)(-1152304)},
            {"Structural_Poisson_ratio_X" ,(BuiltInParameter)(-1140303)},
            {"Structural_Poisson_ratio_Y" ,(BuiltInParameter)(-1140304)},
            {"Structural_Poisson_ratio_Z" ,(BuiltInParameter)(-1140305)},
            {"Structural_Shear_modulus" ,(BuiltInParameter)(-1140413)},
            {"Structural_Shear_Modulus_12" ,(BuiltInParameter)(-1152305)},
            {"Structural_Shear_modulus_X" ,(BuiltInParameter)(-1140306)},
            {"Structural_Shear_modulus_Y" ,(BuiltInParameter)(-1140307)},
            {"Structural_Shear_modulus_Z" ,(BuiltInParameter)(-1140308)},
            {"Structural_Shear_parallel_to_grain" ,(BuiltInParameter)(-1140409)},
            {"Structural_Source" ,(BuiltInParameter)(-1152340)},
            {"Structural_Source_URL" ,(BuiltInParameter)(-1152341)},
            {"Structural_Species" ,(BuiltInParameter)(-1140416)},
            {"Structural_Subclass" ,(BuiltInParameter)(-1150465)},
            {"Structural_Tension_perpendicular_to_grain" ,(BuiltInParameter)(-1140410)},
            {"Structural_Thermal_expansion_coefficient" ,(BuiltInParameter)(-1140415)},
            {"Structural_Thermal_Expansion_Coefficient_1" ,(BuiltInParameter)(-1152306)},
            {"Structural_Thermal_Expansion_Coefficient_2" ,(BuiltInParameter)(-1152307)},
            {"Structural_Thermal_expansion_coefficient_X" ,(BuiltInParameter)(-1140310)},
            {"Structural_Thermal_expansion_coefficient_Y" ,(BuiltInParameter)(-1140311)},
            {"Structural_Thermal_expansion_coefficient_Z" ,(BuiltInParameter)(-1140312)},
            {"Structural_Young_modulus" ,(BuiltInParameter)(-1140401)},
            {"Structural_Young_modulus_X" ,(BuiltInParameter)(-1140300)},
            {"Structural_Young_modulus_Y" ,(BuiltInParameter)(-1140301)},
            {"Structural_Young_modulus_Z" ,(BuiltInParameter)(-1140302)},
            {"Structural_Young's_Modulus_1" ,(BuiltInParameter)(-1152301)},
            {"Structural_Young's_Modulus_2" ,(BuiltInParameter)(-1152302)},
        };

        /// <summary>
        /// Entity property names mapped to built-in parameter ids on the Material itself. The
        /// material is always processed, whether or not it has any assets.
        /// </summary>
        private static Dictionary<string, BuiltInParameter> materialPropertyset = new Dictionary<string, BuiltInParameter>(StringComparer.OrdinalIgnoreCase)
        {
            {"longEntityDescription" ,(BuiltInParameter)(-1010103)},
            {"Comments" ,(BuiltInParameter)(-1010106)},
            {"frSupplierInformationOfTradeItem" ,(BuiltInParameter)(-1010108)},
            {"Model" ,(BuiltInParameter)(-1010109)},
            {"Cost" ,(BuiltInParameter)(-1001205)},
            {"Url" ,(BuiltInParameter)(-1010104)},
            {"KeyNote" ,(BuiltInParameter)(-1140422)},
            {"Mark" ,(BuiltInParameter)(-1001203)},
            {"Color" ,(BuiltInParameter)(-1002550)},
            {"Transparency" ,(BuiltInParameter)(-1002551)},
        };

        #endregion

    }
}
