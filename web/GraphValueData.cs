using System.Data;
using Jalrelix.QueryViewing;

/// <summary>
/// Describes one plotted value. It points to its data column by position, not by name.
/// </summary>
public class GraphValueData
{
    private int m_valueColumnIndex;
    private string m_label;
    private string m_unitsString;
    
    // This marks values that actually should be represented as markers of a particular height,
    // not as bar graph values
    // ie. in the graph Total Loan Amount  / (Number of Requests* No Values), the second term is a marker
    // so that we can show, eg., an average line.    
    private bool m_isMarker;

    public GraphValueData()
    {
    }

    public GraphValueData(GraphValueInfo graphValueInfo, DataColumnCollection columns )
    {
        // The column is looked up by name once and stored as an ordinal. If the name is missing,
        // the lookup gives null and this line throws. The index is only meaningful for this same
        // column collection.
        m_valueColumnIndex = columns[graphValueInfo.ValueDbColumnName].Ordinal;
        m_label = graphValueInfo.Label;
        m_unitsString = graphValueInfo.UnitsString;
        m_isMarker = graphValueInfo.IsMarker;
    }

    public int ValueColumnIndex
    {
        get { return m_valueColumnIndex; }
        set { m_valueColumnIndex = value; }
    }

    public string Label
    {
        get { return m_label; }
        set { m_label = value; }
    }

    public string UnitsString
    {
        get { return m_unitsString; }
        set { m_unitsString = value; }
    }

    public bool IsMarker
    {
        get { return m_isMarker; }
        set { m_isMarker = value; }
    }
}
