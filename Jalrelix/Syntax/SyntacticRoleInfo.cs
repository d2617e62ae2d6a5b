/*
 * Describes how one syntactic role is realised in one voice: its preposition, whether it may be
 * omitted, whether it must be known, whether the verb agrees with it, and its relative-clause
 * conjunction. Values are set only by the constructor. DefaultSyntacticRoleInfos creates these
 * objects and returns them by voice and role.
 */
namespace Jalrelix.Syntax {
    public class SyntacticRoleInfo {
        private string m_sentencePreposition;
        private bool m_isOptional;
        private bool m_hasToBeKnown;
        private bool m_agreesWithVerb;
        /// <summary>
        /// Can be null, as for FastObject in the passive voices.
        /// </summary>
        private string m_relClauseConjunction;

        public SyntacticRoleInfo(string sentencePreposition, bool isOptional,
                bool hasToBeKnown, bool agreesWithVerb, string relClauseConjunction) {
            m_sentencePreposition = sentencePreposition;
            m_isOptional = isOptional;
            m_hasToBeKnown = hasToBeKnown;
            m_agreesWithVerb = agreesWithVerb;
            m_relClauseConjunction = relClauseConjunction;
        }

        public string SentencePreposition {
            get { return m_sentencePreposition; }
        }

        public bool IsOptional {
            get { return m_isOptional; }
        }

        public bool HasToBeKnown {
            get { return m_hasToBeKnown; }
        }

        public bool AgreesWithVerb {
            get { return m_agreesWithVerb; }
        }

        public string RelClauseConjunction {
            get { return m_relClauseConjunction; }
        }
    }
}
