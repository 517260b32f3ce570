namespace Brimerel.MIP.UI.App.WpfUI.Common
{
    using System.Collections.Generic;
    using System.Linq;
    using AutoMapper;

    /// <summary>
    /// Maps domain objects to the view's model objects with the registered AutoMapper maps.
    /// </summary>
    public static class MappingExtensions
    {
        /// <summary>Maps one object.</summary>
        public static TTarget Map<TSource, TTarget>(this TSource source)
        {
            return Mapper.Map<TSource, TTarget>(source);
        }

        /// <summary>Maps every object of a sequence.</summary>
        public static IEnumerable<TTarget> MapToIEnumerable<TSource, TTarget>(this IEnumerable<TSource> source)
        {
            return source.Select(s => Mapper.Map<TSource, TTarget>(s)).ToList();
        }
    }
}
