/*
 * Sets up a fixed query engine over a sales database of orders, customers, employees and products.
 * It first describes the business domain as entities (places, time periods, people, products,
 * orders, revenue and sales) linked by relations. It then registers the database tables with their
 * columns and inner joins. Finally, it maps each entity's columns onto relational-algebra
 * expressions over those tables. The constructor runs these steps in a fixed order because each
 * one reads the fields the earlier steps filled. The results go into m_domainModel and
 * m_relAlgMapping, which are inherited from Engine since this class does not declare them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalrelix.RelationalAlgebra;
using Jalrelix.Logic;
using Jalrelix.Utility;
using Jalrelix.Syntax;
using Jalrelix.Reports;
using Jalrelix.DomainModelling;
using Jalrelix.DatabaseMappings;
using Jalrelix.Engines; 

namespace Jalrelix.DemoData
{
    /// <summary>
    /// Keeps the entities, row sets and join set in fields so the three Initialize methods can
    /// share them. Every field is filled during construction.
    /// </summary>
    public class NWindsSetup : Engine
    {
        #region Constructors

        /// <summary>
        /// The mappings step reads the entity fields from InitializeDomain and the row sets and
        /// join set from InitializeDatabase, so those two calls must come first. If the order
        /// changes, InitializeMappings receives null entities or an empty join set.
        /// </summary>
        public NWindsSetup () : base(false)
        {
            InitializeDomain();
            InitializeDatabase();
            // Must stay after the two calls above, because every AddNew call inside it is given
            // m_namedRowSets, m_joinSet and an entity field that those calls set.
            InitializeMappings();
            // Runs after the mappings step, so whatever it reads from m_domainModel or
            // m_relAlgMapping is already assigned.
            InitializeQueryEngine();
            // The server, database and login are fixed in this literal. Pointing the engine at
            // another database means editing this string.
            string connectionString = "Data Source=localhost;Initial Catalog=Northwind;User ID=sa;Password=<password>;";
            InitializeExecutor(connectionString);
        }

        #endregion Constructors
        #region Fields
        /// <summary>
        /// One field per table registered in InitializeDatabase. The joins use each field's RowSet
        /// property, while the mappings refer to tables only through prefixed column-name strings
        /// such as "Orders__OrderDate".
        /// </summary>
        private PrefixedRowSet m_categories;
        private PrefixedRowSet m_customers;
        private PrefixedRowSet m_employees;
        private PrefixedRowSet m_employeeTeritories;
        private PrefixedRowSet m_orderDetails;
        private PrefixedRowSet m_orders;
        private PrefixedRowSet m_products;
        private PrefixedRowSet m_regionRowSet;
        private PrefixedRowSet m_shippers;
        private PrefixedRowSet m_suppliers;
        private PrefixedRowSet m_territories;
        private PrefixedRowSet m_timeRowSet;
        /// <summary>
        /// Built from the full list of row sets. It is passed to every unary mapping and to
        /// CreateBinaryMappings.
        /// </summary>
        private PrefixedRowSets m_namedRowSets;
        /// <summary>
        /// Set in InitializeDomain and read back in InitializeMappings. Each mapping's key string
        /// there must name the Id columns declared for the same entity here.
        /// </summary>
        private Entity m_year;
        private Entity m_quarter;
        private Entity m_month;
        private Entity m_week;
        private Entity m_day;
        private Entity m_country;
        private Entity m_state;
        private Entity m_city;
        private Entity m_order;
        private Entity m_customer;
        private Entity m_employee;
        private Entity m_product;
        private Entity m_revenue;
        private Entity m_sale;
        /// <summary>
        /// Starts as an empty JoinSet and is replaced at the end of InitializeDatabase. Anything
        /// that reads it before then sees no joins.
        /// </summary>
        private JoinSet m_joinSet = new JoinSet();
        #endregion Fields
        #region Initializer Functions

        /// <summary>
        /// Builds the domain model. Each Entity.AddNew call adds an entity to entityList and
        /// returns it into a field. Each Relation is created with two entities, a multiplicity for
        /// each side, a syntactic role and a category. The Relation objects are not stored here, so
        /// any link they make lives in the entities passed to them. Only after every entity and
        /// relation exists is the list wrapped into the DomainModel.
        /// </summary>
        private void InitializeDomain()
        {
            // Collects every entity in creation order: country, state, city, year, quarter, week,
            // day, month, customer, employee, product, order, revenue, sale.
            List<Entity> entityList = new List<Entity>();
            // --LOCATION
            m_country = Entity.AddNew(entityList, null, "country", null, Category.Place, ColumnDef.Id("Country ID"), ColumnDef.OneCount("Country Count"), ColumnDef.LabelAndDesc("Country Name") );
            // State is identified by the pair Country ID and State ID. The same region name under
            // two countries therefore stays two states. InitializeMappings keys it with the
            // matching "Country ID;State ID".
            m_state = Entity.AddNew(entityList, null, "state", null, Category.Place, ColumnDef.Id("Country ID"), ColumnDef.Id("State ID"), ColumnDef.OneCount("State Count"), ColumnDef.LabelAndDesc("State Name") );
            // City has a single Id column, so cities are not nested under a country or state the
            // way states are.
            m_city = Entity.AddNew(entityList, null, "city", null, Category.Place, ColumnDef.Id("City ID"), ColumnDef.OneCount("City Count"), ColumnDef.LabelAndDesc("City Name") );
            // --TIME
            m_year = Entity.AddNew(entityList, null, "year", null, Category.GenericTime, ColumnDef.Id("Year ID"), ColumnDef.OneCount("Year Count"), ColumnDef.LabelAndDesc("Year") );
            // Quarter, week and month all start with Year ID. For example, quarter 3 of 1996 and
            // quarter 3 of 1997 get distinct keys (1996, 3) and (1997, 3).
            m_quarter = Entity.AddNew(entityList, null, "quarter", null, Category.GenericTime, ColumnDef.Id("Year ID"), ColumnDef.Id("Quarter ID"), ColumnDef.OneCount("Quarter Count"), ColumnDef.LabelAndDesc("Quarter") );
            m_week = Entity.AddNew(entityList, null, "week", null, Category.GenericTime, ColumnDef.Id("Year ID"), ColumnDef.Id("Week ID"), ColumnDef.OneCount("Week Count"), ColumnDef.LabelAndDesc("Week") );
            // Day has one Id column. The mapping fills it with the full order date, which already
            // contains the year.
            m_day = Entity.AddNew(entityList, null, "day", null, Category.GenericTime, ColumnDef.Id("Day ID"), ColumnDef.OneCount("Day Count"), ColumnDef.LabelAndDesc("Day") );
            // Month is created after week and day, so its place in entityList differs from its
            // place among the fields.
            m_month = Entity.AddNew(entityList, null, "month", null, Category.GenericTime, ColumnDef.Id("Year ID"), ColumnDef.Id("Month ID"), ColumnDef.OneCount("Month Count"), ColumnDef.LabelAndDesc("Month") );
            // --LOCATION
            new Relation(m_country, MultiplicityEnum.Many, m_year, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_country, MultiplicityEnum.Many, m_quarter, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_country, MultiplicityEnum.Many, m_month, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_country, MultiplicityEnum.Many, m_week, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_country, MultiplicityEnum.Many, m_day, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            // --CUSTOMER
            m_customer = Entity.AddNew(entityList, null, "customer", null, Category.Person, ColumnDef.Id("Customer ID"), ColumnDef.OneCount("Customer Count"), ColumnDef.LabelAndDesc("Customer Name") );
            // Customer gets the Groups role toward all three place levels and, below, all five
            // time levels, each Many-to-Many.
            new Relation(m_customer, MultiplicityEnum.Many, m_country, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_customer, MultiplicityEnum.Many, m_state, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_customer, MultiplicityEnum.Many, m_city, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_customer, MultiplicityEnum.Many, m_year, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_customer, MultiplicityEnum.Many, m_quarter, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_customer, MultiplicityEnum.Many, m_month, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_customer, MultiplicityEnum.Many, m_week, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_customer, MultiplicityEnum.Many, m_day, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            // --SALES EMPLOYEE
            m_employee = Entity.AddNew(entityList, null, "sales rep*", null, Category.Person, ColumnDef.Id("Employee ID"), ColumnDef.OneCount("Employee Count"), ColumnDef.LabelAndDesc("Employee Name") );
            new Relation(m_employee, MultiplicityEnum.Many, m_country, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_employee, MultiplicityEnum.Many, m_state, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_employee, MultiplicityEnum.Many, m_city, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_employee, MultiplicityEnum.Many, m_year, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_employee, MultiplicityEnum.Many, m_quarter, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_employee, MultiplicityEnum.Many, m_month, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_employee, MultiplicityEnum.Many, m_week, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_employee, MultiplicityEnum.Many, m_day, MultiplicityEnum.Many, SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            // --PRODUCT (includes product and product category)
            m_product = Entity.AddNew(entityList, null, "product", null, Category.Thing, ColumnDef.Id("Product ID"), ColumnDef.OneCount("Product Count"), ColumnDef.LabelAndDesc("Product Name"), ColumnDef.Desc("Product Category"));
            new Relation(m_product, MultiplicityEnum.Many,  m_country,  MultiplicityEnum.Many,   SyntacticRoleEnum.Groups,  RelationCategory.GroupBy);
            new Relation(m_product, MultiplicityEnum.Many,  m_state,  MultiplicityEnum.Many,   SyntacticRoleEnum.Groups,  RelationCategory.GroupBy);
            new Relation(m_product, MultiplicityEnum.Many,  m_city,  MultiplicityEnum.Many,    SyntacticRoleEnum.Groups,  RelationCategory.GroupBy);
            new Relation(m_product, MultiplicityEnum.Many,  m_year,  MultiplicityEnum.Many,    SyntacticRoleEnum.Groups,   RelationCategory.GroupBy);
            new Relation(m_product, MultiplicityEnum.Many,  m_quarter,  MultiplicityEnum.Many,   SyntacticRoleEnum.Groups,  RelationCategory.GroupBy);
            new Relation(m_product, MultiplicityEnum.Many,  m_month,  MultiplicityEnum.Many,     SyntacticRoleEnum.Groups,  RelationCategory.GroupBy);
            new Relation(m_product, MultiplicityEnum.Many,  m_week,  MultiplicityEnum.Many,      SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            new Relation(m_product, MultiplicityEnum.Many,  m_day,  MultiplicityEnum.Many,       SyntacticRoleEnum.Groups, RelationCategory.GroupBy);
            // Product is the only entity here with a Groups relation to customer.
            new Relation(m_product, MultiplicityEnum.Many,  m_customer,  MultiplicityEnum.Many,  SyntacticRoleEnum.Groups,  RelationCategory.GroupBy);
            // --ORDER
            m_order = Entity.AddNew(entityList, null, "order", "order", Category.Event, ColumnDef.Id("Order ID"), ColumnDef.OneCount("Order Count"), ColumnDef.Label("Order", " - ", "Customer Name", "Date"), ColumnDef.Desc("Customer Name"), ColumnDef.Desc("Date"), ColumnDef.AggregatedStat("Revenue", AggregationEnum.Sum, "dollars"));
            // From order on, relations are Many on the order side and Zero on the other. Places
            // and customer take the Where role, time levels take Contains, and product takes
            // Objects.
            new Relation(m_order, MultiplicityEnum.Many, m_country, MultiplicityEnum.Zero, SyntacticRoleEnum.Where, RelationCategory.GroupBy);
            new Relation(m_order, MultiplicityEnum.Many, m_state, MultiplicityEnum.Zero, SyntacticRoleEnum.Where, RelationCategory.GroupBy);
            new Relation(m_order, MultiplicityEnum.Many, m_city, MultiplicityEnum.Zero, SyntacticRoleEnum.Where, RelationCategory.GroupBy);
            // The fully qualified RelationCategory.GroupBy is the same enum value used on the
            // neighbouring lines.
            new Relation(m_order, MultiplicityEnum.Many, m_year, MultiplicityEnum.Zero, SyntacticRoleEnum.Contains, Jalrelix.DomainModelling.RelationCategory.GroupBy);
            new Relation(m_order, MultiplicityEnum.Many, m_quarter, MultiplicityEnum.Zero, SyntacticRoleEnum.Contains, RelationCategory.GroupBy);
            new Relation(m_order, MultiplicityEnum.Many, m_month, MultiplicityEnum.Zero, SyntacticRoleEnum.Contains, RelationCategory.GroupBy);
            new Relation(m_order, MultiplicityEnum.Many, m_week, MultiplicityEnum.Zero, SyntacticRoleEnum.Contains, RelationCategory.GroupBy);
            new Relation(m_order, MultiplicityEnum.Many, m_day, MultiplicityEnum.Zero, SyntacticRoleEnum.Contains, RelationCategory.GroupBy);
            new Relation(m_order, MultiplicityEnum.Many, m_customer, MultiplicityEnum.Zero, SyntacticRoleEnum.Where, RelationCategory.GroupBy);
            // Product takes the Objects role here, while in the revenue and sale relations below
            // it takes SubjectOrSource.
            new Relation(m_order, MultiplicityEnum.Many, m_product, MultiplicityEnum.Zero, SyntacticRoleEnum.Objects, RelationCategory.GroupBy);
            // --REVENUE
            m_revenue = Entity.AddNew(entityList, null, "revenue", "generate", Category.Measure("dollars", true), ColumnDef.Id("Order ID"), ColumnDef.Id("Product ID"), ColumnDef.Quantity("Revenue", AggregationEnum.Sum, "dollars", "$0,000.00"), ColumnDef.Label("Product - Customer - Date - Revenue", " - ", "Product", "Customer Name", "Date", "Revenue"), ColumnDef.Desc("Product Name"), ColumnDef.Desc("Customer Name"), ColumnDef.Desc("Date") );
            // Places relate to revenue with the SubjectOrSource role, unlike order, which uses
            // Where for them.
            new Relation(m_revenue, MultiplicityEnum.Many, m_country, MultiplicityEnum.Zero, SyntacticRoleEnum.SubjectOrSource, RelationCategory.GroupBy);
            new Relation(m_revenue, MultiplicityEnum.Many, m_state, MultiplicityEnum.Zero, SyntacticRoleEnum.SubjectOrSource, RelationCategory.GroupBy);
            new Relation(m_revenue, MultiplicityEnum.Many, m_city, MultiplicityEnum.Zero, SyntacticRoleEnum.SubjectOrSource, RelationCategory.GroupBy);
            new Relation(m_revenue, MultiplicityEnum.Many, m_year, MultiplicityEnum.Zero, SyntacticRoleEnum.Contains, RelationCategory.GroupBy);
            new Relation(m_revenue, MultiplicityEnum.Many, m_quarter, MultiplicityEnum.Zero, SyntacticRoleEnum.Contains, RelationCategory.GroupBy);
            new Relation(m_revenue, MultiplicityEnum.Many, m_month, MultiplicityEnum.Zero, SyntacticRoleEnum.Contains, RelationCategory.GroupBy);
            new Relation(m_revenue, MultiplicityEnum.Many, m_week, MultiplicityEnum.Zero, SyntacticRoleEnum.Contains, RelationCategory.GroupBy);
            new Relation(m_revenue, MultiplicityEnum.Many, m_day, MultiplicityEnum.Zero, SyntacticRoleEnum.Contains, RelationCategory.GroupBy);
            // -- self join
            new Relation(m_revenue, MultiplicityEnum.Zero, m_revenue, MultiplicityEnum.Zero, SyntacticRoleEnum.Objects, RelationCategory.NonGroupBy);
            // -- actors
            new Relation(m_revenue, MultiplicityEnum.Many, m_employee, MultiplicityEnum.Zero, SyntacticRoleEnum.SubjectOrSource, RelationCategory.GroupBy);
            // Employee, customer and product all act as SubjectOrSource of revenue. The self
            // relation above is the only Zero-to-Zero, NonGroupBy relation for revenue.
            new Relation(m_revenue, MultiplicityEnum.Many, m_customer, MultiplicityEnum.Zero, SyntacticRoleEnum.SubjectOrSource, RelationCategory.GroupBy);
            new Relation(m_revenue, MultiplicityEnum.Many, m_product, MultiplicityEnum.Zero, SyntacticRoleEnum.SubjectOrSource, RelationCategory.GroupBy);
            //----------
            // -- SALES SIMILAR TO REVENUE
            //----------
            m_sale = Entity.AddNew(entityList, null, "sale", "generate", Category.Event, ColumnDef.Id("Order ID"), ColumnDef.Id("Product ID"), ColumnDef.OneCount("Individual Sale Count"), ColumnDef.Label("Product - Customer - Date - Revenue", " - ", "Product", "Customer Name", "Date", "Revenue"), ColumnDef.Desc("Product Name"), ColumnDef.Desc("Customer Name"), ColumnDef.Desc("Date"), ColumnDef.Desc("Revenue") );
            // The relations of sale repeat those of revenue one for one, so a change to either set
            // usually needs the same change in the other.
            new Relation(m_sale, MultiplicityEnum.Many, m_country, MultiplicityEnum.Zero, SyntacticRoleEnum.SubjectOrSource, RelationCategory.GroupBy);
            new Relation(m_sale, MultiplicityEnum.Many, m_state, MultiplicityEnum.Zero, SyntacticRoleEnum.SubjectOrSource, RelationCategory.GroupBy);
            new Relation(m_sale, MultiplicityEnum.Many, m_city, MultiplicityEnum.Zero, SyntacticRoleEnum.SubjectOrSource, RelationCategory.GroupBy);
            new Relation(m_sale, MultiplicityEnum.Many, m_year, MultiplicityEnum.Zero, SyntacticRoleEnum.Contains, RelationCategory.GroupBy);
            new Relation(m_sale, MultiplicityEnum.Many, m_quarter, MultiplicityEnum.Zero, SyntacticRoleEnum.Contains, RelationCategory.GroupBy);
            new Relation(m_sale, MultiplicityEnum.Many, m_month, MultiplicityEnum.Zero, SyntacticRoleEnum.Contains, RelationCategory.GroupBy);
            new Relation(m_sale, MultiplicityEnum.Many, m_week, MultiplicityEnum.Zero, SyntacticRoleEnum.Contains, RelationCategory.GroupBy);
            new Relation(m_sale, MultiplicityEnum.Many, m_day, MultiplicityEnum.Zero, SyntacticRoleEnum.Contains, RelationCategory.GroupBy);
            // -- self join
            new Relation(m_sale, MultiplicityEnum.Zero, m_sale, MultiplicityEnum.Zero, SyntacticRoleEnum.Objects, RelationCategory.NonGroupBy);
            // -- actors
            new Relation(m_sale, MultiplicityEnum.Many, m_employee, MultiplicityEnum.Zero, SyntacticRoleEnum.SubjectOrSource, RelationCategory.GroupBy);
            // The actors of a sale are employee, customer and product, the same three as for
            // revenue.
            new Relation(m_sale, MultiplicityEnum.Many, m_customer, MultiplicityEnum.Zero, SyntacticRoleEnum.SubjectOrSource, RelationCategory.GroupBy);
            new Relation(m_sale, MultiplicityEnum.Many, m_product, MultiplicityEnum.Zero, SyntacticRoleEnum.SubjectOrSource, RelationCategory.GroupBy);
            // The model is built from the finished list and an empty dictionary. Entities added
            // after this line would not be included.
            m_domainModel = new DomainModel(entityList, new Dictionary<string,string>());
        }

        /// <summary>
        /// Registers each table as a prefixed row set, then declares the joins between them. Column
        /// names elsewhere are formed as the table name, two underscores and the column, so "Order
        /// Details" plus "OrderID" gives "Order Details__OrderID". Renaming a table or column here
        /// means updating every such string in the joins and mappings.
        /// </summary>
        private void InitializeDatabase()
        {
            // Holds the row sets in registration order until they are wrapped into m_namedRowSets.
            List<PrefixedRowSet> prefixedRowSets = new List<PrefixedRowSet>();
            m_categories = PrefixedRowSet.AddNew(prefixedRowSets, "Categories", "Categories", 1, "CategoryID", "CategoryName", "Description", "Picture");
            m_customers = PrefixedRowSet.AddNew(prefixedRowSets, "Customers", "Customers", 1, "CustomerID", "CompanyName", "ContactName", "ContactTitle", "Address", "City", "Region", "PostalCode", "Country", "Phone", "Fax");
            m_employees = PrefixedRowSet.AddNew(prefixedRowSets, "Employees", "Employees", 1, "EmployeeID", "FirstName", "LastName", "Title", "TitleOfCourtesy", "BirthDate", "HireDate", "Address", "City", "Region", "PostalCode", "Country", "HomePhone", "Extension", "Photo", "Notes", "ReportsTo", "PhotoPath");
            m_employeeTeritories = PrefixedRowSet.AddNew(prefixedRowSets, "EmployeeTerritories", "EmployeeTerritories", 2, "EmployeeID", "TerritoryID");
            // The table name contains a space, and the space is kept in every prefixed column
            // name, for example "Order Details__UnitPrice".
            m_orderDetails = PrefixedRowSet.AddNew(prefixedRowSets, "Order Details", "Order Details", 2, "OrderID", "ProductID", "UnitPrice", "Quantity", "Discount");
            m_orders = PrefixedRowSet.AddNew(prefixedRowSets, "Orders", "Orders", 1, "OrderID", "CustomerID", "EmployeeID", "OrderDate", "RequiredDate", "ShippedDate", "ShipVia", "Freight", "ShipName", "ShipAddress", "ShipCity", "ShipRegion", "ShipPostalCode", "ShipCountry");
            m_products = PrefixedRowSet.AddNew(prefixedRowSets, "Products", "Products", 1, "ProductID", "ProductName", "SupplierID", "CategoryID", "QuantityPerUnit", "UnitPrice", "UnitsInStock", "UnitsOnOrder", "ReorderLevel", "Discontinued");
            m_regionRowSet = PrefixedRowSet.AddNew(prefixedRowSets, "Region", "Region", 1, "RegionID", "RegionDescription");
            m_shippers = PrefixedRowSet.AddNew(prefixedRowSets, "Shippers", "Shippers", 1, "ShipperID", "CompanyName", "Phone");
            m_suppliers = PrefixedRowSet.AddNew(prefixedRowSets, "Suppliers", "Suppliers", 1, "SupplierID", "CompanyName", "ContactName", "ContactTitle", "Address", "City", "Region", "PostalCode", "Country", "Phone", "Fax", "HomePage");
            m_territories = PrefixedRowSet.AddNew(prefixedRowSets, "Territories", "Territories", 1, "TerritoryID", "TerritoryDescription", "RegionID");
            // Columns for a Times table are registered. The time mappings in InitializeMappings
            // instead derive year, quarter, month, week and day from Orders__OrderDate.
            m_timeRowSet = PrefixedRowSet.AddNew(prefixedRowSets, "Times", "Times", 1, "Date", "Week", "Month", "Quarter", "Year");
            // Must follow the last AddNew call, since the row sets are wrapped from this list at
            // this point.
            m_namedRowSets = new PrefixedRowSets(prefixedRowSets);
            // join set
            List<Join> joins = new List<Join>();
            // Each join pairs a column of the first row set with a column of the second, in that
            // order, and every join here is inner.
            Join.AddNew(joins, m_categories.RowSet, m_products.RowSet, JoinTypeEnum.Inner, "Categories__CategoryID", "Products__CategoryID");
            Join.AddNew(joins, m_customers.RowSet, m_orders.RowSet, JoinTypeEnum.Inner, "Customers__CustomerID", "Orders__CustomerID");
            Join.AddNew(joins, m_employees.RowSet, m_employeeTeritories.RowSet, JoinTypeEnum.Inner, "Employees__EmployeeID", "EmployeeTerritories__EmployeeID");
            Join.AddNew(joins, m_employees.RowSet, m_orders.RowSet, JoinTypeEnum.Inner, "Employees__EmployeeID", "Orders__EmployeeID");
            Join.AddNew(joins, m_employeeTeritories.RowSet, m_territories.RowSet, JoinTypeEnum.Inner, "EmployeeTerritories__TerritoryID", "Territories__TerritoryID");
            // Order Details joins Orders on OrderID and Products on ProductID. These two joins let
            // the per-line revenue mappings reach order dates, customers and product names.
            Join.AddNew(joins, m_orderDetails.RowSet, m_orders.RowSet, JoinTypeEnum.Inner, "Order Details__OrderID", "Orders__OrderID");
            Join.AddNew(joins, m_orderDetails.RowSet, m_products.RowSet, JoinTypeEnum.Inner, "Order Details__ProductID", "Products__ProductID");
            // The join columns need not share a name: Orders.ShipVia is matched to
            // Shippers.ShipperID.
            Join.AddNew(joins, m_orders.RowSet, m_shippers.RowSet, JoinTypeEnum.Inner, "Orders__ShipVia", "Shippers__ShipperID");
            Join.AddNew(joins, m_products.RowSet, m_suppliers.RowSet, JoinTypeEnum.Inner, "Products__SupplierID", "Suppliers__SupplierID");
            // Replaces the empty JoinSet the field started with.
            m_joinSet = new JoinSet(joins);
        }

        /// <summary>
        /// Binds every entity to expressions over the prefixed columns, then derives the binary
        /// mappings. A mapping's key string lists its Id columns separated by semicolons, and its
        /// column names must match those declared for the entity in InitializeDomain.
        /// </summary>
        private void InitializeMappings()
        {
            #region Unary Mappings -- Entities

            // Collects all unary mappings. The full list is needed before CreateBinaryMappings is
            // called at the end.
            List<UnaryPredicateRelAlgMapping> unaryMappings = new List<UnaryPredicateRelAlgMapping>(); 
            // -- LOCATION
            UnaryPredicateRelAlgMapping.AddNew(unaryMappings, m_namedRowSets, m_joinSet, m_country, null, "Country ID", UnaryPredicateRelAlgMapping.Column("Country ID", "Customers__Country"), UnaryPredicateRelAlgMapping.OneCount("Country Count"), UnaryPredicateRelAlgMapping.Column("Country Name", "Customers__Country") );
            // A customer with no region gets the State ID "Unknown". For example, Country "UK"
            // with a null Region becomes the key ("UK", "Unknown").
            Expression stateIdSql = new Jalrelix.RelationalAlgebra.Operator(OperatorEnum.Coalesce, new Column("Customers__Region"), new Constant("Unknown"));
            // Joins country and region with ", ", so "USA" and "WA" give "USA, WA". The Coalesce
            // turns a null region into an empty string instead of passing a null to the
            // concatenation.
            Expression countryCitySql = new Jalrelix.RelationalAlgebra.Operator(OperatorEnum.ConcatWS, new Constant(", "), new Column("Customers__Country"), new Jalrelix.RelationalAlgebra.Operator(OperatorEnum.Coalesce, new Column("Customers__Region"), new Constant("")));
            // The key string "Country ID;State ID" matches the two Id columns of the state entity.
            UnaryPredicateRelAlgMapping.AddNew(unaryMappings, m_namedRowSets, m_joinSet, m_state, null, "Country ID;State ID", UnaryPredicateRelAlgMapping.Column("Country ID", "Customers__Country"), UnaryPredicateRelAlgMapping.Expression("State ID", stateIdSql), UnaryPredicateRelAlgMapping.OneCount("State Count"), UnaryPredicateRelAlgMapping.Expression("State Name", countryCitySql) );
            // City ID and City Name both come from Customers__City.
            UnaryPredicateRelAlgMapping.AddNew(unaryMappings, m_namedRowSets, m_joinSet, m_city, null, "City ID", UnaryPredicateRelAlgMapping.Column("City ID", "Customers__City"), UnaryPredicateRelAlgMapping.OneCount("City Count"), UnaryPredicateRelAlgMapping.Column("City Name", "Customers__City") );
            // --TIME
            Expression yearSql = new Jalrelix.RelationalAlgebra.Operator(OperatorEnum.Year, new Column("Orders__OrderDate"));
            // All time levels are derived from Orders__OrderDate. The year expression is used both
            // as Year ID and as the Year label.
            UnaryPredicateRelAlgMapping.AddNew(unaryMappings, m_namedRowSets, m_joinSet, m_year, null, "Year ID", UnaryPredicateRelAlgMapping.Expression("Year ID", yearSql), UnaryPredicateRelAlgMapping.OneCount("Year Count"), UnaryPredicateRelAlgMapping.Expression("Year", yearSql));
            Expression quarterSql = new Jalrelix.RelationalAlgebra.Operator(OperatorEnum.Quarter, new Column("Orders__OrderDate"));
            // Builds a text label from year and quarter, so a 1997 order in quarter 3 is labelled
            // "1997 Q3".
            Expression label = new Jalrelix.RelationalAlgebra.Operator(OperatorEnum.Concat, new Jalrelix.RelationalAlgebra.Operator(OperatorEnum.CastToChar, yearSql), new Constant(" Q"), new Jalrelix.RelationalAlgebra.Operator(OperatorEnum.CastToChar, quarterSql));
            // Quarter is keyed by year and quarter, so its key stays unique across years while the
            // label shows both.
            UnaryPredicateRelAlgMapping.AddNew(unaryMappings, m_namedRowSets, m_joinSet, m_quarter, null, "Year ID;Quarter ID", UnaryPredicateRelAlgMapping.Expression("Year ID", yearSql), UnaryPredicateRelAlgMapping.Expression("Quarter ID", quarterSql), UnaryPredicateRelAlgMapping.OneCount("Quarter Count"), UnaryPredicateRelAlgMapping.Expression("Quarter", label) );
            Expression monthSql = new Jalrelix.RelationalAlgebra.Operator(OperatorEnum.Month, new Column("Orders__OrderDate"));
            // The month label is the same expression as the month number, so it shows a number
            // rather than a month name.
            UnaryPredicateRelAlgMapping.AddNew(unaryMappings, m_namedRowSets, m_joinSet, m_month, null, "Year ID;Month ID", UnaryPredicateRelAlgMapping.Expression("Year ID", yearSql), UnaryPredicateRelAlgMapping.Expression("Month ID", monthSql), UnaryPredicateRelAlgMapping.OneCount("Month Count"), UnaryPredicateRelAlgMapping.Expression("Month", monthSql) );
            Expression weekSql = new Jalrelix.RelationalAlgebra.Operator(OperatorEnum.WeekOfYear, new Column("Orders__OrderDate"));
            // Week ID uses the week-of-year operator and is paired with the year in the key.
            UnaryPredicateRelAlgMapping.AddNew(unaryMappings, m_namedRowSets, m_joinSet, m_week, null, "Year ID;Week ID", UnaryPredicateRelAlgMapping.Expression("Year ID", yearSql), UnaryPredicateRelAlgMapping.Expression("Week ID", weekSql), UnaryPredicateRelAlgMapping.OneCount("Week Count"), UnaryPredicateRelAlgMapping.Expression("Week", weekSql) );
            // Day ID and the Day label are the order date column itself, with no operator applied.
            UnaryPredicateRelAlgMapping.AddNew(unaryMappings, m_namedRowSets, m_joinSet, m_day, null, "Day ID", UnaryPredicateRelAlgMapping.Column("Day ID", "Orders__OrderDate"), UnaryPredicateRelAlgMapping.OneCount("Day Count"), UnaryPredicateRelAlgMapping.Column("Day", "Orders__OrderDate") );
            // --REVENUE
            Expression lineTotalSql = new Jalrelix.RelationalAlgebra.Operator(OperatorEnum.Multiply, new Column("Order Details__UnitPrice"), new Column("Order Details__Quantity"));
            // Rounds unit price times quantity for one order line. For example, 14.00 × 12 gives
            // 168.00 before rounding. The same expression feeds Revenue on order and sale and
            // Count on revenue.
            Expression revenue = new Jalrelix.RelationalAlgebra.Operator(OperatorEnum.Round, lineTotalSql);
            // --ORDER
            UnaryPredicateRelAlgMapping.AddNew(unaryMappings, m_namedRowSets, m_joinSet, m_order, null, "Order ID", UnaryPredicateRelAlgMapping.Column("Order ID", "Orders__OrderID"), UnaryPredicateRelAlgMapping.OneCount("Order Count"), UnaryPredicateRelAlgMapping.Column("Customer Name", "Customers__CompanyName"), UnaryPredicateRelAlgMapping.Column("Date", "Orders__OrderDate"), UnaryPredicateRelAlgMapping.Expression("Revenue", revenue) );
            // --SALES EMPLOYEE
            UnaryPredicateRelAlgMapping.AddNew(unaryMappings, m_namedRowSets, m_joinSet, m_employee, null, "Employee ID", UnaryPredicateRelAlgMapping.Column("Employee ID", "Employees__EmployeeID"), UnaryPredicateRelAlgMapping.OneCount("Employee Count"), UnaryPredicateRelAlgMapping.Column("Employee Name", "Employees__LastName") );
            // Customer Name comes from Customers__CompanyName, the same column used for Customer
            // Name on order, revenue and sale, so all four show the same text.
            UnaryPredicateRelAlgMapping.AddNew(unaryMappings, m_namedRowSets, m_joinSet, m_customer, null, "Customer ID", UnaryPredicateRelAlgMapping.Column("Customer ID", "Customers__CustomerID"), UnaryPredicateRelAlgMapping.OneCount("Customer Count"), UnaryPredicateRelAlgMapping.Column("Customer Name", "Customers__CompanyName") );
            // --PRODUCT (INCLUDES PRODUCT CATEGORY)
            UnaryPredicateRelAlgMapping.AddNew(unaryMappings, m_namedRowSets, m_joinSet, m_product, null, "Product ID", UnaryPredicateRelAlgMapping.Column("Product ID", "Products__ProductID"), UnaryPredicateRelAlgMapping.OneCount("Product Count"), UnaryPredicateRelAlgMapping.Column("Product Name", "Products__ProductName"), UnaryPredicateRelAlgMapping.Column("Product Category", "Categories__CategoryName") );
            // Keyed by Order Details columns, so there is one row per order line. Product Name
            // needs the Order Details–Products join, and Customer Name and Date need the Order
            // Details–Orders and Orders–Customers joins.
            UnaryPredicateRelAlgMapping.AddNew(unaryMappings, m_namedRowSets, m_joinSet, m_revenue, null, "Order ID;Product ID",
                UnaryPredicateRelAlgMapping.Column("Order ID", "Order Details__OrderID"),
                UnaryPredicateRelAlgMapping.Column("Product ID", "Order Details__ProductID"),
                UnaryPredicateRelAlgMapping.Expression("Count", revenue),
                UnaryPredicateRelAlgMapping.Column("Product Name", "Products__ProductName"),
                UnaryPredicateRelAlgMapping.Column("Customer Name", "Customers__CompanyName"),
                UnaryPredicateRelAlgMapping.Column("Date", "Orders__OrderDate") );
            // Has the same key and descriptive columns as the revenue mapping, plus a one-count
            // per order line and the rounded line Revenue.
            UnaryPredicateRelAlgMapping.AddNew(unaryMappings, m_namedRowSets, m_joinSet, m_sale, null, "Order ID;Product ID",
                UnaryPredicateRelAlgMapping.Column("Order ID", "Order Details__OrderID"),
                UnaryPredicateRelAlgMapping.Column("Product ID", "Order Details__ProductID"),
                UnaryPredicateRelAlgMapping.OneCount("Individual Sale Count"),
                UnaryPredicateRelAlgMapping.Column("Product Name", "Products__ProductName"),
                UnaryPredicateRelAlgMapping.Column("Customer Name", "Customers__CompanyName"),
                UnaryPredicateRelAlgMapping.Column("Date", "Orders__OrderDate"),  
                UnaryPredicateRelAlgMapping.Expression("Revenue", revenue) );
            #endregion Unary Mappings -- Entities

            // Derived from the same row sets, join set and the full unary list, so it must run
            // after the last AddNew call.
            IEnumerable<BinaryPredicateRelAlgMapping> binaryMappings = CreateBinaryMappings(m_namedRowSets, m_joinSet, unaryMappings);
            // Stores the combined unary and binary mappings as the engine's relational-algebra
            // mapping.
            m_relAlgMapping = new RelAlgMapping(unaryMappings, binaryMappings);
        }
        #endregion Initializer Functions
    }
}
