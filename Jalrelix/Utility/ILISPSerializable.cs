/*
 * Contracts for types that write their members to a list of LISP expressions and read them back
 * from an iterator, optionally creating fresh instances.
 */
using System.Collections.Generic;

namespace Jalrelix.Utility
{
    public interface ILISPSerializable
    {
        void WriteMembers(List<LISPExpression> exprs);
        void ReadMembers(IEnumerator<LISPExpression> exprIterator);

    }

    public interface ILISPSerializableWithCreation : ILISPSerializable
    {
        ILISPSerializableWithCreation Create();
    }
}
