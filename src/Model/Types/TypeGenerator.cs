/*
 * Builds and fills Revit element types from Entity data. GenerateType duplicates a parent type
 * under a name made from the parent name, brand and manufacturer, then passes it to ReplaceType.
 * ReplaceType binds and writes the entity's parameters, maps its internal properties, and returns
 * the type with a warning text. SetTypeStructure turns the entity's referenced layer entities into
 * a compound structure, creating materials first. It wraps any Revit failure in an exception
 * listing every layer plus the failing stage. The remaining helpers read a layer's function code
 * and convert its thickness to Revit internal units.
 */
using Autodesk.Revit.DB;
using sydeTro.RevitPlugin.Model.Entities;
using sydeTro.RevitPlugin.Model.Materials;
using sydeTro.RevitPlugin.Model.Odthx;
using sydeTro.RevitPlugin.Model.SharedParameters;
using sydeTro.RevitPlugin.Model.UnitsAndConvertion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace sydeTro.RevitPlugin.Model.Types
{
    internal static class TypeGenerator
    {
        /// <summary>
        /// Matches values that begin with a bracketed number and captures the digits; for "[1]
        /// Structure" the number group is "1".
        /// </summary>
        private static Regex rxParseFunction = new Regex(@"^\[(?<number>\d+)\].*?$");

        public static string StripOutIllegalCharsRevit(this string input)
        {
            if (string.IsNullOrEmpty(input)) return input;
            // Each of these characters becomes an underscore; for example "A:B[1]" becomes
            // "A_B_1_". Null or empty input is returned as is.
            var illegalChars = new char[] { '\\', ':', '{', '}', '[', ']', '|', ';', '<', '>', '?', '\'', '~' };
            illegalChars.ToList().ForEach(X => input = input.Replace(X, '_'));
            return input;
        }

        public static Tuple<ElementType, string> GenerateType(Entity entity, ElementType parentElement, Autodesk.Revit.UI.UIApplication app)
        {
            // For a parent "Basic", brand "B1" and manufacturer "M", the new name is "Basic - B1
            // (M)", with illegal characters replaced.
            var newName = string.Format("{0} - {1} ({2})", parentElement.Name, entity.Brand, entity.Manufacturer).StripOutIllegalCharsRevit();
            var result = parentElement.Duplicate(newName);
            return ReplaceType(entity, result, app);
        }

        public static Tuple<ElementType, string> ReplaceType(Entity entity, ElementType element, Autodesk.Revit.UI.UIApplication app)
        {
            var resultSet = EnsuredatBIMTypeParameters(entity, element, app);
            entity.MapRevitInternalProperties(element);
            // The string is the warning text from parameter binding, empty when all parameter
            // types matched.
            return new Tuple<ElementType, string>(element, resultSet);
        }

        public static void SetTypeStructure(this HostObjAttributes targetType, Entity entity, Autodesk.Revit.UI.UIApplication app)
        {
            var existingStructure = targetType.GetCompoundStructure();
            //bind all structures
            MaterialLib materials = new MaterialLib();
            Dictionary<string, ElementId> structureMaterials = new Dictionary<string, ElementId>();
            // Distinct means a layer entity that appears more than once gets a single material
            // lookup; materials are keyed by layer Id.
            foreach (var layer in entity.ReferedEntities.Distinct())
            {
                structureMaterials.Add(layer.Id, materials.EnsureMaterial(layer, app));
            }
            List<CompoundStructureLayer> list = new List<CompoundStructureLayer>();
            List<string> errors = new List<string>();
            //iterate trough
            for (int t = 0; t < entity.ReferedEntities.Count(); t++)
            {
                var thickness = FetchLayerThickness(entity.ReferedEntities[t]);
                var function = FetchFunction(entity.ReferedEntities[t]);
                CompoundStructureLayer layer = new CompoundStructureLayer(thickness, function, structureMaterials[entity.ReferedEntities[t].Id]);
                list.Add(layer);
                errors.Add(string.Format("Layer {0}, Thickness {1}, Function {2}", entity.ReferedEntities[t].Name, thickness, function));
            }

            CompoundStructure NewCompoundStructure = null;
            try
            {
                NewCompoundStructure = CompoundStructure.CreateSimpleCompoundStructure(list);
            }
            catch (Exception exp)
            {
                errors.Add("At Create Simplpe Compound Structure");
                errors.Add(exp.Message);
                // The message lists all layer log lines, then the stage name, then Revit's
                // message, one per line.
                throw new Exception(String.Join(Environment.NewLine, errors));
            }
            try
            {
                // The end cap setting is copied from the type's current structure only when the
                // type already had one.
                if (existingStructure != null) NewCompoundStructure.EndCap = existingStructure.EndCap;
            }
            catch (Exception exp)
            {
                errors.Add("At End Cap");
                errors.Add(exp.Message);
                throw new Exception(String.Join(Environment.NewLine, errors));
            }

            try
            {
                // Shell layer counts are set only when at least one Between layer exists. For 2
                // AboveCore, 1 Between and 1 BelowCore layer, the exterior gets 2 shell layers and
                // the interior gets 1.
                int AboveCoreCount = entity.ReferedEntities.Count(X => X.LayerCorePosition == EntityLayerCorePosition.AboveCore);
                int BelowCoreCount = entity.ReferedEntities.Count(X => X.LayerCorePosition == EntityLayerCorePosition.BelowCore);
                int BetweenCoreCount = entity.ReferedEntities.Count(X => X.LayerCorePosition == EntityLayerCorePosition.Between);
                if (AboveCoreCount > 0 && BetweenCoreCount > 0) NewCompoundStructure.SetNumberOfShellLayers(ShellLayerType.Exterior, AboveCoreCount);
                if (BelowCoreCount > 0 && BetweenCoreCount > 0) NewCompoundStructure.SetNumberOfShellLayers(ShellLayerType.Interior, BelowCoreCount);
            }
            catch (Exception exp)
            {
                errors.Add("At Create Core boundaries");
                errors.Add(exp.Message);
                throw new Exception(String.Join(Environment.NewLine, errors));
            }
            try
            {
                targetType.SetCompoundStructure(NewCompoundStructure);
            }
            catch (Exception exp)
            {
                errors.Add("At Set Compound Structure");
                errors.Add(exp.Message);
                throw new Exception(String.Join(Environment.NewLine, errors));
            }
        }

        private static MaterialFunctionAssignment FetchFunction(Entity entity)
        {
            var value = entity["LayerFunction"];
            // A missing LayerFunction value, or one without a leading bracketed number, falls back
            // to Structure.
            if (value == null) return MaterialFunctionAssignment.Structure; //by default
            var match = rxParseFunction.Match((string)value);
            if (!match.Success) return MaterialFunctionAssignment.Structure; //by default
            // The captured digits are cast straight to the enum, so "[3] ..." gives
            // (MaterialFunctionAssignment)3.
            return (MaterialFunctionAssignment)int.Parse(match.Groups["number"].Value);
        }

        public static double? ConvertToInternal(this ForgeTypeId targetType, double value, string unit)
        {
            // Looks through the valid length units for the first one with a non-custom symbol
            // whose label equals the unit text, ignoring case. It returns null when none match, so
            // callers need a fallback.
            var type = UnitUtils.GetValidUnits(SpecTypeId.Length).Where(Z => Autodesk.Revit.DB.FormatOptions.GetValidSymbols(Z).Where(X => !ReferenceEquals(X, SymbolTypeId.Custom)).Any(Y => string.Equals(LabelUtils.GetLabelForSymbol(Y), unit, StringComparison.OrdinalIgnoreCase))).FirstOrDefault();
            if (type == null) return null;
            return UnitUtils.ConvertToInternalUnits(value, type);
        }

        private static double FetchLayerThickness(Entity entity)
        {
            var value = entity["THICKNESS"];
            // A layer without THICKNESS gets 1.0 in internal units, which for length are feet.
            if (value == null) return 1.0;
            // The stored value must be a boxed double, or this cast throws.
            var doubleValue = (double)value;
            var typeSign = entity.GetOdthxProperty("Thickness");
            if (!String.IsNullOrEmpty(typeSign.unit))
            {

                var converted = SpecTypeId.Length.ConvertToInternal(doubleValue, typeSign.unit);
                if (converted != null) return converted.Value;
                // A unit text that matches no length symbol is treated as millimetres, as is a
                // missing unit; for example 200 becomes 200 mm in internal units.
                return UnitUtils.ConvertToInternalUnits(doubleValue, UnitTypeId.Millimeters);
            }
            else
            {
                return UnitUtils.ConvertToInternalUnits(doubleValue, UnitTypeId.Millimeters);
            }
        }

        private static string EnsuredatBIMTypeParameters(this Entity entity, Element element, Autodesk.Revit.UI.UIApplication app)
        {
            // "Id" is always bound as text first, then one entry is added per visual property,
            // named by the property's second item.
            var parameters = new List<Tuple<string, ParameterType>> { new Tuple<string, ParameterType>("Id", ParameterType.Text) };
            var visualParameters = entity.VisualProperties.Select(X =>
            {
                var type = entity.GetOdthxProperty(X.Item1);
                // An empty unit gives Text before the value type is checked, so a boolean property
                // without a unit is still bound as text.
                if (String.IsNullOrEmpty(type.unit)) return new Tuple<string, ParameterType>(X.Item2 ?? "", ParameterType.Text);
                else if (string.Equals(type.type, DatBIMvalueType.xtdBoolean.ToString(), StringComparison.OrdinalIgnoreCase)) return new Tuple<string, ParameterType>(X.Item2 ?? "", ParameterType.YesNo);
                else if (string.Equals(type.type, DatBIMvalueType.xtdString.ToString(), StringComparison.OrdinalIgnoreCase)) return new Tuple<string, ParameterType>(X.Item2 ?? "", ParameterType.Text);
                else if (string.Equals(type.type, DatBIMvalueType.xtdReal.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    // A real value takes the parameter type mapped from its unit; when that
                    // mapping returns null, the entry falls through to Text.
                    var foundType = UnitToParameterType.UnitAsParameterType(type.unit);
                    if (foundType != null) return new Tuple<string, ParameterType>(X.Item2 ?? "", foundType.Item1);
                }
                return new Tuple<string, ParameterType>(X.Item2 ?? "", ParameterType.Text);

            }).ToList();
            parameters.AddRange(visualParameters);

            List<string> errors = new List<string>();
            parameters.ForEach(X =>
            {
                // The binding returns the type the project actually uses for this name; any
                // difference from the requested type is logged.
                var result = element.Category.SetParameterTypeBinding(X.Item1, app, X.Item2);
                if (result != X.Item2)
                {
                    errors.Add(String.Format("Parameter : '{0}' is defined within XML as '{1}', the project defines this parameter as '{2}'\n", X.Item1, X.Item2, result));
                }

            });
            //add also ifc stuff
            var ifcParameters = entity.IFCdatBIMProperties.ToList();
            if (ifcParameters.Count() > 0)
            {
                // All IFC bindings are made before any IFC value is written, so every parameter
                // exists when its value is set.
                ifcParameters.ForEach(X => element.Category.SetIFCParameterTypeBinding(X, app));
                ifcParameters.ForEach(X => element.SetParameterValue(X, entity[X], entity.GetOdthxProperty(X).unit));
            }
            //add internal data

            element.SetParameterValue("Id", entity.Id, null);
            // Values are written under the parameter's display name, but read from the entity
            // under its property key.
            entity.VisualdatBIMProperties.ToList().ForEach(X => element.SetParameterValue(X.Item2, entity[X.Item1], entity.GetOdthxProperty(X.Item1).unit));
            // Any type mismatch replaces the detailed messages with one generic warning line; with
            // no mismatch an empty string is returned.
            if (errors.Count() > 0)
            {
                errors.Clear();
                errors.Add("Avertissement :  correspondance de type");
            }
            return String.Join(Environment.NewLine, errors);
        }
    }
}
