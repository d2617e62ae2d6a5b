/*
 * Returns semantics with a null referent and null facts for any input, ignoring its arguments.
 */
using System;
using System.Collections.Generic;

using Jalrelix.QuestionSemantics;
using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.SemanticsBuilding
{
    [Serializable]
    public class EmptySemanticsBuilder : ISemanticsBuilder
    {
        public EmptySemanticsBuilder()
        {
        }
        public object Build(IList<object> args)
        {
            return new Semantics(null, null);
        }
    }
}
