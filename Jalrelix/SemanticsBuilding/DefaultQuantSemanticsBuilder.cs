/*
 * Attaches a default quantifier to a phrase. A "default quant" determiner referent is made at the
 * phrase referent's word index and joined to the phrase. The quantifier is head and result
 * referent, the phrase is modifier, and a Determiner role and an IsModifiedBy dependency link
 * them.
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
    public class DefaultQuantSemanticsBuilder : ISemanticsBuilder
    {
        private QuantSemanticsBuilder m_quantSemanticsBuilder;
        private HeadModifierSemanticsBuilder m_detXBarSemanticsBuilder =
            new HeadModifierSemanticsBuilder(0, 0, 1, new Fact[] { new Fact(CategoryEnum.SyntacticRole, SyntacticRoleEnum.Determiner, Referent.Head, Referent.Modifier) });
        public DefaultQuantSemanticsBuilder(Quantifier quantifier)
        {
            m_quantSemanticsBuilder = new QuantSemanticsBuilder("default quant", "default quant", SyntacticCategory.EnglishDeterminer, quantifier);
        }
        public object Build(IList<object> args)
        {
            Semantics questionSemantics = (Semantics)args[0];
            // Only args[0] is read, and the determiner reuses its word index.
            object detObject = m_quantSemanticsBuilder.Build(new object[] { questionSemantics.Referent.WordIndex });
            return m_detXBarSemanticsBuilder.Build(new object[] { detObject, questionSemantics });
        }
    }
}
