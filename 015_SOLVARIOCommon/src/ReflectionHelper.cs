/*
 * Resolves a dotted property path such as "Address.City" by reflection. It returns the
 * PropertyInfo of the last segment and, through propertyObject, the object that owns it, so the
 * caller can read or set that value.
 */
using System;
using System.Reflection;

namespace SOLVARIO.Common
{
    public static class ReflectionHelper
    {
        public static PropertyInfo GetNestedProperty(this object obj, string propertyName, out object propertyObject)
        {

            var subProps = propertyName.Split(new [] { "." }, StringSplitOptions.RemoveEmptyEntries);
            propertyObject = obj;
            PropertyInfo property = null;
            foreach (string subProp in subProps)
            {
                // at the first setp we should not fetch property value
                if (property != null)
                    propertyObject = property.GetValue(propertyObject, null);
                // A null value partway along the path ends the walk with null.
                if (propertyObject == null)
                    return null;
                property = propertyObject.GetType().GetProperty(subProp);
            }
            return property;
        }
    }
}
