using System;
using System.Collections.Generic;
using System.Linq;
using Jalrelix.DomainModelling;
using Jalrelix.GrammarGeneration;
using Jalrelix.Logic;
using Jalrelix.Parsing;
using Jalrelix.QueryProcessing;
using Jalrelix.Querying;
using Jalrelix.Reports;
using Jalrelix.Syntax;
using Xunit;

// The grammar generator keeps its terminals in static tables that are not safe for concurrent
// use (the web part builds one engine at a time), so test classes that build grammars must not run
// in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalrelix.Tests
{
    /// <summary>
    /// The set-up the query engine makes for a domain (grammar from 009, LR(1) parser from 015,
    /// query config and default query from 016), over a small sales model built as the demo setups
    /// build theirs.
    /// </summary>
    internal class QuestionSetup
    {
        public readonly Entity Country;
        public readonly Entity Customer;
        public readonly Entity Order;
        public readonly Entity Revenue;
        public readonly DomainModel DomainModel;
        public readonly GrammarConfig GrammarConfig;
        public readonly GrammarGenerator GrammarGenerator;
        public readonly Parser Parser;
        public readonly QueryConfig QueryConfig;

        public readonly Entity Product;

        public QuestionSetup() : this(false)
        {
        }

        /// <param name="withProducts">Also a product entity, the object of the order verb "place".</param>
        public QuestionSetup(bool withProducts)
        {
            List<Entity> entityList = new List<Entity>();
            Country = Entity.AddNew(entityList, null, "country", null, Category.Place, ColumnDef.Id("Country ID"), ColumnDef.OneCount("Country Count"), ColumnDef.LabelAndDesc("Country Name"));
            Customer = Entity.AddNew(entityList, null, "customer", null, Category.Person, ColumnDef.Id("Customer ID"), ColumnDef.OneCount("Customer Count"), ColumnDef.LabelAndDesc("Customer Name"));
            new Relation(Customer, MultiplicityEnum.Many, Country, MultiplicityEnum.Many, SyntacticRoleEnum.Subject, RelationCategory.GroupBy);
            Order = Entity.AddNew(entityList, null, "order", "place", Category.Event, ColumnDef.Id("Order ID"), ColumnDef.OneCount("Order Count"), ColumnDef.LabelAndDesc("Order"));
            new Relation(Order, MultiplicityEnum.Many, Country, MultiplicityEnum.Zero, SyntacticRoleEnum.Destination, RelationCategory.GroupBy);
            new Relation(Order, MultiplicityEnum.Many, Customer, MultiplicityEnum.Zero, SyntacticRoleEnum.Subject, RelationCategory.GroupBy);
            if (withProducts)
            {
                Product = Entity.AddNew(entityList, null, "product", null, Category.Thing, ColumnDef.Id("Product ID"), ColumnDef.OneCount("Product Count"), ColumnDef.LabelAndDesc("Product Name"));
                new Relation(Order, MultiplicityEnum.Many, Product, MultiplicityEnum.Zero, SyntacticRoleEnum.Object, RelationCategory.GroupBy);
            }
            Revenue = Entity.AddNew(entityList, null, "revenue", "generate", Category.Measure("dollars", true), ColumnDef.Id("Order ID"), ColumnDef.Quantity("Revenue", AggregationEnum.Sum, "dollars", "$0,000.00"), ColumnDef.LabelAndDesc("Revenue"));
            new Relation(Revenue, MultiplicityEnum.Many, Country, MultiplicityEnum.Zero, SyntacticRoleEnum.Source, RelationCategory.GroupBy);
            new Relation(Revenue, MultiplicityEnum.Many, Customer, MultiplicityEnum.Zero, SyntacticRoleEnum.Subject, RelationCategory.GroupBy);
            DomainModel = new DomainModel(entityList, new Dictionary<string, string>());

            GrammarConfig = new GrammarConfig(new InflectorConfig(), false);
            GrammarGenerator = new GrammarGenerator(DomainModel, GrammarConfig);
            Parser = new Parser(new LR1ParsingTables(GrammarGenerator.ParsingGrammar));
            QueryConfig = new QueryConfig(DomainModel, GrammarConfig, null, null);
        }

        /// <summary>
        /// A query of the given words, as the engine's default query is made from its placeholders.
        /// </summary>
        public ReparsingQuery Query(params string[] surfaceForms)
        {
            return new ReparsingQuery(Parser, GrammarGenerator.ExampleGrammar, QueryConfig, surfaceForms);
        }

        public ReparsingQuery DefaultQuery()
        {
            return Query(GrammarConfig.ChooseShow, GrammarConfig.Per, GrammarConfig.ChooseGroupBy);
        }

        /// <summary>
        /// The menu at the edit position, as the surface forms the user would pick from.
        /// </summary>
        public static string[] Menu(ReparsingQuery query)
        {
            return query.Modifications().Select(m => m.ModifiedQuerySurfaceForm).ToArray();
        }

        /// <summary>
        /// Picks the offered modification with this surface form, as the web part does.
        /// </summary>
        public static void Pick(ReparsingQuery query, string modifiedSurfaceForm)
        {
            query.ApplyModification(query.Modifications().Single(m => m.ModifiedQuerySurfaceForm == modifiedSurfaceForm));
        }
    }

    public class QuestionBuildingTests
    {
        [Fact]
        public void QuestionIsBuiltFromMenusAndAnsweredByReport()
        {
            QuestionSetup setup = new QuestionSetup();
            ReparsingQuery query = setup.DefaultQuery();
            Assert.Equal("[thing or measure such that...] grouped by [thing...]", query.SurfaceForm);
            Assert.Equal(0, query.EditPosition);
            Assert.Equal(new[] { "countries grouped by [thing...]", "customers grouped by [thing...]", "orders grouped by [thing...]", "revenue grouped by [thing...]" },
                QuestionSetup.Menu(query));

            QuestionSetup.Pick(query, "revenue grouped by [thing...]");
            Assert.Equal(1, query.EditPosition);
            // Order is no grouping of revenue, so it is not offered, and a question with it does not parse.
            Assert.Equal(new[] { "revenue grouped by country", "revenue grouped by customer" }, QuestionSetup.Menu(query));
            ArgumentException error = Assert.Throws<ArgumentException>(() => setup.Query("revenue", "grouped by", "order"));
            Assert.StartsWith("Cannot parse question 'revenue grouped by order'. Syntax error near word 'grouped by'.", error.Message);

            QuestionSetup.Pick(query, "revenue grouped by country");
            Assert.Equal("revenue grouped by country", query.SurfaceForm);
            Assert.Equal("revenue grouped by country", query.ReportTitle);
            Assert.Equal(3, query.EditPosition);

            Report report = new QueryToReportConvertor(new QueryInfo(query.Semantics)).Report;
            Assert.Equal(new[] { "default agg" }, report.TopicReferents.Select(r => r.SurfaceForm).ToArray());
            Assert.Equal(new[] { "Country ID", "Country Count", "Country Name", "Revenue" }, report.ReportColumns.Select(c => c.Title).ToArray());
            ReportColumn revenueColumn = report.ReportColumns.Last();
            Assert.Equal("dollars", revenueColumn.UnitsString);
            Assert.Equal(setup.Revenue.Name, revenueColumn.DbEntityName);
            Assert.True(revenueColumn.IsOfKind(ColumnKindEnum.PlottableStat));
        }

        [Fact]
        public void EditPositionMovesBackKeepingLaterWordsAndDeletionRemovesWords()
        {
            QuestionSetup setup = new QuestionSetup();
            ReparsingQuery query = setup.Query("revenue", "grouped by", "country");

            // Back to the first word: the menu replaces only what is shown and keeps the grouping.
            query.EditPosition = 0;
            Assert.Equal("", query.SurfaceFormBeforeEditPosition);
            Assert.Equal("revenue grouped by country", query.SurfaceFormAfterEditPosition);
            Assert.Equal(new[] { "[thing or measure such that...] grouped by country", "customers grouped by country", "orders grouped by country" },
                QuestionSetup.Menu(query));
            QuestionSetup.Pick(query, "orders grouped by country");
            Assert.Equal("orders grouped by country", query.SurfaceForm);
            Assert.Equal(1, query.EditPosition);

            // Forward to the end, add a second grouping, then step back onto it and delete it.
            query.EditPosition = query.Count;
            QuestionSetup.Pick(query, "orders grouped by country and grouped by customer");
            Assert.Equal(5, query.Count);
            query.EditPosition = 3;
            Assert.Equal("and grouped by customer", query.SurfaceFormAfterEditPosition);
            QueryModification deletion = query.Modifications().Single(m => m.Replacement == null);
            Assert.Equal("orders grouped by country", deletion.ModifiedQuerySurfaceForm);
            Assert.Equal(2, deletion.NumberOfWordsReplaced);
            query.ApplyModification(deletion);
            Assert.Equal("orders grouped by country", query.SurfaceForm);
            Assert.Equal(3, query.Count);
        }

        /// <summary>
        /// The count constraint that the report of "customers that placed ... products" puts on
        /// the customers.
        /// </summary>
        private static ConstraintFormula CustomersConstraint(ReparsingQuery query)
        {
            Report report = new QueryToReportConvertor(new QueryInfo(query.Semantics)).Report;
            JoinFormula customers = (JoinFormula)((AggregationFormula)report.Formula).Source;
            Assert.Equal("customers_wp_0_dr_", ((UnaryPredicateFormula)customers.Left).Referent.ToString());
            return (ConstraintFormula)customers.Right;
        }

        [Fact]
        public void QuantifierInRelativeClauseBecomesCountConstraintOfReport()
        {
            QuestionSetup setup = new QuestionSetup(true);
            ReparsingQuery query = setup.Query("customers", "that", "placed", "more than", "N", "products", setup.GrammarConfig.Per, setup.GrammarConfig.ChooseGroupBy);
            ((Word)query[4]).SetQueryParam("N", 3);
            Assert.Equal("customers that placed more than 3 products grouped by [thing...]", query.SurfaceForm);

            // "more than N" quantifies the products and compares their count with N, its reference
            // set: one quantified referent, and N = 3 reaches the formula.
            ConstraintFormula moreThan = CustomersConstraint(query);
            ComparisonFormula comparison = (ComparisonFormula)moreThan.Constraint;
            Assert.Equal(ComparisonOperatorEnum.MoreThan, comparison.Opeartor);
            // The count of products comes first: more of them than N.
            Assert.Contains("more than_wp_3_dr_Number/Count", comparison.HeadTerm.ToString());
            Assert.Contains("more than_wp_3_dr_Count/Count", comparison.ModifierTerm.ToString());
            JoinFormula counts = (JoinFormula)moreThan.Source;
            Assert.StartsWith("projection  referent: more than_wp_3_dr_Count term: 3 ", counts.Left.ToString());
            AggregationFormula productCount = (AggregationFormula)counts.Right;
            Assert.Equal("more than_wp_3_dr_Number", productCount.AggregateReferent.ToString());
            Assert.Equal("products_wp_5_dr_", productCount.Referent.ToString());

            // "at least one" and "no" bound the count of products with no reference set.
            ConstraintFormula atLeastOne = CustomersConstraint(setup.Query("customers", "that", "placed", "at least one", "product", setup.GrammarConfig.Per, setup.GrammarConfig.ChooseGroupBy));
            Assert.Equal("(LessThanOrEqualTo 1 at least one_wp_3_dr_Number/Count)", atLeastOne.Constraint.ToString());
            Assert.Equal("product_wp_4_dr_", ((AggregationFormula)atLeastOne.Source).Referent.ToString());
            ConstraintFormula no = CustomersConstraint(setup.Query("customers", "that", "placed", "no", "products", setup.GrammarConfig.Per, setup.GrammarConfig.ChooseGroupBy));
            Assert.Contains("no_wp_3_dr_Number/Count", ((ComparisonFormula)no.Constraint).HeadTerm.ToString());
            Assert.Equal("0", ((ComparisonFormula)no.Constraint).ModifierTerm.ToString());
            Assert.Equal("products_wp_4_dr_", ((AggregationFormula)no.Source).Referent.ToString());
        }

        [Fact]
        public void GrammarHasNounFormsAndVerbFormsAsTerminals()
        {
            QuestionSetup setup = new QuestionSetup();
            NLIGrammar grammar = setup.GrammarGenerator.ParsingGrammar;
            string[] terminals = grammar.TerminalSymbols.OfType<NLITerminal>().Select(t => t.SurfaceForm + ":" + t.Category).ToArray();

            // A countable noun: singular, plural and "number of"; a mass noun: itself and its units.
            Assert.Subset(new HashSet<string>(terminals), new HashSet<string> {
                "country:Places", "countries:Places", "number of countries:Places",
                "revenue:Measures", "dollars of revenue:Measures",
                "place:Constraints", "places:Constraints", "placed:Constraints",
                "generate:Constraints", "generates:Constraints", "generated:Constraints",
                "from:Preposition", "from which:Conjunction", "to which:Conjunction" });
            Assert.DoesNotContain("revenues:Measures", terminals);
            Assert.DoesNotContain("number of revenue:Measures", terminals);

            // The number forms of a noun, its particular form among them, and the base and
            // third-person forms of a verb, stand in for each other.
            Assert.Equal(new[] { "customers:People and Organizations", "customer:People and Organizations", "number of customers:People and Organizations", "a particular customer:People and Organizations" },
                grammar.MatchingTerminals("customers", true).Select(t => t.ToString().Substring(2)).ToArray());
            Assert.Equal(new[] { "customers:People and Organizations" },
                grammar.MatchingTerminals("customers", false).Select(t => t.ToString().Substring(2)).ToArray());
            Assert.Equal(new[] { "generates:Constraints", "generate:Constraints" },
                grammar.MatchingTerminals("generates", true).Select(t => t.ToString().Substring(2)).ToArray());

            // The particular form of an instance-selectable noun parses, and asks the user to
            // pick the instance.
            setup = new QuestionSetup(true);
            ReparsingQuery particular = setup.Query("customers", "that", "placed", "a particular product", setup.GrammarConfig.Per, setup.GrammarConfig.ChooseGroupBy);
            particular.EditPosition = 4;
            Assert.True(particular.ShouldUserSelectInstance);
        }
    }
}
