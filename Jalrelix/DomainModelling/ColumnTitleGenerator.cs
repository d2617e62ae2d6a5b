namespace Jalrelix.DomainModelling {
    using System.Collections.Generic;
    using System.Text;

    using Jalrelix.Logic;
    using Jalrelix.Syntax;
    using Jalrelix.Utility;

    public class ColumnTitleGenerator {
        // Words that are filtered out of the output
        //
        Set<string> m_wordsToRemove = new Set<string>();

        InflectorConfig m_inflectorConfig;

        // Ugly String (i.e. BUGGYString)
        //
        string m_str;

        // Original Ugly String
        //
        public string Original {
            get {
                return m_str;
            }
        }

        /// <summary>
        /// The mark is stripped first, so Original returns the cleaned text.
        /// </summary>
        public ColumnTitleGenerator(InflectorConfig inflectorConfig, string str) {
            this.m_inflectorConfig = inflectorConfig;
            this.m_str = Inflector.RemoveMark(str);

            // setup the words to remove
            // these words are simply filtered out of the output
            //
            m_wordsToRemove.Add("Id");
            m_wordsToRemove.Add("Db");
            m_wordsToRemove.Add("En");
            m_wordsToRemove.Add("Alt");
            m_wordsToRemove.Add("Key");
        }

        /// <summary>
        /// Splits on underscores, whitespace and lower-to-upper changes, title-cases each word;
        /// e.g. "customerName_id" gives "Customer Name".
        /// </summary>
        public string GetPretty() {
            bool next = true; // next char should be word smashed
            bool lastWasLowercase = false;      // last char was lowercase
            StringBuilder sb = null;            // buffer for each word
            List<string> words = new List<string>(); // vector of words that should be displayed

            foreach (char c in m_str.ToCharArray()) {
                if ('_' == c || char.IsWhiteSpace(c)) {
                    if (!next) {
                        next = true;
                        AddWord(sb, words);
                    }
                }
                else {
                    if (next) {
                        sb = new StringBuilder();
                        sb.Append(char.ToUpper(c));
                        lastWasLowercase = char.IsLower(c);
                        next = false;
                    }
                    else {
                        // Only a lower-to-upper change starts a new word, so runs of capitals stay
                        // one word: "BUGGYString" gives "Buggystring".
                        if (lastWasLowercase && char.IsUpper(c)) {
                            AddWord(sb, words);
                            sb = new StringBuilder();
                            sb.Append(c);
                            lastWasLowercase = false;
                        }
                        else {
                            sb.Append(char.ToLower(c));
                            lastWasLowercase = char.IsLower(c);
                        }
                    }
                }
            }
            // Flushes the last word when the text does not end in a separator; empty input gives
            // an empty result.
            if (!next) {
                AddWord(sb, words);
            }
            return CollectionMethods.ToString(words, " ");
        }

        private void AddWord(StringBuilder sb, List<string> words) {
            string str = sb.ToString();
            Inflector inflector = new Inflector(m_inflectorConfig);

            // create set of conjugations and configurations for this word
            Set<string> wordSet = new Set<string>();
            // Every earlier word and its plural and verb forms are collected, so a later repeat
            // such as "Orders" after "Order" is dropped.
            foreach (string element in words) {
                wordSet.Add(element);
                wordSet.Add(inflector.Inflect(element, SyntacticCategory.EnglishNounBase, SyntacticCategory.EnglishNounPlural));
                wordSet.Add(inflector.Inflect(element, SyntacticCategory.EnglishVerbBase, SyntacticCategory.EnglishVerbThirdPersonSingular));
                wordSet.Add(inflector.Inflect(element, SyntacticCategory.EnglishVerbBase, SyntacticCategory.EnglishVerbPastTense));
                wordSet.Add(inflector.Inflect(element, SyntacticCategory.EnglishVerbBase, SyntacticCategory.EnglishVerbPastParticiple));
            }

            // Remove words if:
            // 1) it's in the words to remove set
            // 2) it's already seen
            //
            // All in the name of brevity :)
            if (!m_wordsToRemove.Contains(str) && !wordSet.Contains(str)) {
                words.Add(sb.ToString());
            }
        }
    }
}
