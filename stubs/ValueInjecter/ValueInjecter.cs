// Stand-in for Omu.ValueInjecter's InjectFrom (not served by any registry here): fills the target's same-named members from the source,
// and, where the source is a property tree (items with Key, Value, ExtendedProperties), the member named by an item's Key from its Value.
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Omu.ValueInjecter
{
    public static class ValueInjecterExtensions
    {
        public static object InjectFrom(this object target, object source)
        {
            if (target == null || source == null)
                return target;

            foreach (var member in Members(source.GetType()))
                Set(target, member.Name, Get(source, member));

            SetFromItem(target, source);
            var children = Get(source, source.GetType().GetProperty("ExtendedProperties")) as IEnumerable;
            foreach (var item in (source as IEnumerable ?? new object[0]).Cast<object>().Concat((children ?? new object[0]).Cast<object>()))
                SetFromItem(target, item);
            return target;
        }

        // An item Key = "Name", Value = "..." fills the target's member Name.
        private static void SetFromItem(object target, object item)
        {
            if (item == null)
                return;
            var key = Get(item, item.GetType().GetProperty("Key")) as string;
            if (key != null)
                Set(target, key, Get(item, item.GetType().GetProperty("Value")));
        }

        private static MemberInfo[] Members(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0)
                .Cast<MemberInfo>().Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance)).ToArray();
        }

        private static object Get(object source, MemberInfo member)
        {
            var property = member as PropertyInfo;
            if (property != null)
                return property.CanRead && property.GetIndexParameters().Length == 0 ? property.GetValue(source, null) : null;
            var field = member as FieldInfo;
            return field != null ? field.GetValue(source) : null;
        }

        private static void Set(object target, string name, object value)
        {
            if (value == null)
                return;
            var member = Members(target.GetType()).FirstOrDefault(m => m.Name == name);
            var property = member as PropertyInfo;
            var field = member as FieldInfo;
            var type = property != null && property.CanWrite ? property.PropertyType : field != null && !field.IsInitOnly ? field.FieldType : null;
            if (type == null || !Convert(ref value, type))
                return;
            if (property != null)
                property.SetValue(target, value, null);
            else
                field.SetValue(target, value);
        }

        // A value of another type is converted as the target's type reads it (Matrix3D, Point3D, numbers from their invariant text); one that can't be is left out.
        private static bool Convert(ref object value, Type type)
        {
            var plain = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value))
                return true;
            var converter = TypeDescriptor.GetConverter(type);
            if (value is string && converter.CanConvertFrom(typeof(string)))
                value = converter.ConvertFromInvariantString((string)value);
            else if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(plain))
                value = System.Convert.ChangeType(value, plain, System.Globalization.CultureInfo.InvariantCulture);
            else
                return false;
            return true;
        }
    }
}
