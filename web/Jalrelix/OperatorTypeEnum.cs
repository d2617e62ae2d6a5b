namespace Jalrelix
{
  /// <summary>
  /// Enumeration of operator types.
  /// </summary>
  public enum OperatorTypeEnum
  {
    /// <summary>
    /// No operator; the parameter is not used.
    /// </summary>
    ParameterNotUsed,

    /// <summary>
    /// Less than operator.
    /// </summary>
    LessThan,

    /// <summary>
    /// Less than or equal to operator.
    /// </summary>
    LessThanOrEqualTo,

    /// <summary>
    /// Equal to operator.
    /// </summary>
    EqualTo,

    /// <summary>
    /// Not equal to operator.
    /// </summary>
    NotEqualTo,

    /// <summary>
    /// More than or equal to operator.
    /// </summary>
    MoreThanOrEqualTo,

    /// <summary>
    /// More than operator.
    /// </summary>
    MoreThan,

    /// <summary>
    /// And boolean operator.
    /// </summary>
    And
  }
}
