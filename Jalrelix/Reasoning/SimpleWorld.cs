using System;
using System.Collections.Generic;
using System.Text;

using Jalrelix.Logic;
using Jalrelix.QuestionSemantics;
using Jalrelix.Utility;

namespace Jalrelix.Reasoning
{
    /// <summary>
    /// A world made of the facts asserted into it. Asserting a fact that is already known changes
    /// nothing. Besides the asserted facts, the world knows a Referent fact for every referent
    /// that its facts mention, so conditions can list the referents of the world.
    /// </summary>
    public class SimpleWorld
    {
        private Set<Fact> m_knownFacts = new Set<Fact>();
        private Set<Fact> m_referentFacts = new Set<Fact>();

        /// <summary>
        /// Adds a fact to the world.
        /// </summary>
        public void AssertFact(Fact fact)
        {
            if (m_knownFacts.Add(fact))
            {
                foreach (Referent referent in fact.Referents)
                {
                    m_referentFacts.Add(new Fact(CategoryEnum.Referent, null, referent));
                }
            }
        }

        /// <summary>
        /// The asserted facts, in the order they were first asserted.
        /// </summary>
        public IEnumerable<Fact> KnownFacts
        {
            get { return m_knownFacts; }
        }

        /// <summary>
        /// The facts conditions are matched against: the asserted facts followed by one Referent
        /// fact (category Referent, null value) for each referent mentioned.
        /// </summary>
        public IEnumerable<Fact> Facts
        {
            get
            {
                List<Fact> result = new List<Fact>(m_knownFacts);
                result.AddRange(m_referentFacts);
                return result;
            }
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder("{");
            foreach (Fact fact in m_knownFacts)
            {
                result.Append(" ");
                result.Append(fact.ToString());
            }
            result.Append(" }");
            return result.ToString();
        }
    }
}
