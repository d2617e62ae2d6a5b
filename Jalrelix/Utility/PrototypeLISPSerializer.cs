using System.Collections.Generic;

namespace Jalrelix.Utility
{
    /// <summary>
    /// Reads and writes ILISPSerializable objects through LISPSerializer.WriteObject and
    /// ReadObject. Reading makes each object from the prototype (see ReadObject); writing does
    /// not use the prototype, so it may be null there.
    /// </summary>
    public class PrototypeLISPSerializer<T> : ILISPTypedSerializer<T>
    {
        private T m_prototype;

        public PrototypeLISPSerializer(T prototype)
        {
            m_prototype = prototype;
        }

        #region ILISPTypedSerializer<T> Members

        public T Read(IEnumerator<LISPExpression> expr)
        {
            return LISPSerializer.ReadObject<T>(expr, m_prototype);
        }

        public void Write(List<LISPExpression> exprs, T t)
        {
            LISPSerializer.WriteObject(exprs, (ILISPSerializable)t);
        }

        #endregion
    }
}
