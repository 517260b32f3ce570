// Stand-in for AutoMapper's old static API (1.x-4.x): the map configuration types the session module uses.
namespace AutoMapper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;

    /// <summary>
    /// The map of one source type to one destination type.
    /// </summary>
    public sealed class TypeMap
    {
        #region Fields

        private readonly Dictionary<string, MemberMap> customMembers = new Dictionary<string, MemberMap>();

        private List<MemberMap> members;

        #endregion

        internal TypeMap(Type sourceType, Type destinationType)
        {
            this.SourceType = sourceType;
            this.DestinationType = destinationType;
        }

        #region Properties

        internal Type SourceType { get; private set; }

        internal Type DestinationType { get; private set; }

        internal Func<object, object> Constructor { get; set; }

        #endregion

        #region Methods

        internal void AddCustomMember(string destinationName, Type sourceValueType, Func<object, object> resolve)
        {
            lock (this.customMembers)
            {
                this.customMembers[destinationName] = new MemberMap(null, sourceValueType, resolve);
                this.members = null;
            }
        }

        /// <summary>
        /// Pairs each writable destination property (or readable collection property) with its source: a custom
        /// resolver, else the readable source property of the same name.
        /// </summary>
        internal List<MemberMap> GetMembers()
        {
            lock (this.customMembers)
            {
                if (this.members == null)
                {
                    var sourceProperties = PublicProperties(this.SourceType).Where(p => p.GetGetMethod() != null).ToDictionary(p => p.Name);
                    this.members = new List<MemberMap>();
                    foreach (var destination in PublicProperties(this.DestinationType))
                    {
                        if (destination.GetSetMethod() == null && (destination.GetGetMethod() == null || !Mapper.IsCollection(destination.PropertyType)))
                        {
                            continue;
                        }

                        MemberMap custom;
                        PropertyInfo source;
                        if (this.customMembers.TryGetValue(destination.Name, out custom))
                        {
                            this.members.Add(new MemberMap(destination, custom.SourceType, custom.Resolve));
                        }
                        else if (sourceProperties.TryGetValue(destination.Name, out source))
                        {
                            this.members.Add(new MemberMap(destination, source.PropertyType, s => source.GetValue(s, null)));
                        }
                    }
                }

                return this.members;
            }
        }

        private static IEnumerable<PropertyInfo> PublicProperties(Type type)
        {
            var types = type.IsInterface ? new[] { type }.Concat(type.GetInterfaces()) : new[] { type };
            return types.SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                .Where(p => p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name)
                .Select(g => g.First());
        }

        #endregion

        /// <summary>
        /// One destination property and where its value comes from.
        /// </summary>
        internal sealed class MemberMap
        {
            public MemberMap(PropertyInfo destination, Type sourceType, Func<object, object> resolve)
            {
                this.Destination = destination;
                this.SourceType = sourceType;
                this.Resolve = resolve;
            }

            public PropertyInfo Destination { get; private set; }

            public Type SourceType { get; private set; }

            public Func<object, object> Resolve { get; private set; }
        }
    }

    /// <summary>
    /// Configures a map after <see cref="Mapper.CreateMap{TSource, TDestination}"/>.
    /// </summary>
    /// <typeparam name="TSource">The source type.</typeparam>
    /// <typeparam name="TDestination">The destination type.</typeparam>
    public interface IMappingExpression<TSource, TDestination>
    {
        /// <summary>
        /// Builds the destination with the function given; its members are mapped afterwards.
        /// </summary>
        IMappingExpression<TSource, TDestination> ConstructUsing(Func<TSource, TDestination> ctor);

        /// <summary>
        /// Configures how one destination member gets its value.
        /// </summary>
        IMappingExpression<TSource, TDestination> ForMember(Expression<Func<TDestination, object>> destinationMember, Action<IMemberConfigurationExpression<TSource>> memberOptions);
    }

    /// <summary>
    /// Configures one destination member.
    /// </summary>
    /// <typeparam name="TSource">The source type.</typeparam>
    public interface IMemberConfigurationExpression<TSource>
    {
        /// <summary>
        /// Takes the member's value from the source through the function given.
        /// </summary>
        void MapFrom<TMember>(Func<TSource, TMember> sourceMember);
    }

    /// <summary>
    /// Converts a source value to a destination value.
    /// </summary>
    /// <typeparam name="TSource">The source type.</typeparam>
    /// <typeparam name="TDestination">The destination type.</typeparam>
    public interface ITypeConverter<TSource, TDestination>
    {
        /// <summary>
        /// Converts the context's source value.
        /// </summary>
        TDestination Convert(ResolutionContext context);
    }

    /// <summary>
    /// The values of one conversion.
    /// </summary>
    public class ResolutionContext
    {
        /// <summary>
        /// Creates a context for the source value and the existing destination value.
        /// </summary>
        public ResolutionContext(object sourceValue, object destinationValue)
        {
            this.SourceValue = sourceValue;
            this.DestinationValue = destinationValue;
        }

        /// <summary>
        /// Gets the source value.
        /// </summary>
        public object SourceValue { get; private set; }

        /// <summary>
        /// Gets the existing destination value, or null.
        /// </summary>
        public object DestinationValue { get; private set; }
    }

    /// <summary>
    /// Writes the configuration into a <see cref="TypeMap"/>.
    /// </summary>
    internal sealed class MappingExpression<TSource, TDestination> : IMappingExpression<TSource, TDestination>
    {
        private readonly TypeMap typeMap;

        public MappingExpression(TypeMap typeMap)
        {
            this.typeMap = typeMap;
        }

        public IMappingExpression<TSource, TDestination> ConstructUsing(Func<TSource, TDestination> ctor)
        {
            this.typeMap.Constructor = s => ctor((TSource)s);
            return this;
        }

        public IMappingExpression<TSource, TDestination> ForMember(Expression<Func<TDestination, object>> destinationMember, Action<IMemberConfigurationExpression<TSource>> memberOptions)
        {
            var body = destinationMember.Body;
            while (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked)
            {
                body = ((UnaryExpression)body).Operand;
            }

            var member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must name a destination member.", "destinationMember");
            }

            memberOptions(new MemberConfigurationExpression(this.typeMap, member.Member.Name));
            return this;
        }

        private sealed class MemberConfigurationExpression : IMemberConfigurationExpression<TSource>
        {
            private readonly TypeMap typeMap;

            private readonly string destinationName;

            public MemberConfigurationExpression(TypeMap typeMap, string destinationName)
            {
                this.typeMap = typeMap;
                this.destinationName = destinationName;
            }

            public void MapFrom<TMember>(Func<TSource, TMember> sourceMember)
            {
                this.typeMap.AddCustomMember(this.destinationName, typeof(TMember), s => sourceMember((TSource)s));
            }
        }
    }
}
