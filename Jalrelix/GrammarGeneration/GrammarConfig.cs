/*
 * Holds per-vocabulary settings for grammar generation: sets of category names that may be
 * replaced, used as replacements or inserted, and the fixed phrase texts used for coordination,
 * choice placeholders and menu categories. The constructor fills every category set once from the
 * IsSymmetrics flag. Per, And and Choose also branch on that flag, so a config's output does not
 * change after construction. And, Choose and Category map a phrase type name to text and throw
 * ArgumentException for names they do not handle. The many convenience properties just call one of
 * them with a fixed type name. The constructor also precomputes the conjunction set by passing
 * each CoordTypes entry through And.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Syntax;
using Jalrelix.Utility;

namespace Jalrelix.GrammarGeneration
{
    /// <summary>
    /// Configures aspects of the NLIGrammarGenerator and NLIGrammar for a particular
    /// vocabulary.
    /// </summary>
    public class GrammarConfig
    {
        /// <summary>
        /// Both replaceable sets start with the same aggregate, determiner and Conjunction
        /// categories and then add a flag-specific list. The list used without the flag is larger
        /// and adds NParticular, TopNP, GroupBys, Limits and the coordination categories.
        /// </summary>
        public GrammarConfig(InflectorConfig inflectorConfig, bool isSymmetrics)
        {
            m_inflectorConfig = inflectorConfig;
            m_isSymmetrics = isSymmetrics;


            m_replaceableWithCategories.AddRange(new string[] {
                "TopAggCountableCardKnown", "TopAggSummable",
                "TopAggAverageable", "TopAggMinMaxable",
                "DetCountable", "DetCountableCardKnown",
                "DetQuantityKnown", "DetSummable",
                "DetAverageable", "DetMinMaxable", "Conjunction"
            });
                            
            // With the flag set, the ...CoordProper categories are added here as possible
            // replacements. The matching replaceable list below does not include them, so they can
            // stand in for other categories but are not themselves replaced.
            if (IsSymmetrics)
                m_replaceableWithCategories.AddRange(new string[] {
                    "RelCCoordProper", "RelC", "ChooseRelC",
                    "ShowCoordProper", "Show", "ChooseShow",
                    "GroupByCCoordProper", "GroupByC", "ChooseGroupByC",
                    "ConstraintCCoordProper", "ConstraintC", "ChooseConstraintC",
                    "TimeConstraintC", "ChooseTimeConstraintC"
                });
            else
                m_replaceableWithCategories.AddRange(new string[] {
                    "NParticular", "RelCCoordProper", "RelCCoord", "RelC", "ChooseRelC",
                    "Show", "TopNP", "GroupBys", "GroupByCCoordProper", "GroupByC", "GroupByCWithConjunction",
                    "ChooseGroupByC", "Limits", "ConstraintCCoordProper", "ConstraintC", "ChooseConstraintC", "TimeConstraintC", "ChooseTimeConstraintC"
                });

            m_replaceableCategories.AddRange(new string[] {
                "TopAggCountableCardKnown", "TopAggSummable",
                "TopAggAverageable", "TopAggMinMaxable",
                "DetCountable", "DetCountableCardKnown",
                "DetQuantityKnown", "DetSummable",
                "DetAverageable", "DetMinMaxable", "Conjunction"
            });

            
            // Without the flag, this list matches the replacement list exactly. With it, the
            // ...CoordProper entries are left out.
            if (IsSymmetrics)
                m_replaceableCategories.AddRange(new string[] {
                    "RelC", "ChooseRelC", "Show", "ChooseShow", "GroupByC",
                    "ChooseGroupByC", "ConstraintC", "ChooseConstraintC", "TimeConstraintC",
                    "ChooseTimeConstraintC" });
            else
                m_replaceableCategories.AddRange(new string[] {
                    "NParticular", "RelCCoordProper", "RelCCoord", "RelC",  "ChooseRelC", "Show", "TopNP", "GroupBys",
                    "GroupByCCoordProper", "GroupByC", "GroupByCWithConjunction", "ChooseGroupByC", "Limits", "ConstraintCCoordProper",
                    "ConstraintC", "ChooseConstraintC", "TimeConstraintC", "ChooseTimeConstraintC"
                });
            
            // Insertable categories exist only when IsSymmetrics is false. With the flag set, the
            // set stays empty.
            if (!IsSymmetrics)
                m_insertableCategories.AddRange(new string[] {
                    "RelC", "GroupByC", "TimeConstraintC"
                });
            // Every CoordTypes entry must be a name And accepts, or construction throws. Without
            // the flag this adds "and" twice (RelC and Show), then "and to" and "and grouped by".
            foreach(string type in CoordTypes)
            {
                string and = And(type);
                m_conjunctions.Add(and);
            }
        }
        private InflectorConfig m_inflectorConfig;
        private bool m_isSymmetrics;
        /// <summary>
        /// The category sets are filled only by the constructor and handed out read-only through
        /// the IEnumerable properties below.
        /// </summary>
        private Set<string> m_replaceableCategories = new Set<string>();
        private Set<string> m_replaceableWithCategories = new Set<string>();
        private Set<string> m_insertableCategories = new Set<string>();
        private Set<string> m_listElementCategories = new Set<string>();
        /// <summary>
        /// Conjunction texts derived from CoordTypes. The set backs both Conjunctions and
        /// ExampleConjunctions.
        /// </summary>
        private Set<string> m_conjunctions = new Set<string>();

        public bool IsSymmetrics
        {
            get { return m_isSymmetrics; }
        }
        public InflectorConfig InflectorConfig
        {
            get { return m_inflectorConfig; }
        }
        public IEnumerable<String> ReplaceableCategories
        {
            get { return m_replaceableCategories; }
        }
        public IEnumerable<String> ReplaceableWithCategories
        {
            get { return m_replaceableWithCategories; }
        }
        public IEnumerable<String> InsertableCategories
        {
            get { return m_insertableCategories; }
        }
        public IEnumerable<string> ListElementCategories
        {
            get { return m_listElementCategories; }
        }

        /// <summary>
        /// Apart from And and Choose, this is the only phrase that depends on IsSymmetrics.
        /// </summary>
        public string Per
        {
            get
            {
                if (!IsSymmetrics)
                    return "grouped by";
                else
                    return "for each";
            }
        }

        public string LimitTo
        {
            get { return "limit to"; }
        }

        public string VerbCategory
        {
            get { return "Constraints"; }
        }

        /// <summary>
        /// Returns a new array on every call. It lists the types And handles, except
        /// TimeConstraintC.
        /// </summary>
        public IEnumerable<string> CoordTypes
        {
            get { return new string[] { "RelC", "Show", "ConstraintC", "GroupByC" }; }
        }

        public string AndShow
        {
            get { return And("Show"); }
        }

        public string AndGroupBy
        {
            get { return And("GroupByC"); }
        }

        /// <summary>
        /// Goes through the ConstraintC branch of And, so it reads "and to" whatever the flag.
        /// </summary>
        public string AndLimitTo
        {
            get { return And("ConstraintC"); }
        }

        public string AndThat
        {
            get { return And("RelC"); }
        }

        /// <summary>
        /// Equals is called on typeName, so a null argument raises NullReferenceException rather
        /// than ArgumentException. GroupByC is the only type whose conjunction depends on
        /// IsSymmetrics: "group by" with the flag, "and grouped by" without it.
        /// </summary>
        public string And(string typeName)
        {
            if (typeName.Equals("RelC"))
                return "and";
            else if (typeName.Equals("Show"))
                return "and";
            else if (typeName.Equals("ConstraintC"))
                return "and to";
            else if (typeName.Equals("TimeConstraintC"))
                return "and to";
            else if (typeName.Equals("GroupByC") && IsSymmetrics)
                return "group by";
            else if (typeName.Equals("GroupByC") && !IsSymmetrics)
                return "and grouped by";
            else
                throw new ArgumentException("Unknown phrase type '" + typeName + "'.");
        }

        public string ChooseShow
        {
            get { return Choose("Show"); }
        }

        public string ChooseThat
        {
            get { return Choose("RelC"); }
        }

        public string ChooseGroupBy
        {
            get { return Choose("GroupByC"); }
        }

        public string ChooseLimitTo
        {
            get { return Choose("ConstraintC"); }
        }

        public string ChooseTimeLimitTo
        {
            get { return Choose("TimeConstraintC"); }
        }

        /// <summary>
        /// With the flag set, each known type gets a short bracketed label. Without it, the label
        /// ends in "...]". For example, Choose("GroupByC") returns "[grouping]" or "[thing...]". As
        /// in And, a null name throws NullReferenceException.
        /// </summary>
        public string Choose(string typeName)
        {
            if (typeName.Equals("RelC") && IsSymmetrics)
                return "[that]";
            else if (typeName.Equals("RelC") && !IsSymmetrics)
                return "[that...]";
            else if (typeName.Equals("Show") && IsSymmetrics)
                return "[measure]";
            else if (typeName.Equals("Show") && !IsSymmetrics)
                return "[thing or measure such that...]";
            else if (typeName.Equals("ConstraintC") && IsSymmetrics)
                return "[limitation]";
            else if (typeName.Equals("ConstraintC") && !IsSymmetrics)
                return "[thing such that...]";
            else if (typeName.Equals("GroupByC") && IsSymmetrics)
                return "[grouping]";
            else if (typeName.Equals("GroupByC") && !IsSymmetrics)
                return "[thing...]";
            else if (typeName.Equals("TimeConstraintC") && IsSymmetrics)
                return "[time period]";
            else if (typeName.Equals("TimeConstraintC") && !IsSymmetrics)
                return "[time period...]";
            else
                throw new ArgumentException("Unknown phrase type '" + typeName + "'.");
        }

        /// <summary>
        /// Resolves through Category to "Constraints", the same text VerbCategory returns.
        /// </summary>
        public string ChooseRelCCategory
        {
            get { return Category("RelC"); }
        }

        public string DetMoreThanCategory
        {
            get { return "More Than"; }
        }

        public string DetLessThanCategory
        {
            get { return "Less Than"; }
        }

        public string DetExactlyCategory
        {
            get { return "Exactly"; }
        }

        public string DetTopBottomCategory
        {
            get { return "Top N / Bottom N"; }
        }

        /// <summary>
        /// SomeCountableBrackets and SomeBrackets return identical text.
        /// </summary>
        public string SomeCountableBrackets
        {
            get { return "[some...]"; }
        }
        public string SomeBrackets
        {
            get { return "[some...]"; }
        }

        /// <exclude/>
        public IEnumerable<string> Conjunctions
        {
            get { return m_conjunctions; }
        }
        /// <exclude/>
        public IEnumerable<string> ExampleConjunctions
        {
            // Returns the same set object as Conjunctions.
            get { return m_conjunctions; }
        }
        /// <summary>
        /// Gives the menu category for a phrase type, independent of IsSymmetrics. RelC and
        /// ConstraintC share "Constraints". TimeConstraintC is not handled here, so it throws
        /// ArgumentException, unlike in And and Choose.
        /// </summary>
        internal String Category(string typeName)
        {
            if (typeName.Equals("RelC"))
                return "Constraints";
            else if (typeName.Equals("Show"))
                return "Choose What to Show";
            else if (typeName.Equals("ConstraintC"))
                return "Constraints";
            else if (typeName.Equals("GroupByC"))
                return "Group By";
            else
                throw new ArgumentException("Unknonw phrase type '" + typeName + "'.");
        }
    }
}
