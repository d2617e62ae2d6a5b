/*
 * Turns a fixed aggregator word into semantics. The constructor stores its surface form, base
 * form, syntactic category and aggregator, and each Build call makes a new referent at a given
 * word position and attaches four facts describing it. The referent is named by the surface form.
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
    public class AggregatorSemanticsBuilder : ISemanticsBuilder
    {
        private string m_surfaceForm;
        private string m_baseSurfaceForm;
        private SyntacticCategory m_syntacticCategory;
        private Aggregator m_aggregator;

        public AggregatorSemanticsBuilder(
            string surfaceForm,
            string baseSurfaceForm,
            SyntacticCategory syntacticCategory,
            Aggregator aggregator)
        {
            m_surfaceForm = surfaceForm;
            m_baseSurfaceForm = baseSurfaceForm;
            m_syntacticCategory = syntacticCategory;
            m_aggregator = aggregator;
        }

        public object Build(IList<object> args)
        {
            // args[0] must be a boxed int word index, because the unboxing cast throws for any
            // other boxed type, even a long. One builder can run at many positions, and each run
            // gets its own referent.
            Referent referent = new Referent(m_surfaceForm, (int)args[0]);
            List<Fact> facts = new List<Fact>(new[] {
                new Fact(CategoryEnum.SurfaceForm, m_surfaceForm, referent),
                new Fact(CategoryEnum.BaseSurfaceForm, m_baseSurfaceForm, referent),
                new Fact(CategoryEnum.SyntacticCategory, m_syntacticCategory, referent),
                new Fact(CategoryEnum.Aggregator, m_aggregator, referent)});

            return new Semantics(referent, facts); 
        }
    }
}
