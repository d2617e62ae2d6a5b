using System;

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

    /// <summary>
    /// Determines if a NLI nonterminal has a specific number.
    /// </summary>
    public enum NumberEnum {
        /// <summary>
        /// Any number.
        /// </summary>
        Any,

        /// <summary>
        /// Undefined number specific to NLI grammar.
        /// </summary>
        Undefined,

        /// <summary>
        /// Singular.
        /// </summary>
        Singular,

        /// <summary>
        /// Plural.
        /// </summary>
        Plural
    }

    /// <summary>
    /// The person of the sentence.
    /// </summary>
    public enum PersonEnum {
        /// <summary>
        /// Any person.
        /// </summary>
        Any,

        /// <summary>
        /// Undefined person specific to NLI grammar.
        /// </summary>
        Undefined,

        /// <summary>
        /// First person.
        /// </summary>
        First,

        /// <summary>
        /// Second person.
        /// </summary>
        Second,

        /// <summary>
        /// Third person.
        /// </summary>
        Third,
    }

    /// <summary>
    /// Determines the role of a NLI item in the English grammar.
    /// </summary>
    public enum PartOfSpeechEnum {
        /// <summary>
        /// Class can either be a noun, verb, adjective, adverb, conjunction, etc.
        /// </summary>
        Any,

        /// <summary>
        /// Class of the word is a Noun based on the professor's grammar.
        /// </summary>
        Noun,

        /// <summary>
        /// Class of the word is an Verb based on the professor's grammar.
        /// </summary>
        Verb,

        /// <summary>
        /// Class of the word is an Adjective based on the professor's grammar.
        /// </summary>
        Adjective,

        /// <summary>
        /// Class of the word is an Adverb based on the professor's grammar.
        /// </summary>
        Adverb,

        /// <summary>
        /// Class of the word is a Determiner based on the professor's grammar.
        /// </summary>
        Determiner,

        /// <summary>
        /// Class of the word is a Conjunction based on the professor's grammar.
        /// </summary>
        Conjunction
    }

    /// <summary>
    /// Tells whether the sentence is a statement in active voice, passive voice, or a question.
    /// </summary>
    public enum SentenceVoiceEnum {
        /// <summary>
        /// A sentence in active voice.
        /// </summary>
        Active,

        /// <summary>
        /// A sentence in passive voice.
        /// </summary>
        Passive,

        /// <summary>
        /// An indirect question.
        /// </summary>
        IndirectPassive,
    }

    /// <summary>
    /// Determines the syntactic role that a NLI nonterminal symbol plays in a declarative sentence that makes up the query command.
    /// </summary>
    public enum SyntacticRoleEnum {
        /// <summary>
        /// The NLI nonterminal is a subject of the sentence.
        /// </summary>
        Subject,

        /// <summary>
        /// The NLI nonterminal is a subject of the sentence and a subject MUST be spicified.
        /// In terms of compliers, compulsory subjects are for the semantic actions of the WHERE,
        /// HAVING, and CONTAINS nonterminals.
        /// </summary>
        CompulsorySubject,

        /// <summary>
        /// The NLI nonterminal is the verb of a sentence.
        /// </summary>
        Verb,

        /// <summary>
        /// The NLI nonterminal is an object of the sentence.
        /// </summary>
        Object,

        /// <summary>
        /// The NLI nonterminal is the fast referenced object.
        /// In artificial intelligence semantic processing, whenever you refer to something fast (typically saying "that" or  "it"),
        /// then that can also be considered as a subject, verb, or object.
        /// In our igrammer.xml, though, we treat the fast object as an object only.
        /// </summary>
        FastObject,

        /// <summary>
        /// The NLI nonterminal is an indirect object of the sentence.
        /// </summary>
        IndirectObject,

        /// <summary>
        /// The NLI nonterminal is a time of the sentence.
        /// </summary>
        Time,

        /// <summary>
        /// The NLI nonterminal is a duration of the sentence.
        /// </summary>
        Duration,

        /// <summary>
        /// The NLI nonterminal is a location that indicates a location (also known as parameters) of the sentence.
        /// </summary>
        InLocation,

        /// <summary>
        /// The NLI nonterminal is a location that indicates a surface (also known as parameters) of the sentence.
        /// </summary>
        OnLocation,

        /// <summary>
        /// The NLI nonterminal is a source of the sentence that forms something else.
        /// </summary>
        Source,

        /// <summary>
        /// The NLI nonterminal is a destination where the subject of the sentence is going to.
        /// </summary>
        Destination,

        /// <summary>
        /// The NLI nonterminal is a top of the sentence.
        /// </summary>
        Top,

        /// <summary>
        /// The NLI nonterminal is a GROUP BY clause in the sentence.
        /// </summary>
        GroupBy,

        /// <summary>
        /// The NLI nonterminal is a LIMIT TO clause in the sentence.
        /// </summary>
        LimitTo,

        /// <summary>
        /// The NLI nonterminal is an adjective that supplements some noun.
        /// Test by placing "is" in front.
        /// </summary>
        Modifier,

        /// <summary>
        /// The NLI nonterminal is an adjective that supplements some noun.
        /// Test by placing "of" in front.
        /// </summary>
        Of,

        /// <summary>
        /// The NLI nonterminal is a possesive pronoun that supplements some noun.
        /// Test by placing "is" in front.
        /// </summary>
        Possesive,

        /// <summary>
        /// The NLI nonterminal is a determiner found in English grammar that supplements some noun.
        /// </summary>
        Determiner,

        /// <summary>
        /// The NLI nonterminal represents a distinction between a dynamic generic set and a dynamic particular set.
        /// </summary>
        ReferenceSet,

        /// <summary>
        /// The NLI nonterminal is an arithmetic operator combiner like min, may, sum, ave, etc.
        /// </summary>
        Aggregator,

        /// <summary>
        /// The NLI nonterminal is an object the question asks to show.
        /// </summary>
        FocusedObject,

        /// <summary>
        /// The NLI nonterminal is the past participle of the verb.
        /// </summary>
        VerbPastParticiple,

        /// <summary>
        /// The NLI nonterminal is a noun that supplements some noun.
        /// </summary>
        NounModifier,

        /// <summary>
        /// The domain relation groups the head by the modifier.
        /// </summary>
        Groups,

        /// <summary>
        /// The domain relation places the head at the modifier.
        /// </summary>
        Where,

        /// <summary>
        /// The domain relation places the head in the modifier's time period.
        /// </summary>
        Contains,

        /// <summary>
        /// The domain relation has the modifier as an object of the head.
        /// </summary>
        Objects,

        /// <summary>
        /// The domain relation has the modifier as the subject or source of the head.
        /// </summary>
        SubjectOrSource,

        /// <summary>
        /// The domain relation measures the head by the modifier.
        /// </summary>
        MeasureOfType,

        /// <summary>
        /// The domain relation reduces the head to the modifier.
        /// </summary>
        ReductionPredicate,

        /// <summary>
        /// The domain relation relates the head to the modifier in general.
        /// </summary>
        GeneralRelative,

        /// <summary>
        /// The domain relation groups the head by its own attribute.
        /// </summary>
        GroupAttribute,

        /// <summary>
        /// The domain relation has the modifier as an attribute of the head.
        /// </summary>
        AttributeRole,

        /// <summary>
        /// The domain relation has the modifier in a role of the head.
        /// </summary>
        RoleRole,

        /// <summary>
        /// The domain relation has the modifier as the subject of the head.
        /// </summary>
        SubjectRole,

        /// <summary>
        /// The domain relation subordinates the head to the modifier.
        /// </summary>
        SubordinateRole
    }

    /// <summary>
    /// States the tense of the sentence in simple past, past participle, present, etc.
    /// </summary>
    public enum TenseEnum {
        /// <summary>
        /// Any tense.
        /// </summary>
        Any,

        /// <summary>
        /// Undefined tense specific to NLI grammar.
        /// </summary>
        Undefined,

        /// <summary>
        /// Present tense.
        /// </summary>
        Present,

        /// <summary>
        /// Gerund tense.
        /// </summary>
        Gerund,

        /// <summary>
        /// Past participle tense.
        /// </summary>
        PastParticiple,

        /// <summary>
        /// Past tense.
        /// </summary>
        Past
    }

    /// <summary>
    /// Tags the NLI nonterminal, so that we can distinguish it from other NLI nonterminals of the same kind.
    /// </summary>
    public enum NLINonterminalTagEnum {
        /// <summary>
        /// Any NLI nonterminal.
        /// </summary>
        Any,

        /// <summary>
        /// NLI nonterminal is singular or mass.
        /// </summary>
        Singular,

        /// <summary>
        /// NLI nonterminal is plural.
        /// </summary>
        Plural,

        /// <summary>
        /// NLI nonterminal is singular.
        /// </summary>
        CountableSingular,

        /// <summary>
        /// NLI nonterminal is plural.
        /// </summary>
        CountablePlural,

        /// <summary>
        /// NLI nonterminal is number of singular-only or plural-only countable objects.
        /// </summary>
        NumberOfCountable,

        /// <summary>
        /// NLI nonterminal is a singular mass.
        /// </summary>
        MassSinglular,

        /// <summary>
        /// NLI nonterminal is units of mass.
        /// </summary>
        UnitsOfMass,

        /// <summary>
        /// NLI nonterminal that refers to a particular item.
        /// </summary>
        Particular,

        /// <summary>
        /// Past participle
        /// </summary>
        PastParticiple,
    }
}
