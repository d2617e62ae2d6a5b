/*
 * Wraps another builder and forwards every Build call to it with the same arguments, returning its
 * result unchanged and adding nothing of its own.
 */
using System;
using System.Collections.Generic;

using Jalrelix.QuestionSemantics;
using Jalrelix.Utility;

namespace Jalrelix.SemanticsBuilding
{
    [Serializable]
    public class DebugSemanticsBuilder : ISemanticsBuilder
    {
        private ISemanticsBuilder m_semanticsBuilder;
        public DebugSemanticsBuilder(ISemanticsBuilder semanticsBuilder)
        {
            m_semanticsBuilder = semanticsBuilder;
        }

        public object Build(IList<object> args)
        {
            return m_semanticsBuilder.Build(args);
        }
    }
}
