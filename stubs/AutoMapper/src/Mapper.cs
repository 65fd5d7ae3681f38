// Stands in for AutoMapper's static Mapper (CreateMap, Map, AssertConfigurationIsValid) of the 3.x/4.x line.
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace AutoMapper
{
    /// <summary>
    /// One process-wide set of maps. A map is found for the runtime type of the source and the
    /// requested destination type, or for any of their base types and interfaces.
    /// </summary>
    public static class Mapper
    {
        private static readonly ConcurrentDictionary<Tuple<Type, Type>, TypeMap> TypeMaps =
            new ConcurrentDictionary<Tuple<Type, Type>, TypeMap>();

        /// <summary>Defines (or defines anew) the map from <typeparamref name="TSource"/> to <typeparamref name="TDestination"/>.</summary>
        public static IMappingExpression<TSource, TDestination> CreateMap<TSource, TDestination>()
        {
            var typeMap = new TypeMap(typeof(TSource), typeof(TDestination));
            TypeMaps[Tuple.Create(typeof(TSource), typeof(TDestination))] = typeMap;
            return new MappingExpression<TSource, TDestination>(typeMap);
        }

        public static TDestination Map<TDestination>(object source)
        {
            return (TDestination)MappingEngine.Map(source, typeof(TDestination));
        }

        public static TDestination Map<TSource, TDestination>(TSource source)
        {
            return (TDestination)MappingEngine.Map(source, typeof(TDestination));
        }

        /// <summary>
        /// Throws when a destination member of any map is neither configured nor found by name on
        /// the source.
        /// </summary>
        public static void AssertConfigurationIsValid()
        {
            var errors = TypeMaps.Values
                .Select(m => new { Map = m, Unmapped = m.GetUnmappedMemberNames().ToList() })
                .Where(m => m.Unmapped.Count > 0)
                .Select(m => m.Map.SourceType.FullName + " -> " + m.Map.DestinationType.FullName + ": " + string.Join(", ", m.Unmapped))
                .ToList();

            if (errors.Count > 0)
            {
                throw new AutoMapperConfigurationException("Unmapped members were found:" + Environment.NewLine +
                                                           string.Join(Environment.NewLine, errors));
            }
        }

        internal static TypeMap FindTypeMap(Type sourceType, Type destinationType)
        {
            foreach (var source in MappingEngine.TypeHierarchy(sourceType))
            {
                foreach (var destination in MappingEngine.TypeHierarchy(destinationType))
                {
                    TypeMap typeMap;
                    if (TypeMaps.TryGetValue(Tuple.Create(source, destination), out typeMap))
                    {
                        return typeMap;
                    }
                }
            }

            return null;
        }
    }
}
