// Stands in for AutoMapper's TypeMap: one configured map from a source type to a destination type.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AutoMapper
{
    internal class TypeMap
    {
        /// <summary>Per destination member: null = ignored, otherwise the configured MapFrom.</summary>
        private readonly ConcurrentDictionary<string, Func<object, object>> _configuredMembers =
            new ConcurrentDictionary<string, Func<object, object>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Per destination member: the source property chain found by name (null = none).</summary>
        private readonly ConcurrentDictionary<string, PropertyInfo[]> _sourceChains =
            new ConcurrentDictionary<string, PropertyInfo[]>(StringComparer.OrdinalIgnoreCase);

        private readonly PropertyInfo[] _destinationMembers;

        private Action<object, object>[] _afterMaps = new Action<object, object>[0];

        internal TypeMap(Type sourceType, Type destinationType)
        {
            SourceType = sourceType;
            DestinationType = destinationType;
            // Only writable properties with a public setter become destination members in this
            // stub, while AutoMapper maps public fields as well.
            _destinationMembers = MappingEngine.Properties(destinationType)
                .Where(p => p.CanWrite && p.GetSetMethod() != null)
                .GroupBy(p => p.Name)
                .Select(g => g.First())
                .ToArray();
        }

        internal Type SourceType { get; }

        internal Type DestinationType { get; }

        internal Func<object, object> Constructor { get; set; }

        internal Type DestinationTypeOverride { get; set; }

        internal void SetResolver(string memberName, Func<object, object> resolver)
        {
            _configuredMembers[memberName] = resolver;
        }

        internal void AddAfterMap(Action<object, object> afterMap)
        {
            _afterMaps = _afterMaps.Concat(new[] { afterMap }).ToArray();
        }

        internal IEnumerable<string> GetUnmappedMemberNames()
        {
            return _destinationMembers
                .Where(p => !_configuredMembers.ContainsKey(p.Name) && SourceChain(p.Name) == null)
                .Select(p => p.Name);
        }

        internal object Map(object source)
        {
            if (DestinationTypeOverride != null)
            {
                var overrideMap = Mapper.FindTypeMap(source.GetType(), DestinationTypeOverride);
                if (overrideMap != null && overrideMap != this)
                {
                    return overrideMap.Map(source);
                }
            }

            object destination;
            if (Constructor != null)
            {
                destination = Constructor(source);
            }
            else if (DestinationType.IsAbstract || DestinationType.IsInterface)
            {
                // An interface destination without ConstructUsing throws here, while AutoMapper
                // builds a proxy type that implements the interface.
                throw new AutoMapperConfigurationException("No way to construct " + DestinationType.FullName + ": configure ConstructUsing.");
            }
            else
            {
                destination = Activator.CreateInstance(DestinationType);
            }

            foreach (var member in _destinationMembers)
            {
                object value;
                Func<object, object> resolver;
                if (_configuredMembers.TryGetValue(member.Name, out resolver))
                {
                    if (resolver == null)
                    {
                        continue;
                    }

                    value = resolver(source);
                }
                else
                {
                    var chain = SourceChain(member.Name);
                    if (chain == null)
                    {
                        continue;
                    }

                    value = source;
                    foreach (var property in chain)
                    {
                        value = value == null ? null : property.GetValue(value);
                    }
                }

                member.SetValue(destination, MappingEngine.Map(value, member.PropertyType));
            }

            foreach (var afterMap in _afterMaps)
            {
                afterMap(source, destination);
            }

            return destination;
        }

        private PropertyInfo[] SourceChain(string destinationMemberName)
        {
            return _sourceChains.GetOrAdd(destinationMemberName, name => FindChain(SourceType, name));
        }

        /// <summary>
        /// A source property of the same name (case ignored), or, flattened, a property whose name
        /// begins the member name followed by a chain on its type that gives the rest (HeaterConfigID
        /// from HeaterConfig.ID).
        /// </summary>
        private static PropertyInfo[] FindChain(Type type, string name)
        {
            var readable = MappingEngine.Properties(type).Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToList();

            var exact = readable.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (exact != null)
            {
                return new[] { exact };
            }

            // Only properties are searched, and any leading substring of the name counts, so a
            // property Heat would start a chain for HeaterConfigID; AutoMapper splits names at
            // their capital letters and also matches source methods named Get plus the member
            // name.
            foreach (var property in readable.Where(p => name.Length > p.Name.Length &&
                                                         name.StartsWith(p.Name, StringComparison.OrdinalIgnoreCase)))
            {
                var rest = FindChain(property.PropertyType, name.Substring(property.Name.Length));
                if (rest != null)
                {
                    return new[] { property }.Concat(rest).ToArray();
                }
            }

            return null;
        }
    }
}
