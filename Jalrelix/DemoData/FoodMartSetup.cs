/*
 * Builds a query engine over a sales cube in a fixed sequence of steps. InitializeDomain creates
 * entities with their columns and the relations between them, and wraps them in m_domainModel.
 * InitializeCube records dimensions, hierarchies and levels in m_levelDescs and in one field per
 * descriptor. InitializeMDXMapping then ties each entity's columns to those levels or to MDX
 * expressions and stores the result in m_mdxMapping. The entity and level fields are the state
 * these steps share, so the constructor must call them in order before the query engine and
 * executor are set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jalrelix.Engines;
using Jalrelix.Reports;
using Jalrelix.Logic;
using Jalrelix.Utility;
using Jalrelix.Syntax;
using Jalrelix.DomainModelling;
using Jalrelix.MDXAlgebra;
using Jalrelix.DatabaseMappings;

namespace Jalrelix.DemoData
{
    /// <summary>
    /// Sets up the engine over the sales sample cube. It builds the domain entities, the cube's
    /// level descriptors and the MDX mapping between them, then the query engine and the executor.
    /// </summary>
    public class FoodMartSetup : Engine
    {
        /// <summary>
        /// All setup happens inside the constructor, so an instance is ready for use when it
        /// returns. The base Engine constructor runs with true before this body. m_levelDescs
        /// already holds an empty list at that point, because field initializers run before any
        /// constructor body.
        /// </summary>
        public FoodMartSetup()
            : base(true)
        {
            // InitializeDomain must run first. It assigns every entity field, and
            // InitializeMDXMapping passes those fields as the entity of each mapping.
            InitializeDomain();
            // InitializeCube fills m_levelDescs and the descriptor fields. It reads no entity
            // field, so it may come before or after InitializeDomain, but it must run before
            // InitializeMDXMapping.
            InitializeCube();
            // InitializeMDXMapping reads both the entity fields and the descriptor fields, then
            // assigns m_mdxMapping.
            InitializeMDXMapping();
            // InitializeQueryEngine is called only after both m_domainModel and m_mdxMapping have
            // been assigned.
            InitializeQueryEngine();
            // The constructor steps run in this order because each reads fields set by the ones
            // before it. InitializeMDXMapping passes the entities from InitializeDomain and the
            // level descriptors from InitializeCube. Running it earlier would hand it null fields.
            String connectionString = "Provider=MSOLAP.3;Data Source=localhost;Catalog=FoodMart 2000";
            // InitializeExecutor runs last, and it is the only step that receives the connection
            // string.
            InitializeExecutor(connectionString);
        }

        /// <summary>
        /// Creates each entity through Entity.AddNew, which receives entityList, so the list
        /// gathers entities in creation order. Relations are built with new and never stored in a
        /// variable here; the method relies only on their construction. The two final steps, the
        /// dimension self relations and the DomainModel, both need the complete list.
        /// </summary>
        private void InitializeDomain()
        {
            // Every Entity.AddNew call in this method passes this list. It becomes the entity list
            // of the DomainModel at the end.
            List<Entity> entityList = new List<Entity>();

            // Each AddNew call passes the list, null, a name, null, a category and then the column
            // definitions. Dimension entities follow a pattern: an Id column, Desc or LabelAndDesc
            // columns, and a OneCount column. "Country ID", "Country" and "Country Count" are the
            // names the country mapping in InitializeMDXMapping uses.
            m_country = Entity.AddNew(
                entityList,
                null,
                "country",
                null
                , Category.Place
                , ColumnDef.Id("Country ID")
                , ColumnDef.Desc("Country")
                , ColumnDef.OneCount("Country Count")
                );

            // The entity name "Product Category" differs from its field name. Its three column
            // names are the ones the product type mapping uses, and that mapping takes the id from
            // the Product Department level.
            m_productType = Entity.AddNew(
                entityList,
                null,
                "Product Category",
                null
                , Category.Thing
                , ColumnDef.Id("Product Category ID")
                , ColumnDef.Desc("Product Category")
                , ColumnDef.OneCount("Product Category Count")
                );

            // State carries a Desc column for its country as well as one for itself. The state
            // mapping fills "Country" from the Store Country level and "State" from the Store
            // State level.
            m_state = Entity.AddNew(
                entityList,
                null,
                "state",
                null
                , Category.Place
                , ColumnDef.Id("State ID")
                , ColumnDef.Desc("Country")
                , ColumnDef.Desc("State")
                , ColumnDef.OneCount("State Count")
                );

            // Gender is the only entity placed in this attribute category rather than in Place,
            // Thing or Person.
            Category customerAttributeCategory = Category.createAttributeCategory(
                "Customer Attribute");
            // The local customerAttributeCategory is passed only to this AddNew call.
            m_gender = Entity.AddNew(
                entityList,
                null,
                "gender",
                null
                , customerAttributeCategory
                , ColumnDef.Id("Gender ID")
                , ColumnDef.Desc("Gender")
                , ColumnDef.OneCount("Gender Count")
                );

            // City is the first entity here whose own name column is LabelAndDesc rather than a
            // plain Desc. The city mapping gives it an id and three labels, read from the Store
            // Country, Store State and Store City levels.
            this.m_city = Entity.AddNew(
                entityList,
                null,
                "city",
                null
                , Category.Place
                , ColumnDef.Id("City ID")
                , ColumnDef.Desc("Country")
                , ColumnDef.Desc("State")
                , ColumnDef.LabelAndDesc("City")
                , ColumnDef.OneCount("City Count")
                );

            // Store Name is both the id and the label. The MDX mapping reads its id from the Store
            // Name level, and reads Store Type and Store Manager as member properties of that
            // level.
            m_store = Entity.AddNew(
                entityList,
                null,
                "store",
                null
                , Category.Thing
                , ColumnDef.IdAndLabel("Store Name")
                , ColumnDef.OneCount("Store Count")
                , ColumnDef.Desc("Store Country")
                , ColumnDef.Desc("Store State")
                , ColumnDef.Desc("Store City")
                , ColumnDef.Desc("Store Type")
                , ColumnDef.Desc("Store Manager")
                );

            // The product id column is "Product ID", but the product mapping fills it from the
            // Product Name level, the leaf of the product hierarchy. The "Product Name" label
            // column reads that same level.
            m_product = Entity.AddNew(
                entityList,
                null,
                "product",
                null
                , Category.Thing
                , ColumnDef.Id("Product ID")
                , ColumnDef.LabelAndDesc("Product Name")
                , ColumnDef.Desc("Product Category")
                , ColumnDef.Desc("Product Subcategory")
                , ColumnDef.Desc("Product Brand Name")
                , ColumnDef.OneCount("Product Count")
                );

            // The promotion mapping reads both the id and the label from the single Promotion Name
            // level.
            m_promotion = Entity.AddNew(
                entityList,
                null,
                "promotion",
                null
                , Category.Thing
                , ColumnDef.Id("Promotion ID")
                , ColumnDef.LabelAndDesc("Promotion Name")
                , ColumnDef.OneCount("Promotion Count")
                );

            // Product and promotion each reduce to store as one-to-one GroupBy relations. Later
            // relations from measures to these entities are one-to-many.
            new Relation(m_product, MultiplicityEnum.One, m_store, MultiplicityEnum.One
                           , SyntacticRoleEnum.ReductionPredicate, RelationCategory.GroupBy);
            new Relation(m_promotion, MultiplicityEnum.One, m_store, MultiplicityEnum.One
             , SyntacticRoleEnum.ReductionPredicate, RelationCategory.GroupBy);

            // Customer is the only entity in Category.Person. Its Country, State and City columns
            // share their names with columns of the city and state entities. The customer mapping
            // fills them from the Customers dimension rather than the Store one.
            m_customer = Entity.AddNew(
                entityList,
                null,
                "customer",
                null
                , Category.Person
                , ColumnDef.Id("Customer ID")
                , ColumnDef.OneCount("Customer Count")
                , ColumnDef.LabelAndDesc("Name")
                , ColumnDef.Desc("Country")
                , ColumnDef.Desc("State")
                , ColumnDef.Desc("City")
                );

            // Customer relations use GeneralRelative, whereas the product and promotion relations
            // to store use ReductionPredicate.
            new Relation(m_customer, MultiplicityEnum.One, m_store, MultiplicityEnum.One
                , SyntacticRoleEnum.GeneralRelative, RelationCategory.GroupBy);
            new Relation(m_customer, MultiplicityEnum.One, m_product, MultiplicityEnum.One
     , SyntacticRoleEnum.GeneralRelative, RelationCategory.GroupBy);

            // Year, quarter and month are separate entities in Category.GenericTime. Each maps to
            // one level of the Time hierarchy, where Year sits above Quarter and Quarter above
            // Month.
            m_year = Entity.AddNew(
                    entityList,
                    null,
                    "year",
                    null
                    , Category.GenericTime
                    , ColumnDef.Id("Year ID")
                    , ColumnDef.OneCount("Year Count")
                    , ColumnDef.LabelAndDesc("Year")
                    );

            m_quarter = Entity.AddNew(
                  entityList,
                  null,
                  "quarter",
                  null
                  , Category.GenericTime
                  , ColumnDef.Id("Quarter ID")
                  , ColumnDef.LabelAndDesc("Quarter")
                  , ColumnDef.OneCount("Quarter Count")
                  );

            m_month = Entity.AddNew(
                  entityList,
                  null,
                  "month",
                  null
                  , Category.GenericTime
                  , ColumnDef.Id("Month ID")
                  , ColumnDef.LabelAndDesc("Month")
                  , ColumnDef.OneCount("Month Count")
                  );

            // The bracketed path names the generic time period. This entity reuses the month
            // column names, so its columns line up with those of the month entity.
            m_timePeriodPlaceHolder = Entity.AddNew(
                entityList,
                null,
                @"[time period]\[time period]",
                null
                , Category.TimePeriodPlaceholder
                , ColumnDef.Id("Month ID")
                , ColumnDef.LabelAndDesc("Month")
                , ColumnDef.OneCount("Month Count")
            );

            new Relation(m_customer, MultiplicityEnum.One, m_product, MultiplicityEnum.One
     , SyntacticRoleEnum.GeneralRelative, RelationCategory.GroupBy);

            // The placeholder is linked to quarter and to month in both directions. A reduction
            // can then run either way between the generic time period and a concrete level.
            new Relation(m_timePeriodPlaceHolder, MultiplicityEnum.One, m_quarter, MultiplicityEnum.One
         , SyntacticRoleEnum.ReductionPredicate, RelationCategory.GroupBy);

            new Relation(m_quarter, MultiplicityEnum.One, m_timePeriodPlaceHolder, MultiplicityEnum.One
         , SyntacticRoleEnum.ReductionPredicate, RelationCategory.GroupBy);

            new Relation(m_timePeriodPlaceHolder, MultiplicityEnum.One, m_month, MultiplicityEnum.One
         , SyntacticRoleEnum.ReductionPredicate, RelationCategory.GroupBy);

            new Relation(m_month, MultiplicityEnum.One, m_timePeriodPlaceHolder, MultiplicityEnum.One
         , SyntacticRoleEnum.ReductionPredicate, RelationCategory.GroupBy);

            // Customer reduces to year through a ReductionPredicate. Apart from the measure
            // relations below, this is the only relation joining a non-time entity to a time
            // entity.
            new Relation(m_customer, MultiplicityEnum.One, m_year, MultiplicityEnum.One
,SyntacticRoleEnum.ReductionPredicate, RelationCategory.GroupBy);

            // Category.Measure() is called here with no argument, while the two dollar measures
            // pass "dollars". Both unit measures share this one object, so the flags set next
            // apply to both of them.
            Category measureCategory = Category.Measure();
            // This measure category is shared by m_unitsBought and m_unitsSold, so both have
            // string and add aggregation of the variable turned off. m_revenue and m_salesPerUnit
            // each build their own Category.Measure("dollars"), and these two flags are not set
            // there.
            measureCategory[EntityPropertyKeyEnum.DoApplyStringAggregationToVariable] = false;
            measureCategory[EntityPropertyKeyEnum.DoApplyAddAggregationToVariable] = false;

            // The unit measures are the only entities whose fourth AddNew argument is not null:
            // "buy" here and "sell" for m_unitsSold, both under the name "unit". The Quantity
            // column sums, passes null where the dollar measures pass "dollars", and formats with
            // "0,000".
            m_unitsBought = Entity.AddNew(
             entityList,
             null,
             "unit"
              , "buy"
            , measureCategory
            , ColumnDef.Quantity("Units Bought", AggregationEnum.Sum, null, "0,000")
            , ColumnDef.Desc("Product Name")
              , ColumnDef.Desc("Customer Name"), ColumnDef.Desc("Date")
            );

            // This many-to-many relation of the measure to itself is the GroupAttribute relation.
            // Each measure entity below gets the same self relation.
            new Relation(m_unitsBought, MultiplicityEnum.Many, m_unitsBought, MultiplicityEnum.Many
               , SyntacticRoleEnum.GroupAttribute, RelationCategory.GroupBy);

            // MeasureOfType relations run from the measure, with multiplicity One, to a dimension,
            // with Many. m_unitsBought gets eleven of them: product type, gender, store, country,
            // city, state, year, month, quarter, the time placeholder and promotion. It gets none
            // to product.
            new Relation(m_unitsBought, MultiplicityEnum.One, m_productType, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsBought, MultiplicityEnum.One, m_gender, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsBought, MultiplicityEnum.One, m_store, MultiplicityEnum.Many
              , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsBought, MultiplicityEnum.One, m_country, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsBought, MultiplicityEnum.One, m_city, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsBought, MultiplicityEnum.One, m_state, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsBought, MultiplicityEnum.One, m_year, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsBought, MultiplicityEnum.One, m_month, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsBought, MultiplicityEnum.One, m_quarter, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            // Besides year, quarter and month, the measure is related to the placeholder, which
            // the [Time] mapping fills from the current member at any time level.
            new Relation(m_unitsBought, MultiplicityEnum.One, m_timePeriodPlaceHolder, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsBought, MultiplicityEnum.One, m_promotion, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            // Revenue adds a Desc("Store Name") column that the unit measures lack. Its Quantity
            // column sums, uses the unit "dollars" and the format "$0,000.00", which is the same
            // format its MDX mapping passes.
            m_revenue = Entity.AddNew(
             entityList,
             null,
             "revenue"
              , "generate"
            , Category.Measure("dollars")
            , ColumnDef.Quantity("Revenue", AggregationEnum.Sum, "dollars", "$0,000.00")
            , ColumnDef.Desc("Product Name")
              , ColumnDef.Desc("Customer Name"), ColumnDef.Desc("Store Name")
              , ColumnDef.Desc("Date")
            );

            // This is the same GroupAttribute self relation as m_unitsBought's, with Many on both
            // ends.
            new Relation(m_revenue, MultiplicityEnum.Many, m_revenue, MultiplicityEnum.Many
               , SyntacticRoleEnum.GroupAttribute, RelationCategory.GroupBy);

            // m_revenue gets the same eleven MeasureOfType relations as m_unitsBought, in the same
            // order.
            new Relation(m_revenue, MultiplicityEnum.One, m_productType, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_revenue, MultiplicityEnum.One, m_gender, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_revenue, MultiplicityEnum.One, m_store, MultiplicityEnum.Many
              , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_revenue, MultiplicityEnum.One, m_country, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_revenue, MultiplicityEnum.One, m_city, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_revenue, MultiplicityEnum.One, m_state, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_revenue, MultiplicityEnum.One, m_year, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_revenue, MultiplicityEnum.One, m_month, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_revenue, MultiplicityEnum.One, m_quarter, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_revenue, MultiplicityEnum.One, m_timePeriodPlaceHolder, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_revenue, MultiplicityEnum.One, m_promotion, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            // This is a ratio, so its column aggregates with Mean rather than Add. Adding per-unit
            // prices across groups would give a meaningless total.
            m_salesPerUnit = Entity.AddNew(
         entityList,
         null,
         "sales per unit"
          , "generate"
        /* Ratio measure */
        , Category.Measure("dollars")
        , ColumnDef.Quantity("RevenuePerUnit", AggregationEnum.Avg, "dollars", "$0,000.00")
          , ColumnDef.Desc("Product Name")
          , ColumnDef.Desc("Customer Name"), ColumnDef.Desc("Store Name")
          , ColumnDef.Desc("Date")
        );

            new Relation(m_salesPerUnit, MultiplicityEnum.Many, m_salesPerUnit, MultiplicityEnum.Many
               , SyntacticRoleEnum.GroupAttribute, RelationCategory.GroupBy);

            // m_salesPerUnit gets ten MeasureOfType relations. They match m_revenue's list in the
            // same order, minus m_promotion.
            new Relation(m_salesPerUnit, MultiplicityEnum.One, m_productType, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_salesPerUnit, MultiplicityEnum.One, m_gender, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_salesPerUnit, MultiplicityEnum.One, m_store, MultiplicityEnum.Many
              , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_salesPerUnit, MultiplicityEnum.One, m_country, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_salesPerUnit, MultiplicityEnum.One, m_city, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_salesPerUnit, MultiplicityEnum.One, m_state, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_salesPerUnit, MultiplicityEnum.One, m_year, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_salesPerUnit, MultiplicityEnum.One, m_month, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_salesPerUnit, MultiplicityEnum.One, m_quarter, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_salesPerUnit, MultiplicityEnum.One, m_timePeriodPlaceHolder, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            // m_unitsSold reuses measureCategory, the same object as m_unitsBought, so its two
            // aggregation flags are also false. Its columns match m_unitsBought's except for the
            // Quantity name "Units Sold" and the fourth argument "sell".
            m_unitsSold = Entity.AddNew(
             entityList,
             null,
             "unit"
              , "sell"
            , measureCategory
            , ColumnDef.Quantity("Units Sold", AggregationEnum.Sum, null, "0,000")
            , ColumnDef.Desc("Product Name")
              , ColumnDef.Desc("Customer Name"), ColumnDef.Desc("Date")
            );

            new Relation(m_unitsSold, MultiplicityEnum.Many, m_unitsSold, MultiplicityEnum.Many
               , SyntacticRoleEnum.GroupAttribute, RelationCategory.GroupBy);

            // m_unitsSold gets twelve MeasureOfType relations, one more than m_unitsBought, and it
            // is the only measure related to m_product. The order also differs: city comes before
            // country, and store comes after state.
            new Relation(m_unitsSold, MultiplicityEnum.One, m_productType, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsSold, MultiplicityEnum.One, m_gender, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsSold, MultiplicityEnum.One, m_city, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsSold, MultiplicityEnum.One, m_country, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsSold, MultiplicityEnum.One, m_state, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsSold, MultiplicityEnum.One, m_store, MultiplicityEnum.Many
              , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsSold, MultiplicityEnum.One, m_product, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsSold, MultiplicityEnum.One, m_year, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsSold, MultiplicityEnum.One, m_month, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsSold, MultiplicityEnum.One, m_quarter, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsSold, MultiplicityEnum.One, m_timePeriodPlaceHolder, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            new Relation(m_unitsSold, MultiplicityEnum.One, m_promotion, MultiplicityEnum.Many
               , SyntacticRoleEnum.MeasureOfType, RelationCategory.GroupBy);

            // This loop runs only after every entity has been added. Each dimension entity then
            // gets a many-to-many ReductionPredicate relation to itself. An entity added after the
            // loop would not get one.
            foreach (Entity entity in entityList)
            {
                // The IsDimension check decides which entities get a ReductionPredicate self
                // relation. Each measure already has a GroupAttribute self relation from the code
                // above.
                if (entity.IsDimension)
                {
                    new Relation(entity, MultiplicityEnum.Many, entity, MultiplicityEnum.Many
                       , SyntacticRoleEnum.ReductionPredicate, RelationCategory.GroupBy);
                }
            }

            // The domain model sees only the entities placed in entityList by Entity.AddNew.
            // Relations hold entity references, so they are all created before this line.
            m_domainModel = new DomainModel(entityList, new Dictionary<String, String>());

        }

        /// <summary>
        /// These entity fields are assigned once in InitializeDomain and read by
        /// InitializeMDXMapping. A method that reads them before InitializeDomain has run gets
        /// null.
        /// </summary>
        private Entity m_product;
        private Entity m_customer;
        private Entity m_promotion;
        private Entity m_store;
        private Entity m_year;
        private Entity m_quarter;
        private Entity m_month;
        private Entity m_timePeriodPlaceHolder;
        /// <summary>
        /// These are the four measure entities. m_unitsBought and m_unitsSold share one measure
        /// category object, while m_revenue and m_salesPerUnit each get theirs from a separate
        /// Category.Measure("dollars") call.
        /// </summary>
        private Entity m_unitsBought;
        private Entity m_unitsSold;
        private Entity m_revenue;
        private Entity m_salesPerUnit;
        private Entity m_city;
        private Entity m_country;
        private Entity m_state;
        private Entity m_productType;
        private Entity m_gender;
        /// <summary>
        /// This builds an id, a description and a count column from the one name. For example,
        /// "Region" gives "Region Id", "Region" and "Region Count". The entity goes into a local
        /// list that is dropped when the method returns, so it never reaches m_domainModel.
        /// </summary>
        private void addEntity(string name, Category category)
        {
            List<Entity> entityList = new List<Entity>();
            Entity.AddNew(entityList, null, name, null
                , category
                , ColumnDef.Id(name + " Id")
                , ColumnDef.Desc(name)
                , ColumnDef.OneCount(name + " Count")
                );
        }
        /// <summary>
        /// Every dimension, hierarchy and level is appended to m_levelDescs. Each level is created
        /// after its parent, which is passed in as the last argument, so the order of these lines
        /// gives the drill-down order from top to bottom.
        /// </summary>
        private void InitializeCube()
        {
            // Each dimension follows the same shape: MDXDimensionDesc.AddNew, then one
            // MDXHierarchyDesc.AddNew with that dimension as parent, then one or more
            // MDXLevelProperDesc.AddNew calls. Store has four levels, from Store Country down to
            // Store Name. The store, city, state and country entities all map to these levels.
            m_storeDim = MDXDimensionDesc.AddNew(m_levelDescs, "Store");
            // The hierarchy name here is the empty string. The store mapping paths, such as
            // "[Store].[Store Name]", name only the dimension and the level.
            m_storeHierarchy = MDXHierarchyDesc.AddNew(m_levelDescs, "", true, m_storeDim);
            m_storeCountryLevel = MDXLevelProperDesc.AddNew(m_levelDescs, "Store Country", m_storeHierarchy);
            m_storeStateLevel = MDXLevelProperDesc.AddNew(m_levelDescs, "Store State", m_storeCountryLevel);
            m_storeCityLevel = MDXLevelProperDesc.AddNew(m_levelDescs, "Store City", m_storeStateLevel);
            m_storeNameLevel = MDXLevelProperDesc.AddNew(m_levelDescs, "Store Name", m_storeCityLevel);

            m_storeSqftDim = MDXDimensionDesc.AddNew(m_levelDescs, "Store Size in SQFT");
            m_storeSqftHierarchy = MDXHierarchyDesc.AddNew(m_levelDescs, "", true, m_storeSqftDim);
            m_storeSqftLevel = MDXLevelProperDesc.AddNew(m_levelDescs, "Store Sqft", m_storeSqftHierarchy);

            m_storeTypeDim = MDXDimensionDesc.AddNew(m_levelDescs, "Store Type");
            m_storeTypeHierarchy = MDXHierarchyDesc.AddNew(m_levelDescs, "", true, m_storeTypeDim);
            m_storeTypeLevel = MDXLevelProperDesc.AddNew(m_levelDescs, "Store Type", m_storeTypeHierarchy);

            // The gender level sits directly under its hierarchy, and the gender mapping uses it
            // for both the id and the label.
            m_genderDim = MDXDimensionDesc.AddNew(m_levelDescs, "Gender");
            m_genderHierarchy = MDXHierarchyDesc.AddNew(m_levelDescs, "", true, m_genderDim);
            m_genderLevel = MDXLevelProperDesc.AddNew(m_levelDescs, "Gender", m_genderHierarchy);

            // Time has three levels: Year, then Quarter under Year, then Month under Quarter. The
            // quarter and month label expressions climb from the current member up to the Year
            // level. The placeholder mapping reads the current member of the whole dimension.
            m_timeDim = MDXDimensionDesc.AddNew(m_levelDescs, "Time");
            // The time hierarchy is the only one created with false as its flag. All other
            // hierarchies pass true.
            m_timeHierchy = MDXHierarchyDesc.AddNew(m_levelDescs, "", false, m_timeDim);
            m_yearLevel = MDXLevelProperDesc.AddNew(m_levelDescs, "Year", m_timeHierchy);
            m_quarterLevel = MDXLevelProperDesc.AddNew(m_levelDescs, "Quarter", m_yearLevel);
            m_monthLevel = MDXLevelProperDesc.AddNew(m_levelDescs, "Month", m_quarterLevel);

            // Product has six levels, stored in numbered fields from 1 (Product Family) to 6
            // (Product Name). The product mapping uses levels 3 to 6, and the product type mapping
            // uses levels 1 and 2.
            m_storeProductDim = MDXDimensionDesc.AddNew(m_levelDescs, "Product");
            m_storeProductHierarchy = MDXHierarchyDesc.AddNew(m_levelDescs, "", true, m_storeProductDim);
            m_storeProductLevel1 = MDXLevelProperDesc.AddNew(m_levelDescs, "Product Family", m_storeProductHierarchy);
            m_storeProductLevel2 = MDXLevelProperDesc.AddNew(m_levelDescs, "Product Department", m_storeProductLevel1);
            m_storeProductLevel3 = MDXLevelProperDesc.AddNew(m_levelDescs, "Product Category", m_storeProductLevel2);
            m_storeProductLevel4 = MDXLevelProperDesc.AddNew(m_levelDescs, "Product Subcategory", m_storeProductLevel3);
            m_storeProductLevel5 = MDXLevelProperDesc.AddNew(m_levelDescs, "Brand Name", m_storeProductLevel4);
            m_storeProductLevel6 = MDXLevelProperDesc.AddNew(m_levelDescs, "Product Name", m_storeProductLevel5);

            m_promotionMediaDim = MDXDimensionDesc.AddNew(m_levelDescs, "Promotion Media");
            // This is the only hierarchy with a non-empty name. The Media Type level sits under
            // the "Promotion Type" hierarchy of the Promotion Media dimension.
            m_promotionMediaHierarchy = MDXHierarchyDesc.AddNew(m_levelDescs, "Promotion Type", true, m_promotionMediaDim);
            m_promotionMediaLevel = MDXLevelProperDesc.AddNew(m_levelDescs, "Media Type", m_promotionMediaHierarchy);

            // The Promotions dimension supplies the Promotion Name level, which the promotion
            // mapping reads for both id and label.
            m_promotionsDim = MDXDimensionDesc.AddNew(m_levelDescs, "Promotions");
            m_promotionsHierarchy = MDXHierarchyDesc.AddNew(m_levelDescs, "", true, m_promotionsDim);
            m_promotionsLevel = MDXLevelProperDesc.AddNew(m_levelDescs, "Promotion Name", m_promotionsHierarchy);

            // Customers has four levels, from Country down to Name, and only the customer mapping
            // reads them. The level named "State Province" fills the customer column "State".
            m_customerDim = MDXDimensionDesc.AddNew(m_levelDescs, "Customers");
            m_customerHierarchy = MDXHierarchyDesc.AddNew(m_levelDescs, "", true, m_customerDim);
            m_customerLevel1 = MDXLevelProperDesc.AddNew(m_levelDescs, "Country", m_customerHierarchy);
            m_customerLevel2 = MDXLevelProperDesc.AddNew(m_levelDescs, "State Province", m_customerLevel1);
            m_customerLevel3 = MDXLevelProperDesc.AddNew(m_levelDescs, "City", m_customerLevel2);
            m_customerLevel4 = MDXLevelProperDesc.AddNew(m_levelDescs, "Name", m_customerLevel3);
        }

        /// <summary>
        /// This list holds every dimension, hierarchy and level descriptor. The field initializer
        /// creates it before any constructor body runs, InitializeCube appends to it, and each
        /// UnaryPredicateMDXMapping.AddNew call receives it.
        /// </summary>
        private List<MDXLevelDesc> m_levelDescs = new List<MDXLevelDesc>();

        /// <summary>
        /// InitializeCube sets these descriptor fields. The level fields go to the MDX mapping
        /// helpers and to the expression builders. The dimension and hierarchy fields serve as
        /// parents when levels are added, and m_timeDim is also passed to
        /// MDXExpressionBuilder.Level.
        /// </summary>
        private MDXDimensionDesc m_storeDim;
        private MDXHierarchyDesc m_storeHierarchy;
        private MDXLevelProperDesc m_storeCountryLevel;
        private MDXLevelProperDesc m_storeStateLevel;
        private MDXLevelProperDesc m_storeCityLevel;
        private MDXLevelProperDesc m_storeNameLevel;

        private MDXDimensionDesc m_storeSqftDim;
        private MDXHierarchyDesc m_storeSqftHierarchy;
        private MDXLevelProperDesc m_storeSqftLevel;

        private MDXDimensionDesc m_promotionMediaDim;
        private MDXHierarchyDesc m_promotionMediaHierarchy;
        private MDXLevelProperDesc m_promotionMediaLevel;

        private MDXDimensionDesc m_promotionsDim;
        private MDXHierarchyDesc m_promotionsHierarchy;
        private MDXLevelProperDesc m_promotionsLevel;

        private MDXDimensionDesc m_genderDim;
        private MDXHierarchyDesc m_genderHierarchy;
        private MDXLevelProperDesc m_genderLevel;

        private MDXDimensionDesc m_customerDim;
        private MDXHierarchyDesc m_customerHierarchy;
        private MDXLevelProperDesc m_customerLevel1;
        private MDXLevelProperDesc m_customerLevel2;
        private MDXLevelProperDesc m_customerLevel3;
        private MDXLevelProperDesc m_customerLevel4;

        private MDXDimensionDesc m_storeTypeDim;
        private MDXHierarchyDesc m_storeTypeHierarchy;
        private MDXLevelProperDesc m_storeTypeLevel;

        private MDXDimensionDesc m_timeDim;
        private MDXHierarchyDesc m_timeHierchy;
        private MDXLevelProperDesc m_yearLevel;
        private MDXLevelProperDesc m_quarterLevel;
        private MDXLevelProperDesc m_monthLevel;

        private MDXDimensionDesc m_storeProductDim;
        private MDXHierarchyDesc m_storeProductHierarchy;
        private MDXLevelProperDesc m_storeProductLevel1;
        private MDXLevelProperDesc m_storeProductLevel2;
        private MDXLevelProperDesc m_storeProductLevel3;
        private MDXLevelProperDesc m_storeProductLevel4;
        private MDXLevelProperDesc m_storeProductLevel5;
        private MDXLevelProperDesc m_storeProductLevel6;

        /// <summary>
        /// Builds one UnaryPredicateMDXMapping into predicateMappings for each of the seventeen
        /// entity fields, then wraps them in an MDXMapping for the "Sales" cube. Dimension entities
        /// get a path to a level, or to the whole [Time] dimension for the placeholder, with
        /// columns from MDXOneCount, MDXId, MDXLabel, MDXProperty or MDXExpr. Measures get a list
        /// of dimensions and one MDXMeasure.
        /// </summary>
        private void InitializeMDXMapping()
        {
            // The mappings collect here in call order. Every AddNew call passes this list together
            // with m_levelDescs.
            List<UnaryPredicateMDXMapping> predicateMappings = new List<UnaryPredicateMDXMapping>();

            // Store Type and Store Manager come from member properties of the Store Name level,
            // not from levels of their own. Country, state and city are labels taken from the
            // ancestor levels.
            UnaryPredicateMDXMapping.AddNew(
                predicateMappings,
                m_levelDescs,
                m_store,
                "[Store].[Store Name]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("Store Count"),
                UnaryPredicateMDXMapping.MDXId("Store Name", m_storeNameLevel),
                UnaryPredicateMDXMapping.MDXLabel("Store Country", m_storeCountryLevel),
                UnaryPredicateMDXMapping.MDXLabel("Store State", m_storeStateLevel),
                UnaryPredicateMDXMapping.MDXLabel("Store City", m_storeCityLevel),
              UnaryPredicateMDXMapping.MDXProperty("Store Type", m_storeNameLevel, "Store Type"),
                UnaryPredicateMDXMapping.MDXProperty("Store Manager", m_storeNameLevel, "Store Manager")
                );

            // The id column "Product ID" is taken from level 6, Product Name, the same level the
            // "Product Name" label reads. Level 5 is named "Brand Name" in the cube but fills the
            // column "Product Brand Name". Like every mapping here, this one passes new
            // MDXConstant(true) as its fifth argument.
            UnaryPredicateMDXMapping.AddNew(
                predicateMappings,
                m_levelDescs,
                m_product,
                "[Product].[Product Name]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("Product Count"),
                UnaryPredicateMDXMapping.MDXId("Product ID", m_storeProductLevel6),
                UnaryPredicateMDXMapping.MDXLabel("Product Category", m_storeProductLevel3),
                UnaryPredicateMDXMapping.MDXLabel("Product Subcategory", m_storeProductLevel4),
                UnaryPredicateMDXMapping.MDXLabel("Product Brand Name", m_storeProductLevel5),
                UnaryPredicateMDXMapping.MDXLabel("Product Name", m_storeProductLevel6)
                );

            // City, state and country entities map onto levels of the Store dimension. They
            // describe store locations; customer location columns come from the Customers
            // dimension.
            UnaryPredicateMDXMapping.AddNew(
                predicateMappings,
                m_levelDescs,
                m_city,
                "[Store].[Store City]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("City Count"),
                UnaryPredicateMDXMapping.MDXId("City ID", m_storeCityLevel),
                UnaryPredicateMDXMapping.MDXLabel("Country", m_storeCountryLevel),
                UnaryPredicateMDXMapping.MDXLabel("State", m_storeStateLevel),
                UnaryPredicateMDXMapping.MDXLabel("City", m_storeCityLevel)
                );

            // State follows the city pattern one level higher. Its id and state label come from
            // Store State, and its country label comes from Store Country.
            UnaryPredicateMDXMapping.AddNew(
                predicateMappings,
                m_levelDescs,
                m_state,
                "[Store].[Store State]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("State Count"),
                UnaryPredicateMDXMapping.MDXId("State ID", m_storeStateLevel),
                UnaryPredicateMDXMapping.MDXLabel("Country", m_storeCountryLevel),
                UnaryPredicateMDXMapping.MDXLabel("State", m_storeStateLevel)
                );
            // The country id and label both read the Store Country level, so both columns come
            // from the same member.
            UnaryPredicateMDXMapping.AddNew(
                predicateMappings,
                m_levelDescs,
                m_country,
                "[Store].[Store Country]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("Country Count"),
                UnaryPredicateMDXMapping.MDXId("Country ID", m_storeCountryLevel),
                UnaryPredicateMDXMapping.MDXLabel("Country", m_storeCountryLevel)
                );


            // This builds the label as the Product Family name, a "-", then the Product Department
            // name of the current product member. For example, family "A" and department "B" give
            // "A-B".
            MDXExpression productCategoryExpression =
                new MDXFunctionTerm(MDXFunctionEnum.Concat,
            new MDXFunctionTerm(MDXFunctionEnum.Name,
            new MDXFunctionTerm(MDXFunctionEnum.Ancestor,
            new MDXFunctionTerm(MDXFunctionEnum.CurrentMember,
            MDXExpressionBuilder.Hierarchy(m_storeProductLevel1)
            ),
            MDXExpressionBuilder.Level(m_storeProductLevel1)
            )),
                new MDXConstant("-"),
            new MDXFunctionTerm(MDXFunctionEnum.Name,
            new MDXFunctionTerm(MDXFunctionEnum.Ancestor,
            new MDXFunctionTerm(MDXFunctionEnum.CurrentMember,
            MDXExpressionBuilder.Hierarchy(m_storeProductLevel2)
            ),
            MDXExpressionBuilder.Level(m_storeProductLevel2)
            ))
                    );

            // The id comes from the Product Department level. The label is built from the family and
            // department names by productCategoryExpression.
            UnaryPredicateMDXMapping.AddNew(
                predicateMappings,
                m_levelDescs,
                m_productType,
                "[Product].[Product Department]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("Product Category Count"),
                UnaryPredicateMDXMapping.MDXId("Product Category ID", m_storeProductLevel2),
                UnaryPredicateMDXMapping.MDXExpr("Product Category", productCategoryExpression)
                );

            // Promotion maps to the Promotions dimension, not to Promotion Media. Its id and label
            // both read the Promotion Name level.
            UnaryPredicateMDXMapping.AddNew(
                predicateMappings,
                m_levelDescs,
                m_promotion,
                "[Promotions].[Promotion Name]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("Promotion Count"),
                UnaryPredicateMDXMapping.MDXId("Promotion ID", m_promotionsLevel),
                UnaryPredicateMDXMapping.MDXLabel("Promotion Name", m_promotionsLevel)
                );

            // Gender reads its single level for both the id and the label.
            UnaryPredicateMDXMapping.AddNew(
                predicateMappings,
                m_levelDescs,
                m_gender,
                "[Gender].[Gender]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("Gender Count"),
                UnaryPredicateMDXMapping.MDXId("Gender ID", m_genderLevel),
                UnaryPredicateMDXMapping.MDXLabel("Gender", m_genderLevel)
                );
            // Customer id and name both come from the Name level, the leaf of the Customers
            // hierarchy. Country, state and city labels come from its ancestor levels.
            UnaryPredicateMDXMapping.AddNew(
                predicateMappings,
                m_levelDescs,
                m_customer,
                "[Customers].[Name]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("Customer Count"),
                UnaryPredicateMDXMapping.MDXId("Customer ID", m_customerLevel4),
                UnaryPredicateMDXMapping.MDXLabel("Country", m_customerLevel1),
                UnaryPredicateMDXMapping.MDXLabel("State", m_customerLevel2),
                UnaryPredicateMDXMapping.MDXLabel("City", m_customerLevel3),
                UnaryPredicateMDXMapping.MDXLabel("Name", m_customerLevel4)
                );

            // Year's id and label both come straight from the Year level, with no expression.
            // Quarter and month instead add the year name to their labels.
            UnaryPredicateMDXMapping.AddNew(
                predicateMappings,
                m_levelDescs,
                m_year,
                "[Time].[Year]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("Year Count"),
                UnaryPredicateMDXMapping.MDXId("Year ID", m_yearLevel),
                UnaryPredicateMDXMapping.MDXLabel("Year", m_yearLevel)
                );

            // This builds the quarter label as the year-level ancestor name, "-", then the quarter
            // name. The year prefix keeps quarters of different years apart in labels.
            MDXExpression quarterExpression =
                new MDXFunctionTerm(MDXFunctionEnum.Concat,
            new MDXFunctionTerm(MDXFunctionEnum.Name,
            new MDXFunctionTerm(MDXFunctionEnum.Ancestor,
            new MDXFunctionTerm(MDXFunctionEnum.CurrentMember,
            MDXExpressionBuilder.Hierarchy(m_yearLevel)
            ),
            MDXExpressionBuilder.Level(m_yearLevel)
            )),
                new MDXConstant("-"),
            new MDXFunctionTerm(MDXFunctionEnum.Name,
            new MDXFunctionTerm(MDXFunctionEnum.Ancestor,
            new MDXFunctionTerm(MDXFunctionEnum.CurrentMember,
            MDXExpressionBuilder.Hierarchy(m_quarterLevel)
            ),
            MDXExpressionBuilder.Level(m_quarterLevel)
            ))
                    );

            // Quarter's id column reads the Quarter level, while its "Quarter" column uses
            // quarterExpression. For a quarter "Q" under year "Y", the column holds "Y-Q".
            UnaryPredicateMDXMapping.AddNew(
                predicateMappings,
                m_levelDescs,
                m_quarter,
                "[Time].[Quarter]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("Quarter Count"),
                UnaryPredicateMDXMapping.MDXId("Quarter ID", m_quarterLevel),
                UnaryPredicateMDXMapping.MDXExpr("Quarter", quarterExpression)
                );

            // This builds the month label as the year name, "-", then the month name. The same
            // month name in two years therefore gives two distinct labels.
            MDXExpression monthExpression =
                new MDXFunctionTerm(MDXFunctionEnum.Concat,
            new MDXFunctionTerm(MDXFunctionEnum.Name,
            new MDXFunctionTerm(MDXFunctionEnum.Ancestor,
            new MDXFunctionTerm(MDXFunctionEnum.CurrentMember,
            MDXExpressionBuilder.Hierarchy(m_yearLevel)
            ),
            MDXExpressionBuilder.Level(m_yearLevel)
            )),
                new MDXConstant("-"),
            new MDXFunctionTerm(MDXFunctionEnum.Name,
            new MDXFunctionTerm(MDXFunctionEnum.Ancestor,
            new MDXFunctionTerm(MDXFunctionEnum.CurrentMember,
            MDXExpressionBuilder.Hierarchy(m_monthLevel)
            ),
            MDXExpressionBuilder.Level(m_monthLevel)
            ))
                    );

            // Month mirrors quarter: the id reads the Month level, and the "Month" column uses
            // monthExpression. For month "M" under year "Y", it holds "Y-M", and the quarter name
            // does not appear.
            UnaryPredicateMDXMapping.AddNew(
                predicateMappings,
                m_levelDescs,
                m_month,
                "[Time].[Month]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("Month Count"),
                UnaryPredicateMDXMapping.MDXId("Month ID", m_monthLevel),
                UnaryPredicateMDXMapping.MDXExpr("Month", monthExpression)
                );

            // This yields the unique name of the current Time member at whatever level the query
            // sits. One placeholder entity can therefore stand for a year, quarter or month.
            MDXExpression placeholderMonthExpression =
                new MDXFunctionTerm(MDXFunctionEnum.UniqueName,
                    new MDXFunctionTerm(MDXFunctionEnum.CurrentMember,
                            MDXExpressionBuilder.Level(m_timeDim)
                            ));

            // The placeholder maps to the whole [Time] dimension rather than to one level. Its
            // "Month ID" comes from the unique-name expression above, not from a level id.
            UnaryPredicateMDXMapping.AddNew(
                predicateMappings,
                m_levelDescs,
                m_timePeriodPlaceHolder,
                "[Time]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXExpr("Month ID", placeholderMonthExpression),
                UnaryPredicateMDXMapping.MDXOneCount("Month Count")
                );

            // The semicolon-separated list names every cube dimension this measure can be sliced
            // by. A dimension left out here cannot constrain the measure.
            UnaryPredicateMDXMapping.AddNew(
                predicateMappings,
                m_levelDescs,
                m_unitsBought,
                "[Store];[Gender];[Time];[Product];[Promotion Media];[Promotions];[Customers]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXMeasure("Count", "Unit Sales", "")
                );
            // The arguments are the same as in the m_unitsBought mapping above: the same dimension
            // list, "Count", "Unit Sales" and an empty format string. Only the entity differs.
            UnaryPredicateMDXMapping.AddNew(
                 predicateMappings,
                 m_levelDescs,
                 m_unitsSold,
                 "[Store];[Gender];[Time];[Product];[Promotion Media];[Promotions];[Customers]",
                 new MDXConstant(true),
                 UnaryPredicateMDXMapping.MDXMeasure("Count", "Unit Sales", "")
                 );

            // Revenue reads the "Store Sales" measure and passes "$0,000.00", the same format
            // string as its Quantity column. Both unit measures pass an empty format instead.
            UnaryPredicateMDXMapping.AddNew(
                predicateMappings,
                m_levelDescs,
                m_revenue,
                "[Store];[Gender];[Time];[Product];[Promotion Media];[Promotions];[Customers]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXMeasure(
                "Count",
                "Store Sales",
                "$0,000.00"
                )
                );

            // This is the total of Store Sales over all members divided by the total of Unit Sales
            // over all members. For example, 500.00 in sales over 200 units gives 2.50, shown as
            // "$0,002.50" with the format below.
            MDXExpression revenueDividedByUnit =
            new MDXFunctionTerm(MDXFunctionEnum.Divide,
                new MDXFunctionTerm(MDXFunctionEnum.Sum,
                    new MDXFunctionTerm(MDXFunctionEnum.CurrentSet),
                    UnaryPredicateMDXMapping.MeasureNameToExpression("Store Sales")),
                new MDXFunctionTerm(MDXFunctionEnum.Sum,
                new MDXFunctionTerm(MDXFunctionEnum.CurrentSet),
                UnaryPredicateMDXMapping.MeasureNameToExpression("Unit Sales")));
            // Unlike the other measures, this MDXMeasure call takes an expression rather than a
            // measure name. The value is therefore computed by revenueDividedByUnit from Store
            // Sales and Unit Sales, not read from a single cube measure.
            UnaryPredicateMDXMapping.AddNew(
             predicateMappings,
             m_levelDescs,
             m_salesPerUnit,
                "[Store];[Gender];[Time];[Product];[Promotion Media];[Promotions];[Customers]",
             new MDXConstant(true),
             UnaryPredicateMDXMapping.MDXMeasure(
             "Count",
             revenueDividedByUnit,
              "$0,000.00"
             )
             );
            // The mapping targets the "Sales" cube. Every predicate mapping built above must refer
            // to level descriptors in m_levelDescs.
            m_mdxMapping = new MDXMapping("Sales", predicateMappings);
        }

    }
}
