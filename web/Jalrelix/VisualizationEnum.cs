namespace Jalrelix
{
  /// <summary>
  /// The visualization enum.
  /// </summary>
  public enum VisualizationEnum
  {
    /// <summary>
    /// The table.
    /// </summary>
    Table,

    /// <summary>
    /// The column chart.
    /// </summary>
    ColumnChart,

    /// <summary>
    /// The line chart.
    /// </summary>
    LineChart,

    /// <summary>
    /// The pie chart.
    /// </summary>
    PieChart,
  }
}
