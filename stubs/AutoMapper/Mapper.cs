// Stand-in for AutoMapper's old static API (1.x-4.x): the static Mapper that the session module's ModelMapper calls.
namespace AutoMapper
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Static registry of type maps, and the mapping by property name that uses them.
    /// </summary>
    public static class Mapper
    {
        #region Fields

        private static readonly Dictionary<Tuple<Type, Type>, TypeMap> TypeMaps = new Dictionary<Tuple<Type, Type>, TypeMap>();

        #endregion

        #region Configuration

        /// <summary>
        /// Returns the map registered for the pair, or null.
        /// </summary>
        public static TypeMap FindTypeMapFor<TSource, TDestination>()
        {
            return FindTypeMap(typeof(TSource), typeof(TDestination));
        }

        /// <summary>
        /// Registers (or replaces) the map for the pair.
        /// </summary>
        public static IMappingExpression<TSource, TDestination> CreateMap<TSource, TDestination>()
        {
            var typeMap = new TypeMap(typeof(TSource), typeof(TDestination));
            lock (TypeMaps)
            {
                TypeMaps[Tuple.Create(typeof(TSource), typeof(TDestination))] = typeMap;
            }

            return new MappingExpression<TSource, TDestination>(typeMap);
        }

        #endregion

        #region Mapping

        /// <summary>
        /// Maps the source to a new destination.
        /// </summary>
        public static TDestination Map<TSource, TDestination>(TSource source)
        {
            return (TDestination)Map(source, typeof(TSource), typeof(TDestination));
        }

        /// <summary>
        /// Maps the source, by its own type, to a new destination.
        /// </summary>
        public static TDestination Map<TDestination>(object source)
        {
            return (TDestination)Map(source, source == null ? typeof(object) : source.GetType(), typeof(TDestination));
        }

        /// <summary>
        /// Maps the source to a new destination of the type given.
        /// </summary>
        public static object Map(object source, Type sourceType, Type destinationType)
        {
            return MapValue(source, sourceType, destinationType, null, new Dictionary<object, Dictionary<Type, object>>(new ReferenceComparer()));
        }

        /// <summary>
        /// Maps one value: through a registered map (of the source's type, a base type or an interface), element by
        /// element between collections, as is when assignable, else by conversion. Objects mapped once in a call are
        /// reused, so shared references and cycles are kept.
        /// </summary>
        private static object MapValue(object source, Type sourceType, Type destinationType, object existing, Dictionary<object, Dictionary<Type, object>> mapped)
        {
            if (source == null && !IsCollection(destinationType))
            {
                return destinationType.IsValueType && Nullable.GetUnderlyingType(destinationType) == null ? Activator.CreateInstance(destinationType) : null;
            }

            var typeMap = source == null ? null : FindTypeMap(source.GetType(), sourceType, destinationType);
            if (typeMap != null)
            {
                return MapObject(typeMap, source, mapped);
            }

            if (IsCollection(destinationType) && (source == null || source is IEnumerable))
            {
                return MapCollection((IEnumerable)source ?? new object[0], ElementType(sourceType), destinationType, existing, mapped);
            }

            if (destinationType.IsInstanceOfType(source))
            {
                return source;
            }

            var target = Nullable.GetUnderlyingType(destinationType) ?? destinationType;
            if (target.IsEnum)
            {
                return Enum.Parse(target, source.ToString());
            }

            if (target == typeof(string))
            {
                return source.ToString();
            }

            if (source is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                return Convert.ChangeType(source, target);
            }

            throw new InvalidOperationException("Missing type map configuration: " + source.GetType().FullName + " -> " + destinationType.FullName + ".");
        }

        private static object MapObject(TypeMap typeMap, object source, Dictionary<object, Dictionary<Type, object>> mapped)
        {
            Dictionary<Type, object> bySource;
            object destination;
            if (!mapped.TryGetValue(source, out bySource))
            {
                bySource = new Dictionary<Type, object>();
                mapped.Add(source, bySource);
            }
            else if (bySource.TryGetValue(typeMap.DestinationType, out destination))
            {
                return destination;
            }

            destination = typeMap.Constructor != null ? typeMap.Constructor(source) : Activator.CreateInstance(typeMap.DestinationType, true);
            bySource[typeMap.DestinationType] = destination;
            if (destination == null)
            {
                return null;
            }

            foreach (var member in typeMap.GetMembers())
            {
                var property = member.Destination;
                var value = member.Resolve(source);
                if (property.GetSetMethod() != null)
                {
                    property.SetValue(destination, MapValue(value, member.SourceType, property.PropertyType, null, mapped), null);
                }
                else
                {
                    var current = property.GetValue(destination, null);
                    if (current != null)
                    {
                        MapValue(value, member.SourceType, property.PropertyType, current, mapped);
                    }
                }
            }

            return destination;
        }

        /// <summary>
        /// Maps the elements into a new collection of the destination type, or into the existing collection.
        /// </summary>
        private static object MapCollection(IEnumerable source, Type sourceElementType, Type destinationType, object existing, Dictionary<object, Dictionary<Type, object>> mapped)
        {
            var elementType = ElementType(destinationType);
            var items = source.Cast<object>().Select(item => MapValue(item, sourceElementType, elementType, null, mapped)).ToList();
            if (destinationType.IsArray)
            {
                var array = Array.CreateInstance(elementType, items.Count);
                for (var i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }

                return array;
            }

            var collectionType = typeof(ICollection<>).MakeGenericType(elementType);
            var collection = existing;
            if (collection == null)
            {
                var listType = typeof(List<>).MakeGenericType(elementType);
                var createdType = destinationType.IsInterface || destinationType.IsAbstract ? listType : destinationType;
                if (!destinationType.IsAssignableFrom(createdType))
                {
                    throw new InvalidOperationException("Cannot create a collection of type " + destinationType.FullName + ".");
                }

                collection = Activator.CreateInstance(createdType);
            }
            else if (!collectionType.IsInstanceOfType(collection) || (bool)collectionType.GetProperty("IsReadOnly").GetValue(collection, null))
            {
                return collection;
            }
            else
            {
                collectionType.GetMethod("Clear").Invoke(collection, null);
            }

            var add = collectionType.GetMethod("Add");
            foreach (var item in items)
            {
                add.Invoke(collection, new[] { item });
            }

            return collection;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Whether the type is a collection that is mapped element by element.
        /// </summary>
        internal static bool IsCollection(Type type)
        {
            return type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type);
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }

            var enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable == null ? typeof(object) : enumerable.GetGenericArguments()[0];
        }

        private static TypeMap FindTypeMap(Type sourceType, Type destinationType)
        {
            lock (TypeMaps)
            {
                TypeMap typeMap;
                return TypeMaps.TryGetValue(Tuple.Create(sourceType, destinationType), out typeMap) ? typeMap : null;
            }
        }

        /// <summary>
        /// Finds the map of the runtime type, its base types, its interfaces, then the declared type.
        /// </summary>
        private static TypeMap FindTypeMap(Type runtimeType, Type declaredType, Type destinationType)
        {
            for (var type = runtimeType; type != null; type = type.BaseType)
            {
                var typeMap = FindTypeMap(type, destinationType);
                if (typeMap != null)
                {
                    return typeMap;
                }
            }

            return runtimeType.GetInterfaces().Concat(new[] { declaredType })
                .Select(type => FindTypeMap(type, destinationType))
                .FirstOrDefault(typeMap => typeMap != null);
        }

        #endregion

        /// <summary>
        /// Compares objects by reference, whatever their Equals says.
        /// </summary>
        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
