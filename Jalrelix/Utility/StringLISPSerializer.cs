using System.Collections.Generic;

namespace Jalrelix.Utility
{
    /// <summary>
    /// Reads and writes strings (null included) as one expression each.
    /// </summary>
    public class StringLISPSerializer : ILISPTypedSerializer<string>
    {
        #region ILISPTypedSerializer<string> Members

        public string Read(IEnumerator<LISPExpression> expr)
        {
            return LISPSerializer.ReadString(expr);
        }

        public void Write(List<LISPExpression> exprs, string t)
        {
            LISPSerializer.WriteString(exprs, t);
        }

        #endregion
    }
}
