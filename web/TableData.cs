/*
 * Builds a grid model from the first table of a DataSet: columns, formatted rows and the indexes
 * of selected rows, keeping only data columns that have a matching report column. A selection is a
 * dictionary keyed by database column name. A row is selected when it matches every key of at
 * least one selection, with DBNull and null treated as equal. GetSelections turns the selected
 * rows back into such dictionaries, and the static helpers translate their keys between database
 * column names and logical column names for a referent.
 */
using System.Collections.Generic;
using System;
using System.Data;
using Jalrelix.Utility;
using Jalrelix.Logic;
using Jalrelix.Reports;
using NLIWS;

public class TableData
{
    #region Members

    private static ILogger m_logger = LoggerProvider.GetLogger("TableData");
    private List<ColumnDefinitionData> m_columns;
    private List<RowData> m_rows;
    private List<int> m_selectedIndexes;

    #endregion Members

    #region Properties

    public List<ColumnDefinitionData> Columns
    {
        get { return m_columns; }
        set { m_columns = value; }
    }
    public List<RowData> Rows
    {
        get { return m_rows; }
        set { m_rows = value; }
    }

    public List<int> SelectedIndexes
    {
        get { return m_selectedIndexes; }
        set { m_selectedIndexes = value; }
    }

    #endregion

    public TableData()
    {
    }

    public TableData(DataSet dataSet, IEnumerable<ReportColumn> reportColumns, IEnumerable<IDictionary<string, object>> selections)
	{
        DatabaseMethods.ShowDataSet(dataSet);
        DataTable dataTable = dataSet.Tables[0];
        m_columns = new List<ColumnDefinitionData>();

        // Titles already used by earlier columns; a column whose title is already in the set is
        // flagged when it is created, so with two columns titled "Amount" only the second gets
        // true.
        var titleSet = new Set<string>();
        
        // will be same length as m_columns and used as an index to grab the
        // column format.
        var formats = new List<string>();

        foreach (DataColumn dataColumn in dataTable.Columns)
        {
            // The first report column with the same database name wins; a data column with no
            // match is skipped, so m_columns and formats can be shorter than the table's column
            // list.
            foreach (ReportColumn reportColumn in reportColumns)
            {
                if (reportColumn.DbColumnName == dataColumn.ColumnName)
                {
                    m_columns.Add(new ColumnDefinitionData(reportColumn, dataColumn.DataType, titleSet.Contains(reportColumn.Title)));
                    titleSet.Add(reportColumn.Title);
                    formats.Add(reportColumn.Format);
                    break;
                }
            }

        }

        m_selectedIndexes = new List<int>();
        m_rows = new List<RowData>();

        int nn = 0;
        // A missing or non-numeric MaxRows setting makes int.Parse throw here.
        int maxRows = int.Parse(System.Configuration.ConfigurationManager.AppSettings["MaxRows"]);
        for (int i = 0; i < dataTable.Rows.Count; i++)
		{
            DataRow dataRow = dataTable.Rows[i];
            RowData rowData = new RowData(dataRow, formats, m_columns);
            m_rows.Add(rowData);
            
			// nn equals i at this point, so each stored index points into m_rows.
			if( IsRowSelected(dataRow, selections) )
			    m_selectedIndexes.Add(nn);
            // nn is compared before it is incremented, so with MaxRows 2 the rows at indexes 0 to
            // 3 are added and checked for selection before the constructor returns.
            if( nn++ > maxRows )
                return;
		}
    }

    private bool IsRowSelected(List<ItemData> dataRow, IEnumerable<IDictionary<string,object>> selections)
    {
        if (selections == null)
            return false;

        foreach (var selection in selections)
        {
            if (DoesRowMatchSelection(dataRow, selection))
                return true;
        }
        return false;
    }

    private bool DoesRowMatchSelection(List<ItemData> dataRow, IDictionary<string, object> selection)
    {
        foreach (ItemData item in dataRow)
        {
            // item.Idx indexes m_columns, and the selection must contain each column's name or the
            // dictionary lookup throws.
            ColumnDefinitionData column = m_columns[item.Idx];
            // currently selections expect ReportColumn names
            var columnName = column.ColumnName;
            var selectionValue = (selection[columnName] == DBNull.Value) ? null : selection[columnName];
            if (!object.Equals(item.Value, selectionValue))
                return false;
        }
        return true;
    }

    #region From engine.innerresult

    // will cause the ui to highlight all rows that match by the following algorithm:
    // for each record
    //    for each criteria
    //       if the record matches the criteria, then match this row and stop checking       
    private static bool IsRowSelected(DataRow dataRow, IEnumerable<IDictionary<string, object>> selections)
    {
        if (selections == null)
            return false;

        foreach (var selection in selections)
        {
            if (DoesRowMatchSelection(dataRow, selection))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Only the keys of the selection are checked, so an empty selection matches any row; both
    /// sides map DBNull to null, so a null criterion matches a DBNull cell.
    /// </summary>
    private static bool DoesRowMatchSelection(DataRow dataRow, IDictionary<string, object> selection)
    {
        // for each column in the selection
        //     if that column's value does not equal the criteria value, this row is not a match


        foreach (string columnName in selection.Keys)
        {
            // The DataRow indexer throws when the selection names a column that the table does not
            // have.
            object dataRowValue = (dataRow[columnName] == DBNull.Value) ? null : dataRow[columnName];
            var selectedValue = (selection[columnName] == DBNull.Value) ? null : selection[columnName];
            
            if( !object.Equals(dataRowValue, selectedValue))
            {
                return false;
            }
        }
        return true;
    }
    #endregion //from engine.innerresult


    /// <summary>
    /// Produces one dictionary per selected index, in the order the indexes were stored.
    /// </summary>
    internal IEnumerable<IDictionary<string, object>> GetSelections()
    {
        var selections = new List<IDictionary<string, object>>();
        foreach (var selIndex in m_selectedIndexes)
        {

            var rowItems = m_rows[selIndex].Items;
            
            selections.Add(RowToColumnValues(rowItems));
        }
        return selections;
    }

    /// <summary>
    /// Assumes rowItems is in the same order as m_columns and at least as long, since item i is
    /// paired with column i; null values become DBNull.Value, the reverse of the DBNull-to-null
    /// mapping used when matching.
    /// </summary>
    internal IDictionary<string, object> RowToColumnValues(List<ItemData> rowItems)
    {
        var selection = new Dictionary<string, object>();
        for (int i = 0; i < m_columns.Count; i++)
        {
            var column = m_columns[i];
            var columnName = column.ColumnName;
            selection[columnName] = (rowItems[i].Value != null) ? rowItems[i].Value : DBNull.Value;
        }
        return selection;
    }

    internal static IDictionary<string, object> SelectionToLogicalColumnNameSelection(IDictionary<string, object> selection, Referent referent)
    {
        return ReportColumn.DbColumnNameValuesToLogicalColumnNameValues(referent, selection);
    }

    internal static IEnumerable<IDictionary<string, object>> SelectionsToLogicalColumnNameSelections(IEnumerable<IDictionary<string, object>> selections, Referent referent)
    {
        var res = new List<IDictionary<string, object>>();
        foreach (var selection in selections)
        {
            res.Add(SelectionToLogicalColumnNameSelection(selection, referent));
        }
        return res;
    }

    /// <summary>
    /// Each logical key is mapped to its database column name for the referent; if two keys map to
    /// the same name, the later one overwrites the earlier value.
    /// </summary>
    internal static IDictionary<string, object> LogicalColumnNameSelectionToSelection(IDictionary<string, object> logicalColumnNameSelection, Referent referent)
    {
        var selection = new Dictionary<string, object>();
        foreach (var key in logicalColumnNameSelection.Keys)
        {
            var dbColumnName = ReportColumn.ReferentAndLogicalColumnNameToDbColumnName(referent, key);
            selection[dbColumnName] = logicalColumnNameSelection[key];
        }
        return selection;
    }

    internal static IEnumerable<IDictionary<string, object>> LogicalColumnNameSelectionsToSelections(IEnumerable<IDictionary<string, object>> selections, Referent referent)
    {
        var res = new List<IDictionary<string, object>>();
        foreach (var selection in selections)
        {
            res.Add(LogicalColumnNameSelectionToSelection(selection, referent));
        }
        return res;
    }
}
