/*
 * Combines a noun phrase, a determiner and a clause taken from args[0], args[2] and args[4];
 * args[1] and args[3] are never read.
 */
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.QuestionSemantics;
using Jalrelix.Reasoning;
using Jalrelix.Syntax;
using Jalrelix.Utility;

namespace Jalrelix.SemanticsBuilding
{
    public class NDetRelCSemanticsBuilder : ISemanticsBuilder
    {
        private HeadModifierSemanticsBuilder m_detNBarSemanticsBuilder =
            new HeadModifierSemanticsBuilder(0, 0, 1, new Fact[] { new Fact(CategoryEnum.SyntacticRole, SyntacticRoleEnum.Determiner, Referent.Head, Referent.Modifier) });
        private HeadModifierSemanticsBuilder m_headModifierSemanticsBuilder = new HeadModifierSemanticsBuilder(0, 0, 1, null);
        public NDetRelCSemanticsBuilder()
        {
        }
        public object Build(IList<object> args)
        {
            Semantics nounBarSemantics = (Semantics)args[0];
            Semantics detSemantics = (Semantics)args[2];
            Semantics questionSemantics = (Semantics)args[4];
            // First the noun phrase becomes head, with the clause as modifier, linked only by
            // IsModifiedBy. Then the determiner becomes head and result referent, with that phrase
            // as modifier under a Determiner role.
            object newNBarObject = m_headModifierSemanticsBuilder.Build(new Semantics[] { nounBarSemantics, questionSemantics });
            return m_detNBarSemanticsBuilder.Build(new object[] { detSemantics, newNBarObject });
        }
    }
}
