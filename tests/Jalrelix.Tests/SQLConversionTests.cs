/*
 * Builds one row set by hand, orders filtered on country and summed by country, and checks the SQL
 * text that the MySQL and SQL Server 2000 converters produce from it. Both dialects start from the
 * same RevenueByCountry tree, and the checks show their different quoting: backticks in MySQL,
 * brackets in SQL Server.
 */
using System.Collections.Generic;
using Jalrelix.RelationalAlgebra;
using Jalrelix.SQLConversion;
using Jalrelix.Utility;
using Xunit;

namespace Jalrelix.Tests
{
    /// <summary>
    /// SQL text that 025's converters make from a small row set of 022: a filtered, grouped sum.
    /// </summary>
    public class SQLConversionTests
    {
        /// <summary>
        /// A Projection over a Filter over a Table. The true flag puts Country into GROUP BY, while
        /// Total stays an aggregate.
        /// </summary>
        private static RowSet RevenueByCountry()
        {
            Table orders = new Table("Orders", Table.ColumnNamesToColumns(new[] { "OrderID", "ShipCountry", "Freight" }), null);
            Filter filter = new Filter(orders, new Operator(OperatorEnum.NotEqualTo, new Column("ShipCountry"), new Constant("UK")));
            return new Projection(filter, new List<ProjectionColumn>
            {
                new ProjectionColumn("Country", new Column("ShipCountry"), true),
                new ProjectionColumn("Total", new Operator(OperatorEnum.Sum, new Column("Freight")), false),
            });
        }

        [Fact]
        public void MySqlGroupsFiltersWithParameterAndOrdersByGrouping()
        {
            ToMySqlConverter converter = new ToMySqlConverter(RevenueByCountry(), new[] { "Country" });
            // Each row set becomes a nested select with its own alias, t1 to t3 from the inside
            // out, and the constant UK becomes the parameter @P_1.
            Assert.Equal(
                "SELECT `t3`.`Country` as `Country`, `t3`.`Total` as `Total`\n" +
                "FROM (SELECT `t2`.`Country` as `Country`, `t2`.`Total` as `Total`\n" +
                "  FROM (SELECT `t1`.`ShipCountry` as `Country`, Sum(`t1`.`Freight`) as `Total`\n" +
                "    FROM `Orders` AS `t1`\n" +
                "    WHERE `t1`.`ShipCountry` <> @P_1 \n" +
                "    GROUP BY `t1`.`ShipCountry`\n" +
                "    ) AS `t2` \n" +
                "  ) AS `t3` \n" +
                "ORDER BY `Country` ASC\n", converter.SQL);
            Assert.Equal("UK", converter.SQLParams.Map["P_1"]);
        }

        [Fact]
        public void SqlServerQuotesWithBracketsAndSubtracts()
        {
            ToSQLServer2000Converter converter = new ToSQLServer2000Converter(RevenueByCountry(), new[] { "Country" });
            Assert.Contains("FROM [Orders] AS [t1]", converter.SQL);
            Assert.Contains("WHERE [t1].[ShipCountry] <> @P_1 ", converter.SQL);

            // No grouping column and no groupings are given, so only the Minus operator's output
            // is checked.
            Projection difference = new Projection(new Table("Orders", Table.ColumnNamesToColumns(new[] { "Freight", "Discount" }), null),
                new[] { new ProjectionColumn("Net", new Operator(OperatorEnum.Minus, new Column("Freight"), new Column("Discount")), false) });
            Assert.Contains("[t1].[Freight] - [t1].[Discount] as [Net]", new ToSQLServer2000Converter(difference, new string[0]).SQL);
        }
    }
}
