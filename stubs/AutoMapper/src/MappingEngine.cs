// Stands in for AutoMapper's mapping engine: maps a value to a destination type through a configured map, by assignment, conversion or element by element.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace AutoMapper
{
    internal static class MappingEngine
    {
        internal static object Map(object source, Type destinationType)
        {
            if (source == null)
            {
                if (destinationType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(destinationType))
                {
                    return MapCollection(new object[0], destinationType);
                }

                return destinationType.IsValueType ? Activator.CreateInstance(destinationType) : null;
            }

            var sourceType = source.GetType();
            var typeMap = Mapper.FindTypeMap(sourceType, destinationType);
            if (typeMap != null)
            {
                return typeMap.Map(source);
            }

            if (destinationType.IsInstanceOfType(source))
            {
                return source;
            }

            var underlyingType = Nullable.GetUnderlyingType(destinationType);
            if (underlyingType != null)
            {
                return Map(source, underlyingType);
            }

            if (destinationType.IsEnum)
            {
                if (source is string text)
                {
                    return Enum.Parse(destinationType, text, true);
                }

                if (sourceType.IsEnum && Enum.IsDefined(destinationType, source.ToString()))
                {
                    return Enum.Parse(destinationType, source.ToString());
                }

                return Enum.ToObject(destinationType, Convert.ChangeType(source, Enum.GetUnderlyingType(destinationType), CultureInfo.InvariantCulture));
            }

            if (destinationType == typeof(string))
            {
                return source.ToString();
            }

            if (source is IConvertible && typeof(IConvertible).IsAssignableFrom(destinationType))
            {
                return Convert.ChangeType(source, destinationType, CultureInfo.InvariantCulture);
            }

            if (source is IEnumerable items && typeof(IEnumerable).IsAssignableFrom(destinationType))
            {
                return MapCollection(items, destinationType);
            }

            // A value with no map and no applicable conversion throws
            // AutoMapperConfigurationException in this stub. AutoMapper itself reports a missing
            // map at mapping time with AutoMapperMappingException.
            throw new AutoMapperConfigurationException("Missing type map configuration: " + sourceType.FullName + " -> " + destinationType.FullName);
        }

        /// <summary>The type, its base types (without object) and its interfaces, nearest first.</summary>
        internal static IEnumerable<Type> TypeHierarchy(Type type)
        {
            for (var current = type; current != null && current != typeof(object); current = current.BaseType)
            {
                yield return current;
            }

            foreach (var implemented in type.GetInterfaces())
            {
                yield return implemented;
            }
        }

        /// <summary>Public instance properties; of an interface, those of the interfaces it extends too.</summary>
        internal static IEnumerable<PropertyInfo> Properties(Type type)
        {
            if (!type.IsInterface)
            {
                return type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            }

            return new[] { type }.Concat(type.GetInterfaces()).SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance));
        }

        private static object MapCollection(IEnumerable source, Type destinationType)
        {
            var elementType = ElementType(destinationType);
            var elements = source.Cast<object>().Select(item => Map(item, elementType)).ToList();

            if (destinationType.IsArray)
            {
                var array = Array.CreateInstance(elementType, elements.Count);
                for (var i = 0; i < elements.Count; i++)
                {
                    array.SetValue(elements[i], i);
                }

                return array;
            }

            var listType = typeof(List<>).MakeGenericType(elementType);
            var collectionType = destinationType.IsAssignableFrom(listType) ? listType : destinationType;
            var collection = Activator.CreateInstance(collectionType);
            var add = typeof(ICollection<>).MakeGenericType(elementType).GetMethod("Add");
            foreach (var element in elements)
            {
                add.Invoke(collection, new[] { element });
            }

            return collection;
        }

        private static Type ElementType(Type collectionType)
        {
            if (collectionType.IsArray)
            {
                return collectionType.GetElementType();
            }

            var enumerable = new[] { collectionType }.Concat(collectionType.GetInterfaces())
                .FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable?.GetGenericArguments()[0] ?? typeof(object);
        }
    }
}
