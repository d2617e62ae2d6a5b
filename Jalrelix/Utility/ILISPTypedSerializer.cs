/*
 * Contract for a serializer that reads and writes values of type T as LISP expressions.
 */
using System.Collections.Generic;

namespace Jalrelix.Utility
{
     public interface ILISPTypedSerializer<T>
     {
         T Read(IEnumerator<LISPExpression> expr);
         void Write(List<LISPExpression> exprs,T t);
     }
}
