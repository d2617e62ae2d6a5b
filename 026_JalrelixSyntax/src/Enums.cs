namespace Jalrelix.Syntax {
    /** <summary> Represents a language. </summary> */
    public enum LanguageEnum {
        /** <summary>any of the languages</summary> */
        Any,
        /** <summary>English</summary> */
        English,
        /** <summary>French</summary> */
        French,
        /** <summary>Slovak</summary> */
        Slovak
    }

    /** <summary> Represents an aspect of a verb. </summary> */
    public enum AspectEnum {
        /// <summary>
        /// Any acts as a wildcard in DoesMatch-style comparisons, while Undefined means the feature
        /// does not apply.
        /// </summary>
        Any,
        Undefined,
        Perfective,
        Imperfective
    }

    /** <summary> Represents a case. </summary> */
    public enum CaseEnum {
        /// <summary>
        /// Any matches every case in DoesMatch, while Undefined means the word has no case.
        /// </summary>
        Any,
        Undefined,
        Nominative,
        Genitive,
        Dative,
        Accusative,
        Vocativ,
        Locative,
        Instrumental
    }
}
