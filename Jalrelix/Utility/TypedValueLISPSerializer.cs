using System.Collections.Generic;

namespace Jalrelix.Utility
{
    /// <summary>
    /// Reads and writes values together with their type; see LISPSerializer.WriteTypedValue.
    /// </summary>
    public class TypedValueLISPSerializer : ILISPTypedSerializer<object>
    {
        #region ILISPTypedSerializer<object> Members

        public object Read(IEnumerator<LISPExpression> expr)
        {
            return LISPSerializer.ReadTypedValue(expr);
        }

        public void Write(List<LISPExpression> exprs, object t)
        {
            LISPSerializer.WriteTypedValue(exprs, t);
        }

        #endregion
    }
}
