/*
 * Turns English surface forms into noun plurals, third person singular, past tense and past
 * participle forms, and turns plurals back into base forms. Inflect picks one of two paths. A form
 * holding Separator lists its inflections explicitly, and one is chosen by position. Otherwise
 * FindWordToInflect picks one word, the first marked with Mark or else the first word, and a rule
 * helper changes it, consulting the InflectorConfig exception tables first. ComposeWords then
 * rejoins the phrase. The Normalize and Pluralize methods apply the same rules to level and
 * measure names.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Utility;

namespace Jalrelix.Syntax {
    public class Inflector {
        /** <summary>Marker for inflector composite words to indicate with part of the
          * phrase to inflect.</summary>
          */
        public const string Mark = "*";

        /** <summary>Separator for inflector hints to indicate several surface forms for
          * inflection if inflector does not know how to inflect by itself.</summary>
          */
        public const string Separator = "\\";

        /// <summary>
        /// Supplies the irregular forms and the vowel test; it is required, so the constructor
        /// rejects null.
        /// </summary>
        InflectorConfig m_config;

        public Inflector(InflectorConfig config) {
            if (config == null) {
                throw new ApplicationException("missing inflector configuration");
            }
            m_config = config;
        }

        // ReverseInflect levelname specific stuff
        public string NormalizeLevelName(string levelName) {
            // Strips a plural ending from every word, not just the last: 'sales regions' becomes
            // 'sale region'.
            return RemoveEnglishS(levelName);
        }

        // ReverseInflect measurename specific stuff
        public string NormalizeMeasureName(string name) {
            // ' count' is six characters, so 'orders count' becomes 'orders' and then 'order' via
            // RemoveEnglishS. A name ending in ' average' is returned untouched.
            if (name.EndsWith(" count")) {
                name = name.Substring(0, name.Length - 6);
            } else if (name.EndsWith(" average")) {
                // leave "average" suffix at the end
                return name;
            }
            return RemoveEnglishS(name);
        }

        public string PluralizeMeasureName(string name) {
            if (name.EndsWith(" average")) {
                return name;
            }
            // A trailing '*' marks the last word for inflection, so 'unit price' becomes 'unit
            // prices'. Names ending in 'ed' get no mark, and then the first word is pluralised:
            // 'quantity ordered' becomes 'quantities ordered'.
            if (!name.EndsWith("ed")) {
                name += "*";
            }
            return AddEnglishS(name);
        }

        public string PluralizeLevelName (string levelName) {
            // The mark makes the last word the one pluralised, as in 'product category' to
            // 'product categories', as long as the name holds no earlier '*'.
            return AddEnglishS(levelName + "*");
        }

        public string Inflect(string surfaceForm,
                              SyntacticCategory syntacticCategoryFrom,
                              SyntacticCategory syntacticCategoryTo) {
            // A Separator anywhere switches to explicit forms; otherwise rule-based inflection is
            // used.
            if (surfaceForm.Contains(Separator)) {
                return InflectWithHints(surfaceForm, syntacticCategoryFrom, syntacticCategoryTo);
            } else {
                return InflectWithoutHints(surfaceForm, syntacticCategoryFrom,
                        syntacticCategoryTo);
            }
        }

        private string InflectWithHints(string surfaceForm, SyntacticCategory syntacticCategoryFrom,
                SyntacticCategory syntacticCategoryTo) {
            // Hints are positional: base, plural or third person singular, past tense, past
            // participle. For 'go\goes\went\gone' to past tense the result is 'went'. Hints are
            // returned as written, and plural-to-base is not among the handled pairs, so it
            // throws.
            IList<string> hints = StringMethods.Split(surfaceForm, Separator);
            if (syntacticCategoryFrom == syntacticCategoryTo) {
                return hints[0];
            } else if ((syntacticCategoryFrom == SyntacticCategory.EnglishNounBase &&
                        syntacticCategoryTo == SyntacticCategory.EnglishNounPlural) |
                    (syntacticCategoryFrom == SyntacticCategory.EnglishVerbBase &&
                     syntacticCategoryTo == SyntacticCategory.EnglishVerbThirdPersonSingular)) {
                // Nouns need only two parts, but both past forms below require all four parts, so
                // a verb must supply every form.
                CheckHints(surfaceForm, hints, 2);
                return hints[1];
            } else if (syntacticCategoryFrom == SyntacticCategory.EnglishVerbBase &&
                    syntacticCategoryTo == SyntacticCategory.EnglishVerbPastTense) {

                CheckHints(surfaceForm, hints, 4);
                return hints[2];
            } else if (syntacticCategoryFrom == SyntacticCategory.EnglishVerbBase &&
                    syntacticCategoryTo == SyntacticCategory.EnglishVerbPastParticiple) {

                CheckHints(surfaceForm, hints, 4);
                return hints[3];
            } else {
                throw new ApplicationException("Inflection from " + syntacticCategoryFrom +
                        " to " + syntacticCategoryTo + " is not supported");
            }
        }

        private static void CheckHints(string surfaceForm, IList<string> hints,
                int minHintCount) {
            // This throws ArgumentException, unlike the ApplicationException for unsupported
            // category pairs, so callers can tell bad hints from an unsupported conversion.
            if (hints.Count < minHintCount) {
                throw new ArgumentException("'" + Separator + "' was used in the surface " +
                        "form '" + surfaceForm + "' which is used to separate inflected " +
                        "forms. However, not enough inflected forms were supplied. The system " +
                        "needs 'base/plural' for nouns, 'base/" +
                        "3rd person singular/past tense/" +
                        "past participle' for verbs.");
            }
        }

        private string InflectWithoutHints(string surfaceForm, SyntacticCategory syntacticCategoryFrom,
                SyntacticCategory syntacticCategoryTo) {
            if (syntacticCategoryFrom == syntacticCategoryTo) {
                // Even when the category is unchanged, every '*' is stripped so the mark never
                // reaches the output.
                return RemoveMark(surfaceForm);
            } else if ((syntacticCategoryFrom == SyntacticCategory.EnglishNounBase &&
                        syntacticCategoryTo == SyntacticCategory.EnglishNounPlural) |
                    (syntacticCategoryFrom == SyntacticCategory.EnglishVerbBase &&
                     syntacticCategoryTo == SyntacticCategory.EnglishVerbThirdPersonSingular)) {

                // Plural nouns and third person singular verbs share one rule set, so 'have' gives
                // 'has' either way through the config exception.
                return AddEnglishS(surfaceForm);
            } else if ((syntacticCategoryTo == SyntacticCategory.EnglishNounBase &&
                        syntacticCategoryFrom == SyntacticCategory.EnglishNounPlural)) {
                // Only plural-to-base goes backwards; other reverse pairs, such as past tense to
                // base, reach the throw below.
                return RemoveEnglishS(surfaceForm);
            } else if (syntacticCategoryFrom == SyntacticCategory.EnglishVerbBase &&
                    syntacticCategoryTo == SyntacticCategory.EnglishVerbPastTense) {

                return AddEnglishPastTense(surfaceForm);
            } else if (syntacticCategoryFrom == SyntacticCategory.EnglishVerbBase &&
                    syntacticCategoryTo == SyntacticCategory.EnglishVerbPastParticiple) {

                return AddEnglishPastParticiple(surfaceForm);
            } else {
                throw new ApplicationException("Inflection from " + syntacticCategoryFrom +
                        " to " + syntacticCategoryTo + " is not supported");
            }
        }

        // common core stuff
        public static string RemoveMark(string surfaceForm) {
            // Removes every occurrence, not just the first.
            return surfaceForm.Replace(Mark, "");
        }

        private string RemoveEnglishS(string surfaceForm) {
            // Splits on spaces and rejoins with single spaces, trimming the trailing space the
            // loop adds.
            IList<string> words = StringMethods.Split(surfaceForm, " ");
            string result = "";
            foreach (string _base in words) {
                result += RemoveEnglishSWord(_base) + " ";
            }
            return result.Trim();
        }

        private string RemoveEnglishSWord(string word) {
            // The sibilant endings are tested before 'ies' and plain 's'. 'boxes' loses two
            // letters to become 'box', 'quizzes' gives 'quizz' and then 'quiz', 'cities' gives
            // 'city', and 'sales' gives 'sale'.
            if (word.EndsWith("ses") || word.EndsWith("zes") || word.EndsWith("xes") ||
                    word.EndsWith("shes") || word.EndsWith("ches")) {

                word = word.Substring(0, word.Length - 2);
                // Hack for zz endings (the extra e comes from the rules)
                if (word.EndsWith("zz")) {
                    word = word.Substring(0, word.Length - 1);
                }
            } else if (word.EndsWith("ies")) {
                word = word.Substring(0, word.Length - 3) + "y";
            } else if (word.EndsWith("s")) {
                word = word.Substring(0, word.Length - 1);
            }
            return word;
        }

        private string AddEnglishS(string surfaceForm) {
            // An empty form returns 's' at once, because the switch below would otherwise index
            // word[-1].
            if (surfaceForm.Length == 0) {
                return "s";
            }
            List<string> pre = new List<string>();
            List<string> post = new List<string>();
            string word = FindWordToInflect(surfaceForm, pre, post);
            int length = word.Length;
            string pluralWord = null;
            // Config exceptions take priority over the rules. Their keys are stored lowercased but
            // the lookup uses the word as given, so only lowercase words match.
            if ((pluralWord = m_config.GetExceptionS(word)) == null) {
                // The rules go by last letter: 'box' to 'boxes', 'match' to 'matches', 'city' to
                // 'cities', 'knife' to 'knives', 'leaf' to 'leaves'. 'day' falls through, and any
                // case that leaves pluralWord null gets the plain 's' below.
                switch (word[length - 1]) {
                    case 'o':
                    case 's':
                    case 'x':
                    case 'z':
                        pluralWord = word + "es";
                        break;
                    case 'h':
                        if (1 < length && (word[length - 2] == 'c' || word[length - 2] == 's')) {
                            pluralWord = word + "es";
                        }
                        break;
                    case 'y':
                        if (1 < length && m_config.IsConsonant(word[length - 2])) {
                            pluralWord = word.Substring(0, length - 1) + "ies";
                        }
                        break;
                    case 'e':
                        if (1 < length && word[length - 2] == 'f') {
                            pluralWord = word.Substring(0, length - 2) + "ves";
                        }
                        break;
                    case 'f':
                        pluralWord = word.Substring(0, length - 1) + "ves";
                        break;
                }
            }
            if (pluralWord == null) {
                pluralWord = word + "s";
            }
            return ComposeWords(pre, pluralWord, post);
        }

        private string AddEnglishEd(string surfaceForm) {
            if (surfaceForm.Length == 0) {
                return "ed";
            }
            List<string> pre = new List<string>();
            List<string> post = new List<string>();
            string word = FindWordToInflect(surfaceForm, pre, post);
            int length = word.Length;
            string word2 = null;
            // 'panic' gives 'panicked', 'close' gives 'closed' and 'copy' gives 'copied'. A final
            // 'd', a vowel before 'y' and all other endings take plain 'ed', so 'add' gives
            // 'added' and 'play' gives 'played'.
            switch (word[length - 1]) {
                case 'c':
                    word2 = word + "ked";
                    break;
                case 'e':
                    word2 = word + "d";
                    break;
                case 'y':
                    if (1 < length && m_config.IsConsonant(word[length - 2])) {
                        word2 = word.Substring(0, length - 1) + "ied";
                    }
                    break;
                case 'd':
                    break;
                default:
                    break;
            }
            if (word2 == null) {
                word2 = word + "ed";
            }
            return ComposeWords(pre, word2, post);
        }

        private string AddEnglishPastTense(string surfaceForm) {
            List<string> pre = new List<string>();
            List<string> post = new List<string>();
            string word = FindWordToInflect(surfaceForm, pre, post);
            string pastTense = null;
            // Only the exception check uses the split word. The fallback passes the original form,
            // which AddEnglishEd splits again. 'buy units' gives 'bought units'.
            if ((pastTense = m_config.GetExceptionPastTense(word)) != null) {
                return ComposeWords(pre, pastTense, post);
            }
            return AddEnglishEd(surfaceForm);
        }

        private string AddEnglishPastParticiple(string surfaceForm) {
            List<string> pre = new List<string>();
            List<string> post = new List<string>();
            string word = FindWordToInflect(surfaceForm, pre, post);
            string pastParticiple = null;
            // Follows the past tense pattern, reading the participle from the same exception
            // entry.
            if ((pastParticiple = m_config.GetExceptionPastParticiple(word)) != null) {
                return ComposeWords(pre, pastParticiple, post);
            }
            return AddEnglishEd(surfaceForm);
        }

        // finds the first word containing a mark, removes mark, splits the string to more words
        // and returns results
        private string FindWordToInflect(string surfaceForm, List<string> pre, List<string> post) {
            // pre and post are outputs, so they are cleared first to start empty even when reused.
            pre.Clear();
            post.Clear();
            IList<string> words = StringMethods.Split(surfaceForm, " ");
            if (surfaceForm.Contains(Mark)) {
                // Only the first marked word is inflected. Words before it go to pre, and all
                // words after it, marked or not, go to post. 'unit price*' yields pre ['unit'],
                // word 'price' and an empty post.
                for (int i = 0; i < words.Count; i++) {
                    if (words[i].Contains(Mark)) {
                        post.AddRange(CollectionMethods.SubList(words, i + 1));
                        return RemoveMark(words[i]);
                    } else {
                        pre.Add(words[i]);
                    }
                }
                return null; // should not happen
            } else {
                // With no mark the first word is inflected: 'log file' gives word 'log' and post
                // ['file'].
                post.AddRange(CollectionMethods.SubList(words, 1));
                return words[0];
            }
        }

        private string ComposeWords(List<string> pre, string word, List<string> post) {
            List<string> words = new List<string>();
            words.AddRange(pre);
            words.Add(word);
            words.AddRange(post);
            // Rebuilds the phrase with spaces, keeping pre and post in their order around the
            // inflected word.
            return CollectionMethods.ToString(words, " ");
        }
    }
}
