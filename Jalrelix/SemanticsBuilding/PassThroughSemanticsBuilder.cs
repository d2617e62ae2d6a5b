/*
 * Returns one chosen argument as the result, optionally adding extra facts about it whose Head
 * placeholder is bound to that argument's referent.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.QuestionSemantics;
using Jalrelix.Reasoning;
using Jalrelix.Utility;

namespace Jalrelix.SemanticsBuilding
{
    [Serializable]
    public class PassThroughSemanticsBuilder : ISemanticsBuilder
    {
        private int m_argIndex;
        private List<Fact> m_facts = new List<Fact>();

        public PassThroughSemanticsBuilder(int argIndex) : this(argIndex, null)
        {
        }
        public PassThroughSemanticsBuilder(int argIndex, IEnumerable<Fact> facts)
        {
            m_argIndex = argIndex;
            if (facts != null)
            {
                m_facts.AddRange(facts);
            }
        }
        /// <summary>
        /// The index stays at 0, so the first argument is passed through with no facts added.
        /// </summary>
        public PassThroughSemanticsBuilder()
        {
        }

        public object Build(IList<object> args)
        {
            if (m_facts.Count == 0)
            {
                // With no facts, the argument object itself is returned, and it need not be a
                // Semantics.
                return args[m_argIndex];
            }

            Semantics semantics = args[m_argIndex] as Semantics;
            // With facts, a new Semantics is built from the argument's referent and known facts,
            // and the extra facts are asserted into the new Semantics.
            Semantics result = new Semantics(semantics.Referent, semantics.World.KnownFacts);
            foreach (Fact fact in m_facts)
            {
                result.World.AssertFact(fact.Replace(Referent.Head, semantics.Referent));
            }

            return result;
        }
    }
}
