/*
 * Builds a "default quant" determiner from the stored quantifier at the aggregator phrase's word
 * index, then hands it and the phrase to a head-modifier builder. The quantifier referent becomes
 * head and result referent, the phrase's facts are copied in, and an IsModifiedBy dependency is
 * added beside the ReferenceSet role.
 */
using System.Collections.Generic;

using Jalrelix.Aggregators;
using Jalrelix.Logic;
using Jalrelix.QuestionSemantics;
using Jalrelix.Reasoning;
using Jalrelix.Syntax;
using Jalrelix.Utility;

namespace Jalrelix.SemanticsBuilding
{
    /// <summary>
    /// Attaches a default quantifier to an aggregator phrase, which it takes as its reference set
    /// (the ReferenceSet role).
    /// </summary>
    public class DefaultQuantAggSemanticsBuilder : ISemanticsBuilder
    {
        private QuantSemanticsBuilder m_quantSemanticsBuilder;
        private HeadModifierSemanticsBuilder m_detAggSemanticsBuilder =
            new HeadModifierSemanticsBuilder(0, 0, 1, new Fact[] { new Fact(CategoryEnum.SyntacticRole, SyntacticRoleEnum.ReferenceSet, Referent.Head, Referent.Modifier) });
        public DefaultQuantAggSemanticsBuilder(Quantifier quantifier)
        {
            m_quantSemanticsBuilder = new QuantSemanticsBuilder("default quant", "default quant", SyntacticCategory.EnglishDeterminer, quantifier);
        }
        public object Build(IList<object> args)
        {
            // Only args[0] is read, and it must be the Semantics of the aggregator phrase.
            Semantics questionSemantics = (Semantics)args[0];
            object detObject = m_quantSemanticsBuilder.Build(new object[] { questionSemantics.Referent.WordIndex });
            return m_detAggSemanticsBuilder.Build(new object[] { detObject, questionSemantics });
        }
    }
}
