/*
 * Writes an entity's data onto a Revit element. For each visible property it binds an instance
 * parameter on the element's category, choosing the Revit parameter type from the property's
 * declared type and unit. It then sets the values and maps Revit internal properties. Any mismatch
 * between the chosen type and the type the project already uses is collected and returned as one
 * text, which is empty when everything agrees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using sydeTro.RevitPlugin.Model.Entities;
using sydeTro.RevitPlugin.Model.Odthx;
using sydeTro.RevitPlugin.Model.SharedParameters;
using sydeTro.RevitPlugin.Model.UnitsAndConvertion;

namespace sydeTro.RevitPlugin.Model.Types
{
    static class InstancePropertySetter
    {
        public static string AnnotateTypeWithinInstanceParameters(this Entity entity, Element targetinstance, Autodesk.Revit.UI.UIApplication app)
        {
            // Parameters are bound and filled before the internal mapping runs; the returned text
            // is the mismatch report.
            var result = entity.EnsuredatBIMInstanceParameters(targetinstance, app);
            ParameterMapping.MapRevitInternalProperties(entity, targetinstance);
            return result;
        }

        /// <summary>
        /// Ensure instance params.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="element">The element.</param>
        /// <param name="app">The application.</param>
        /// <returns></returns>
        private static string EnsuredatBIMInstanceParameters(this Entity entity, Element element, Autodesk.Revit.UI.UIApplication app)
        {
            // "Id" is always bound first, as text, so every annotated element carries the entity's
            // Id.
            var parameters = new List<Tuple<string, ParameterType>>() { new Tuple<string, ParameterType>("Id", ParameterType.Text) };

            //before parameters edition, we need to check if those parameters are valid
            var visualParameters = (entity.VisualProperties.Select(X =>
            {
                // Item1 selects the property definition and Item2 is the parameter name, where a
                // null name becomes "".
                var nProp = entity.GetOdthxProperty(X.Item1);
                // A property without a unit is always Text, so even a unit-less boolean is not
                // YesNo. With a unit, a boolean becomes YesNo, and a real becomes the type found
                // for its unit. Any other case, including a real whose unit finds no match, falls
                // back to Text.
                if (string.IsNullOrEmpty(nProp.unit))
                    return new Tuple<string, ParameterType>(X.Item2 ?? "", ParameterType.Text);

                else if (string.Equals(nProp.type, DatBIMvalueType.xtdBoolean.ToString(), StringComparison.OrdinalIgnoreCase))
                    return new Tuple<string, ParameterType>(X.Item2 ?? "", ParameterType.YesNo);

                else if (string.Equals(nProp.type, DatBIMvalueType.xtdString.ToString(), StringComparison.OrdinalIgnoreCase))
                    return new Tuple<string, ParameterType>(X.Item2 ?? "", ParameterType.Text);

                else if (string.Equals(nProp.type, DatBIMvalueType.xtdReal.ToString(), StringComparison.OrdinalIgnoreCase)
                && nProp.unit.UnitAsParameterType() is Tuple<ParameterType, Autodesk.Revit.DB.ForgeTypeId> value)
                    return new Tuple<string, ParameterType>(X.Item2 ?? "", value.Item1);
                else
                    return new Tuple<string, ParameterType>(X.Item2 ?? "", ParameterType.Text);
            }))
                .ToList();

            // The list is in binding order: "Id" first, then one entry per visible property.
            parameters.AddRange(visualParameters);

            // all warning thrown by SetParameterInstanceBinding must be concatenated in a single message returned at the end
            var errors = new List<string>();

            parameters.ForEach(X =>
            {
                // The comparison on the next line treats the return value as the type the project
                // actually uses for this name.
                var n = element.Category.SetParameterInstanceBinding(X.Item1, app, X.Item2);
                // For example, if the XML defines a Length parameter that already exists in the
                // project as Text, one message is added and the binding loop goes on.
                if (n != X.Item2) { errors.Add($"Parameter : '{X.Item1}' is defined within XML as '{X.Item2}', the project defines this parameter as '{n}'\n"); }
            }
            );


            // The Id is written with a null unit.
            element.SetParameterValue("Id", entity.Id, null);

            // Values are taken from VisualdatBIMProperties, not from the VisualProperties used for
            // binding, and each value is passed together with its property's unit.
            entity.VisualdatBIMProperties.ToList().ForEach(X => element.SetParameterValue(X.Item2, entity[X.Item1], entity.GetOdthxProperty(X.Item1).unit));

            // Each message already ends in "\n", so two mismatches come out separated by a blank
            // line.
            return string.Join(Environment.NewLine, errors);
        }
    }
}
