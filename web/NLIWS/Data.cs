/*
 * Turns the natural-language query engine's objects into plain data objects for a service layer,
 * and keeps the engine and per-user state alive between requests. WSEngine is a locked singleton
 * that loads a model and cube, reloads them when the active model path or its file time changes,
 * and hands out WSQuery objects. A Session pairs a query with a result and is stored by a
 * generated id in a static table. WSResult owns a QuestionInspector: selection and drill-down
 * first rewrite its column-value constraints from rows the client picked, then build a new
 * ResultData. ResultData builds one ViewData per group-by, then totals, then details, and each
 * ViewData runs its own report into TableData and graph metadata. QueryData and
 * QueryModificationData capture the editing state of a ReparsingQuery, and ServiceException packs
 * and logs error text.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using Jalrelix.Querying;
using Jalrelix.Logic;
using Jalrelix.MSRDLGeneration;
using Jalrelix.Reports;
using Jalrelix.QueryViewing;
using Jalrelix.Utility;
using Jalrelix.Engines;
using Jalrelix.DemoData;
using Jalrelix.DomainModelling;
using Jalrelix.QuestionSemantics;
using Jalrelix;
using System.IO;

namespace NLIWS
{
    /// <summary>
    /// Client-side description of one result column: whether it is shown, whether it can be drilled
    /// into, its header, its database column name, its data type and its alignment.
    /// </summary>
    public struct ColumnDefinitionData
    {
		#region Instance / Constructor
		/// <summary>
		/// A column already present elsewhere is hidden even when its kind would make it visible.
		/// The CLR type is matched exactly, so types not listed here, such as byte or bool, fall
		/// through to String.
		/// </summary>
		public ColumnDefinitionData(ReportColumn reportColumn, System.Type type, bool isAlreadyPresent)
		{
		    m_visible = IsColumnVisible(reportColumn) && !isAlreadyPresent;
			m_canDrillDown = false;
			// Drill-down is offered only for plottable statistics, the same test ApplyDrillDown
			// applies before drilling. A hidden plottable column still gets CanDrillDown true,
			// with Visible false.
			if (reportColumn.IsOfKind(ColumnKindEnum.PlottableStat))
			{
			    m_canDrillDown = true;
			}

			m_header = reportColumn.Title;
			m_columnName = reportColumn.DbColumnName;
			

			// Example: a decimal column maps to Double, a short to Integer, and a Guid column to
			// String through the final else.
			if ( type.Equals( typeof(string) ) )
			{
				m_dataType = DataTypeEnum.String;
			}
			else if ( type.Equals( typeof(int) ) || type.Equals( typeof(short) ) ||
				type.Equals( typeof(long) ) )
			{
				m_dataType = DataTypeEnum.Integer;
			}
			else if ( type.Equals( typeof(double) ) || type.Equals( typeof(float) ) ||
				type.Equals( typeof(decimal) ) )
			{
				m_dataType = DataTypeEnum.Double;
			}
			else if ( type.Equals( typeof(DateTime) ) )
			{
				m_dataType = DataTypeEnum.Date;
			}
			else
			{
				m_dataType = DataTypeEnum.String;
			}
			
			m_alignment = reportColumn.Alignment;
		}

        /// <summary>
        /// Visible only for data (plottable statistics and aggregated counts) or main description
        /// columns, and never for unprojected data or hidden columns, even when they also carry a
        /// visible kind.
        /// </summary>
        public static bool IsColumnVisible(ReportColumn reportColumn)
        {
            // Example: a column that is both AggregateCount and HiddenField gives true for the
            // first group and false for the exclusion, so the result is false.
            return (
                    reportColumn.IsOfKind(ColumnKindEnum.PlottableStat) ||  
                    reportColumn.IsOfKind(ColumnKindEnum.AggregateCount) ||
                    reportColumn.IsOfKind(ColumnKindEnum.MainDescriptionField)
                   ) &&
                        !reportColumn.IsOfKind(ColumnKindEnum.UnprojectedData) &&
                        !reportColumn.IsOfKind(ColumnKindEnum.HiddenField);
        }
        #endregion

        #region Properties
		public DataTypeEnum DataType
		{
			get{ return m_dataType; }
			set{ m_dataType = value; }
		}

		private DataTypeEnum m_dataType;

		public string ColumnName
		{
			get{ return m_columnName; }
			set{ m_columnName = value; }
		}

		public string Header
		{
			get{ return m_header; }
			set{ m_header = value; }
		}

		public bool Visible
		{
			get{ return m_visible; }
			set{ m_visible = value; }
		}

		public bool CanDrillDown
		{
			get{ return m_canDrillDown; }
			set{ m_canDrillDown = value; }
		}

		public AlignmentEnum Alignment
		{
			get{ return m_alignment; }
			set{ m_alignment = value; }
		}

		private string m_columnName;

		private string m_header;

		private bool m_visible;

		private bool m_canDrillDown;

		private AlignmentEnum m_alignment;
		#endregion
    }

    /// <summary>
    /// Snapshot of a ReparsingQuery around its edit position: the text before and after it, the
    /// suggested modifications, and what the user may pick for the word just before it.
    /// </summary>
    public struct QueryData
    {
        #region Instance / Constructor
        public QueryData(ReparsingQuery query)
        {
            m_editPosition = query.EditPosition;
            m_count = query.Count;
            m_beforeSurfaceForm = query.SurfaceFormBeforeEditPosition;
            m_afterSurfaceForm = query.SurfaceFormAfterEditPosition;

            // Modifications are wrapped one by one, in the order the query returns them.
            m_queryModifications = new List<QueryModificationData>();
            foreach (QueryModification qm in query.Modifications())
            {
                m_queryModifications.Add(new QueryModificationData(qm));
            }

            m_shouldUserSelectParameters = query.ShouldUserSelectParameters;
            m_parameters = new List<SimpleExpressionData>();
            // OneBeforeEditWord is read only when at least one word precedes the edit position, so
            // at position 0 Parameters stays an empty list.
            if (m_editPosition > 0)
            {
                foreach (QueryParameter p in query.OneBeforeEditWord.QueryParameters)
                {
                    m_parameters.Add(new SimpleExpressionData(p));
                }
            }

            m_shouldUserSelectInstance = query.ShouldUserSelectInstance;
            m_canUserSetInstanceFilter = query.CanUserSetInstanceFilter;
            // Default of no columns and an always-true filter, so InstanceSelectionParameterData
            // is set even when no word can be filtered.
            m_instanceSelectionParameterData = new InstanceSelectionParameterData(new ReportColumn[0], TrueFormula.GetInstance());
            if (m_editPosition > 0)
            {
                Word wordBeforeEditPosition = query.OneBeforeEditWord;
                if (wordBeforeEditPosition.CanBeFiltered)
                {
                    // The report is built with an always-true formula only to obtain its columns;
                    // the word's current filter is passed separately so the existing filter values
                    // can be shown.
                    Report report = wordBeforeEditPosition.Report(TrueFormula.GetInstance());
                    m_instanceSelectionParameterData = new InstanceSelectionParameterData(report.ReportColumns, wordBeforeEditPosition.FilterFormula);
                    foreach (SimpleExpressionData data in m_instanceSelectionParameterData.Parameters)
                    {
                        // Example with entity noun "Customer": title "Customer" gives "that
                        // is...", title "Customer Region" gives "whose region is...", title "City"
                        // gives "whose city is...". Matching ignores case, and the prefix is cut
                        // by the noun's length.
                        string relativeClause = "whose " + data.Title.ToLower() + " is...";
                        if (wordBeforeEditPosition.Entity.Noun != null &&
                            data.Title.ToLower().Equals(wordBeforeEditPosition.Entity.Noun.ToLower()))
                        {
                            relativeClause = "that is...";
                        }
                        else if (wordBeforeEditPosition.Entity.Noun != null &&
                            data.Title.ToLower().StartsWith(wordBeforeEditPosition.Entity.Noun.ToLower()))
                        {
                            relativeClause = "whose " + data.Title.Substring(wordBeforeEditPosition.Entity.Noun.Length).Trim().ToLower() + " is...";
                        }
                        // The clause is set on each parameter object held by the instance
                        // selection data, so it is visible through
                        // InstanceSelectionParameterData.Parameters.
                        data.RelativeClause = relativeClause;
                    }
                }
            }
            // Starts empty; the constructor does not fill it from the query.
            m_session = "";
        }
        #endregion

        #region Properties
        public int EditPosition
        {
            get { return m_editPosition; }
            set { m_editPosition = value; }
        }

        public int Count
        {
            get { return m_count; }
            set { m_count = value; }
        }

        public string BeforeSurfaceForm
        {
            get { return m_beforeSurfaceForm; }
            set { m_beforeSurfaceForm = value; }
        }

        public string AfterSurfaceForm
        {
            get { return m_afterSurfaceForm; }
            set { m_afterSurfaceForm = value; }
        }

        public List<QueryModificationData> QueryModifications
        {
            get { return m_queryModifications; }
            set { m_queryModifications = value; }
        }

        public bool ShouldUserSelectParameters
        {
            get { return m_shouldUserSelectParameters; }
            set { m_shouldUserSelectParameters = value; }
        }

        public List<SimpleExpressionData> Parameters
        {
            get { return m_parameters; }
            set { m_parameters = value; }
        }

        public bool ShouldUserSelectInstance
        {
            get { return m_shouldUserSelectInstance; }
            set { m_shouldUserSelectInstance = value; }
        }

        public bool CanUserSetInstanceFilter
        {
            get { return m_canUserSetInstanceFilter; }
            set { m_canUserSetInstanceFilter = value; }
        }

        public InstanceSelectionParameterData InstanceSelectionParameterData
        {
            get { return m_instanceSelectionParameterData; }
            set { m_instanceSelectionParameterData = value; }
        }

        public string Session
        {
            get { return m_session; }
            set { m_session = value; }
        }

        private int m_editPosition;

        private int m_count;

        private string m_beforeSurfaceForm;

        private string m_afterSurfaceForm;

        private List<QueryModificationData> m_queryModifications;

        private bool m_shouldUserSelectParameters;

        private List<SimpleExpressionData> m_parameters;

        private bool m_shouldUserSelectInstance;

        private bool m_canUserSetInstanceFilter;

        private InstanceSelectionParameterData m_instanceSelectionParameterData;

        private string m_session;
        #endregion
    }

    /// <summary>
    /// One suggested edit. The adjusted query is split into the text before, at and after the
    /// replacement, and the replacement itself is split at the new edit position.
    /// </summary>
    public struct QueryModificationData
    {
        #region Instance / Constructor
        public QueryModificationData(QueryModification queryModification)
        {
            m_adjustedQueryBeforeReplacementSurfaceForm = queryModification.AdjustedQueryBeforeReplacementSurfaceForm;
            m_adjustedQueryReplacementSurfaceForm = queryModification.AdjustedQueryReplacementSurfaceForm;
            m_adjustedQueryAfterReplacementSurfaceForm = queryModification.AdjustedQueryAfterReplacementSurfaceForm;
            // Category comes from the replacement word and is an empty string when there is no
            // replacement.
            if (queryModification.Replacement != null)
            {
                m_category = queryModification.Replacement.Category;
            }
            else
            {
                m_category = "";
            }
            m_adjustedReplacementSurfaceForm = queryModification.AdjustedReplacementBeforeNewEditPositionSurfaceForm;
            m_adjustedAfterReplacementSurfaceForm = queryModification.AdjustedReplacementAfterNewEditPositionSurfaceForm;
            // A deletion is recognised only by the replacement text being exactly "<deletion>". It
            // then gets the "Deletions" category, whatever category the replacement had.
            m_isDeletion = m_adjustedReplacementSurfaceForm == "<deletion>";
            if (m_isDeletion)
            {
                m_category = "Deletions";
            }
        }
        #endregion

        #region Properties
        public string AdjustedQueryBeforeReplacementSurfaceForm
        {
            get { return m_adjustedQueryBeforeReplacementSurfaceForm; }
            set { m_adjustedQueryBeforeReplacementSurfaceForm = value; }
        }

        public string AdjustedQueryReplacementSurfaceForm
        {
            get { return m_adjustedQueryReplacementSurfaceForm; }
            set { m_adjustedQueryReplacementSurfaceForm = value; }
        }

        public string AdjustedQueryAfterReplacementSurfaceForm
        {
            get { return m_adjustedQueryAfterReplacementSurfaceForm; }
            set { m_adjustedQueryAfterReplacementSurfaceForm = value; }
        }

        public string Category
        {
            get { return m_category; }
            set { m_category = value; }
        }

        public string AdjustedReplacementSurfaceForm
        {
            get { return m_adjustedReplacementSurfaceForm; }
            set { m_adjustedReplacementSurfaceForm = value; }
        }

        public string AdjustedAfterReplacementSurfaceForm
        {
            get { return m_adjustedAfterReplacementSurfaceForm; }
            set { m_adjustedAfterReplacementSurfaceForm = value; }
        }

        public bool IsDeletion
        {
            get { return m_isDeletion; }
            set { m_isDeletion = value; }
        }

        private string m_adjustedQueryBeforeReplacementSurfaceForm;

        private string m_adjustedQueryReplacementSurfaceForm;

        private string m_adjustedQueryAfterReplacementSurfaceForm;

        private string m_category;

        private string m_adjustedReplacementSurfaceForm;

        private string m_adjustedAfterReplacementSurfaceForm;

        private bool m_isDeletion;
        #endregion
    }

    /// <summary>
    /// Process-wide holder of the loaded engine. GetInstance and CreateQuery lock the same type
    /// object, so creating the instance and any reload run one at a time.
    /// </summary>
    public class WSEngine
    {
        #region Instance / Constructor
        public static WSEngine GetInstance()
        {
            // The first call builds the instance inside the lock, and that loads the engine. Later
            // calls only read the field.
            lock (typeof(WSEngine))
            {
                if (m_instance == null)
                {
                    m_instance = new WSEngine();
                }
            }

            return m_instance;
        }
        #endregion

        #region Implementation
        private WSEngine()
        {
            LoadEngine();
        }

        /// <summary>
        /// The write time is read before the model is loaded. If the file changes during the load,
        /// the next staleness check sees a newer time and loads again. The cube is merged into the
        /// model by ModelBuilder.Update before the engine is built from the model.
        /// </summary>
        private void LoadEngine()
        {
            m_engineTime = File.GetLastWriteTime(NLIConfig.GetInstance().GetActiveModelPath());
            m_engineName = NLIConfig.GetInstance().GetActiveModelPath();
            Model model = Model.Load(NLIConfig.GetInstance().GetActiveModelPath());
            Cube cube = Cube.Load(NLIConfig.GetInstance().GetActiveCubePath());
            ModelBuilder.Update(model, cube);

            m_engine = new XmlSetup(model);
        }

        /// <summary>
        /// Stale when no engine has been built, when the configured model path differs from the
        /// loaded one, or when the model file is newer than at load time. Only the model file's
        /// time is checked, not the cube's.
        /// </summary>
        private bool IsEngineOutOfDate()
        {
            return m_engine == null ||
                !m_engineName.Equals( NLIConfig.GetInstance().GetActiveModelPath() ) ||
                File.GetLastWriteTime(NLIConfig.GetInstance().GetActiveModelPath()) > m_engineTime;
        }

        /// <summary>
        /// Staleness is checked and the engine reloaded under the lock, so two callers cannot both
        /// reload. Each query keeps the engine that was current when it was created; a later reload
        /// does not change queries already handed out.
        /// </summary>
        public WSQuery CreateQuery()
        {
            lock (typeof(WSEngine)) {
                if (IsEngineOutOfDate())
                {
                    LoadEngine();
                }

                WSQuery query = new WSQuery(m_engine);
                return query;
            }
        }

        /// <summary>
        /// Engine the queries are built on, replaced on reload.
        /// </summary>
        private Engine m_engine;

        /// <summary>
        /// Model path the engine was loaded from, compared with the configured path to detect a
        /// switch of model.
        /// </summary>
        private string m_engineName;

        /// <summary>
        /// Model file write time recorded at load, compared with the file's current time to detect
        /// an edit.
        /// </summary>
        private DateTime m_engineTime;

        private static WSEngine m_instance;
        #endregion
    }

    /// <summary>
    /// One table row turned into display items, one per column definition.
    /// </summary>
    public class RowData
    {
        #region Instance / Constructor
        public RowData()
        {
        }

        /// <summary>
        /// Each value is looked up by the column's database name, so every ColumnName must exist in
        /// the row's table. The counter i runs over all columns, hidden ones too, so an item's
        /// index equals its column position. DBNull becomes null before formatting.
        /// </summary>
        public RowData(DataRow row, List<string> formats, List<ColumnDefinitionData> columns )
        {
            int i = 0;
            m_items = new List<ItemData>();

            foreach(ColumnDefinitionData col in columns)
            {
                object obj = row[col.ColumnName];

                if ( obj == DBNull.Value )
                {
                    obj = null;
                }

				// formats must have one entry per column, in column order. A null format, or a
				// value that cannot be formatted, means plain ToString, with an empty string for
				// database nulls.
				string format = formats[i];
				string itemText;
				if(format != null && obj is IFormattable)
				{
					// Example: format "N2" with the double 1234.5 gives "1,234.50" under an en-US
					// current culture; the server's current culture decides the separators.
					itemText = ((IFormattable) obj).ToString(format, System.Globalization.CultureInfo.CurrentCulture);
				}
				else
				{
					itemText = (obj == null ? "" : obj.ToString());
				}
    
                // Each item keeps its column position, its raw value, with null for database
                // nulls, and its display text.
                m_items.Add(new ItemData(i, obj, itemText));

				++i;
            }
        }
        #endregion

        #region Properties
        public List<ItemData> Items
        {
            get{ return m_items; }
            set{ m_items = value; }
        }

        private List<ItemData> m_items;
        #endregion
    }

    /// <summary>
    /// One view of a result: a group-by breakdown, the grand total, or the details. It holds the
    /// executed table, graph metadata, a label and the chosen visualization.
    /// </summary>
    public class ViewData
    {
        #region Instance / Constructor
        public ViewData()
        {
        }

        /// <summary>
        /// Runs the referent's report on the engine right away, so building a view issues a query.
        /// ResultData passes null selections for group-by and total views.
        /// </summary>
        public ViewData(int index, QuestionInspector questionInspector,
            IEnumerable<IDictionary<string, object>> selections, Engine engine, Referent referent)
        {
            DataSet dataSet = new DataSet();
            Report report = questionInspector.Report(referent);
            dataSet = engine.Execute(report, true, false);

            List<ReportColumn> reportColumns = new List<ReportColumn>();
            reportColumns.AddRange( questionInspector.ReportColumns(referent) );

            m_table = new TableData(dataSet, reportColumns, selections);

            m_addDimension = false;
            m_index = index;

            GraphInfo graphInfo = questionInspector.GraphInfo(referent);

            // Graphs are allowed only when there is at least one axis and at least one value. A
            // view that allows graphs starts as a column chart, any other as a table.
            m_areGraphsAllowed = !(graphInfo.GraphAxisInfos.IsEmpty() || graphInfo.GraphValueInfos.IsEmpty());
            if (m_areGraphsAllowed)
            {
                m_visualization = VisualizationEnum.ColumnChart;
            }
            else
            {
                m_visualization = VisualizationEnum.Table;
            }

            // Example: graph label "Sales" with constraint string "Region East" gives "Sales for
            // Region East". A null or empty constraint leaves the label unchanged.
            m_label = graphInfo.Label;
            string constraintString = questionInspector.ConstraintString(referent);
            if (constraintString != null && constraintString.Length > 0)
            {
                m_label += " for " + constraintString;
            }

            // Axes and values store column ordinals from the first result table, so every column
            // name they reference must be in that table.
            foreach (GraphAxisInfo graphAxisInfo in graphInfo.GraphAxisInfos)
            {
                m_graphAxis.Add(new GraphAxisData(graphAxisInfo, dataSet.Tables[0].Columns));
            }

            foreach (GraphValueInfo graphValueInfo in graphInfo.GraphValueInfos)
            {
                m_graphValues.Add(new GraphValueData(graphValueInfo, dataSet.Tables[0].Columns));
            }
        }
        #endregion

        #region Properties
        public TableData Table
        {
            get{ return m_table; }
            set{ m_table = value; }
        }

        private TableData m_table;

        public bool AddDimension
        {
            get { return m_addDimension; }
            set { m_addDimension = value; }
        }

        private bool m_addDimension;

        public int Index
        {
			get{ return m_index; }
			set{ m_index = value; }
        }

        private int m_index;

        public VisualizationEnum Visualization
        {
            get { return m_visualization; }
            set { m_visualization = value; }
        }

        private VisualizationEnum m_visualization;

		public string Label
		{
			get{ return m_label; }
			set{ m_label = value; }
		}

		private string m_label;

        public bool AreGraphsAllowed
        {
            get { return m_areGraphsAllowed; }
            set { m_areGraphsAllowed = value; }
        }

        private bool m_areGraphsAllowed;

		public List<GraphAxisData> GraphAxis
		{
			get{ return m_graphAxis; }
			set{ m_graphAxis = value; }
		}

		/// <summary>
		/// Initialised here so that views made with the parameterless constructor also have empty,
		/// non-null lists.
		/// </summary>
		private List<GraphAxisData> m_graphAxis = new List<GraphAxisData>();


		public List<GraphValueData> GraphValues
		{
			get{ return m_graphValues; }
			set{ m_graphValues = value; }
		}

		private List<GraphValueData> m_graphValues = new List<GraphValueData>();
        #endregion // Properties
    }

    /// <summary>
    /// A graph axis given by column ordinals: one or more id columns, in the order of the axis
    /// info, plus one column holding the label text.
    /// </summary>
    public class GraphAxisData
    {
        #region Instance / Constructor
        public GraphAxisData()
        {
        }

        /// <summary>
        /// Ordinals are looked up by database column name in the executed table's columns, so each
        /// named column must be present there.
        /// </summary>
        public GraphAxisData(GraphAxisInfo graphAxisInfo, DataColumnCollection columns)
        {
            foreach (String idDbColumnName in graphAxisInfo.IdDbColumnNames)
            {
                m_idColumnIndexes.Add(columns[idDbColumnName].Ordinal);
            }

            m_labelColumnIndex = columns[graphAxisInfo.LabelDbColumnName].Ordinal;
            m_label = graphAxisInfo.Label;
        }
        #endregion // Instance / Constructor

        #region Properties
		public List<int> IdColumnIndexes
		{
			get{ return m_idColumnIndexes; }
			set{ m_idColumnIndexes = value; }
		}

		public int LabelColumnIndex
		{
			get{ return m_labelColumnIndex; }
			set{ m_labelColumnIndex = value; }
		}

		public string Label
		{
			get{ return m_label; }
			set{ m_label = value; }
		}

		private List<int> m_idColumnIndexes = new List<int>();

		private int m_labelColumnIndex;

		private string m_label;
        #endregion // Properties
    }

    /// <summary>
    /// Full answer to a question. View indexes run over group-bys first, then totals, then details:
    /// with two group-bys the indexes are 0 and 1, totals 2, details 3. GetReferentByIndex relies
    /// on the same order.
    /// </summary>
    public class ResultData
    {
        #region Instance / Constructor
        public ResultData()
        {
        }

        public ResultData(QuestionInspector questionInspector, IEnumerable<IDictionary<string, object>> selections, Engine engine)
        {
            int viewIndex = 0;
            m_groupBys = new List<ViewData>();
            // Each group-by view, the totals view and the details view executes its own report, so
            // one ResultData runs two queries plus one per group-by.
            foreach (Referent groupByReferent in questionInspector.GroupByReferents)
            {
                m_groupBys.Add(new ViewData(viewIndex++, questionInspector, null, engine, groupByReferent));
            }
            m_totals = new ViewData(viewIndex++, questionInspector, null, engine, questionInspector.GrandTotalReferent);
            m_details = new ViewData(viewIndex++, questionInspector, selections, engine, questionInspector.TopicReferent);

            // Second pass that marks rows as selected. Each row of each group-by table is turned
            // into logical column values and tested against the constraints already on the
            // inspector. This is how selections added by ApplySelection or ApplyDrillDown come
            // back as SelectedIndexes. Position i must follow GroupByReferents in the same order
            // as the first loop.
            int i = 0;
            foreach (Referent groupByReferent in questionInspector.GroupByReferents)
            {
                int j = 0;
                TableData table = m_groupBys[i].Table;
                foreach (RowData row in table.Rows)
                {
                    List<ItemData> items = row.Items;
                    IDictionary<string, object> itemsSelection = TableData.SelectionToLogicalColumnNameSelection(table.RowToColumnValues(items), groupByReferent);

                    // HACK: this needs to return true/false, but the predicate can't express that information
                    if (questionInspector.SatisfiesColumnValueConstraint(groupByReferent, itemsSelection))
                    {
                        m_groupBys[i].Table.SelectedIndexes.Add(j);
                    }
                    ++j;
                }

                ++i;
            }

            // When any group-by exists the details view is shown as a table; the totals view is
            // always a table.
            if (CollectionMethods.Count(questionInspector.GroupByReferents) > 0)
            {
                m_details.Visualization = VisualizationEnum.Table;
            }
            m_totals.Visualization = VisualizationEnum.Table;
            m_session = "";
        }
        #endregion // Instance / Constructor

        #region Implementation
        /// <summary>
        /// Inverse of the constructor's index order. Example with two group-bys: 0 and 1 give those
        /// group-bys, 2 gives the grand total, and any other value, such as 3, 7 or -1, gives the
        /// topic referent.
        /// </summary>
        internal static Referent GetReferentByIndex(QuestionInspector questionInspector, int referentIndex)
        {
            int viewIndex = 0;
            foreach (Referent groupByReferent in questionInspector.GroupByReferents)
            {
                if (viewIndex++ == referentIndex)
                {
                    return groupByReferent;
                }
            }
            if (viewIndex++ == referentIndex)
            {
                return questionInspector.GrandTotalReferent;
            }
            return questionInspector.TopicReferent;
        }
        #endregion // Implementation

        #region Properties
		public ViewData Totals
		{
			get{ return m_totals; }
			set{ m_totals = value; }
		}

		private ViewData m_totals = null;

		public ViewData Details
		{
			get{ return m_details; }
			set{ m_details = value; }
		}

		private ViewData m_details = null;

		public List<ViewData> GroupBys
		{
			get{ return m_groupBys; }
			set{ m_groupBys = value; }
		}

		private List<ViewData> m_groupBys = null;

        public string Session
        {
            get { return m_session; }
            set { m_session = value; }
        }

        string m_session;
        #endregion // Properties
    }

    /// <summary>
    /// Per-client state: a query, its latest result and an id. Copies are stored by id in a static
    /// table so that a later request can restore them.
    /// </summary>
    public struct Session
    {
        #region Instance / Constructor
        /// <summary>
        /// A known id replaces the whole struct with the stored copy. Any other string starts a new
        /// session with a fresh query and a new GUID id. A null string makes Hashtable.ContainsKey
        /// throw ArgumentNullException.
        /// </summary>
        public Session(string sessionData, ApplicationData applicationData)
        {
            if (m_serializedSessionData.ContainsKey(sessionData))
            {
                this = (Session)m_serializedSessionData[sessionData];
                return;
            }

            m_query = applicationData.m_engine.CreateQuery();
            m_result = null;
            m_sessionId = Guid.NewGuid().ToString();
        }
        #endregion // Instance / Constructor

        #region Public Operations
        #region Serialization
        /// <summary>
        /// Stores a copy of this struct under its id and returns the id for the client to send
        /// back. Since Session is a struct, field changes made after this call are kept only if
        /// Serialize is called again. The query and result objects themselves are shared by
        /// reference.
        /// </summary>
        public string Serialize()
        {
            lock (m_serializedSessionData.SyncRoot)
            {
                m_serializedSessionData[m_sessionId] = this;
            }
            return m_sessionId;
        }
        #endregion // Serialization
        #endregion // Public Operations

        #region Class Variables
        static System.Collections.Hashtable m_serializedSessionData = new System.Collections.Hashtable();

        // Instance Variables
        public WSQuery m_query;

        public WSResult m_result;

        public string m_sessionId;
        #endregion // Class Variables
    }

    /// <summary>
    /// Holds the question inspector and engine taken from a query. Selection and drill-down change
    /// the inspector in place, so later results reflect the constraints they add.
    /// </summary>
    public class WSResult
    {
        public WSResult(WSQuery query)
        {
            m_questionInspector = query.QuestionInspector;
            m_engine = query.Engine;
        }

        public ResultData GetResultData()
        {
            // A fresh result with no selections passed in; rows can still come back selected from
            // constraints already on the inspector.
            ResultData result = new ResultData(m_questionInspector, null, m_engine);
            return result;
        }

        /// <summary>
        /// Rebuilds the constraints of every group-by from the rows the client selected, then runs
        /// the question again. descriptor.GroupBys must line up by position with the inspector's
        /// GroupByReferents.
        /// </summary>
        public ResultData ApplySelection(ResultData descriptor, int groupByIndex_UNUSED)
        {
            int i = 0;
            foreach (Referent groupByReferent in m_questionInspector.GroupByReferents)
            {
                // Clearing first makes the client's selection replace earlier constraints instead
                // of adding to them. Each selected row adds one constraint.
                m_questionInspector.ClearColumnValueConstraints(groupByReferent);
                TableData table = descriptor.GroupBys[i].Table;
                foreach (int selectedIndex in table.SelectedIndexes)
                {
                    List<ItemData> items = table.Rows[selectedIndex].Items;
                    m_questionInspector.AddColumnValueConstraint(groupByReferent, TableData.SelectionToLogicalColumnNameSelection(table.RowToColumnValues(items), groupByReferent));
                }

                ++i;
            }

            // HACK: database connection should not be part of the ResultData
            ResultData result = new ResultData(m_questionInspector, null, m_engine);
            // The client's visualization choices carry over. For each group-by, a view whose graph
            // availability changed is reset to that availability's default; otherwise the client's
            // choice is kept. Example: a view that was table-only and now allows graphs becomes a
            // column chart.
            result.Details.Visualization = descriptor.Details.Visualization;
            for (i = 0; i < result.GroupBys.Count; i++)
            {
                ViewData target = result.GroupBys[i];
                ViewData source = descriptor.GroupBys[i];
                if (!source.AreGraphsAllowed && target.AreGraphsAllowed)
                {
                    target.Visualization = VisualizationEnum.ColumnChart;
                }
                else if (source.AreGraphsAllowed && !target.AreGraphsAllowed)
                {
                    target.Visualization = VisualizationEnum.Table;
                }
                else
                {
                    target.Visualization = source.Visualization;
                }
            }

            return result;
        }

        /// <summary>
        /// Drills into one cell. viewIndex is mapped to a referent with the ResultData index order,
        /// columnName is a database column name, and rowIndex -1 means no particular row.
        /// </summary>
        public ResultData ApplyDrillDown(ResultData descriptor, int viewIndex, string columnName, int rowIndex)
        {
            Referent referent = ResultData.GetReferentByIndex(m_questionInspector, viewIndex);
            bool isDetails = referent.Equals(m_questionInspector.TopicReferent);
            
            IEnumerable<ReportColumn> reportColumns = m_questionInspector.ReportColumns(referent);
            var reportColumn = ReportColumn.FindByDbColumnName(reportColumns, columnName);
            QuestionInspector previousInspector = m_questionInspector;
            // Only plottable statistics can be drilled into (matching CanDrillDown in
            // ColumnDefinitionData); any other column just rebuilds the current result unchanged.
            if (!reportColumn.IsOfKind(ColumnKindEnum.PlottableStat))
            {
                return new ResultData(m_questionInspector, null, m_engine);
            }
            QuestionInspector result = m_questionInspector.DrillDown(referent, reportColumn.Referent);
            // Null when the column aggregates no child level: the current inspector is kept.
            if (result != null)
            {
                m_questionInspector = result;
            }

            // Constraints are rebuilt for every group-by of the inspector now in use, which may be
            // a new inspector after drilling. Clicking a details row constrains every group-by to
            // that row's values.
            foreach (Referent groupByReferent in m_questionInspector.GroupByReferents)
            {
                m_questionInspector.ClearColumnValueConstraints(groupByReferent);
                if (isDetails && rowIndex != -1)
                {
                    TableData table = descriptor.Details.Table;
                    List<ItemData> items = table.Rows[rowIndex].Items;
                    m_questionInspector.AddColumnValueConstraint(groupByReferent, TableData.SelectionToLogicalColumnNameSelection(table.RowToColumnValues(items), groupByReferent));
                }
                else
                {
                    // The group-by's position in the previous inspector is used because the
                    // descriptor was built from it. A negative result leaves a group-by that is
                    // new after drilling without constraints.
                    int index = previousInspector.GroupByReferents.Find(groupByReferent);
                    if (index >= 0)
                    {
                        TableData table = descriptor.GroupBys[index].Table;
                        List<int> indexes;
                        // In the drilled view a clicked row replaces that view's selection; other
                        // group-bys keep the rows the client had selected.
                        if (groupByReferent.Equals(referent) && rowIndex != -1)
                        {
                            indexes = new List<int>();
                            indexes.Add(rowIndex);
                        }
                        else
                        {
                            indexes = table.SelectedIndexes;
                        }
                        foreach (int selectedIndex in indexes)
                        {
                            List<ItemData> items = table.Rows[selectedIndex].Items;
                            m_questionInspector.AddColumnValueConstraint(groupByReferent, TableData.SelectionToLogicalColumnNameSelection(table.RowToColumnValues(items), groupByReferent));
                        }
                    }
                }
            }

            // HACK: database connection should not be part of the ResultData
            return new ResultData(m_questionInspector, null, m_engine);
        }

        QuestionInspector m_questionInspector;

        Engine m_engine;
    }

    /// <summary>
    /// Error sent to the service caller. The message wraps the user message, title and detail in
    /// tags; for example, title "Error" and message "No data" give "&lt;UserMessage&gt;No
    /// data&lt;UserMessage&gt;&lt;Title&gt;Error&lt;Title&gt;&lt;Detail&gt;...&lt;Detail&gt;".
    /// </summary>
    public class ServiceException : Exception
    {
        static ILogger m_logger = LoggerProvider.GetLogger("WebServiceException");

        /// <summary>
        /// Flattens the inner exception into its message followed by its stack trace on a new line;
        /// detail must not be null.
        /// </summary>
        public ServiceException( string title, string message, Exception detail ) : this( title, message, detail.Message + "\n" + detail.StackTrace) { }

        public ServiceException( string title, string message, string detail ) : base(
            "<UserMessage>" + message + "<UserMessage>"
            + "<Title>" + title + "<Title>"
            + "<Detail>" + detail + "<Detail>"
        )
        {
            // Logs each part at error level every time one is constructed, whether or not it is
            // thrown.
            m_logger.Error("WebServiceException: ");
            m_logger.Error("title:   " + title);
            m_logger.Error("message: " + message);
            m_logger.Error("detail:  " + detail);

        }
    }
}
