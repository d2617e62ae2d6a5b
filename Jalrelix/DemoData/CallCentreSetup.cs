/*
 * Builds a call-centre demo engine by filling in the base engine's domain model and MDX mapping
 * from hard-coded definitions. The constructor runs the setup steps in a fixed order. The domain
 * step creates the entities, their relations and a time helper. The database step describes the
 * warehouse tables and how they join, and the cube step records the MDX dimensions, hierarchies
 * and levels. The mapping step then ties each entity to a cube member set or measure, reading the
 * entity fields, level fields, shared level list and time helper that the earlier steps set, so it
 * must run after them.
 */
using System.Collections.Generic;
using Jalrelix.DatabaseMappings;
using Jalrelix.DomainModelling;
using Jalrelix.Engines;
using Jalrelix.Logic;
using Jalrelix.MDXAlgebra;
using Jalrelix.RelationalAlgebra;
using Jalrelix.Reports;
using Jalrelix.Syntax;
using Jalrelix.Utility;

namespace Jalrelix.DemoData
{
    /// <summary>
    /// No Initialize method returns a value; each writes into the fields below, and those fields
    /// are the only channel from one step to the next.
    /// </summary>
    public class CallCentreSetup : Engine
    {
        /// <summary>
        /// Created in InitializeDomain from the year, month and day entities and used again in
        /// InitializeMDXMapping, so it links those two steps and must be set before the mapping
        /// step runs.
        /// </summary>
        private TimeSetupHelper m_timeSetupHelper;
        /// <summary>
        /// Year, month and day form a key chain: each entity repeats the ID columns of the levels
        /// above it, so a day carries Year ID, Month ID and Day ID.
        /// </summary>
        private Entity m_year;
        private Entity m_month;
        private Entity m_day;
        /// <summary>
        /// Has the same columns as the day entity but the placeholder category; agents,
        /// applications and all three measure entities relate to it as well as to the concrete time
        /// levels.
        /// </summary>
        private Entity m_timePeriodPlaceHolder;
        private Entity m_agent;
        private Entity m_application;
        /// <summary>
        /// Two entities with identical columns; one relates to applications and the other to
        /// agents, and both map to the same cube measure.
        /// </summary>
        private Entity m_callAnsweredByApplicationAndTime;
        private Entity m_callAnsweredByAgentAndTime;
        private Entity m_talkTime;
        /// <summary>
        /// Row sets for the warehouse tables, created in InitializeDatabase; their RowSet members
        /// are the endpoints of the joins kept in m_joinSet.
        /// </summary>
        private PrefixedRowSet m_dates;
        private PrefixedRowSet m_agents;
        private PrefixedRowSet m_agentHistory;
        private PrefixedRowSet m_applications;
        private PrefixedRowSet m_callsAnswered;
        private PrefixedRowSets m_namedRowSets;
        /// <summary>
        /// Starts as an empty join set and is replaced once InitializeDatabase has built the real
        /// joins.
        /// </summary>
        private JoinSet m_joinSet = new JoinSet();
        /// <summary>
        /// Every dimension, hierarchy and level description goes into this one list, and
        /// InitializeMDXMapping passes the same list to each mapping it creates.
        /// </summary>
        private List<MDXLevelDesc> m_levelDescs = new List<MDXLevelDesc>();
        private MDXDimensionDesc m_agentDim;
        /// <summary>
        /// The agent dimension has two hierarchies, and each of them has a level named Agent.
        /// </summary>
        private MDXHierarchyDesc m_agentByStartYearHierarchy;
        private MDXLevelProperDesc m_agentLevel;
        private MDXHierarchyDesc m_agentByFirstNameHierarchy;
        private MDXLevelProperDesc m_agentFirstNameLevel;
        /// <summary>
        /// The Agent level placed under the first-name level; the agent name properties are read
        /// from it, while the agent ID is read from m_agentLevel.
        /// </summary>
        private MDXLevelProperDesc m_agentLevelForFirsName;
        private MDXDimensionDesc m_applicationDim;
        private MDXHierarchyDesc m_applicationHierchy;
        private MDXLevelProperDesc m_applicationLevel;
        private MDXDimensionDesc m_dateDim;
        private MDXHierarchyDesc m_dateHierchy;
        private MDXLevelProperDesc m_yearLevel;
        private MDXLevelProperDesc m_monthLevel;
        private MDXLevelProperDesc m_dayLevel;
        
        public CallCentreSetup()
            : base(true)
        {
            // Must run before InitializeMDXMapping, which reads the entity fields and
            // m_timeSetupHelper set here.
            InitializeDomain();
            InitializeDatabase();
            InitializeRelAlgMappings();
            // Fills m_levelDescs and the level fields that InitializeMDXMapping needs, so this
            // call has to stay ahead of it.
            InitializeCube();
            InitializeMDXMapping();
            InitializeQueryEngine();
            // The connection string targets a cube on the local server and is handed to
            // InitializeExecutor only after every mapping step has run.
            var mdxDatabaseConnectionString = @"Provider=MSOLAP.3;Data Source=localhost;Catalog=FoodMart 2000";
            InitializeExecutor(mdxDatabaseConnectionString);
        }
        
        /// <summary>
        /// Collects every entity in one list, links the entities with relations and builds the
        /// domain model from that list. Relations are created with new and never stored, so
        /// anything they register has to happen inside the Relation constructor.
        /// </summary>
        private void InitializeDomain()
        {
            var entities = new List<Entity>();
            m_year = Entity.AddNew(entities,
                null,
                "year",
                null,
                Category.GenericTime,
                ColumnDef.Id("Year ID"),
                ColumnDef.OneCount("Year Count"),
                ColumnDef.LabelAndDesc("Year")
                );
            // Month repeats Year ID before its own Month ID, keeping the composite key that day
            // extends in turn.
            m_month = Entity.AddNew(entities,
                null,
                "month",
                null,
                Category.GenericTime,
                ColumnDef.Id("Year ID"),
                ColumnDef.Id("Month ID"),
                ColumnDef.OneCount("Month Count"),
                ColumnDef.LabelAndDesc("Month")
                );
            m_day = Entity.AddNew(entities,
                null,
                "day",
                null,
                Category.GenericTime,
                ColumnDef.Id("Year ID"),
                ColumnDef.Id("Month ID"),
                ColumnDef.Id("Day ID"),
                ColumnDef.OneCount("Day Count"),
                ColumnDef.LabelAndDesc("Day")
                );
            // The name is written as a bracketed pair with a backslash, and the columns copy the
            // day entity, including the Day Count one-count column.
            m_timePeriodPlaceHolder = Entity.AddNew(entities,
                null,
                @"[time period]\[time period]",
                null,
                Category.TimePeriodPlaceholder,
                ColumnDef.Id("Year ID"),
                ColumnDef.Id("Month ID"),
                ColumnDef.Id("Day ID"),
                ColumnDef.OneCount("Day Count"),
                ColumnDef.LabelAndDesc("Day")
                );
            // The label column Agent Name is given a single-space separator and the first and last
            // name columns, which are also kept as description columns.
            m_agent = Entity.AddNew(entities,
                null,
                "agent",
                null,
                Category.Person,
                ColumnDef.Id("Agent ID"),
                ColumnDef.OneCount("Agent Count"),
                ColumnDef.Label("Agent Name", " ", "Agent First Name", "Agent Last Name"),
                ColumnDef.Desc("Agent First Name"),
                ColumnDef.Desc("Agent Last Name")
                );
            // Agents and applications get one-to-one group-by relations in the attribute role to
            // year and to the time placeholder only; they have no relation to month or day.
            new Relation(m_agent, MultiplicityEnum.One, m_year, MultiplicityEnum.One, SyntacticRoleEnum.AttributeRole, RelationCategory.GroupBy);
            new Relation(m_agent, MultiplicityEnum.One, m_timePeriodPlaceHolder, MultiplicityEnum.One, SyntacticRoleEnum.AttributeRole, RelationCategory.GroupBy);
            m_application = Entity.AddNew(entities,
                null,
                "application",
                null,
                Category.Thing,
                ColumnDef.Id("Application ID"),
                ColumnDef.OneCount("Application Count"),
                ColumnDef.LabelAndDesc("Application Name")
                );
            new Relation(m_application, MultiplicityEnum.One, m_year, MultiplicityEnum.One, SyntacticRoleEnum.AttributeRole, RelationCategory.GroupBy);
            new Relation(m_application, MultiplicityEnum.One, m_timePeriodPlaceHolder, MultiplicityEnum.One, SyntacticRoleEnum.AttributeRole, RelationCategory.GroupBy);
            // A single category object is shared by both call entities, so changing its Additive
            // or GeneratePlusMinus flag changes both of them.
            var quantityCategory = Category.Measure(null, true);
            quantityCategory[EntityPropertyKeyEnum.Additive] = true;
            quantityCategory[EntityPropertyKeyEnum.GeneratePlusMinus] = true;
            // The two answered-call entities have the same name, verb and columns. They differ
            // only in their relations below, one grouped by application and the other by agent.
            m_callAnsweredByApplicationAndTime = Entity.AddNew(entities,
                null,
                "call",
                "answer",
                quantityCategory,
                ColumnDef.Id("date_sid"),
                ColumnDef.Id("agent_sid"),
                ColumnDef.Id("application_sid"),
                ColumnDef.Id("user_sid"),
                ColumnDef.Id("company_sid"),
                ColumnDef.Id("site_sid"),
                ColumnDef.Quantity("Calls Answered"),
                ColumnDef.Label("Answered Calls", " - ", "Agent Name", "Application Name", "Date"),
                ColumnDef.Desc("Agent Name"),
                ColumnDef.Desc("Application Name"),
                ColumnDef.Desc("Date")
                );
            m_callAnsweredByAgentAndTime = Entity.AddNew(entities,
                null,
                "call",
                "answer",
                quantityCategory,
                ColumnDef.Id("date_sid"),
                ColumnDef.Id("agent_sid"),
                ColumnDef.Id("application_sid"),
                ColumnDef.Id("user_sid"),
                ColumnDef.Id("company_sid"),
                ColumnDef.Id("site_sid"),
                ColumnDef.Quantity("Calls Answered"),
                ColumnDef.Label("Answered Calls", " - ", "Agent Name", "Application Name", "Date"),
                ColumnDef.Desc("Agent Name"),
                ColumnDef.Desc("Application Name"),
                ColumnDef.Desc("Date")
                );
            // Talk time gets its own measure category with the unit seconds, and neither flag set
            // on quantityCategory is set on it here.
            m_talkTime = Entity.AddNew(entities,
                null,
                "talk time",
                "record",
                Category.Measure("seconds", true),
                ColumnDef.Id("date_sid"),
                ColumnDef.Id("agent_sid"),
                ColumnDef.Id("application_sid"),
                ColumnDef.Id("user_sid"),
                ColumnDef.Id("company_sid"),
                ColumnDef.Id("site_sid"),
                ColumnDef.Quantity("Talk Time"),
                ColumnDef.Label("Talk Time", " - ", "Agent Name", "Application Name", "Date"),
                ColumnDef.Desc("Agent Name"),
                ColumnDef.Desc("Application Name"),
                ColumnDef.Desc("Date")
                );

            // Each measure entity first gets a many-to-many self relation in the subordinate role
            // marked non-group-by, then one-to-many group-by relations to its dimension entities
            // and to every time level, including the placeholder.
            new Relation(m_callAnsweredByApplicationAndTime, MultiplicityEnum.ManyOpt, m_callAnsweredByApplicationAndTime, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.SubordinateRole, RelationCategory.NonGroupBy);
            // This call entity relates to application only, while the agent-keyed twin below
            // relates to agent only.
            new Relation(m_callAnsweredByApplicationAndTime, MultiplicityEnum.One, m_application, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.RoleRole, RelationCategory.GroupBy);
            new Relation(m_callAnsweredByApplicationAndTime, MultiplicityEnum.One, m_year, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.SubjectRole, RelationCategory.GroupBy);
            new Relation(m_callAnsweredByApplicationAndTime, MultiplicityEnum.One, m_month, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.SubjectRole, RelationCategory.GroupBy);
            new Relation(m_callAnsweredByApplicationAndTime, MultiplicityEnum.One, m_day, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.SubjectRole, RelationCategory.GroupBy);
            new Relation(m_callAnsweredByApplicationAndTime, MultiplicityEnum.One, m_timePeriodPlaceHolder, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.SubjectRole, RelationCategory.GroupBy);
            new Relation(m_callAnsweredByAgentAndTime, MultiplicityEnum.ManyOpt, m_callAnsweredByAgentAndTime, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.SubordinateRole, RelationCategory.NonGroupBy);
            new Relation(m_callAnsweredByAgentAndTime, MultiplicityEnum.One, m_agent, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.RoleRole, RelationCategory.GroupBy);
            new Relation(m_callAnsweredByAgentAndTime, MultiplicityEnum.One, m_year, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.SubjectRole, RelationCategory.GroupBy);
            new Relation(m_callAnsweredByAgentAndTime, MultiplicityEnum.One, m_month, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.SubjectRole, RelationCategory.GroupBy);
            new Relation(m_callAnsweredByAgentAndTime, MultiplicityEnum.One, m_day, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.SubjectRole, RelationCategory.GroupBy);
            new Relation(m_callAnsweredByAgentAndTime, MultiplicityEnum.One, m_timePeriodPlaceHolder, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.SubjectRole, RelationCategory.GroupBy);
            new Relation(m_talkTime, MultiplicityEnum.ManyOpt, m_talkTime, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.SubordinateRole, RelationCategory.NonGroupBy);
            // Talk time is the only measure that relates to both agent and application.
            new Relation(m_talkTime, MultiplicityEnum.One, m_agent, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.RoleRole, RelationCategory.GroupBy);
            new Relation(m_talkTime, MultiplicityEnum.One, m_application, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.RoleRole, RelationCategory.GroupBy);
            new Relation(m_talkTime, MultiplicityEnum.One, m_year, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.SubjectRole, RelationCategory.GroupBy);
            new Relation(m_talkTime, MultiplicityEnum.One, m_month, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.SubjectRole, RelationCategory.GroupBy);
            new Relation(m_talkTime, MultiplicityEnum.One, m_day, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.SubjectRole, RelationCategory.GroupBy);
            new Relation(m_talkTime, MultiplicityEnum.One, m_timePeriodPlaceHolder, MultiplicityEnum.ManyOpt, SyntacticRoleEnum.SubjectRole, RelationCategory.GroupBy);
            // The order year, month, day matches the order of the time mappings and of the time
            // levels handed to the convertor in InitializeMDXMapping.
            var timeEntities = new[] { m_year, m_month, m_day };
            m_timeSetupHelper = new TimeSetupHelper(timeEntities);
            // The helper's entities are appended before DomainModel is built, so the model is
            // built from the full list that includes them.
            entities.AddRange(m_timeSetupHelper.Entities);
            // m_domainModel is not declared in this class, so it is a field of the Engine base.
            m_domainModel = new DomainModel(entities, new Dictionary<string, string>());
        }

        /// <summary>
        /// Describes each warehouse table as a prefixed row set, then records how the fact table
        /// joins to the date, agent and application tables.
        /// </summary>
        private void InitializeDatabase()
        {
            var prefixedRowSets = new List<PrefixedRowSet>();
            // The prefix given here, Date, is the start of the qualified join column names used
            // below, such as Date__date_sid.
            m_dates = PrefixedRowSet.AddNew(prefixedRowSets, "Date", "dim_date", 2,
                                                          "date_sid",
                                                          "date_full_date_alt_key",
                                                          "date_week_number_year",
                                                          "date_month_number_year",
                                                          "date_eng_month_name",
                                                          "date_calendar_quarter",
                                                          "date_calendar_year");
            // Agent data comes from two tables: dim_agent carries both agent_sid and agent_id,
            // while dim_agent_unique carries only agent_id; the joins use agent_sid to reach the
            // facts and agent_id to reach the unique table.
            m_agentHistory = PrefixedRowSet.AddNew(prefixedRowSets,
                                                     "AgentHistory",
                                                     "dim_agent",
                                                     1,
                                                     "agent_sid", 
                                                     "agent_id",
                                                     "agent_first_name",
                                                     "agent_last_name");

            m_agents = PrefixedRowSet.AddNew(prefixedRowSets, "Agent", "dim_agent_unique", 1, "agent_id", "agent_first_name",
                               "agent_last_name");
            m_applications = PrefixedRowSet.AddNew(prefixedRowSets,
                                                  "Application",
                                                  "dim_application",
                                                  1,
                                                  "application_sid", 
                                                  "application_id",
                                                  "user_id",
                                                  "application_name");

            // One fact table holds the six _sid keys followed by every metric column; the three
            // measure entities declare the same six _sid columns as IDs.
            m_callsAnswered = PrefixedRowSet.AddNew(prefixedRowSets,
                                                  "DailyAgentAppFact",
                                                  "daily_agent_application_fact",
                                                  6,
                                                  "date_sid",
                                                  "agent_sid", 
                                                  "application_sid",
                                                  "user_sid", 
                                                  "company_sid",
                                                  "site_sid",
                                                  "callsAnswered",
                                                  "postCallProcessingTime",
                                                  "shortCallsAnswered",
                                                  "talkTime",
                                                  "waitTime",
                                                  "holdTime",
                                                  "consultTime",
                                                  "callsTransferred");
            m_namedRowSets = new PrefixedRowSets(prefixedRowSets);
            var joins = new List<Join>();
            // Join columns are written as the row set prefix, two underscores and the column name,
            // so DailyAgentAppFact__date_sid is date_sid of the fact row set; renaming a prefix or
            // a column means updating these strings as well.
            Join.AddNew(joins, m_dates.RowSet, m_callsAnswered.RowSet, JoinTypeEnum.Left, "Date__date_sid", "DailyAgentAppFact__date_sid");
            Join.AddNew(joins, m_agentHistory.RowSet, m_callsAnswered.RowSet, JoinTypeEnum.Left, "AgentHistory__agent_sid", "DailyAgentAppFact__agent_sid");
            // The agent chain runs from the facts to AgentHistory on agent_sid, then from
            // AgentHistory to Agent on agent_id; Agent has no direct join to the fact table.
            Join.AddNew(joins, m_agents.RowSet, m_agentHistory.RowSet, JoinTypeEnum.Left, "Agent__agent_id", "AgentHistory__agent_id");
            Join.AddNew(joins, m_applications.RowSet, m_callsAnswered.RowSet, JoinTypeEnum.Left, "Application__application_sid", "DailyAgentAppFact__application_sid");
            m_joinSet = new JoinSet(joins);
        }

        private void InitializeRelAlgMappings()
        {
        }

        /// <summary>
        /// Each AddNew takes the shared list and a parent, and the parent argument builds the tree:
        /// a hierarchy hangs under its dimension, a top level under its hierarchy, and each deeper
        /// level under the level above it.
        /// </summary>
        private void InitializeCube()
        {
            m_agentDim = MDXDimensionDesc.AddNew(m_levelDescs, "Dim_Agent");
            m_agentByStartYearHierarchy = MDXHierarchyDesc.AddNew(m_levelDescs, "Agent by Start Year", true, m_agentDim);
            m_agentLevel = MDXLevelProperDesc.AddNew(m_levelDescs, "Agent", m_agentByStartYearHierarchy);
            // The second agent hierarchy puts a first-name level above an Agent level, and that
            // Agent level is kept apart from the start-year one in m_agentLevelForFirsName.
            m_agentByFirstNameHierarchy = MDXHierarchyDesc.AddNew(m_levelDescs, "Agent_hierarchy", true, m_agentDim);
            m_agentFirstNameLevel = MDXLevelProperDesc.AddNew(m_levelDescs, "Agent First Name", m_agentByFirstNameHierarchy);
            m_agentLevelForFirsName = MDXLevelProperDesc.AddNew(m_levelDescs, "Agent", m_agentFirstNameLevel); 
            m_applicationDim = MDXDimensionDesc.AddNew(m_levelDescs, "Dim_Application");
            m_applicationHierchy = MDXHierarchyDesc.AddNew(m_levelDescs, "Application_hierarchy", true, m_applicationDim);
            m_applicationLevel = MDXLevelProperDesc.AddNew(m_levelDescs, "Application", m_applicationHierchy);
            m_dateDim = MDXDimensionDesc.AddNew(m_levelDescs, "Dim_Time");
            m_dateHierchy = MDXHierarchyDesc.AddNew(m_levelDescs, "Date", true, m_dateDim);
            // Year, month and day are chained level under level, giving the Date hierarchy three
            // levels that the year, month and day mappings below refer to.
            m_yearLevel = MDXLevelProperDesc.AddNew(m_levelDescs, "Year", m_dateHierchy);
            m_monthLevel = MDXLevelProperDesc.AddNew(m_levelDescs, "Month", m_yearLevel);
            m_dayLevel = MDXLevelProperDesc.AddNew(m_levelDescs, "Day", m_monthLevel);
        }
        
        /// <summary>
        /// Maps each entity to an MDX expression or measure, collects the year, month and day
        /// mappings a second time for the time helper, and builds the engine's MDX mapping from the
        /// full list.
        /// </summary>
        private void InitializeMDXMapping()
        {
            var unaryPredicateMappings = new List<UnaryPredicateMDXMapping>();
            var timePredicateMappings = new List<UnaryPredicateMDXMapping>();
            // Each mapping ties an entity to an MDX set expression with a constant true expression
            // and lists how its columns are read; column names such as Agent Count must match
            // those the entity declared in InitializeDomain.
            UnaryPredicateMDXMapping.AddNew(unaryPredicateMappings,
                m_levelDescs, m_agent,
                "[Dim_Agent.Agent_hierarchy].[Agent]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("Agent Count"),
                UnaryPredicateMDXMapping.MDXId("Agent ID", m_agentLevel),
                UnaryPredicateMDXMapping.MDXProperty("Agent First Name", m_agentLevelForFirsName, "First Name"),
                UnaryPredicateMDXMapping.MDXProperty("Agent Last Name", m_agentLevelForFirsName, "Last Name")
            );
            UnaryPredicateMDXMapping.AddNew(unaryPredicateMappings,
                m_levelDescs, m_application,
                "[Dim_Application.Application_hierarchy].[Application]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("Application Count"),
                UnaryPredicateMDXMapping.MDXId("Application ID", m_applicationLevel),
                UnaryPredicateMDXMapping.MDXLabel("Application Name", m_applicationLevel)
            );
            UnaryPredicateMDXMapping.AddNew(unaryPredicateMappings,
                m_levelDescs, m_year,
                "[Dim_Time.Date].[Year]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("Year Count"),
                UnaryPredicateMDXMapping.MDXId("Year ID", m_yearLevel),
                UnaryPredicateMDXMapping.MDXLabel("Year", m_yearLevel)
            );
            // Last picks the final mapping in the list, the one AddNew has just added, so it can
            // also go into timePredicateMappings; year, month and day are collected in that order.
            var yearPred = CollectionMethods.Last(unaryPredicateMappings, null);
            timePredicateMappings.Add(yearPred);
            UnaryPredicateMDXMapping.AddNew(unaryPredicateMappings,
                m_levelDescs, m_month,
                "[Dim_Time.Date].[Month]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("Month Count"),
                UnaryPredicateMDXMapping.MDXId("Month ID", m_monthLevel),
                UnaryPredicateMDXMapping.MDXLabel("Month", m_monthLevel)
            );
            var monthPred = CollectionMethods.Last(unaryPredicateMappings, null);
            timePredicateMappings.Add(monthPred);
            UnaryPredicateMDXMapping.AddNew(unaryPredicateMappings,
                m_levelDescs, m_day,
                "[Dim_Time.Date].[Day]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("Day Count"),
                UnaryPredicateMDXMapping.MDXId("Day ID", m_dayLevel),
                UnaryPredicateMDXMapping.MDXLabel("Day", m_dayLevel)
            );
            var dayPred = CollectionMethods.Last(unaryPredicateMappings, null);
            timePredicateMappings.Add(dayPred);
            // The placeholder maps to the whole Date hierarchy and gets only a one-count column,
            // with no ID or label columns.
            UnaryPredicateMDXMapping.AddNew(unaryPredicateMappings,
                m_levelDescs, m_timePeriodPlaceHolder,
                "[Dim_Time.Date]",
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXOneCount("Year Count")
            );
            // A semicolon-separated pair naming the agent and application dimensions, shared by
            // all three measure mappings below.
            var timeAggregationLevel = "[Dim_Agent];[Dim_Application]";
            // Both call entities map to the same Calls_Answered cube measure name; they differ
            // only in the domain relations set up in InitializeDomain.
            UnaryPredicateMDXMapping.AddNew(unaryPredicateMappings,
                m_levelDescs, m_callAnsweredByApplicationAndTime,
                timeAggregationLevel,
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXMeasure("Count", "Calls_Answered", "")
            );
            UnaryPredicateMDXMapping.AddNew(unaryPredicateMappings,
                m_levelDescs, m_callAnsweredByAgentAndTime,
                timeAggregationLevel,
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXMeasure("Count", "Calls_Answered", "")
            );
            // Talk time follows the same pattern but uses the Talk_Time measure name.
            UnaryPredicateMDXMapping.AddNew(unaryPredicateMappings,
                m_levelDescs, m_talkTime,
                timeAggregationLevel,
                new MDXConstant(true),
                UnaryPredicateMDXMapping.MDXMeasure("Count", "Talk_Time", "")
            );
            // The convertor's levels Year, Month and Day line up one for one with the three time
            // mappings collected above.
            var timeConvertor = new FiscalYearTimeConvertor(new[]
                {TimeLevelEnum.Year, TimeLevelEnum.Month, TimeLevelEnum.Day}, 1);
            // The helper's mappings are appended after the plain entity mappings and before
            // MDXMapping is built, so the mapping receives both groups.
            unaryPredicateMappings.AddRange(m_timeSetupHelper.UnaryPredicateMDXMappings(timePredicateMappings,
                                                                                           timeConvertor));
            // m_mdxMapping is another field of the Engine base, assigned here once the list is
            // complete.
            m_mdxMapping = new MDXMapping("DailyAgentPerformanceDomain", unaryPredicateMappings);
        }
    }
}
