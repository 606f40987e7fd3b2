/*
 * One-way WPF converter giving the number of layers in a Revit host type's compound structure, or
 * 0 when there is none.
 */
using System.Windows.Data;
using Autodesk.Revit.DB;

namespace sydeTro.RevitPlugin.View
{
    [ValueConversion(typeof(Element), typeof(int))]
    class TypeToLayerCountConverter: IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null, and any element that is not a HostObjAttributes, gives 0.
            if (!(value is HostObjAttributes))
                return 0;

            CompoundStructure cs = (value as HostObjAttributes).GetCompoundStructure();
            if (null == cs) return 0;

            return cs.LayerCount;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A layer count cannot be turned back into a type.
            throw new System.NotSupportedException();
        }
    }
}
