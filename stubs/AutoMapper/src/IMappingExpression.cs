// Stands in for AutoMapper's IMappingExpression<TSource, TDestination>: the fluent set-up of one map.
using System;
using System.Linq.Expressions;

namespace AutoMapper
{
    public interface IMappingExpression<TSource, TDestination>
    {
        IMappingExpression<TSource, TDestination> ForMember(Expression<Func<TDestination, object>> destinationMember,
            Action<IMemberConfigurationExpression<TSource>> memberOptions);

        IMappingExpression<TSource, TDestination> ConstructUsing(Func<TSource, TDestination> ctor);

        IMappingExpression<TSource, TDestination> ConstructUsing(Func<ResolutionContext, TDestination> ctor);

        IMappingExpression<TSource, TDestination> AfterMap(Action<TSource, TDestination> afterFunction);

        /// <summary>Maps to <typeparamref name="T"/> instead, where a map from the source to it is configured.</summary>
        void As<T>();
    }
}
