using System.Collections.Generic;
using System.Xml;

namespace Jalrelix.Syntax {
    /**
     * <summary>Contains meta information for inflector to inflect properly. It contains
     * configuration specific to a language. For example, it contains verbs, their present,
     * past, or past participle form when they differ from the default, or if consonants
     * and vowels information.</summary>
     */
    public class InflectorConfig {
        /// <summary>
        /// Keys are stored lower-cased by AddExceptionS; values keep the case they were given.
        /// </summary>
        private Dictionary<string, string> m_exceptionS;
        /// <summary>
        /// Maps a lower-cased base verb to its past tense and past participle pair.
        /// </summary>
        private Dictionary<string, VerbException> m_exceptionEd;

        /**
         * <summary>Constructs an empty instance that contains no additions to the internal
         * knowledge of the inflector.
         * <para>The following verbs will be always added:</para><list>
         *   <item><term>have - had - had</term><description>past participle</description></item>
         *   <item><term>have - has</term><description>3rd person singular</description></item>
         *   <item><term>make - made - made</term><description>past participle</description></item>
         *   <item><term>sell - sold - sold</term><description>past participle</description></item>
         *   <item><term>buy - bought - bought</term><description>past participle</description></item>
         *   <item><term>log - logged - logged</term><description>past participle</description></item>
         *   <item><term>transfer - transferred - transferred</term><description>past
         *     participle</description></item></list></summary>
         */
        public InflectorConfig() {
            // Both maps must exist before the built-in forms are added below, since AddExceptionS
            // and AddExceptionEd write into them.
            m_exceptionS = new Dictionary<string, string>();
            m_exceptionEd = new Dictionary<string, VerbException>();
            AddExceptionEd("have", "had", "had");
            AddExceptionS("have", "has");
            AddExceptionEd("make", "made", "made");
            AddExceptionEd("sell", "sold", "sold");
            AddExceptionEd("buy", "bought", "bought");
            // "log" and "transfer" are listed because the default -ed rule does not double a final
            // consonant and would give "loged" and "transfered".
            AddExceptionEd("log", "logged", "logged");
            AddExceptionEd("transfer", "transferred", "transferred");
        }

        /**
         * <summary>Constructs an istance that will be supplied with additional verbs
         * from the config xml instance.</summary>
         * <param name="config">the xml from which configuration data will be taken</param>
         */
        public InflectorConfig(XmlNode config) : this() {
            // A config without an "exceptions" child yields null here, which AddXml ignores, so
            // only the built-in forms are kept.
            AddXml(config.SelectSingleNode("exceptions"));
        }

        /**
         * <summary>Adds an xml element to the internal knowledge of the inflector.</summary>
         * <param name="xml">the xml which contains additional verb meta information</param>
         */
        public void AddXml(XmlNode xml) {
            // A null node adds nothing, which lets a config without an exceptions section still
            // load.
            if (xml == null) {
                return;
            }
            // Text, comment and whitespace nodes are skipped, and elements with other names fall
            // through the switch unchanged.
            foreach (XmlNode node in xml.ChildNodes) {
                XmlElement element = node as XmlElement;
                if (element != null) {
                    switch (element.Name) {
                        case "exception_s":
                            XmlElement baseElement = element.SelectSingleNode("base") as XmlElement;
                            XmlElement inflectedElement = element.SelectSingleNode("inflected") as XmlElement;
                            // An entry missing either child is skipped silently instead of
                            // stopping the load, so one bad entry does not drop the rest.
                            if (baseElement == null || inflectedElement == null) {
                                // XML parse error
                                continue;
                            }
                            // Only the base is lower-cased; the inflected form keeps its case and
                            // goes into the output as written.
                            AddExceptionS(baseElement.InnerText.Trim().ToLower(), inflectedElement.InnerText.Trim());
                            break;
                        case "exception_ed":
                            XmlElement baseElement2 = element.SelectSingleNode("base") as XmlElement;
                            XmlElement pastTenseElement = element.SelectSingleNode("pastTense") as XmlElement;
                            XmlElement pastParticipleElement = element.SelectSingleNode("pastParticiple") as XmlElement;
                            if (baseElement2 == null || pastTenseElement == null || pastParticipleElement == null) {
                                // XML parse error
                                continue;
                            }
                            // A later entry for the same base replaces an earlier one, including
                            // the built-in ones added by the constructor.
                            AddExceptionEd(baseElement2.InnerText.Trim().ToLower(), pastTenseElement.InnerText.Trim(), pastParticipleElement.InnerText.Trim());
                            break;
                    }
                }
            }
        }

        /**
         * <summary>Adds a verb that changes in 3rd person singular form to the inflector's
         * knowledge.</summary>
         * <param name="_base">the verb in present tense and first person singular form (or
         *   equvalent in other languages)</param>
         * <param name="inflected">the inflected verb in present tense and 3rd person
         *   singular</param>
         */
        public void AddExceptionS(string _base, string inflected) {
            // Assigning by indexer lets a repeated base overwrite the old form instead of
            // throwing.
            m_exceptionS[_base.ToLower()] = inflected;
        }

        /**
         * <summary>Adds a verb that changes in past tense or past participle form to the
         * inflector's knowledge.</summary>
         * <param name="_base">the verb in present tense and first person singular form (or
         *   equvalent in other languages)</param>
         * <param name="pastTense">the inflected verb in past tense</param>
         * <param name="pastParticiple">the inflected verb in past participle form</param>
         */
        public void AddExceptionEd(string _base, string pastTense, string pastParticiple) {
            m_exceptionEd[_base.ToLower()] = new VerbException(pastTense, pastParticiple);
        }

        /**
         * <summary>Gets a 3rd person singular form of a word from the inflector's knowledge,
         * if such form is known to differ from the default rules.</summary>
         * <param name="_base">the verb in present tense and first person singular form (or
         *   equvalent in other languages)</param>
         * <returns>the 3rd person singular form of the word or <code>null</code>
         *   if the word is not known to have such a form different from default rules</returns>
         */
        public string GetExceptionS(string _base) {
            string result = null;
            // The lookup uses the key exactly as passed, so a caller must lower-case it to match
            // the stored keys; a miss leaves result null.
            m_exceptionS.TryGetValue(_base, out result);
            return result;
        }

        /// <summary>
        /// Returns null when the verb has no stored exception, and the caller then applies the
        /// regular -ed rule.
        /// </summary>
        public string GetExceptionPastTense(string _base) {
            VerbException e = null;
            // Keys are lower-cased on insert but not here, so "Make" finds no entry.
            m_exceptionEd.TryGetValue(_base, out e);
            if (e == null) {
                return null;
            } else {
                return e.PastTense;
            }
        }

        /// <summary>
        /// Returns null when the verb has no stored exception, as GetExceptionPastTense does.
        /// </summary>
        public string GetExceptionPastParticiple(string _base) {
            VerbException e = null;
            m_exceptionEd.TryGetValue(_base, out e);
            if (e == null) {
                return null;
            } else {
                return e.PastParticiple;
            }
        }

        /**
         * <summary>Determines whether a letter is a consonant.</summary>
         * <param name="c">a letter</param>
         * <returns><code>true</code> if the <paramref name="c" /> is a consonant for this
         *   language</returns>
         */
        public bool IsConsonant(char c) {
            // Anything that is not a lower-case a, e, i, o or u counts as a consonant, including
            // 'y', upper-case vowels, digits and punctuation.
            return !IsVowel(c);
        }

        /**
         * <summary>Determines whether a letter is a vowel.</summary>
         * <param name="c">a letter</param>
         * <returns><code>true</code> if the <paramref name="c" /> is a vowel for this
         *   language</returns>
         */
        public bool IsVowel(char c) {
            // Only lower-case vowels match, so 'A' is treated as a consonant.
            switch (c) {
                case 'a':
                case 'e':
                case 'i':
                case 'o':
                case 'u':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Immutable pair of irregular past forms for one base verb.
        /// </summary>
        private class VerbException {
            private string m_pastTense;
            private string m_pastParticiple;

            public string PastTense {
                get { return m_pastTense; }
            }

            public string PastParticiple {
                get { return m_pastParticiple; }
            }

            public VerbException(string pastTense, string pastParticiple) {
                m_pastTense = pastTense;
                m_pastParticiple = pastParticiple;
            }
        }
    }
}
