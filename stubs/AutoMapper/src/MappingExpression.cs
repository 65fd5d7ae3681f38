// Stands in for AutoMapper's fluent map set-up (its IMappingExpression and IMemberConfigurationExpression implementations).
using System;
using System.Linq.Expressions;

namespace AutoMapper
{
    internal class MappingExpression<TSource, TDestination> : IMappingExpression<TSource, TDestination>
    {
        private readonly TypeMap _typeMap;

        internal MappingExpression(TypeMap typeMap)
        {
            _typeMap = typeMap;
        }

        public IMappingExpression<TSource, TDestination> ForMember(Expression<Func<TDestination, object>> destinationMember,
            Action<IMemberConfigurationExpression<TSource>> memberOptions)
        {
            var body = destinationMember.Body;
            if (body is UnaryExpression unary && body.NodeType == ExpressionType.Convert)
            {
                body = unary.Operand;
            }

            var member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("Only a member of the destination can be configured: " + destinationMember, nameof(destinationMember));
            }

            memberOptions(new MemberConfigurationExpression<TSource>(_typeMap, member.Member.Name));
            return this;
        }

        public IMappingExpression<TSource, TDestination> ConstructUsing(Func<TSource, TDestination> ctor)
        {
            _typeMap.Constructor = source => ctor((TSource)source);
            return this;
        }

        public IMappingExpression<TSource, TDestination> ConstructUsing(Func<ResolutionContext, TDestination> ctor)
        {
            _typeMap.Constructor = source => ctor(new ResolutionContext(source));
            return this;
        }

        public IMappingExpression<TSource, TDestination> AfterMap(Action<TSource, TDestination> afterFunction)
        {
            _typeMap.AddAfterMap((source, destination) => afterFunction((TSource)source, (TDestination)destination));
            return this;
        }

        public void As<T>()
        {
            _typeMap.DestinationTypeOverride = typeof(T);
        }
    }

    internal class MemberConfigurationExpression<TSource> : IMemberConfigurationExpression<TSource>
    {
        private readonly TypeMap _typeMap;
        private readonly string _memberName;

        internal MemberConfigurationExpression(TypeMap typeMap, string memberName)
        {
            _typeMap = typeMap;
            _memberName = memberName;
        }

        public void MapFrom<TMember>(Func<TSource, TMember> sourceMember)
        {
            _typeMap.SetResolver(_memberName, source => sourceMember((TSource)source));
        }

        public void Ignore()
        {
            _typeMap.SetResolver(_memberName, null);
        }
    }
}
