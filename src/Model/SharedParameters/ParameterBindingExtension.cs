using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using sydeTro.RevitPlugin.Model.UnitsAndConvertion;
using System;
using System.Globalization;

namespace sydeTro.RevitPlugin.Model.SharedParameters
{
    /// <summary>
    /// Binds shared parameters to categories of the active document and writes their values.
    /// </summary>
    internal static class ParameterBindingExtension
    {
        /// <summary>
        /// Binds the sydeTro parameter to the category as a type parameter. Returns the type the
        /// document holds for that name, which may differ from the requested one.
        /// </summary>
        public static ParameterType SetParameterTypeBinding(this Category category, string parameterName, UIApplication app, ParameterType type)
        {
            return category.Bind(FetchDefinition(parameterName, app, type), app, false).ParameterType;
        }

        public static ParameterType SetParameterInstanceBinding(this Category category, string parameterName, UIApplication app, ParameterType type)
        {
            return category.Bind(FetchDefinition(parameterName, app, type), app, true).ParameterType;
        }

        /// <summary>
        /// Binds the IFC shared parameter of that name; a name the IFC file lacks is skipped.
        /// </summary>
        public static void SetIFCParameterTypeBinding(this Category category, string parameterName, UIApplication app)
        {
            var definition = ServiceLocator.Instance.Resolve<IIFCSharedParameters>().FetchIfcSharedParameter(parameterName);
            if (definition != null) category.Bind(definition, app, false);
        }

        /// <summary>
        /// Writes the value as the parameter stores it: text, 1/0 for a boolean, or a number
        /// converted from the catalogue unit to internal units. Null values and missing parameters
        /// are skipped.
        /// </summary>
        public static void SetParameterValue(this Element element, string parameterName, object value, string unit)
        {
            var parameter = element.LookupParameter(parameterName);
            if (value == null || parameter == null) return;
            switch (parameter.StorageType)
            {
                case StorageType.String:
                    parameter.Set(Convert.ToString(value, CultureInfo.InvariantCulture));
                    break;
                case StorageType.Integer:
                    if (value is bool flag) parameter.Set(flag ? 1 : 0);
                    else if (value is double count) parameter.Set((int)count);
                    break;
                case StorageType.Double:
                    if (value is double number)
                        parameter.Set(!string.IsNullOrEmpty(unit) && unit.UnitAsParameterType() is Tuple<ParameterType, ForgeTypeId> found ? UnitUtils.ConvertToInternalUnits(number, found.Item2) : number);
                    break;
            }
        }

        /// <summary>
        /// The definition the document already binds under that name (ignoring case), else the
        /// sydeTro shared parameter, created when absent.
        /// </summary>
        private static Definition FetchDefinition(string parameterName, UIApplication app, ParameterType type)
        {
            var iterator = app.ActiveUIDocument.Document.ParameterBindings.ForwardIterator();
            while (iterator.MoveNext())
            {
                if (string.Equals(iterator.Key.Name, parameterName, StringComparison.OrdinalIgnoreCase)) return iterator.Key;
            }
            var sharedParameters = ServiceLocator.Instance.Resolve<IdatBIMSharedParameters>();
            sharedParameters.EnsureDefinition(parameterName, type);
            return sharedParameters.RetrieveParameterDefinition(parameterName);
        }

        /// <summary>
        /// Adds the category to the categories the definition is already bound to.
        /// </summary>
        private static Definition Bind(this Category category, Definition definition, UIApplication app, bool instance)
        {
            var bindings = app.ActiveUIDocument.Document.ParameterBindings;
            var categories = (bindings.get_Item(definition) as ElementBinding)?.Categories ?? new CategorySet();
            categories.Insert(category);
            ElementBinding binding = instance ? (ElementBinding)new InstanceBinding(categories) : new TypeBinding(categories);
            if (!bindings.Insert(definition, binding)) bindings.ReInsert(definition, binding);
            return definition;
        }
    }
}
