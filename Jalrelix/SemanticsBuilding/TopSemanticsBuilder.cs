/*
 * Puts a whole question under a fixed root referent. A conjunction-category word "top of the
 * query" is built at word index 0 and made head and result referent, with the question semantics
 * as modifier.
 */
using System.Collections.Generic;

using Jalrelix.Aggregators;
using Jalrelix.QuestionSemantics;
using Jalrelix.Reasoning;
using Jalrelix.Syntax;
using Jalrelix.Utility;

namespace Jalrelix.SemanticsBuilding
{
    public class TopSemanticsBuilder : ISemanticsBuilder
    {
        private WordSemanticsBuilder m_topSemanticsBuilder = new WordSemanticsBuilder("top of the query", "top of the query", SyntacticCategory.EnglishConjunction, null);
        /// <summary>
        /// With null facts and false for the modification flag, no linking fact is added, so the
        /// result holds only facts copied from the root word and the question.
        /// </summary>
        private HeadModifierSemanticsBuilder m_headModifierSemanticsBuilder =
            new HeadModifierSemanticsBuilder(0, 0, new int[] { 1 }, null, false);

        public TopSemanticsBuilder()
        {
        }
        public object Build(IList<object> args)
        {
            Semantics questionSemantics = (Semantics)args[0];
            object topObject = m_topSemanticsBuilder.Build(new object[] { 0 });
            return m_headModifierSemanticsBuilder.Build(new object[] { topObject, questionSemantics });
        }
    }
}
