/*
 * Maps entity properties onto Revit parameters. A fixed table ties five property keys to built-in
 * family parameters. IsKnowTypeProperty checks a key against that table, while IsKnowIfcProperty
 * asks the shared-parameter service instead. MapRevitInternalProperties walks the entity's visible
 * properties found in the table and writes each non-null value to the matching parameter of the
 * given element, choosing how to write by the parameter's storage type.
 */
using Autodesk.Revit.DB;
using sydeTro.RevitPlugin.Model.Odthx;
using sydeTro.RevitPlugin.Model.SharedParameters;
using System;
using System.Linq;
using System.Collections.Generic;

namespace sydeTro.RevitPlugin.Model.Entities
{
    internal static class ParameterMapping
    {
        public const String PROPERTYID_PRODUCT_NAME = "brandName";
        public const String PROPERTYID_LONG_DESCRIPTION = "longDescription";
        public const String PROPERTYID_PROVIDER_NAME = "frSupplierInformationOfTradeItem";
        public const String PROPERTYID_QUICK_DESCRIPTION = "descriptive";
        public const String PROPERTYID_PICTURE_URL = "urlPhoto";
        public const String PROPERTYID_PROVIDER_WEB_URL = "providerWebSite";
        public const String PROPERTYID_THICKNESS = "thickness";
        public const String PROPERTYID_WIDTH = "clearWidth";
        public const String PROPERTYID_HEIGHT = "clearHeight";


        /// <summary>
        /// Keys compare ignoring case, so "Thickness" and "thickness" both map to the thickness
        /// parameter.
        /// </summary>
        private readonly static Dictionary<String, BuiltInParameter> FixedPropertySet = new Dictionary<String, BuiltInParameter>(StringComparer.OrdinalIgnoreCase)
        {
            { PROPERTYID_HEIGHT, BuiltInParameter.FAMILY_HEIGHT_PARAM },
            { PROPERTYID_WIDTH, BuiltInParameter.FAMILY_WIDTH_PARAM },
            { PROPERTYID_THICKNESS,BuiltInParameter.FAMILY_THICKNESS_PARAM },
            { PROPERTYID_PRODUCT_NAME, BuiltInParameter.ALL_MODEL_MANUFACTURER },
            { PROPERTYID_PROVIDER_NAME, BuiltInParameter.ALL_MODEL_MODEL}
        };


        public static bool IsKnowIfcProperty(this PropertyType property)
        {
            IIFCSharedParameters ifcParams = ServiceLocator.Instance.Resolve<IIFCSharedParameters>();
            return ifcParams.IsKnownSharedParameter(property.key);
        }

        public static bool IsKnowTypeProperty(this PropertyType property)
        {
            if (FixedPropertySet.ContainsKey(property.key)) return true;
            return false;
        }




        /// <summary>
        /// Callers need an open transaction on the element's document, as Revit rejects parameter
        /// changes outside one.
        /// </summary>
        public static void MapRevitInternalProperties(this Entity entity, Element typeOrInstance)
        {
            // The join ignores case, as FixedPropertySet does, so every key that passes
            // IsKnowTypeProperty is mapped here.
            var commonProps = (from tuple in entity.VisualProperties join dict in FixedPropertySet
                              on tuple.Item1.ToUpper() equals dict.Key.ToUpper() select new {Prop = tuple , Dict = dict }).ToList();

            foreach(var map in commonProps)
            {

               var value = entity[map.Prop.Item1];
                // Properties without a value are skipped, leaving the parameter as it was.
                if (value != null)
                {
                    var propertyMetadata = entity.Odthx.properties.FirstOrDefault(X => X.key == map.Prop.Item1);
                    var p = typeOrInstance.get_Parameter(map.Dict.Value);
                    // Elements that lack the built-in parameter are skipped.
                    if (p != null)
                    {
                        switch (p.StorageType)
                        {
                            case StorageType.Double:
                                // First tries the entity's formatted text, which Revit parses in
                                // display units; if that fails, it tries the raw number followed
                                // by the property's unit.
                                var asstr = entity.GetFormatedValue(map.Prop.Item1);
                                if(!p.SetValueString(asstr))
                                {
                                    var doubleval = (double)entity[map.Prop.Item1];
                                    // The last attempt is Set with the bare number, which Revit
                                    // reads in internal units: a thickness of 50 with unit "mm"
                                    // tries the formatted text, then "50 mm", then 50 as feet. If
                                    // all three fail, only "failed" is written to the console and
                                    // no exception is raised.
                                    if(!p.SetValueString($"{doubleval.ToString()} {entity.GetOdthxProperty(map.Prop.Item1).unit}"))
                                        if(!p.Set(doubleval))
                                            Console.Write("failed");
                                }
                                break;

                            case StorageType.Integer:
                                // Integers follow the same three steps as doubles, with the value
                                // cast to int.
                                if (!p.SetValueString(entity.GetFormatedValue(map.Prop.Item1)))
                                {
                                    var intval = (int)entity[map.Prop.Item1];
                                    if (!p.SetValueString($"{intval.ToString()} {entity.GetOdthxProperty(map.Prop.Item1).unit}"))
                                        if (!p.Set(intval))
                                            Console.Write("failed");
                                }
                                break;

                            case StorageType.String:
                                // String parameters take the value directly, so the stored value
                                // has to be a string for the cast to succeed.
                                if(!p.Set((string)value))
                                    Console.Write("failed");
                                break;
                        }
                    }
                }
            }
        }

        
    }
}
