/*
 * Checks how a SimpleWorld stores facts and answers BasicCondition queries, and how QueryInfo
 * reads the facts of a Semantics. World builds a small fact set around four referents. Holds wraps
 * one BasicCondition and turns each assignment it yields into a sorted string, so the tests
 * compare plain text and the order the world yields facts does not matter. The last test reads a
 * parsed question from QuestionSetup instead of hand-made facts.
 */
using System.Collections.Generic;
using System.Linq;
using Jalrelix.DomainModelling;
using Jalrelix.Logic;
using Jalrelix.QueryProcessing;
using Jalrelix.QuestionSemantics;
using Jalrelix.Reasoning;
using Jalrelix.Syntax;
using Jalrelix.Utility;
using Xunit;

namespace Jalrelix.Tests
{
    /// <summary>
    /// The fact store of 027 as the semantics builders fill it and QueryInfo (018) asks it.
    /// </summary>
    public class ReasoningTests
    {
        /// <summary>
        /// The four referents the facts tie together: Top is modified by Revenue and Quant, and
        /// Quant by Country. The number given with each name appears in its printed text, as in
        /// default quant_wp_2_dr_, and Referents(2) selects by it.
        /// </summary>
        private static readonly Referent Top = new Referent("top of the query", 0);
        private static readonly Referent Revenue = new Referent("revenue", 0);
        private static readonly Referent Quant = new Referent("default quant", 2);
        private static readonly Referent Country = new Referent("country", 2);

        /// <summary>
        /// Six facts: three Dependency facts, a GroupBy role putting Quant under Top, a surface
        /// form for Country and a filter on Country. Each call builds a new world, so a test that
        /// asserts more facts leaves the other tests' worlds unchanged.
        /// </summary>
        private static SimpleWorld World()
        {
            SimpleWorld world = new SimpleWorld();
            world.AssertFact(new Fact(CategoryEnum.Dependency, DependencyEnum.IsModifiedBy, Top, Revenue));
            world.AssertFact(new Fact(CategoryEnum.Dependency, DependencyEnum.IsModifiedBy, Top, Quant));
            world.AssertFact(new Fact(CategoryEnum.SyntacticRole, SyntacticRoleEnum.GroupBy, Top, Quant));
            world.AssertFact(new Fact(CategoryEnum.Dependency, DependencyEnum.IsModifiedBy, Quant, Country));
            world.AssertFact(new Fact(CategoryEnum.BaseSurfaceForm, "country", Country));
            // The filter's second argument is a formula, not a referent; the referent test below
            // relies on it not being listed.
            world.AssertFact(new Fact(CategoryEnum.Filter, true, Country, TrueFormula.GetInstance()));
            return world;
        }

        /// <summary>
        /// Each slot gets a fixed value and the index of the variable it binds, with -1 for no
        /// variable. A null fixed value with a variable accepts any value and binds it.
        /// </summary>
        private static string[] Holds(SimpleWorld world, Assignment start, CategoryEnum category, int categoryVar, object value, int valueVar, Referent referent1, int referent1Var, Referent referent2, int referent2Var)
        {
            BasicCondition condition = new BasicCondition(category, categoryVar, value, valueVar, referent1, referent1Var, referent2, referent2Var);
            // Sorting the printed assignments makes the expected arrays independent of fact order;
            // the condition itself removes duplicate assignments, as the last check of the first
            // test shows.
            return condition.Holds(world, start, new Set<Assignment>()).Select(a => a.ToString()).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void BasicConditionMatchesEachSlotAndBindsVariables()
        {
            SimpleWorld world = World();
            Assignment none = new Assignment();

            // Fixed value and first referent, the second argument bound to variable 1.
            Assert.Equal(new[] { "[1=default quant_wp_2_dr_]", "[1=revenue_wp_0_dr_]" },
                Holds(world, none, CategoryEnum.Dependency, -1, DependencyEnum.IsModifiedBy, -1, Top, -1, null, 1));
            // Another category and value keep only their fact.
            Assert.Equal(new[] { "[1=default quant_wp_2_dr_]" },
                Holds(world, none, CategoryEnum.SyntacticRole, -1, SyntacticRoleEnum.GroupBy, -1, Top, -1, null, 1));
            // A null fixed value accepts any value and binds it; the category can be bound too.
            Assert.Equal(new[] { "[1=country, 2=BaseSurfaceForm]" },
                Holds(world, none, CategoryEnum.BaseSurfaceForm, 2, null, 1, Country, -1, null, -1));
            // A variable already bound must equal the fact's value.
            Assert.Equal(new[] { "[1=revenue_wp_0_dr_]" },
                Holds(world, none.Extend(1, Revenue), CategoryEnum.Dependency, -1, DependencyEnum.IsModifiedBy, -1, Top, -1, null, 1));
            // Country is already bound to variable 1, but no IsModifiedBy fact has Top as head and
            // Country as modifier, so no assignment holds.
            Assert.Empty(Holds(world, none.Extend(1, Country), CategoryEnum.Dependency, -1, DependencyEnum.IsModifiedBy, -1, Top, -1, null, 1));
            // One variable in two slots: the head of one dependency must be the modifier of another.
            Assert.Empty(Holds(world, none, CategoryEnum.Dependency, -1, null, -1, null, 1, null, 1));
            // A fact whose head and modifier are the same referent is the only case where one
            // variable fits both slots.
            world.AssertFact(new Fact(CategoryEnum.Dependency, DependencyEnum.IsModifiedBy, Country, Country));
            Assert.Equal(new[] { "[1=country_wp_2_dr_]" },
                Holds(world, none, CategoryEnum.Dependency, -1, null, -1, null, 1, null, 1));
            // No variable: every matching fact gives the same assignment, which is kept once.
            Assert.Equal(new[] { "[]" },
                Holds(world, none, CategoryEnum.Dependency, -1, DependencyEnum.IsModifiedBy, -1, Top, -1, null, -1));
        }

        [Fact]
        public void WorldKeepsEachFactOnceAndKnowsEveryReferentItMentions()
        {
            SimpleWorld world = World();
            // Re-asserting an equal but new Fact object leaves the count at six, so the world
            // compares facts by content and keeps each one once.
            world.AssertFact(new Fact(CategoryEnum.Dependency, DependencyEnum.IsModifiedBy, Top, Revenue));
            Assert.Equal(6, Enumerable.Count(world.KnownFacts));

            // Referents come from the first slot and from a second argument that is a referent,
            // not from other second arguments (the filter formula).
            Semantics semantics = new Semantics(Top, world.KnownFacts);
            QueryInfo queryInfo = new QueryInfo(semantics);
            // The order follows first mention in the facts; Referents(2) keeps only the two
            // referents built with 2.
            Assert.Equal(new[] { Top, Revenue, Quant, Country }, queryInfo.Referents().ToArray());
            Assert.Equal(new[] { Quant, Country }, queryInfo.Referents(2).ToArray());
            Assert.Equal(Top, queryInfo.TopQuestionReferent);
            // Heads and modifiers come from the IsModifiedBy facts. The GroupBy role fact splits
            // Top's modifiers into grouped (Quant) and not grouped (Revenue).
            Assert.Equal(new[] { Top }, queryInfo.Heads(Quant).ToArray());
            Assert.Equal(new[] { Quant }, queryInfo.GroupByModifiers(Top).ToArray());
            Assert.Equal(new[] { Revenue }, queryInfo.NonGroupByModifiers(Top).ToArray());
            // Only Country has a Filter fact.
            Assert.True(queryInfo.HasFilter(Country));
            Assert.False(queryInfo.HasFilter(Revenue));
        }

        [Fact]
        public void QueryInfoReadsTheParsedQuestion()
        {
            // The three words are parsed into a question, and QueryInfo needs only its Semantics.
            QuestionSetup setup = new QuestionSetup();
            QueryInfo queryInfo = new QueryInfo(setup.Query("revenue", "grouped by", "country").Semantics);

            Assert.Equal("top of the query", queryInfo.TopQuestionReferent.SurfaceForm);
            // The top referent is modified by default agg and default quant referents, although
            // neither is one of the given words.
            Assert.Equal(new[] { "default agg", "default quant" }, queryInfo.Modifiers(queryInfo.TopQuestionReferent).Select(r => r.SurfaceForm).ToArray());
            Assert.Equal(new[] { "default quant", "country" }, queryInfo.Referents(2).Select(r => r.SurfaceForm).ToArray());
            Assert.Equal(new[] { setup.Revenue }, queryInfo.TopicEntities().ToArray());
            Assert.Equal(new[] { setup.Country }, queryInfo.GroupByEntities().ToArray());
            Assert.Equal(new[] { setup.Revenue, setup.Country }, queryInfo.Entities().ToArray());
            // Assert.Same checks that the entity found through the referent is the setup's own
            // Country object, not an equal copy.
            Assert.Same(setup.Country, queryInfo.Entity(queryInfo.EntityReferent(2)));
            // A plain grouping question asserts no relation between entities.
            Assert.Empty(queryInfo.Relations());
        }
    }
}
