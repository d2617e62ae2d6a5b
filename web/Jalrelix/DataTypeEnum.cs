using System;
using ReportService;

namespace Jalrelix
{
  /// <summary>
  /// Enumeration of data types.
  /// </summary>
  public enum DataTypeEnum
  {
    /// <summary>
    /// String data type.
    /// </summary>
    String = 0,

    /// <summary>
    /// Integer data type.
    /// </summary>
    Integer = 1,

    /// <summary>
    /// Double data type.
    /// </summary>
    Double = 2,

    /// <summary>
    /// Date data type.
    /// </summary>
    Date = 3
  }
}
