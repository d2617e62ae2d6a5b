/*
 * Chains builders into a pipeline. The first builder gets the caller's arguments, and each later
 * builder gets a one-element array holding the previous result; the last result is returned.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Reasoning;
using Jalrelix.Utility;

namespace Jalrelix.SemanticsBuilding
{
    [Serializable]
    public class CompositionSemanticsBuilder : ISemanticsBuilder
    {
        List<ISemanticsBuilder> m_semanticsBuilders = new List<ISemanticsBuilder>();

        public CompositionSemanticsBuilder(IEnumerable<ISemanticsBuilder> semanticsBuilders)
        {
            m_semanticsBuilders.AddRange(semanticsBuilders);
        }

        public object Build(IList<object> args)
        {
            // At least one builder is needed, since the first is always read. With exactly one
            // builder, its result is returned as is.
            object builtObject = m_semanticsBuilders[0].Build(args);
            for (int i = 1; i < m_semanticsBuilders.Count; i++)
            {
                builtObject = m_semanticsBuilders[i].Build(new object[] { builtObject });
            }

            return builtObject;
        }
    }
}
