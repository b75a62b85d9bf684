/*
 * Turns text from XML attributes or settings into a value of a requested type. It handles nullable
 * wrappers, enums, loose booleans and empty strings first, then falls back on the type's
 * TypeConverter and finally Convert.ChangeType, both with the invariant culture.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace RenneNia
{
    public static class Converter
    {
        /// <summary>
        /// Converts the text of an XML attribute or a setting to the given type.
        /// </summary>
        public static object FromString(Type type, string value)
        {
            // Nullable types are unwrapped, so FromString(typeof(int?), "") yields 0 and not null;
            // only a null value yields null.
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null)
                return null;
            if (target == typeof(string))
                return value;
            if (target.IsEnum)
                return Enum.Parse(target, value, true);
            if (target == typeof(bool))
            {
                if (value == "1") return true;
                if (value == "0" || value == "") return false;
            }
            if (value == "" && target.IsValueType)
                return Activator.CreateInstance(target);
            TypeConverter converter = TypeDescriptor.GetConverter(target);
            if (converter.CanConvertFrom(typeof(string)))
                return converter.ConvertFromString(null, CultureInfo.InvariantCulture, value);
            return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
