/*
 * Lists the four value types a query parameter can declare.
 */
using System;

namespace Jalrelix.QuestionSemantics
{
    public enum QueryParameterTypeEnum
    {
        String,
        Integer,
        Double,
        Date,
    }
}
