/*
 * Builds the semantics of a single word: a referent named by the surface form, plus facts for its
 * surface form, base form and syntactic category. An entity fact is added only when an entity was
 * given. The argument-list Build makes the referent from a word index, while the Referent overload
 * lets a caller supply one directly.
 */
using System;
using System.Collections.Generic;

using Jalrelix.DomainModelling;
using Jalrelix.Logic;
using Jalrelix.QuestionSemantics;
using Jalrelix.Reasoning;
using Jalrelix.Syntax;
using Jalrelix.Utility;

namespace Jalrelix.SemanticsBuilding
{
    [Serializable]
    public class WordSemanticsBuilder : ISemanticsBuilder
    {
        private string m_surfaceForm;
        private string m_baseSurfaceForm;
        private SyntacticCategory m_syntacticCategory;
        private Entity m_entity;

        public string SurfaceForm { get { return m_surfaceForm; } }

        public WordSemanticsBuilder(string surfaceForm, string baseSurfaceForm, SyntacticCategory syntacticCategory, Entity entity)
        {
            m_surfaceForm = surfaceForm;
            m_baseSurfaceForm = baseSurfaceForm;
            m_syntacticCategory = syntacticCategory;
            // A null category falls back to EnglishNounBase, so the category fact is never built
            // from a null category.
            if (m_syntacticCategory == null)
            {
                m_syntacticCategory = SyntacticCategory.EnglishNounBase;
            }
            m_entity = entity;
        }

        public object Build(IList<object> args)
        {
            // args[0] must be a boxed int word index, because any other boxed type makes the
            // unboxing cast throw.
            Referent referent = new Referent(m_surfaceForm, (int)args[0]); 
            return Build(referent);
        }

        public Semantics Build(Referent referent)
        {
            List<Fact> facts = new List<Fact>(new[] {
                new Fact(CategoryEnum.SurfaceForm, m_surfaceForm, referent),
                new Fact(CategoryEnum.BaseSurfaceForm, m_baseSurfaceForm, referent),
                new Fact(CategoryEnum.SyntacticCategory, m_syntacticCategory, referent)});

            // Without an entity the word gets only its three descriptive facts.
            if (m_entity != null)
            {
                facts.Add(new Fact(CategoryEnum.Entity, m_entity, referent));
            }

            return new Semantics(referent, facts); 
        }
    }
}
