/*
 * Bundles a quantifier with the referent it sits on and the referents it binds, as a read-only
 * record; the constructor copies the bound referents into its own list, and ToString prints all
 * three.
 */
using System.Collections.Generic;
using Jalrelix.Aggregators;
using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.QueryProcessing {

    public class QuantApplication {
        private Quantifier m_quantifier;
        private Referent m_quantReferent;
        private List<Referent> m_boundReferents = new List<Referent>();

        public QuantApplication(Quantifier quantifier, Referent quantReferent, IEnumerable<Referent> boundReferents) {
            m_quantifier = quantifier;
            m_quantReferent = quantReferent;
            // A null sequence leaves the list empty, so BoundReferents never returns null.
            if (boundReferents != null) { m_boundReferents.AddRange(boundReferents); }
        }

        public Quantifier Quantifier { get { return m_quantifier; } }
        public Referent QuantReferent { get { return m_quantReferent; } }
        public IEnumerable<Referent> BoundReferents { get { return m_boundReferents; } }

        public override string ToString() {
            return "(QuantApplication qr:" + m_quantReferent + " q:" + m_quantifier + " brs:" 
            + CollectionMethods.ToString(m_boundReferents) + ")";
        }
    }
}
