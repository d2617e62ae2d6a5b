/*
 * Gives an aggregator to a noun phrase that has none. It builds a determiner-category "default
 * agg" referent and joins it to the phrase's semantics. The aggregator is head and result
 * referent, the phrase is modifier, and an Aggregator syntactic role and an IsModifiedBy
 * dependency link the two.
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
    public class DefaultAggNBarSemanticsBuilder : ISemanticsBuilder
    {
        private AggregatorSemanticsBuilder m_aggSemanticsBuilder;
        private HeadModifierSemanticsBuilder m_detNBarSemanticsBuilder =
            new HeadModifierSemanticsBuilder(0, 0, 1, new Fact[] { new Fact(CategoryEnum.SyntacticRole, SyntacticRoleEnum.Aggregator, Referent.Head, Referent.Modifier) });
        public DefaultAggNBarSemanticsBuilder(Aggregator aggregator)
        {
            m_aggSemanticsBuilder = new AggregatorSemanticsBuilder("default agg", "default agg", SyntacticCategory.EnglishDeterminer, aggregator);
        }
        public object Build(IList<object> args)
        {
            Semantics questionSemantics = (Semantics)args[0];
            // The default aggregator takes the phrase referent's word index, so it shares the
            // phrase's position instead of having a word of its own.
            object detObject = m_aggSemanticsBuilder.Build(new object[] { questionSemantics.Referent.WordIndex });
            return m_detNBarSemanticsBuilder.Build(new object[] { detObject, questionSemantics });
        }
    }
}
