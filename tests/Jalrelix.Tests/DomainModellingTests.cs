/*
 * Reads the Sales cube file from the test Data folder, checks that ModelBuilder.Create turns it
 * into a model with fixed entities, attributes and relations, and that these survive a save to a
 * temporary file and a load back. The second test edits a freshly built model and checks that
 * ModelBuilder.Update reports and undoes the stranger entity and the missing measure, restores a
 * dropped property attribute, and keeps edited entity objects. Both tests need the Data files
 * beside the test binaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalrelix.DomainModelling;
using Jalrelix.Logic;
using Jalrelix.Syntax;
using Xunit;

namespace Jalrelix.Tests
{
    /// <summary>
    /// 005's cube file reading, the model ModelBuilder makes from a cube, and the model file round trip.
    /// </summary>
    public class DomainModellingTests
    {
        /// <summary>
        /// The expected FileName and CubeName below are built with this same helper, so they
        /// compare equal only if the model keeps the full path.
        /// </summary>
        private static string DataFile(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        /// <summary>
        /// Single fails the test when the entity has no attribute of that name or has more than
        /// one.
        /// </summary>
        private static Model.Attribute Attr(Model.Entity entity, string name)
        {
            return entity.Attributes.Single(a => a.Name == name);
        }

        [Fact]
        public void CubeFileBecomesModelThatSurvivesSaveAndLoad()
        {
            // As ConfigService.CreateModel does it: load the cube, build, name, save.
            Cube cube = Cube.Load(DataFile("Sales.cbe"));
            Assert.Equal("Sales", cube.Name);
            Assert.Equal("Provider=MSOLAP;Data Source=127.0.0.1;Initial Catalog=Sales", cube.ConnectionString);

            Model built = ModelBuilder.Create(cube);
            // Create names the model file after the cube file: Data/Sales.cbe gives
            // Data/Sales.mdl.
            Assert.Equal(DataFile("Sales.mdl"), built.FileName);
            built.Name = "Sales";
            built.Description = "Created From File";
            // The GUID in "N" format (32 hex digits) gives each run its own file, so repeated or
            // parallel runs do not clash.
            string path = Path.Combine(Path.GetTempPath(), "model-" + Guid.NewGuid().ToString("N") + Model.MODEL_EXTENSION);
            Model model;
            try
            {
                built.Save(path);
                model = Model.Load(path);
            }
            finally
            {
                // Deleting in finally removes the file even when Save or Load throws; the checks
                // below use only the loaded object.
                File.Delete(path);
            }
            // The loaded model reports the temporary path it came from, not the Sales.mdl name the
            // built model had.
            Assert.Equal(path, model.FileName);
            Assert.Equal("Sales", model.Name);
            Assert.Equal("Default", model.Grammar);
            Assert.Equal(DataFile("Sales.cbe"), model.CubeName);

            // One entity per level (first hierarchy of each dimension), one per measure, and one verb
            // entity per dimension and measure.
            Assert.Equal(new[]
            {
                "[Time].[Year]", "[Time].[Quarter]", "[Store.Geography].[Country]", "[Store.Geography].[City]",
                "[Measure].[unit sales]", "[Measure].[store cost]",
                "time_unit sales_VERB", "store_unit sales_VERB", "time_store cost_VERB", "store_store cost_VERB",
            }, model.Entities.Select(e => e.Name));

            Model.Entity year = model.FindEntity("[Time].[Year]");
            Assert.Equal("year", year.Noun);
            Assert.Equal("years", year.Plural);
            Assert.Equal("Level", year.Category);
            Assert.Equal("Time", year.GroupName);
            Assert.Equal("[Time].[Year]", year.LevelOfExecution);
            Assert.False(year.IsHidden);
            // The order is checked too: member ID, member name, then a count.
            Assert.Equal(new[] { "Year ID", "Year", "Year Count" }, year.Attributes.Select(a => a.Name));
            Assert.Equal("MDXId", Attr(year, "Year ID").MappingType);
            Assert.Equal("[Time].[Year]", Attr(year, "Year").MappingLevel);

            // A level with more members than the limit is hidden; its cube property becomes a Desc attribute.
            Model.Entity city = model.FindEntity("[Store.Geography].[City]");
            Assert.True(city.IsHidden);
            Assert.Same(Attr(city, "Mayor"), city.FindPropertyAttribute("Mayor"));
            Assert.Equal("MDXProperty", Attr(city, "Mayor").MappingType);
            // Single asserts the City level has exactly one relation, the one up to its parent
            // level; the top level Country has none.
            Model.Relation up = city.Relations.Single();
            Assert.Equal("[Store.Geography].[City]-[Store.Geography].[Country]", up.Name);
            Assert.Equal("[Store.Geography].[Country]", up.Entity);
            Assert.Empty(model.FindEntity("[Store.Geography].[Country]").Relations);

            Model.Entity sales = model.FindEntity("[Measure].[unit sales]");
            Assert.True(sales.IsMeasure);
            Assert.True(sales.IsSummable);
            // A measure's LevelOfExecution lists the dimensions it relates to, separated by
            // semicolons.
            Assert.Equal("[Time];[Store]", sales.LevelOfExecution);
            Model.Attribute quantity = sales.Attributes.Single();
            Assert.Equal("Unit Sales", quantity.Name);
            Assert.Equal("Quantity", quantity.Type);
            Assert.Equal("#,#", quantity.Format);
            Assert.Equal(AggregationEnum.Sum, quantity.GetAggregation());
            Assert.Equal(new[]
            {
                "unit sales-[Time].[Year]", "unit sales-[Time].[Quarter]",
                "unit sales-[Store.Geography].[Country]", "unit sales-[Store.Geography].[City]",
            }, sales.Relations.Select(r => r.Name));
            // The first relation of the measure links it to a level as a grouping, one measure
            // value per level member.
            Assert.Equal(SyntacticRoleEnum.GroupBy, sales.Relations[0].GetSyntaticRole());
            Assert.Equal(MultiplicityEnum.One, sales.Relations[0].GetTo());

            Model.Entity verb = model.FindEntity("store_store cost_VERB");
            Assert.True(verb.IsInternal);
            Assert.Equal("record", verb.Verb);
            // Seven relations: two to the Store levels, one GroupBy per level of both dimensions
            // (four), and last the Verb relation to the measure entity itself.
            Assert.Equal(new[]
            {
                "store cost-[Store.Geography].[Country]", "store cost-[Store.Geography].[City]",
                "GroupBy-store cost-Store-[Time].[Year]", "GroupBy-store cost-Store-[Time].[Quarter]",
                "GroupBy-store cost-Store-[Store.Geography].[Country]", "GroupBy-store cost-Store-[Store.Geography].[City]",
                "Verb-store cost-Store_verb",
            }, verb.Relations.Select(r => r.Name));
            Assert.Equal(SyntacticRoleEnum.Verb, verb.Relations.Last().GetSyntaticRole());
            Assert.Equal("[Measure].[store cost]", verb.Relations.Last().Entity);
        }

        [Fact]
        public void UpdatePrunesStrangersKeepsKnownEntitiesAndAddsNewProperties()
        {
            Cube cube = Cube.Load(DataFile("Sales.cbe"));
            Model model = ModelBuilder.Create(cube);

            // An entity the cube does not know, a relation pointing at it, a known entity that lost its
            // property attribute, and a measure entity that went missing.
            Model.Entity stranger = new Model.Entity();
            stranger.Name = "[Warehouse].[Bin]";
            model.Add(stranger);
            Model.Entity city = model.FindEntity("[Store.Geography].[City]");
            city.Attributes.RemoveAll(a => a.Name == "Mayor");
            // A relation to the stranger, so that pruning the entity must also drop relations that
            // point at it.
            city.Relations.Add(new Model.Relation("City-Bin", "[Warehouse].[Bin]", MultiplicityEnum.One, MultiplicityEnum.Zero, SyntacticRoleEnum.GroupBy, "GroupBy"));
            model.RemoveEntity("[Measure].[store cost]");
            Model.Entity year = model.FindEntity("[Time].[Year]");
            year.Noun = "annum";

            // Only entity removals and additions are reported; the dropped relation and the
            // restored Mayor attribute produce no message.
            List<string> messages = ModelBuilder.Update(model, cube);

            Assert.Equal(new[] { "Removed entity [Warehouse].[Bin]", "Added new entity for measure [Measure].[store cost]" }, messages);
            // FindEntity throws ApplicationException for an unknown name rather than returning
            // null.
            Assert.Throws<ApplicationException>(() => model.FindEntity("[Warehouse].[Bin]"));
            Assert.Equal(new[] { "[Store.Geography].[City]-[Store.Geography].[Country]" }, city.Relations.Select(r => r.Name));
            Assert.Equal("Mayor", city.FindPropertyAttribute("Mayor").Property);
            // Known entities are kept as they are, with the user's edits.
            Assert.Same(year, model.FindEntity("[Time].[Year]"));
            Assert.Equal("annum", year.Noun);
            // Ten entities again, as in the first test: the stranger is gone and the store cost
            // measure is back.
            Assert.Equal(10, model.Entities.Count);
            // The re-added measure gets the same LevelOfExecution that Create gives a measure.
            Assert.Equal("[Time];[Store]", model.FindEntity("[Measure].[store cost]").LevelOfExecution);
        }
    }
}
