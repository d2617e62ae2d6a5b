/*
 * Builds a fixed grammar table saying, for each sentence voice, how each syntactic role is
 * realised and in what order the roles appear. The constructor fills two dictionaries keyed by
 * voice; nothing changes them afterwards. One maps a role to its SyntacticRoleInfo and the other
 * holds the role order. Callers read an order with SyntacticRoleOrder or SyntacticRoles, then look
 * up each role with SyntacticRoleInfo, which yields null for roles without an entry.
 */
using System;
using System.Collections.Generic;

namespace Jalrelix.Syntax {
    public class DefaultSyntacticRoleInfos {
        /// <summary>
        /// The outer key is the voice and the inner key the role. Roles absent from an inner
        /// dictionary, such as Verb, InLocation or Top, have no info and are looked up as null.
        /// </summary>
        private Dictionary<SentenceVoiceEnum, Dictionary<SyntacticRoleEnum,
                SyntacticRoleInfo>> m_syntacticRoleInfos = new Dictionary<SentenceVoiceEnum,
                Dictionary<SyntacticRoleEnum, SyntacticRoleInfo>>();
        /// <summary>
        /// Holds, per voice, the sequence in which roles are placed in a sentence; each value is an
        /// array built in the constructor.
        /// </summary>
        private Dictionary<SentenceVoiceEnum, IEnumerable<SyntacticRoleEnum>> m_syntacticRoleOrders =
                new Dictionary<SentenceVoiceEnum, IEnumerable<SyntacticRoleEnum>>();

        /**
         * <remarks>NOTE: The latter group of participants is optional in sentence construction.</remarks>
         */
        public DefaultSyntacticRoleInfos() {
            // The inner dictionaries must exist before the indexed assignments below. Reading
            // m_syntacticRoleInfos[voice] for a missing voice throws KeyNotFoundException rather
            // than creating the entry.
            foreach (SentenceVoiceEnum sentenceVoice in SentenceVoices) {
                m_syntacticRoleInfos[sentenceVoice] =
                        new Dictionary<SyntacticRoleEnum, SyntacticRoleInfo>();
            }

            // The arguments are preposition, isOptional, hasToBeKnown, agreesWithVerb and
            // relative-clause conjunction. The active subject takes no preposition, is required,
            // must be known and agrees with the verb.
            m_syntacticRoleInfos[SentenceVoiceEnum.Active]
                    [SyntacticRoleEnum.Subject] =
                    new SyntacticRoleInfo(null, false, true, true, "that");
            // In the passive voice the subject turns into an optional 'by' phrase that need not be
            // known and no longer agrees with the verb; Object takes over the verb agreement.
            m_syntacticRoleInfos[SentenceVoiceEnum.Passive]
                    [SyntacticRoleEnum.Subject] =
                    new SyntacticRoleInfo("by", true, false, false, "by whom");
            m_syntacticRoleInfos[SentenceVoiceEnum.IndirectPassive]
                    [SyntacticRoleEnum.Subject] =
                    new SyntacticRoleInfo("by", true, false, false, "by whom");

            m_syntacticRoleInfos[SentenceVoiceEnum.Active]
                    [SyntacticRoleEnum.CompulsorySubject] =
                    new SyntacticRoleInfo(null, false, true, true, "that");
            // Unlike Subject, the compulsory subject's 'by' phrase stays required and known in
            // both passive voices, so it cannot be dropped from a passive sentence.
            m_syntacticRoleInfos[SentenceVoiceEnum.Passive]
                    [SyntacticRoleEnum.CompulsorySubject] =
                    new SyntacticRoleInfo("by", false, true, false, "by whom");
            m_syntacticRoleInfos[SentenceVoiceEnum.IndirectPassive]
                    [SyntacticRoleEnum.CompulsorySubject] =
                    new SyntacticRoleInfo("by", false, true, false, "by whom");

            m_syntacticRoleInfos[SentenceVoiceEnum.Active]
                    [SyntacticRoleEnum.Object] =
                    new SyntacticRoleInfo(null, false, true, false, "that");
            // The passive object acts as the grammatical subject, so it is the role that agrees
            // with the verb here.
            m_syntacticRoleInfos[SentenceVoiceEnum.Passive]
                    [SyntacticRoleEnum.Object] =
                    new SyntacticRoleInfo(null, false, true, true, "that");
            m_syntacticRoleInfos[SentenceVoiceEnum.IndirectPassive]
                    [SyntacticRoleEnum.Object] =
                    new SyntacticRoleInfo(null, false, true, false, "that");

            m_syntacticRoleInfos[SentenceVoiceEnum.Active]
                    [SyntacticRoleEnum.FastObject] =
                    new SyntacticRoleInfo(null, false, true, false, "that");
            // FastObject has no relative-clause conjunction in the two passive voices, so
            // RelClauseConjunction is null here, while it is 'that' in active voice.
            m_syntacticRoleInfos[SentenceVoiceEnum.Passive]
                    [SyntacticRoleEnum.FastObject] =
                    new SyntacticRoleInfo(null, false, true, true, null);
            m_syntacticRoleInfos[SentenceVoiceEnum.IndirectPassive]
                    [SyntacticRoleEnum.FastObject] =
                    new SyntacticRoleInfo(null, false, true, false, null);

            m_syntacticRoleInfos[SentenceVoiceEnum.Active]
                    [SyntacticRoleEnum.IndirectObject] =
                    new SyntacticRoleInfo("to", true, false, false, "to which");
            m_syntacticRoleInfos[SentenceVoiceEnum.Passive]
                    [SyntacticRoleEnum.IndirectObject] =
                    new SyntacticRoleInfo("to", true, false, false, "to which");
            // In indirect passive the indirect object drops its 'to', becomes the verb-agreeing
            // role and is joined by 'that', matching its place at the head of that voice's order.
            m_syntacticRoleInfos[SentenceVoiceEnum.IndirectPassive]
                    [SyntacticRoleEnum.IndirectObject] =
                    new SyntacticRoleInfo(null, true, false, true, "that");

            m_syntacticRoleInfos[SentenceVoiceEnum.Active]
                    [SyntacticRoleEnum.Destination] =
                    new SyntacticRoleInfo("to", true, false, false, "to which");
            m_syntacticRoleInfos[SentenceVoiceEnum.Passive]
                    [SyntacticRoleEnum.Destination] =
                    new SyntacticRoleInfo("to", true, false, false, "to which");
            m_syntacticRoleInfos[SentenceVoiceEnum.IndirectPassive]
                    [SyntacticRoleEnum.Destination] =
                    new SyntacticRoleInfo("to", true, false, false, "to which");

            m_syntacticRoleInfos[SentenceVoiceEnum.Active]
                    [SyntacticRoleEnum.Source] =
                    new SyntacticRoleInfo("from", true, false, false, "from which");
            m_syntacticRoleInfos[SentenceVoiceEnum.Passive]
                    [SyntacticRoleEnum.Source] =
                    new SyntacticRoleInfo("from", true, false, false, "from which");
            m_syntacticRoleInfos[SentenceVoiceEnum.IndirectPassive]
                    [SyntacticRoleEnum.Source] =
                    new SyntacticRoleInfo("from", true, false, false, "from which");

            // Time is the only adverbial role with no preposition; its conjunction is 'when' in
            // every voice.
            m_syntacticRoleInfos[SentenceVoiceEnum.Active]
                    [SyntacticRoleEnum.Time] =
                    new SyntacticRoleInfo(null, true, false, false, "when");
            m_syntacticRoleInfos[SentenceVoiceEnum.Passive]
                    [SyntacticRoleEnum.Time] =
                    new SyntacticRoleInfo(null, true, false, false, "when");
            m_syntacticRoleInfos[SentenceVoiceEnum.IndirectPassive]
                    [SyntacticRoleEnum.Time] =
                    new SyntacticRoleInfo(null, true, false, false, "when");

            // Like the other adverbial roles, Duration is optional and need not be known. Its
            // relative clause starts with its own preposition, here 'for' and 'for which'.
            m_syntacticRoleInfos[SentenceVoiceEnum.Active]
                    [SyntacticRoleEnum.Duration] =
                    new SyntacticRoleInfo("for", true, false, false, "for which");
            m_syntacticRoleInfos[SentenceVoiceEnum.Passive]
                    [SyntacticRoleEnum.Duration] =
                    new SyntacticRoleInfo("for", true, false, false, "for which");
            m_syntacticRoleInfos[SentenceVoiceEnum.IndirectPassive]
                    [SyntacticRoleEnum.Duration] =
                    new SyntacticRoleInfo("for", true, false, false, "for which");

            m_syntacticRoleInfos[SentenceVoiceEnum.Active]
                    [SyntacticRoleEnum.OnLocation] =
                    new SyntacticRoleInfo("on", true, false, false, "on which");
            m_syntacticRoleInfos[SentenceVoiceEnum.Passive]
                    [SyntacticRoleEnum.OnLocation] =
                    new SyntacticRoleInfo("on", true, false, false, "on which");
            m_syntacticRoleInfos[SentenceVoiceEnum.IndirectPassive]
                    [SyntacticRoleEnum.OnLocation] =
                    new SyntacticRoleInfo("on", true, false, false, "on which");

            // In the active order the subject comes first, then Verb, then objects and adverbials.
            // Verb appears in every order yet has no info entry, so SyntacticRoleInfo returns null
            // for it.
            m_syntacticRoleOrders[SentenceVoiceEnum.Active] = new SyntacticRoleEnum[] {
                    SyntacticRoleEnum.Subject,
                    SyntacticRoleEnum.CompulsorySubject,
                    SyntacticRoleEnum.Verb,
                    SyntacticRoleEnum.Object,
                    SyntacticRoleEnum.FastObject,
                    SyntacticRoleEnum.IndirectObject,
                    SyntacticRoleEnum.Source,
                    SyntacticRoleEnum.Destination,
                    SyntacticRoleEnum.OnLocation,
                    SyntacticRoleEnum.Time
            };
            // The passive order moves Object and FastObject ahead of Verb and puts the demoted
            // Subject after the indirect object: object, verb, 'to' indirect object, then 'by'
            // subject.
            m_syntacticRoleOrders[SentenceVoiceEnum.Passive] = new SyntacticRoleEnum[] {
                    SyntacticRoleEnum.Object,
                    SyntacticRoleEnum.FastObject,
                    SyntacticRoleEnum.Verb,
                    SyntacticRoleEnum.IndirectObject,
                    SyntacticRoleEnum.Subject,
                    SyntacticRoleEnum.CompulsorySubject,
                    SyntacticRoleEnum.Source,
                    SyntacticRoleEnum.Destination,
                    SyntacticRoleEnum.OnLocation,
                    SyntacticRoleEnum.Time
            };
            // IndirectObject is listed here before the verb.
            m_syntacticRoleOrders[SentenceVoiceEnum.IndirectPassive] = new SyntacticRoleEnum[] {
                    SyntacticRoleEnum.IndirectObject,
                    SyntacticRoleEnum.Verb,
                    SyntacticRoleEnum.FastObject,
                    SyntacticRoleEnum.Object,
                    SyntacticRoleEnum.Subject,
                    SyntacticRoleEnum.CompulsorySubject,
                    SyntacticRoleEnum.Source,
                    SyntacticRoleEnum.Destination,
                    SyntacticRoleEnum.OnLocation,
                    SyntacticRoleEnum.Time
            };
        }

        /// <summary>
        /// Gives the role list for the active voice. All three orders hold the same ten roles, only
        /// arranged differently.
        /// </summary>
        public IEnumerable<SyntacticRoleEnum> SyntacticRoles {
            get { return SyntacticRoleOrder(SentenceVoiceEnum.Active); }
        }

        public IEnumerable<SyntacticRoleEnum> SyntacticRoleOrder(SentenceVoiceEnum
                sentenceVoice) {
            // Returns the stored array itself, not a copy. The indexer throws KeyNotFoundException
            // for a voice the constructor did not fill, which none of the three defined voices
            // hits.
            return m_syntacticRoleOrders[sentenceVoice];
        }

        public SyntacticRoleInfo SyntacticRoleInfo(SentenceVoiceEnum sentenceVoice,
                SyntacticRoleEnum syntacticRole) {
            SyntacticRoleInfo result = null;
            // TryGetValue leaves result null when the role has no entry, so roles such as Verb
            // come back as null instead of throwing. The outer indexer still throws for an unknown
            // voice.
            m_syntacticRoleInfos[sentenceVoice].TryGetValue(syntacticRole, out result);
            return result;
        }

        public IEnumerable<SentenceVoiceEnum> SentenceVoices {
            get {
                // Builds a new array on every call, in the order Active, Passive, IndirectPassive.
                // The constructor relies on it to seed one inner dictionary per voice.
                return new SentenceVoiceEnum[] {
                    SentenceVoiceEnum.Active,
                    SentenceVoiceEnum.Passive,
                    SentenceVoiceEnum.IndirectPassive,
                };
            }
        }
    }
}
