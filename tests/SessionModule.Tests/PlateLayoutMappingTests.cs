/*
 * Checks the mappings ModelMapper sets up, from a domain plate to the layout model and from model
 * samples and replicates back to domain types. They are registered once, at the start, before any
 * Map call.
 */
namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Linq;
    using Brimerel.MIP.UI.SessionModule.Layout;
    using Xunit;
    using Domain = Brimerel.MIP.Platform.Domain;
    using Model = Brimerel.MIP.UI.SessionModule.Layout.Model;

    /// <summary>
    /// The plate layout maps made at preload: domain plates to the layout editor's model and its samples back.
    /// </summary>
    public class PlateLayoutMappingTests
    {
        [Fact]
        public void PreloadMapsAPlateToTheLayoutModelAndItsSamplesBackToTheDomain()
        {
            // The mappings must be registered before Map is used.
            ModelMapper.CreatePlateLayoutMappings();
            var group = new Domain.SampleGroup { Id = Guid.NewGuid(), Name = "G1" };
            // The sample carries a group, a dilution and a specific blank, so each of these must
            // survive the mapping.
            var sample = new Domain.Sample { Id = Guid.NewGuid(), Name = "S1", Dilution = 2m, Groups = { group }, SpecificBlank = new Domain.Sample { Name = "B1", IsSpecificBlank = true } };
            var plate = new Domain.Plate { Id = Guid.NewGuid(), Name = "P1" };
            plate.Wells.Add(new Domain.Well { Id = Guid.NewGuid(), WellLocationY = 3, Replicate = new Domain.ReaderReplicate { Id = Guid.NewGuid(), Sample = sample } });

            var model = ModelMapper.Map<Domain.Plate, Model.Plate>(plate);

            var modelWell = model.Wells.Single();
            var modelSample = modelWell.Replicate.Sample;
            // Boxed values are compared pairwise, so the plate name, well Y, sample name, dilution
            // and blank name are checked in one assertion.
            Assert.Equal(new object[] { "P1", 3, "S1", 2m, "B1" }, new object[] { model.Name, modelWell.WellLocationY, modelSample.Name, modelSample.Dilution, modelSample.SpecificBlank.Name });
            // The domain Groups end up as model SampleGroups of the model group type, with id and
            // name kept.
            var modelGroup = Assert.IsType<Model.SampleGroup>(modelSample.SampleGroups.Single());
            Assert.Equal(new object[] { group.Id, "G1" }, new object[] { modelGroup.Id, modelGroup.Name });

            // Mapping back works on a sequence of samples and keeps the group id.
            var back = ModelMapper.Map<Model.Sample, Domain.Sample>(new[] { modelSample }).Single();
            Assert.Equal(group.Id, back.Groups.Single().Id);
            // A model replicate maps back to the ReaderReplicate subtype, with a new sample object
            // carrying the same id.
            var replicate = ModelMapper.Map<Model.Replicate, Domain.Replicate>(modelWell.Replicate);
            Assert.IsType<Domain.ReaderReplicate>(replicate);
            Assert.Equal(sample.Id, replicate.Sample.Id);
            Assert.NotSame(sample, replicate.Sample);
            // Mapping a null sample throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => ModelMapper.Map<Model.Sample, Domain.Sample>((Model.Sample)null));
        }
    }
}
