// Stand-in for AutoMapper's Mapper.DynamicMap (served AutoMapper versions no longer have it), for the one use
// the portal makes of it: an IDataReader read into a List<T>, each column set on the T property of its name.
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Reflection;

namespace AutoMapper
{
    public static class Mapper
    {
        public static TDestination DynamicMap<TSource, TDestination>(TSource source)
        {
            IDataReader reader = source as IDataReader;
            Type destination = typeof(TDestination);
            if (reader == null || !destination.IsGenericType || !typeof(IList).IsAssignableFrom(destination))
                throw new NotSupportedException("DynamicMap maps an IDataReader to a List<T> only.");

            Type itemType = destination.GetGenericArguments()[0];
            IList list = (IList)Activator.CreateInstance(destination);
            var properties = new PropertyInfo[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                PropertyInfo property = itemType.GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                properties[i] = property != null && property.CanWrite && property.GetSetMethod() != null ? property : null;
            }

            while (reader.Read())
            {
                object item = Activator.CreateInstance(itemType);
                for (int i = 0; i < properties.Length; i++)
                {
                    if (properties[i] != null)
                        properties[i].SetValue(item, Convert(reader.GetValue(i), properties[i].PropertyType), null);
                }
                list.Add(item);
            }
            return (TDestination)list;
        }

        private static object Convert(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value == DBNull.Value)
                return type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value))
                return value;
            if (target.IsEnum)
                return value is string ? Enum.Parse(target, (string)value, true) : Enum.ToObject(target, System.Convert.ChangeType(value, Enum.GetUnderlyingType(target), CultureInfo.InvariantCulture));
            return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
