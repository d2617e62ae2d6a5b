using Jalrelix.Utility;

namespace Jalrelix.Syntax {
    /**
     * <summary>Describes a basic lexical unit for a language: noun, verb, adjective etc.</summary>
     */
    [System.Serializable]
    public class SyntacticCategory : Comparable {
        /// <summary>
        /// These defaults apply only to a freshly created field; the constructor always overwrites
        /// all six.
        /// </summary>
        private LanguageEnum m_langugage = LanguageEnum.English;
        private PartOfSpeechEnum m_partOfSpeech = PartOfSpeechEnum.Noun;
        private NumberEnum m_number = NumberEnum.Singular;
        private PersonEnum m_person = PersonEnum.Undefined;
        private TenseEnum m_tense = TenseEnum.Undefined;
        private CaseEnum m_case = CaseEnum.Nominative;

        /// <summary>
        /// The shared instances below are compared by reference in Inflector, so a caller must pass
        /// these exact objects, not equal copies.
        /// </summary>
        public static readonly SyntacticCategory EnglishConjunction = new SyntacticCategory(
                LanguageEnum.English, PartOfSpeechEnum.Conjunction,
                NumberEnum.Undefined, PersonEnum.Undefined, TenseEnum.Undefined, CaseEnum.Undefined);
        public static readonly SyntacticCategory EnglishDeterminer = new SyntacticCategory(
                LanguageEnum.English, PartOfSpeechEnum.Determiner,
                NumberEnum.Undefined, PersonEnum.Undefined, TenseEnum.Undefined, CaseEnum.Undefined);
        public static readonly SyntacticCategory EnglishNounBase = new SyntacticCategory(
                LanguageEnum.English, PartOfSpeechEnum.Noun,
                NumberEnum.Singular, PersonEnum.Undefined, TenseEnum.Undefined, CaseEnum.Undefined);
        public static readonly SyntacticCategory EnglishNounPlural = new SyntacticCategory(
                LanguageEnum.English, PartOfSpeechEnum.Noun,
                NumberEnum.Plural, PersonEnum.Undefined, TenseEnum.Undefined, CaseEnum.Undefined);
        public static readonly SyntacticCategory EnglishVerbBase = new SyntacticCategory(
                LanguageEnum.English, PartOfSpeechEnum.Verb,
                NumberEnum.Singular, PersonEnum.First, TenseEnum.Present, CaseEnum.Undefined);
        public static readonly SyntacticCategory EnglishVerbThirdPersonSingular = new SyntacticCategory(
                LanguageEnum.English, PartOfSpeechEnum.Verb,
                NumberEnum.Singular, PersonEnum.Third, TenseEnum.Present, CaseEnum.Undefined);
        /// <summary>
        /// Past forms use Any for number and person because English past forms do not vary by them.
        /// </summary>
        public static readonly SyntacticCategory EnglishVerbPastTense = new SyntacticCategory(
                LanguageEnum.English, PartOfSpeechEnum.Verb,
                NumberEnum.Any, PersonEnum.Any, TenseEnum.Past, CaseEnum.Undefined);
        public static readonly SyntacticCategory EnglishVerbPastParticiple = new SyntacticCategory(
                LanguageEnum.English, PartOfSpeechEnum.Verb,
                NumberEnum.Any, PersonEnum.Any, TenseEnum.PastParticiple, CaseEnum.Undefined);

        /**
         * <summary>Constructs an instance of specific value.</summary>
         * <param name="language">the <paramref name="LanguageEnum"/> which specifies the language of
         *   the current syntactic category</param>
         * <param name="partOfSpeech">the <paramref name="PartOfSpeechEnum"/> which specifies the
         *   lexical type of the current syntactic category</param>
         * <param name="number">the <paramref name="NumberEnum"/> which specifies grammatical
         *   number of words of the current syntactic category</param>
         * <param name="person">the <paramref name="PersonEnum"/> which specifies grammatical
         *   person of words of the current syntactic category</param>
         * <param name="tense">the <paramref name="TenseEnum"/> which specifies grammatical
         *   tense of words of the current syntactic category</param>
         */
        public SyntacticCategory(LanguageEnum language, PartOfSpeechEnum partOfSpeech,
                NumberEnum number, PersonEnum person, TenseEnum tense, CaseEnum cas) {
            // The parameter for case, cas, is the only one not named in the documentation comment.
            m_langugage = language;
            m_partOfSpeech = partOfSpeech;
            m_number = number;
            m_person = person;
            m_tense = tense;
            m_case = cas;
        }

        /**
         * <summary>Gets the <paramref name="LanguageEnum"/> which specifies the language of
         *   the current syntactic category.</summary>
         */
        public LanguageEnum Language {
            get { return m_langugage; }
        }

        /**
         * <summary>Gets the <paramref name="PartOfSpeechEnum"/> which specifies the
         *   lexical type of the current syntactic category.</summary>
         */
        public PartOfSpeechEnum PartOfSpeech {
            get { return m_partOfSpeech; }
        }

        /**
         * <summary>Gets the <paramref name="NumberEnum"/> which specifies grammatical
         *   number of words of the current syntactic category.</summary>
         */
        public NumberEnum Number {
            get { return m_number; }
        }

        /**
         * <summary>Gets the <paramref name="PersonEnum"/> which specifies grammatical
         *   person of words of the current syntactic category.</summary>
         */
        public PersonEnum Person {
            get { return m_person; }
        }

        /**
         * <summary>Gets the <paramref name="TenseEnum"/> which specifies grammatical
         *   tense of words of the current syntactic category.</summary>
         */
        public TenseEnum Tense {
            get { return m_tense; }
        }

        /**
         * <summary>Gets the <paramref name="CaseEnum"/> which specifies grammatical
         *   case of words of the current syntactic category.</summary>
         */
        public CaseEnum Case {
            get { return m_case; }
        }

        /**
         * <summary>Determines whether this instance matches another instance of syntactic
         *   category. The other syntactic category may be less specific. For example an
         *   instance of pronoun-first-person-singular will match an instance of pronoun.</summary>
         * <returns>true if this instance has equal to more specific values in all of its parts
         *   than the <paramref name="syntacticCategory" />; otherwise <see langword="false" /></returns>
         * <seealso cref="LanguageEnum" />
         * <seealso cref="PartOfSpeechEnum" />
         * <seealso cref="NumberEnum" />
         * <seealso cref="PersonEnum" />
         * <seealso cref="TenseEnum" />
         */
        public bool DoesMatch(SyntacticCategory syntacticCategory) {
            // Any on the other instance is a wildcard that matches every value on this one; Any on
            // this side matches only Any there.
            if (syntacticCategory.PartOfSpeech != PartOfSpeechEnum.Any) {
                if (syntacticCategory.PartOfSpeech != PartOfSpeech) {
                    return false;
                }
            }
            if (syntacticCategory.Number != NumberEnum.Any) {
                if (syntacticCategory.Number != Number) {
                    return false;
                }
            }
            if (syntacticCategory.Person != PersonEnum.Any) {
                if (syntacticCategory.Person != Person) {
                    return false;
                }
            }
            if (syntacticCategory.Tense != TenseEnum.Any) {
                if (syntacticCategory.Tense != Tense) {
                    return false;
                }
            }
            if (syntacticCategory.Case != CaseEnum.Any) {
                if (syntacticCategory.Case != Case) {
                    return false;
                }
            }
            // The language is never compared, so categories from different languages can match.
            return true;
        }

        /// <summary>
        /// XOR of enum hashes; Equals is not overridden here, so whatever equality is inherited
        /// decides how this hash is used.
        /// </summary>
        public override int GetHashCode() {
            return m_langugage.GetHashCode() ^ m_partOfSpeech.GetHashCode() ^
                    m_number.GetHashCode() ^ m_person.GetHashCode() ^ m_tense.GetHashCode() ^
                    m_case.GetHashCode();
        }

        public override int CompareTo(object obj) {
            // The base comparison runs first and a nonzero result ends the comparison before any
            // field is read.
            int result = base.CompareTo(obj);
            if (result != 0) {
                return result;
            }

            // If obj is not a SyntacticCategory, other is null and the field access below throws.
            SyntacticCategory other = obj as SyntacticCategory;
            // Fields are ordered language, part of speech, number, person, tense, then case, so
            // earlier fields dominate the order.
            result = m_langugage.CompareTo(other.m_langugage);
            if (result != 0) {
                return result;
            }
            result = m_partOfSpeech.CompareTo(other.m_partOfSpeech);
            if (result != 0) {
                return result;
            }
            result = m_number.CompareTo(other.m_number);
            if (result != 0) {
                return result;
            }
            result = m_person.CompareTo(other.m_person);
            if (result != 0) {
                return result;
            }
            result = m_tense.CompareTo(other.m_tense);
            if (result != 0) {
                return result;
            }
            return m_case.CompareTo(other.m_case);
        }
    }
}
