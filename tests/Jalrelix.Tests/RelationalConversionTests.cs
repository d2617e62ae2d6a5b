/*
 * Builds a customer and order domain model with its relational mapping, then turns question
 * formulas into MySQL text to check joins, grouping, filters, parameters and aggregates. The
 * constructor ties each entity and the placed-by relation to row sets and one inner join. Each
 * test builds a formula with FormulaBuilder or an aggregator, converts it with
 * FormulaToRowSetConvertor over the shared mapping, and reads the text that ToMySqlConverter
 * produces. A columns dictionary names the output columns and ties each one to a referent and a
 * column definition of its entity.
 */
using System.Collections.Generic;
using Jalrelix.Aggregators;
using Jalrelix.DatabaseConversion;
using Jalrelix.DatabaseMappings;
using Jalrelix.DomainModelling;
using Jalrelix.Logic;
using Jalrelix.RelationalAlgebra;
using Jalrelix.Reports;
using Jalrelix.SQLConversion;
using Jalrelix.Syntax;
using Jalrelix.Utility;
using Xunit;

namespace Jalrelix.Tests
{
    /// <summary>
    /// Question formulas over a two-table mapping (customers and their orders), built as the demo
    /// setups build theirs, become relational algebra (002) and then MySQL text (025).
    /// </summary>
    public class RelationalConversionTests
    {
        /// <summary>
        /// Set once by the constructor and only read by the tests; xUnit creates a new instance for
        /// each test, so no state carries over between them.
        /// </summary>
        private readonly Entity m_customer;
        private readonly Entity m_order;
        private readonly Relation m_placedBy;
        private readonly RelAlgMapping m_mapping;

        /// <summary>
        /// m_c stands for a customer, m_o for an order and m_total for the aggregate over a
        /// customer's orders. Their names and numbers make up the SQL column names, as in
        /// customer_wp_1_dr_ and freight_wp_0_dr_.
        /// </summary>
        private readonly Referent m_c = new Referent("customer", 1);
        private readonly Referent m_o = new Referent("order", 3);
        private readonly Referent m_total = new Referent("freight", 0);

        public RelationalConversionTests()
        {
            List<Entity> entities = new List<Entity>();
            // The column definitions' names, such as Customer Name and Freight, are the keys that
            // the mappings and each ReferentFunctionTerm use to find a column.
            m_customer = Entity.AddNew(entities, null, "customer", null, Category.Person, ColumnDef.Id("Customer ID"), ColumnDef.OneCount("Customer Count"), ColumnDef.LabelAndDesc("Customer Name"), ColumnDef.Desc("Country"));
            m_order = Entity.AddNew(entities, null, "order", "order", Category.Event, ColumnDef.Id("Order ID"), ColumnDef.OneCount("Order Count"), ColumnDef.AggregatedStat("Freight", AggregationEnum.Sum, "dollars"));
            // Many orders to one customer, with order first; the binary mapping below follows the
            // same order.
            m_placedBy = new Relation(m_order, MultiplicityEnum.Many, m_customer, MultiplicityEnum.Zero, SyntacticRoleEnum.SubjectOrSource, RelationCategory.GroupBy);

            List<PrefixedRowSet> prefixedRowSets = new List<PrefixedRowSet>();
            // Row set columns are addressed later as the set name, two underscores and the column,
            // as in Customers__CustomerID.
            PrefixedRowSet customers = PrefixedRowSet.AddNew(prefixedRowSets, "Customers", "Customers", 1, "CustomerID", "CompanyName", "Country");
            PrefixedRowSet orders = PrefixedRowSet.AddNew(prefixedRowSets, "Orders", "Orders", 1, "OrderID", "CustomerID", "Freight");
            PrefixedRowSets namedRowSets = new PrefixedRowSets(prefixedRowSets);
            List<Join> joins = new List<Join>();
            // The only join, customers to orders on CustomerID. The placed-by mapping goes through
            // it, which is why the aggregate's subquery joins Customers and Orders again (t3 and
            // t4) and links the result to t2 by OrderID.
            Join.AddNew(joins, customers.RowSet, orders.RowSet, JoinTypeEnum.Inner, "Customers__CustomerID", "Orders__CustomerID");
            JoinSet joinSet = new JoinSet(joins);

            List<UnaryPredicateRelAlgMapping> unaryMappings = new List<UnaryPredicateRelAlgMapping>();
            // Each unary mapping names the entity's id column and links each column definition to
            // a row set column. The OneCount columns take no row set column.
            UnaryPredicateRelAlgMapping customerMapping = UnaryPredicateRelAlgMapping.AddNew(unaryMappings, namedRowSets, joinSet, m_customer, null, "Customer ID",
                UnaryPredicateRelAlgMapping.Column("Customer ID", "Customers__CustomerID"), UnaryPredicateRelAlgMapping.OneCount("Customer Count"),
                UnaryPredicateRelAlgMapping.Column("Customer Name", "Customers__CompanyName"), UnaryPredicateRelAlgMapping.Column("Country", "Customers__Country"));
            UnaryPredicateRelAlgMapping orderMapping = UnaryPredicateRelAlgMapping.AddNew(unaryMappings, namedRowSets, joinSet, m_order, null, "Order ID",
                UnaryPredicateRelAlgMapping.Column("Order ID", "Orders__OrderID"), UnaryPredicateRelAlgMapping.OneCount("Order Count"),
                UnaryPredicateRelAlgMapping.Column("Freight", "Orders__Freight"));
            List<BinaryPredicateRelAlgMapping> binaryMappings = new List<BinaryPredicateRelAlgMapping>();
            // The order mapping comes first and the customer mapping second, matching the
            // relation's order-to-customer direction.
            BinaryPredicateRelAlgMapping.AddNew(binaryMappings, namedRowSets, joinSet, m_placedBy, orderMapping, customerMapping);
            m_mapping = new RelAlgMapping(unaryMappings, binaryMappings);
        }

        /// <summary>
        /// The orders o that customer c placed.
        /// </summary>
        private Formula OrdersPlaced()
        {
            // The join ties m_o to m_c and leaves m_c free, so an aggregation over m_o is grouped
            // by customer, as the GROUP BY `t3`.`CustomerID` lines show.
            return FormulaBuilder.CreateJoin(new UnaryPredicateFormula(m_order, m_o), new BinaryPredicate(m_placedBy, m_o, m_c));
        }

        /// <summary>
        /// The orders of customer c aggregated into m_total, as the aggregators build it.
        /// </summary>
        private Formula OrdersOfCustomer(AggregationEnum op)
        {
            // m_total is the result referent and m_o the referent being aggregated. The other
            // arguments are passed as the aggregators pass them. Every column of m_total then
            // comes out as freight_wp_0_dr_/RelAlg/ followed by the column name.
            return new AggregationFormula(op, false, m_total, m_o, null, 0, 0, OrdersPlaced());
        }

        private string Sql(Formula formula, IDictionary<string, ReferentFunctionTerm> columns, params string[] groupings)
        {
            // The conversion has two steps: the mapping turns the formula into a row set with the
            // named columns, then the MySQL converter writes it and orders by the given groupings,
            // hence ORDER BY `Customer` ASC.
            RowSet rowSet = new FormulaToRowSetConvertor(m_mapping, formula, columns).Convert();
            return new ToMySqlConverter(rowSet, groupings).SQL;
        }

        [Fact]
        public void FreightPerCustomerBecomesGroupedSelect()
        {
            // Every customer with the sum of its orders' freight; customers without orders are kept
            // by the outer join the existential rewrite makes.
            Formula formula = FormulaBuilder.CreateJoin(new UnaryPredicateFormula(m_customer, m_c), OrdersOfCustomer(AggregationEnum.Sum));
            // Each key is an output column's alias, and each value is the referent and column
            // definition it reads.
            Dictionary<string, ReferentFunctionTerm> columns = new Dictionary<string, ReferentFunctionTerm>
            {
                { "Customer", new ReferentFunctionTerm(m_c, "Customer Name") },
                { "Freight", new ReferentFunctionTerm(m_total, "Freight") },
            };
            // From the inside out: t5 sums each customer's order freight grouped by CustomerID; it
            // is left-joined to every customer in t1; t6 selects the two named columns; and the
            // outer query orders by Customer.
            Assert.Equal(
                "SELECT `t6`.`Customer` as `Customer`, `t6`.`Freight` as `Freight`\n" +
                "FROM (SELECT `t1`.`CompanyName` as `Customer`, `t5`.`freight_wp_0_dr_/RelAlg/Freight` as `Freight`\n" +
                "  FROM (`Customers` AS `t1`\n" +
                "    LEFT OUTER JOIN (SELECT `t3`.`CustomerID` as `customer_wp_1_dr_/RelAlg/Customer ID`, Sum(1) as `freight_wp_0_dr_/RelAlg/Count`, Sum(`t2`.`Freight`) as `freight_wp_0_dr_/RelAlg/Freight`\n" +
                "    FROM (`Orders` AS `t2`\n" +
                "      INNER JOIN (`Customers` AS `t3`\n" +
                "      INNER JOIN `Orders` AS `t4`\n" +
                "      ON `t3`.`CustomerID` = `t4`.`CustomerID`)\n" +
                "      ON `t2`.`OrderID` = `t4`.`OrderID`)\n" +
                "    GROUP BY `t3`.`CustomerID`\n" +
                "    ) AS `t5` \n" +
                "    ON `t1`.`CustomerID` = `t5`.`customer_wp_1_dr_/RelAlg/Customer ID`)\n" +
                "  ) AS `t6` \n" +
                "ORDER BY `Customer` ASC\n", Sql(formula, columns, "Customer"));
        }

        [Fact]
        public void ConstraintsFilterWithParametersAndCountsFollowTheOperator()
        {
            // Count reads the aggregate's count column, which the operator decides, while Freight
            // reads the summed freight.
            Dictionary<string, ReferentFunctionTerm> columns = new Dictionary<string, ReferentFunctionTerm>
            {
                { "Customer", new ReferentFunctionTerm(m_c, "Customer Name") },
                { "Orders", new ReferentFunctionTerm(m_total, "Count") },
                { "Freight", new ReferentFunctionTerm(m_total, "Freight") },
            };

            // UK customers that have orders: the string becomes a parameter, the count bound
            // makes the aggregate existential, so the outer join turns inner.
            Formula uk = FormulaBuilder.CreateConstraintFormula(
                new ComparisonFormula(ComparisonOperatorEnum.EqualTo, new ReferentFunctionTerm(m_c, "Country"), new ConstantTerm("UK")),
                null, new UnaryPredicateFormula(m_customer, m_c));
            // 0 < Count keeps only customers with at least one order, so the aggregate can join
            // inner instead of outer.
            Formula withOrders = FormulaBuilder.CreateConstraintFormula(
                new ComparisonFormula(ComparisonOperatorEnum.LessThan, new ConstantTerm(0), new ReferentFunctionTerm(m_total, "Count")),
                null, FormulaBuilder.CreateJoin(uk, OrdersOfCustomer(AggregationEnum.Sum)));
            ToMySqlConverter converter = new ToMySqlConverter(new FormulaToRowSetConvertor(m_mapping, withOrders, columns).Convert(), new[] { "Customer" });
            Assert.Contains("  FROM (`Customers` AS `t1`\n    INNER JOIN (SELECT ", converter.SQL);
            Assert.DoesNotContain("OUTER", converter.SQL);
            // Both constraints end up in one WHERE joined by AND. The string becomes @P_1, while
            // the number 0 stays as literal text.
            Assert.Contains("  WHERE (`t1`.`Country` = @P_1 ) AND (0 < `t5`.`freight_wp_0_dr_/RelAlg/Count`)\n", converter.SQL);
            // Only the string constant became a parameter, so the map has exactly one key.
            Assert.Equal(new[] { "P_1" }, converter.SQLParams.Map.Keys);
            Assert.Equal("UK", converter.SQLParams.Map["P_1"]);

            // A count column takes the formula's operator; the freight keeps its own Sum.
            string counted = Sql(FormulaBuilder.CreateJoin(new UnaryPredicateFormula(m_customer, m_c), OrdersOfCustomer(AggregationEnum.Count)), columns, "Customer");
            // With Count as the formula's operator the count column becomes Count(1) instead of
            // the Sum(1) of the first test, while Freight keeps the Sum of its column definition.
            Assert.Contains("Count(1) as `freight_wp_0_dr_/RelAlg/Count`, Sum(`t2`.`Freight`) as `freight_wp_0_dr_/RelAlg/Freight`", counted);
            Assert.Contains("LEFT OUTER JOIN", counted);

            // "no orders", as its quantifier states it: an empty count is read as 0, and 0 is kept.
            Formula noOrders = FormulaBuilder.CreateConstraintFormula(
                new WeakCountingQuantifier(double.MinValue, 0, 500, true, false).Condition(null, new ReferentFunctionTerm(m_total, "Count")),
                null, FormulaBuilder.CreateJoin(new UnaryPredicateFormula(m_customer, m_c), OrdersOfCustomer(AggregationEnum.Sum)));
            // The quantifier wraps the joined count in Coalesce(..., 0), so a customer without
            // orders, whose count from the outer join is null, reads as 0 and passes <= 0. The
            // join stays outer so such customers remain.
            string none = Sql(noOrders, columns, "Customer");
            Assert.Contains("LEFT OUTER JOIN", none);
            Assert.Contains("  WHERE Coalesce(`t5`.`freight_wp_0_dr_/RelAlg/Count`, 0) <= 0\n", none);

            // "less than average orders", as AverageAggregator and its quantifier state it: the
            // average of the customers' order counts, an empty count read as 0.
            Referent average = new Referent("average", 5);
            // Gives m_o the column Order for the aggregator; the averaged column appears as
            // order_wp_3_dr_SubTotal/RelAlg/Count in the SQL.
            Set<ReferentDesc> referentDescs = new Set<ReferentDesc> { new ReferentDesc(m_o, "Order", new[] { ColumnKindEnum.Normal }, null) };
            // Takes the average referent, the aggregated m_o, m_c as the grouping referent, the
            // customer formula and the orders placed. The result averages the customers'
            // per-customer order counts.
            Formula averageOrders = new AverageAggregator().Aggregate(average, m_o, new List<Referent> { m_c }, new UnaryPredicateFormula(m_customer, m_c),
                OrdersPlaced(), new Dictionary<string, object>(), null, referentDescs);
            // Both sides are coalesced to 0, so a customer without orders counts 0 and is compared
            // with the average instead of dropped.
            Formula belowAverage = FormulaBuilder.CreateConstraintFormula(
                new ComparativeQuantifier(ComparisonOperatorEnum.LessThan, true).Condition(new ReferentFunctionTerm(average, "Count"), new ReferentFunctionTerm(m_total, "Count")),
                null, FormulaBuilder.CreateJoin(FormulaBuilder.CreateJoin(new UnaryPredicateFormula(m_customer, m_c), OrdersOfCustomer(AggregationEnum.Sum)), averageOrders));
            string below = Sql(belowAverage, columns, "Customer");
            Assert.Contains("(SELECT Avg(`t10`.`order_wp_3_dr_SubTotal/RelAlg/Count`) as `average_wp_5_dr_/RelAlg/Count`", below);
            Assert.Contains("  WHERE Coalesce(`t5`.`freight_wp_0_dr_/RelAlg/Count`, 0) < Coalesce(`t11`.`average_wp_5_dr_/RelAlg/Count`, 0)\n", below);
        }

    }
}
