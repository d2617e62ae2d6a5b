/*
 * Turns a fixed quantifier word into semantics. Each Build call makes a new referent, named by the
 * stored surface form, at the given word index. It then attaches four facts: surface form, base
 * form, syntactic category and quantifier.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Aggregators;
using Jalrelix.Logic;
using Jalrelix.QuestionSemantics;
using Jalrelix.Reasoning;
using Jalrelix.Syntax;
using Jalrelix.Utility;

namespace Jalrelix.SemanticsBuilding
{
    [Serializable]
    public class QuantSemanticsBuilder : ISemanticsBuilder
    {
        private string m_surfaceForm;
        private string m_baseSurfaceForm;
        private SyntacticCategory m_syntacticCategory;
        private Quantifier m_quantifier;

        public QuantSemanticsBuilder(
            string surfaceForm,
            string baseSurfaceForm,
            SyntacticCategory syntacticCategory,
            Quantifier quantifier)
        {
            m_surfaceForm = surfaceForm;
            m_baseSurfaceForm = baseSurfaceForm;
            m_syntacticCategory = syntacticCategory;
            m_quantifier = quantifier;
        }

        public object Build(IList<object> args)
        {
            // args[0] must be a boxed int, because the unboxing cast throws for any other boxed
            // type. The default-quantifier builders pass the phrase's word index here.
            Referent referent = new Referent(m_surfaceForm, (int)args[0]);
            List<Fact> facts = new List<Fact>(new[] {
                new Fact(CategoryEnum.SurfaceForm, m_surfaceForm, referent),
                new Fact(CategoryEnum.BaseSurfaceForm, m_baseSurfaceForm, referent),
                new Fact(CategoryEnum.SyntacticCategory, m_syntacticCategory, referent),
                new Fact(CategoryEnum.Quant, m_quantifier, referent)});

            return new Semantics(referent, facts); 
        }
    }
}
