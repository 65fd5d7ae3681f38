// Stands in for AutoMapper's IMemberConfigurationExpression<TSource>: how one destination member gets its value.
using System;

namespace AutoMapper
{
    public interface IMemberConfigurationExpression<TSource>
    {
        /// <summary>The member takes the value the function reads from the source.</summary>
        void MapFrom<TMember>(Func<TSource, TMember> sourceMember);

        /// <summary>The member is left as the destination's constructor set it.</summary>
        void Ignore();
    }
}
