/*
 * Merges the semantics of several constituents into one. The result takes the referent of a chosen
 * argument and copies in the head argument's facts, then adds each modifier's facts plus a set of
 * template facts. Template facts are written with the Head and Modifier placeholder referents,
 * which AddFacts swaps for the real head and modifier referents before asserting them.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.QuestionSemantics;
using Jalrelix.Reasoning;
using Jalrelix.Utility;

namespace Jalrelix.SemanticsBuilding
{
    [Serializable]
    public class HeadModifierSemanticsBuilder : ISemanticsBuilder
    {
        /// <summary>
        /// An index of -1 reads no argument and uses the Head or Modifier placeholder referent
        /// instead.
        /// </summary>
        public const int UnknownIndex = -1;
        private int m_resultIndex;
        private int m_headIndex;
        private List<int> m_modifierIndexes = new List<int>();
        private List<Fact> m_facts = new List<Fact>();

        public HeadModifierSemanticsBuilder(int resultIndex, int headIndex, int modifierIndex, IEnumerable<Fact> facts) :
            this(resultIndex, headIndex, new int[] { modifierIndex }, facts)
        {
        }

        public HeadModifierSemanticsBuilder(int resultIndex, int headIndex, IEnumerable<int> modifierIndexes, IEnumerable<Fact> facts) :
            this(resultIndex, headIndex, modifierIndexes, facts, true)
        {
        }
        public HeadModifierSemanticsBuilder(int resultIndex, int headIndex, IEnumerable<int> modifierIndexes, IEnumerable<Fact> facts, bool addModificationFact)
        {
            m_resultIndex = resultIndex;
            m_headIndex = headIndex;
            if (modifierIndexes != null)
            {
                m_modifierIndexes.AddRange(modifierIndexes);
            }
            if (facts != null)
            {
                m_facts.AddRange(facts);
            }

            // By default an IsModifiedBy dependency is added after the caller's facts, so each
            // modifier is linked to the head; false leaves only the given facts.
            if (addModificationFact)
            {
                m_facts.Add(new Fact(CategoryEnum.Dependency, DependencyEnum.IsModifiedBy, Referent.Head, Referent.Modifier));
            }
        }
        public object Build(IList<object> args)
        {
            // Result and head are chosen separately. For example, (0, 0, 1) on args [det, nbar]
            // makes det both result and head, with nbar as modifier.
            Semantics resultSemantics =
                m_resultIndex == UnknownIndex ?
                    new Semantics(Referent.Head, null) :
                    new Semantics(((Semantics)args[m_resultIndex]).Referent, null);

            Referent headReferent = null;
            if (m_headIndex == UnknownIndex)
            {
                headReferent = Referent.Head;
            }
            else
            {
                headReferent = ((Semantics)args[m_headIndex]).Referent;
                // Head facts are copied with only the Head placeholder replaced, since the
                // modifier referent passed here is null.
                AddFacts(resultSemantics.World, headReferent, null, ((Semantics)args[m_headIndex]).World.KnownFacts);
            }

            foreach (int modifierIndex in m_modifierIndexes)
            {
                Referent modifierReferent =
                    modifierIndex == UnknownIndex ?
                        Referent.Modifier :
                        ((Semantics)args[modifierIndex]).Referent;
                // A modifier whose referent is null adds nothing: neither its own facts nor the
                // template facts.
                if (modifierReferent != null)
                {
                    // A placeholder modifier reads no argument, so it has no facts of its own to copy.
                    if (modifierIndex != UnknownIndex)
                    {
                        AddFacts(resultSemantics.World, headReferent, modifierReferent, ((Semantics)args[modifierIndex]).World.KnownFacts);
                    }

                    // Template facts are asserted once per modifier, each time bound to that
                    // modifier; with no modifier indexes they are never added.
                    AddFacts(resultSemantics.World, headReferent, modifierReferent, m_facts);
                }
            }

            return resultSemantics; 
        }

        /// <summary>
        /// Replaces each placeholder only when its referent is non-null, then asserts the rewritten
        /// fact into the world.
        /// </summary>
        public void AddFacts(SimpleWorld world, Referent headReferent, Referent modifierReferent, IEnumerable<Fact> facts)
        {
            foreach (Fact fact in facts)
            {
                Fact updated = fact;
                if (headReferent != null)
                {
                    updated = updated.Replace(Referent.Head, headReferent);
                }
                if (modifierReferent != null)
                {
                    updated = updated.Replace(Referent.Modifier, modifierReferent);
                }
                world.AssertFact(updated);
            }
        }
    }
}
