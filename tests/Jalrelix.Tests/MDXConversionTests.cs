/*
 * Builds a small sales cube mapping and checks the exact MDX text produced for question formulas
 * over it. The constructor creates four entities, their group-by relations, a Store and a Time
 * dimension with one hierarchy and one level each, and maps every entity onto that cube. Each test
 * then builds a formula. `Mdx` passes it through `FormulaToMDXReportConvertor`,
 * `MDXReport.MDXStatement` and a string convertor, and the test compares the result with the
 * expected statement. The fields are read-only and only read by the tests, so every test starts
 * from the same mapping.
 */
using System.Collections.Generic;
using Jalrelix.DatabaseConversion;
using Jalrelix.DatabaseMappings;
using Jalrelix.DomainModelling;
using Jalrelix.Logic;
using Jalrelix.MDXAlgebra;
using Jalrelix.Reports;
using Jalrelix.Syntax;
using Jalrelix.Utility;
using Xunit;

namespace Jalrelix.Tests
{
    /// <summary>
    /// Question formulas over a small cube mapping (store countries, years and two measures), built
    /// as the demo setups build theirs, become MDX statements (002, 012).
    /// </summary>
    public class MDXConversionTests
    {
        private readonly Entity m_country;
        private readonly Entity m_year;
        private readonly Entity m_sales;
        private readonly Entity m_cost;
        private readonly Relation m_salesInCountry;
        private readonly Relation m_salesInYear;
        private readonly Relation m_costInCountry;
        private readonly MDXMapping m_mapping;

        /// <summary>
        /// `m_s` and `m_total` share the name "sales" and differ only in number: `m_s` is each
        /// unit-sale record and `m_total` is their sum in `SalesByCountryAndYear`.
        /// </summary>
        private readonly Referent m_c = new Referent("country", 3);
        private readonly Referent m_y = new Referent("year", 5);
        private readonly Referent m_s = new Referent("sales", 1);
        private readonly Referent m_total = new Referent("sales", 0);

        public MDXConversionTests()
        {
            // `AddNew` collects every entity in this one list; the relations below then link
            // entities taken from it.
            List<Entity> entities = new List<Entity>();
            m_country = Entity.AddNew(entities, null, "country", null, Category.Place, ColumnDef.Id("Country ID"), ColumnDef.OneCount("Country Count"), ColumnDef.LabelAndDesc("Country"));
            m_year = Entity.AddNew(entities, null, "year", null, Category.GenericTime, ColumnDef.Id("Year ID"), ColumnDef.OneCount("Year Count"), ColumnDef.LabelAndDesc("Year"));
            // The unit-sale record has Id columns for both country and year, matching the two
            // relations it takes part in.
            m_sales = Entity.AddNew(entities, null, "unit sale", "record", Category.Measure("units", true), ColumnDef.Id("Country ID"), ColumnDef.Id("Year ID"), ColumnDef.Quantity("Unit Sales"));
            m_cost = Entity.AddNew(entities, null, "store cost", "record", Category.Measure("dollars", true), ColumnDef.Id("Country ID"), ColumnDef.Quantity("Store Cost", AggregationEnum.Sum, "dollars", "$0.00"));
            m_salesInCountry = new Relation(m_sales, MultiplicityEnum.One, m_country, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.RoleRole, RelationCategory.GroupBy);
            m_salesInYear = new Relation(m_sales, MultiplicityEnum.One, m_year, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.SubjectRole, RelationCategory.GroupBy);
            m_costInCountry = new Relation(m_cost, MultiplicityEnum.One, m_country, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.RoleRole, RelationCategory.GroupBy);

            // Each level names its hierarchy and each hierarchy names its dimension, all kept in
            // one list. Store, Geography and Country give the level "[Store.Geography].[Country]"
            // that appears in the expected statements.
            List<MDXLevelDesc> levelDescs = new List<MDXLevelDesc>();
            MDXDimensionDesc storeDim = MDXDimensionDesc.AddNew(levelDescs, "Store");
            MDXHierarchyDesc storeHierarchy = MDXHierarchyDesc.AddNew(levelDescs, "Geography", true, storeDim);
            MDXLevelProperDesc countryLevel = MDXLevelProperDesc.AddNew(levelDescs, "Country", storeHierarchy);
            MDXDimensionDesc timeDim = MDXDimensionDesc.AddNew(levelDescs, "Time");
            MDXHierarchyDesc timeHierarchy = MDXHierarchyDesc.AddNew(levelDescs, "Calendar", true, timeDim);
            MDXLevelProperDesc yearLevel = MDXLevelProperDesc.AddNew(levelDescs, "Year", timeHierarchy);

            List<UnaryPredicateMDXMapping> mappings = new List<UnaryPredicateMDXMapping>();
            // The Id and Label columns point at `countryLevel`, so the Country report column
            // becomes the Ancestor of the current Geography member at the Country level.
            UnaryPredicateMDXMapping.AddNew(mappings, levelDescs, m_country, "[Store.Geography].[Country]", new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("Country Count"),
                UnaryPredicateMDXMapping.MDXId("Country ID", countryLevel),
                UnaryPredicateMDXMapping.MDXLabel("Country", countryLevel));
            UnaryPredicateMDXMapping.AddNew(mappings, levelDescs, m_year, "[Time.Calendar].[Year]", new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("Year Count"),
                UnaryPredicateMDXMapping.MDXId("Year ID", yearLevel),
                UnaryPredicateMDXMapping.MDXLabel("Year", yearLevel));
            // The sales measure spans both dimensions, listed with ";". Its "Count" function
            // matches the terms on `m_total`, and "#,#" reaches the statement as FORMAT_STRING.
            UnaryPredicateMDXMapping.AddNew(mappings, levelDescs, m_sales, "[Store];[Time]", new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXMeasure("Count", "Unit Sales", "#,#"));
            UnaryPredicateMDXMapping.AddNew(mappings, levelDescs, m_cost, "[Store]", new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXMeasure("Count", "Store Cost", "$0.00"));
            // "Sales" is the cube name that ends each statement as FROM [Sales].
            m_mapping = new MDXMapping("Sales", mappings);
        }

        /// <summary>
        /// Converts with no extra dimensions, false flags and no extra terms, and prints in
        /// Analysis Services syntax. The tests compare text exactly, so any change in parentheses
        /// or spacing fails them.
        /// </summary>
        private string Mdx(Formula formula, IEnumerable<ReferentFunctionTerm> groupings, params Pair<string, ReferentFunctionTerm>[] columns)
        {
            MDXReport report = FormulaToMDXReportConvertor.Create(m_mapping, formula, new List<MDXDimensionDesc>()).Convert();
            MDXStatement statement = report.MDXStatement(groupings, columns, false, false, new ReferentFunctionTerm[0], false);
            return statement.StatementString(new MDXExpressionToAnalysisServicesStringConvertor());
        }

        /// <summary>
        /// Unit sales per country and year: the sales aggregated over the levels of both dimensions.
        /// </summary>
        private Formula SalesByCountryAndYear()
        {
            // Joins each sale record `m_s` with its country `m_c` and year `m_y`.
            Formula sales = FormulaBuilder.CreateJoin(
                FormulaBuilder.CreateJoin(new UnaryPredicateFormula(m_sales, m_s), new BinaryPredicate(m_salesInCountry, m_s, m_c)),
                new BinaryPredicate(m_salesInYear, m_s, m_y));
            // Binds `m_c` and `m_y` to their level entities and sums `m_s` into `m_total`. Country
            // and year are thus the rows and the sum is the measure.
            return FormulaBuilder.CreateJoin(
                FormulaBuilder.CreateJoin(new UnaryPredicateFormula(m_country, m_c), new UnaryPredicateFormula(m_year, m_y)),
                new AggregationFormula(AggregationEnum.Sum, false, m_total, m_s, null, 0, 0, sales));
        }

        /// <summary>
        /// The order of the groupings decides the order of the CrossJoin: country first, then year.
        /// </summary>
        private ReferentFunctionTerm[] Groupings
        {
            get { return new[] { new ReferentFunctionTerm(m_c, "Country"), new ReferentFunctionTerm(m_y, "Year") }; }
        }

        [Fact]
        public void SalesByCountryAndYearBecomesStatementWithLevelsOnRows()
        {
            // Each of the three columns becomes a calculated member. Country and Year take CStr of
            // an Ancestor at their level, and Sales Total reads Unit Sales.
            string mdx = Mdx(SalesByCountryAndYear(), Groupings,
                new Pair<string, ReferentFunctionTerm>("Country", new ReferentFunctionTerm(m_c, "Country")),
                new Pair<string, ReferentFunctionTerm>("Year", new ReferentFunctionTerm(m_y, "Year")),
                new Pair<string, ReferentFunctionTerm>("Sales Total", new ReferentFunctionTerm(m_total, "Count")));
            Assert.Equal(
                "WITH \n" +
                "MEMBER [Measures].[Country] AS 'CStr((Ancestor(([Store.Geography].CurrentMember), [Store.Geography].[Country])))'\n" +
                "MEMBER [Measures].[Year] AS 'CStr((Ancestor(([Time.Calendar].CurrentMember), [Time.Calendar].[Year])))'\n" +
                "MEMBER [Measures].[Sales Total] AS '[Measures].[Unit Sales].Value', FORMAT_STRING=\"#,#\" \n" +
                "SELECT \n" +
                "{[Measures].[Country], [Measures].[Year], [Measures].[Sales Total]} ON COLUMNS,\n" +
                "CrossJoin(([Store.Geography].[Country].Members), ([Time.Calendar].[Year].Members)) ON ROWS \n" +
                "FROM [Sales]", mdx);
        }

        [Fact]
        public void ConstraintsFilterTheRows()
        {
            Pair<string, ReferentFunctionTerm>[] columns =
            {
                new Pair<string, ReferentFunctionTerm>("Country", new ReferentFunctionTerm(m_c, "Country")),
                new Pair<string, ReferentFunctionTerm>("Sales Total", new ReferentFunctionTerm(m_total, "Count")),
            };

            // A comparison on the aggregated measure filters the (non-empty) rows; the Mondrian
            // writer prints the same statement in its own syntax.
            Formula big = FormulaBuilder.CreateConstraintFormula(
                new ComparisonFormula(ComparisonOperatorEnum.MoreThan, new ReferentFunctionTerm(m_total, "Count"), new ConstantTerm(1000)),
                null, SalesByCountryAndYear());
            // A comparison on the measure wraps the rows in Filter over NonEmptyCrossJoin, with
            // the constant 1000 written out as it is.
            Assert.Contains("\nFilter((NonEmptyCrossJoin(([Store.Geography].[Country].Members), ([Time.Calendar].[Year].Members))), (([Measures].[Unit Sales].Value) > 1000)) ON ROWS \n", Mdx(big, Groupings, columns));
            // The same statement is built again so it can be printed by the Mondrian writer, which
            // uses fewer parentheses and CAST(... as STRING) in place of CStr.
            MDXStatement statement = FormulaToMDXReportConvertor.Create(m_mapping, big, new List<MDXDimensionDesc>()).Convert()
                .MDXStatement(Groupings, columns, false, false, new ReferentFunctionTerm[0], false);
            string mondrian = statement.StatementString(new MDXExpressionToMondrianStringConvertor());
            Assert.Contains("MEMBER [Measures].[Country] AS 'CAST(Ancestor([Store.Geography].CurrentMember, [Store.Geography].[Country]) as STRING)'\n", mondrian);
            Assert.Contains("\nFilter(NonEmptyCrossJoin([Store.Geography].[Country].Members, [Time.Calendar].[Year].Members), [Measures].[Unit Sales].Value > 1000) ON ROWS \n", mondrian);

            // "year is <member>" compares the year's ancestor at the member's level with the member.
            Formula in1997 = FormulaBuilder.CreateConstraintFormula(
                new ComparisonFormula(ComparisonOperatorEnum.Is, new ReferentFunctionTerm(m_y, "Year ID"), new ConstantTerm("[Time.Calendar].[All Years].[1997]")),
                null, SalesByCountryAndYear());
            // A comparison on the Year ID with a member constant keeps the plain CrossJoin and
            // filters with IS.
            Assert.Contains("\nFilter((CrossJoin(([Store.Geography].[Country].Members), ([Time.Calendar].[Year].Members))), " +
                "((Ancestor((Ancestor(([Time.Calendar].CurrentMember), [Time.Calendar].[Year])), [Time.Calendar].[Year])) IS [Time.Calendar].[All Years].[1997])) ON ROWS \n",
                Mdx(in1997, Groupings, columns));
        }
    }
}
