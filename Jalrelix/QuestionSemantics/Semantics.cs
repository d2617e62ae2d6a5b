/*
 * Pairs a referent with a world built from facts. The constructor creates a new SimpleWorld and
 * asserts each supplied fact into it in enumeration order. A null fact sequence is accepted and
 * leaves the world empty. Both parts are exposed through read-only properties.
 */
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.Reasoning;
using Jalrelix.Utility;

namespace Jalrelix.QuestionSemantics
{
    public class Semantics
    {
        private Referent m_referent;
        private SimpleWorld m_world;

        public Semantics(Referent referent, IEnumerable<Fact> facts)
        {
            m_referent = referent;
            m_world = new SimpleWorld();

            if (facts != null)
            {
                foreach (Fact fact in facts)
                {
                    m_world.AssertFact(fact);
                }
            }
        }

        public Referent Referent
        {
          get { return m_referent; }
        }

        public SimpleWorld World
        {
            get { return m_world; }
        }

        public override string ToString()
        {
            return "Semantics r: " + m_referent.SafeToString() + " fs:" + m_world.SafeToString();
        }
    }
}
