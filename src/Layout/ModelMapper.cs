/*
 * Converts objects between the session layout model and the platform domain model (plate layouts,
 * plates, wells, samples, sample groups, replicates) through AutoMapper's static Mapper, whose
 * registered maps are global state shared by every caller. The generic Map and MapToIEnumerable
 * helpers register a default map for their type pair on first use and then map.
 * CreatePlateLayoutMappings registers the full set of domain-to-session, session-to-domain and
 * same-type maps, several with custom construction or member sources. Each registration is
 * preceded by a lookup, so a pair that already has a map keeps its first configuration, whichever
 * path created it. Calling CreatePlateLayoutMappings before the generic helpers therefore matters:
 * if a helper registers a default map for a pair first, the custom version for that pair is
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AutoMapper;
using Brimerel.MIP.UI.SessionModule.Layout.Model;

namespace Brimerel.MIP.UI.SessionModule.Layout
{
    public class ModelMapper
    {
        /// <summary>
        /// Maps one object, creating a default convention-based map for the type pair if none is
        /// registered yet; a null source throws before any map is looked up or created.
        /// </summary>
        public static TTargetType Map<TSourceType, TTargetType>(TSourceType source)
        where TSourceType : class where TTargetType : class
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (Mapper.FindTypeMapFor<TSourceType, TTargetType>() == null)
            {
                Mapper.CreateMap<TSourceType, TTargetType>();
            }

            return Mapper.Map<TSourceType, TTargetType>(source);
        }

        /// <summary>
        /// Maps each element with the non-generic Mapper.Map and casts with as, so an element whose
        /// mapped result is not a TTargetType comes back as null; the list is built eagerly, and an
        /// empty input gives an empty list.
        /// </summary>
        public static IList<TTargetType> Map<TSourceType, TTargetType>(IEnumerable<TSourceType> entities)
            where TSourceType : class
            where TTargetType : class
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            if (Mapper.FindTypeMapFor<TSourceType, TTargetType>() == null)
            {
                Mapper.CreateMap<TSourceType, TTargetType>();
            }

            return entities.Select(e => Mapper.Map(e, typeof(TSourceType), typeof(TTargetType)) as TTargetType).ToList();
        }

        /// <summary>
        /// Maps the whole sequence in a single AutoMapper call, which uses the element map
        /// registered just above for each item.
        /// </summary>
        public static IEnumerable<TTargetType> MapToIEnumerable<TSourceType, TTargetType>(IEnumerable<TSourceType> source)
           where TSourceType : class  where TTargetType : class
            
        {
            if (Mapper.FindTypeMapFor<TSourceType, TTargetType>() == null)
            {
                Mapper.CreateMap<TSourceType, TTargetType>();
            }

            
            return Mapper.Map<IEnumerable<TSourceType>, IEnumerable<TTargetType>>(source);
        }


        /// <summary>
        /// Can be called more than once, since every pair is looked up before it is created; maps
        /// already registered by other callers are left as they are.
        /// </summary>
        public static void CreatePlateLayoutMappings()
        {
            // MIP Plate to Session PlateLayout
            if (Mapper.FindTypeMapFor<MIP.Platform.Domain.PlateLayout, PlateLayout>() == null)
                Mapper.CreateMap<MIP.Platform.Domain.PlateLayout, PlateLayout>();

            // MIP Plate to Session Plate
            if (Mapper.FindTypeMapFor<MIP.Platform.Domain.Plate, Plate>() == null)
                Mapper.CreateMap<MIP.Platform.Domain.Plate, Plate>();

            // MIP Well to Session Well
            if (Mapper.FindTypeMapFor<MIP.Platform.Domain.Well, Well>() == null)
                Mapper.CreateMap<MIP.Platform.Domain.Well, Well>();

            // The target is an interface, so ConstructUsing supplies a concrete SampleGroup seeded
            // with Id and Name, after which AutoMapper fills its remaining matching members.
            if (Mapper.FindTypeMapFor<MIP.Platform.Domain.SampleGroup, ISampleGroup>() == null)
                Mapper.CreateMap<MIP.Platform.Domain.SampleGroup, ISampleGroup>().ConstructUsing(c => new SampleGroup()
                                                                                                 {
                                                                                                     Id = c.Id,
                                                                                                     Name = c.Name
                                                                                                 });


            // These SampleGroup maps, with the ISampleGroup map above, are what AutoMapper applies
            // to each element when the Sample maps below copy Groups into SampleGroups, two
            // members whose names differ and are therefore linked with ForMember.
            if (Mapper.FindTypeMapFor<MIP.Platform.Domain.SampleGroup, SampleGroup>() == null)
                Mapper.CreateMap<MIP.Platform.Domain.SampleGroup, SampleGroup>();

            // MIP Replicate Content to Session ReplicateContent
            if (Mapper.FindTypeMapFor<MIP.Platform.Domain.Sample, Sample>() == null)
                Mapper.CreateMap<MIP.Platform.Domain.Sample, Sample>()
                    .ForMember(s => s.SampleGroups, opt => opt.MapFrom(s => s.Groups));


            // MIP Replicate to Session Replicate
            if (Mapper.FindTypeMapFor<MIP.Platform.Domain.Replicate, Replicate>() == null)
                Mapper.CreateMap<MIP.Platform.Domain.Replicate, Replicate>();

            // MIP Replicate to Session Replicate
            if (Mapper.FindTypeMapFor<MIP.Platform.Domain.ReaderReplicate, Replicate>() == null)
                Mapper.CreateMap<MIP.Platform.Domain.ReaderReplicate, Replicate>();


            //************************ Session to Domein ************************

            // Session Plate to MIP Plate Domain
            if (Mapper.FindTypeMapFor<PlateLayout, Platform.Domain.PlateLayout>() == null)
                Mapper.CreateMap<PlateLayout, Platform.Domain.PlateLayout>();

            // Session Plate to MIP Plate Domain
            if (Mapper.FindTypeMapFor<Plate, Platform.Domain.Plate>() == null)
                Mapper.CreateMap<Plate, Platform.Domain.Plate>();

            // Session Well to MIP Well Domain
            if (Mapper.FindTypeMapFor<Well, Platform.Domain.Well>() == null)
                Mapper.CreateMap<Well, Platform.Domain.Well>();

            // Session SampleGroup to MIP SampleGroup
            if (Mapper.FindTypeMapFor<SampleGroup, Platform.Domain.SampleGroup>() == null)
                Mapper.CreateMap<SampleGroup, Platform.Domain.SampleGroup>();

            // Session ISampleGroup to MIP SampleGroup
            if (Mapper.FindTypeMapFor<ISampleGroup, Platform.Domain.SampleGroup>() == null)
                Mapper.CreateMap<ISampleGroup, Platform.Domain.SampleGroup>();

            // Session Sample to MIP Sample
            if (Mapper.FindTypeMapFor<Sample, Platform.Domain.Sample>() == null)
                Mapper.CreateMap<Sample, Platform.Domain.Sample>()
                .ForMember(s => s.Groups, opt => opt.MapFrom(s => s.SampleGroups));


            // Session Replicate to MIP Replicate
            if (Mapper.FindTypeMapFor<Replicate, Platform.Domain.Replicate>() == null)
                Mapper.CreateMap<Replicate, Platform.Domain.Replicate>().ConstructUsing(rep =>
                {
                    //Manual construct Objects if target type is abstract
                    var replicate = new Platform.Domain.ReaderReplicate();
                    // Only Id and Sample are set on the new ReaderReplicate here.
                    replicate.Id = rep.Id;
                    // The nested Sample goes through the session-to-domain Sample map registered
                    // above, which is looked up when this lambda runs, not when it is registered.
                    replicate.Sample = Mapper.Map<Platform.Domain.Sample>(rep.Sample);
                    return replicate;
                });


            // Session Replicate to MIP ReaderReplicate
            if (Mapper.FindTypeMapFor<Replicate, Platform.Domain.ReaderReplicate>() == null)
                Mapper.CreateMap<Replicate, Platform.Domain.ReaderReplicate>();



            //************************ Session to Session ************************
            

            if (Mapper.FindTypeMapFor<PlateLayout, PlateLayout>() == null)
                Mapper.CreateMap<PlateLayout, PlateLayout>();

            // Same-type maps let Mapper.Map produce a new instance of a session class from an
            // existing one of the same class.
            if (Mapper.FindTypeMapFor<Plate, Plate>() == null)
                Mapper.CreateMap<Plate, Plate>();

            if (Mapper.FindTypeMapFor<Well, Well>() == null)
                Mapper.CreateMap<Well, Well>();

            if (Mapper.FindTypeMapFor<Sample, Sample>() == null)
                Mapper.CreateMap<Sample, Sample>();


            if (Mapper.FindTypeMapFor<SampleGroup, SampleGroup>() == null)
                Mapper.CreateMap<SampleGroup, SampleGroup>();



            if (Mapper.FindTypeMapFor<Replicate, Replicate>() == null)
                Mapper.CreateMap<Replicate, Replicate>();


            //ISampleGroup to SampleGroup
            if (Mapper.FindTypeMapFor<ISampleGroup, SampleGroup>() == null)
                Mapper.CreateMap<ISampleGroup, SampleGroup>();

            //SampleGroup to ISampleGroup
            if (Mapper.FindTypeMapFor<SampleGroup, ISampleGroup>() == null)
                Mapper.CreateMap<SampleGroup, ISampleGroup>().ConstructUsing(c => new SampleGroup()
                {
                    Id = c.Id,
                    Name = c.Name
                });

            //ISampleGroup to ISampleGroup
            if (Mapper.FindTypeMapFor<ISampleGroup, ISampleGroup>() == null)
                Mapper.CreateMap<ISampleGroup, ISampleGroup>().ConstructUsing(c => new SampleGroup()
                {
                    Id = c.Id,
                    Name = c.Name
                });
            
            
            // Same-type maps for the domain classes, so a domain object can be mapped into a new
            // instance of its own type.
            if (Mapper.FindTypeMapFor<MIP.Platform.Domain.PlateLayout, MIP.Platform.Domain.PlateLayout>() == null)
                Mapper.CreateMap<MIP.Platform.Domain.PlateLayout, MIP.Platform.Domain.PlateLayout>();

            if (Mapper.FindTypeMapFor<MIP.Platform.Domain.PlateTemplate, MIP.Platform.Domain.PlateTemplate>() == null)
                Mapper.CreateMap<MIP.Platform.Domain.PlateTemplate, MIP.Platform.Domain.PlateTemplate>();

            if (Mapper.FindTypeMapFor<MIP.Platform.Domain.Plate, MIP.Platform.Domain.Plate>() == null)
                Mapper.CreateMap<MIP.Platform.Domain.Plate, MIP.Platform.Domain.Plate>();

            if (Mapper.FindTypeMapFor<MIP.Platform.Domain.Well, MIP.Platform.Domain.Well>() == null)
                Mapper.CreateMap<MIP.Platform.Domain.Well, MIP.Platform.Domain.Well>();

            if (Mapper.FindTypeMapFor<MIP.Platform.Domain.Sample, MIP.Platform.Domain.Sample>() == null)
                Mapper.CreateMap<MIP.Platform.Domain.Sample, MIP.Platform.Domain.Sample>();


            if (Mapper.FindTypeMapFor<MIP.Platform.Domain.SampleGroup, MIP.Platform.Domain.SampleGroup>() == null)
                Mapper.CreateMap<MIP.Platform.Domain.SampleGroup, MIP.Platform.Domain.SampleGroup>();



            // The domain Replicate copy is built as a ReaderReplicate.
            if (Mapper.FindTypeMapFor<MIP.Platform.Domain.Replicate, MIP.Platform.Domain.Replicate>() == null)
                Mapper.CreateMap<MIP.Platform.Domain.Replicate, MIP.Platform.Domain.Replicate>().ConstructUsing(rep =>
                {
                    //Manual construct Objects if target type is abstract
                    var replicate = new Platform.Domain.ReaderReplicate();
                    replicate.Id = rep.Id;
                    // Unlike the session-to-domain map above, Sample is assigned directly here, so
                    // the copy refers to the same Sample object as the source.
                    replicate.Sample = rep.Sample;
                    return replicate;
                });

            if (Mapper.FindTypeMapFor<MIP.Platform.Domain.ReaderReplicate, MIP.Platform.Domain.ReaderReplicate>() == null)
                Mapper.CreateMap<MIP.Platform.Domain.ReaderReplicate, MIP.Platform.Domain.ReaderReplicate>();


            // Uses the same construction when the source is already a ReaderReplicate but the
            // requested target is the base Replicate type.
            if (Mapper.FindTypeMapFor<MIP.Platform.Domain.ReaderReplicate, MIP.Platform.Domain.Replicate>() == null)
                Mapper.CreateMap<MIP.Platform.Domain.ReaderReplicate, MIP.Platform.Domain.Replicate>().ConstructUsing(rep =>
                {
                    //Manual construct Objects if target type is abstract
                    var replicate = new Platform.Domain.ReaderReplicate();
                    replicate.Id = rep.Id;
                    replicate.Sample = rep.Sample;
                    return replicate;
                });

            if (Mapper.FindTypeMapFor<MIP.Platform.Domain.Replicate, MIP.Platform.Domain.ReaderReplicate>() == null)
                Mapper.CreateMap<MIP.Platform.Domain.Replicate, MIP.Platform.Domain.ReaderReplicate>();

        }

        /// <summary>
        /// Builds a domain Sample field by field from a session Sample. It recurses through
        /// SpecificBlank, so a chain of blanks is converted link by link and stops at the first
        /// null. Groups go through MapToIEnumerable and are materialized into a list.
        /// </summary>
        private static MIP.Platform.Domain.Sample CreateSample(Sample sample)
        {
            if (sample == null)
                return null;

            var sampleGroups = ModelMapper.MapToIEnumerable<ISampleGroup,MIP.Platform.Domain.SampleGroup>(sample.SampleGroups).ToList();

            return new MIP.Platform.Domain.Sample() {
                Id = sample.Id,
                Concentration = sample.Concentration,
                Dilution = sample.Dilution,
                Groups = sampleGroups,
                IsSpecificBlank = sample.IsSpecificBlank,
                Name = sample.Name,
                SampleType = sample.SampleType,
                SpecificBlank = CreateSample(sample.SpecificBlank),
                Unit = sample.Unit,
            };
        }

        /// <summary>
        /// Reverse of the method above: builds a session Sample, wrapping the mapped groups in a
        /// new ObservableCollection and recursing through SpecificBlank the same way.
        /// </summary>
        private static Sample CreateSample(MIP.Platform.Domain.Sample sample)
        {
            if (sample == null)
                return null;

            var sampleGroups = ModelMapper.MapToIEnumerable<MIP.Platform.Domain.SampleGroup,ISampleGroup>(sample.Groups);

            return new Sample()
            {
                Id = sample.Id,
                Concentration = sample.Concentration,
                Dilution = sample.Dilution,
                SampleGroups = new ObservableCollection<ISampleGroup>(sampleGroups),
                IsSpecificBlank = sample.IsSpecificBlank,
                Name = sample.Name,
                SampleType = sample.SampleType,
                SpecificBlank = CreateSample(sample.SpecificBlank),
                Unit = sample.Unit,
            };
        }
    }


    /// <summary>
    /// Type converter from session Replicate to domain Replicate that builds nothing.
    /// </summary>
    public class SourceCollectionToDestCollection : ITypeConverter<Replicate, MIP.Platform.Domain.Replicate>
    {
        public Platform.Domain.Replicate Convert(ResolutionContext context)
        {
            var src = context.SourceValue;
            var dest = context.DestinationValue;
            // Returns the existing destination value if it is a ReaderReplicate, and null
            // otherwise, including when there is no destination.
            return dest as Platform.Domain.ReaderReplicate;
        }
    }
}
