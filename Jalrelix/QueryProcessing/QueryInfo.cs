/*
 * Answers questions about a parsed query by matching BasicCondition patterns against the world
 * held by the Semantics object. Each lookup builds a condition, and Satisfiers runs it from an
 * empty assignment and collects the value bound to variable 1; single-valued lookups fall back to
 * null through TheOne when nothing matches. Higher-level queries compose these: topic referents
 * hang off the top question referent, NPHeadReferent climbs heads through aggregators and a
 * quantifier, and group-by and limit-to lists come from the quantifier type on each referent.
 * Nothing is cached, so every call re-evaluates against the world.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Aggregators;
using Jalrelix.DomainModelling;
using Jalrelix.Logic;
using Jalrelix.QuestionSemantics;
using Jalrelix.Reasoning;
using Jalrelix.Syntax;
using Jalrelix.Utility;

namespace Jalrelix.QueryProcessing {
    public class QueryInfo {
        private Semantics m_semantics;

        public QueryInfo(Semantics semantics) {
            m_semantics = semantics;
        }

        /// <summary>
        /// Filters the full referent list by word position, keeping Referents() order; several
        /// referents can share one word index, and an index with none gives an empty list.
        /// </summary>
        public IEnumerable<Referent> Referents(int wordIndex) {
            List<Referent> referents = new List<Referent>();
            foreach (Referent referent in Referents()) {
                if (referent.WordIndex == wordIndex) { referents.Add(referent); }
            }
            return referents;
        }

        /// <summary>
        /// Returns the single modifier of referent, or null when there is none;
        /// RequestedTopicEntityReferents uses it to step down past aggregators and quantifiers.
        /// </summary>
        private Referent FirstModifier(Referent referent) {
            return CollectionMethods.TheOne(Modifiers(referent), null);
        }

        public IEnumerable<Referent> Modifiers(Referent referent) {
            // The slot marked 1 is the one Satisfiers reads back: referent is fixed in the first
            // referent slot and the second is open, so this yields every referent that referent
            // IsModifiedBy; Heads uses the same dependency with the slots swapped.
            Condition condition = new BasicCondition(CategoryEnum.Dependency, -1, DependencyEnum.IsModifiedBy, -1, referent, -1, null, 1);
            return Satisfiers<Referent>(condition);
        }

        public IEnumerable<Referent> GroupByModifiers(Referent referent) {
            Condition condition = new BasicCondition(CategoryEnum.SyntacticRole, -1, SyntacticRoleEnum.GroupBy, -1, referent, -1, null, 1);
            return SortGroupByQuants(Satisfiers<Referent>(condition));
        }

        /// <summary>
        /// Puts the group-by quantifier with the highest word index first when it is in the input,
        /// then the rest by descending word index. Example: inputs at indices 2, 5 and 8, where 8
        /// is the last group-by quantifier, give front {8}, back {2, 5}, result 8, 5, 2; adding a
        /// non-quantifier at 9 gives 8, 9, 5, 2.
        /// </summary>
        private IEnumerable<Referent> SortGroupByQuants(IEnumerable<Referent> allGroupByReferents) {
            IEnumerable<Referent> frontQuants = GroupBysPosingAsLimitToQuantifierReferents;
            frontQuants = CollectionMethods.Intersect(frontQuants, allGroupByReferents);
            IEnumerable<Referent> backQuants = CollectionMethods.Subtract(allGroupByReferents, frontQuants);
            List<Referent> result = new List<Referent>();
            result.AddRange(CollectionMethods.Reverse(Referent.SortReferentsByWordIndex(frontQuants)));
            result.AddRange(CollectionMethods.Reverse(Referent.SortReferentsByWordIndex(backQuants)));
            return result;
        }

        public IEnumerable<Referent> NonGroupByModifiers(Referent referent) {
            // GroupByModifiers is evaluated again here, so both queries run against the world
            // anew.
            return CollectionMethods.Subtract(Modifiers(referent), GroupByModifiers(referent));
        }

        /// <summary>
        /// The first referent, in Referents() order, that has no head, which is the root of the
        /// dependency structure; null when every referent has a head or there are none.
        /// </summary>
        public Referent TopQuestionReferent {
            get {
                foreach (Referent referent in Referents()) {
                    if (CollectionMethods.IsEmpty(Heads(referent))) { return referent; }
                }
                return null;
            }
        }

        /// <summary>
        /// Maps each sorted group-by quantifier referent to the referent it determines, keeping
        /// that order; a quantifier with no Determiner match contributes a null entry.
        /// </summary>
        public IEnumerable<Referent> GroupByEntityReferents {
            get {
                List<Referent> result = new List<Referent>();
                foreach (Referent quantReferent in GroupByQuantifierReferents) {
                    Referent entityReferent = QuantifiedReferent(quantReferent);
                    result.Add(entityReferent);
                }
                return result;
            }
        }

        public IEnumerable<Referent> GroupByQuantifierReferents {
            get {
                List<Referent> unsortedResult = UnsortedGroupByQuantifierReferents;
                return SortGroupByQuants(unsortedResult);
            }
        }

        /// <summary>
        /// Only GroupingQuantifier instances whose CanPercolateRelativeClause is true count; the
        /// list stays in Referents() order, and both the sorted property and
        /// GroupBysPosingAsLimitToQuantifierReferents start from it.
        /// </summary>
        private List<Referent> UnsortedGroupByQuantifierReferents {
            get {
                List<Referent> result = new List<Referent>();
                foreach (Referent referent in Referents()) {
                    GroupingQuantifier quant = Quantifier(referent) as GroupingQuantifier;
                    if (quant != null && quant.CanPercolateRelativeClause) { result.Add(referent); }
                }
                return result;
            }
        }

        /// <summary>
        /// Same mapping as GroupByEntityReferents but over limiting quantifiers, which are not
        /// re-sorted.
        /// </summary>
        public IEnumerable<Referent> LimitToEntityReferents {
            get {
                List<Referent> result = new List<Referent>();
                foreach (Referent quantReferent in LimitToQuantifierReferents) {
                    Referent entityReferent = QuantifiedReferent(quantReferent);
                    result.Add(entityReferent);
                }
                return result;
            }
        }

        /// <summary>
        /// Any referent whose quantifier is a LimitingQuantifier, in Referents() order.
        /// </summary>
        public IEnumerable<Referent> LimitToQuantifierReferents {
            get {
                List<Referent> result = new List<Referent>();
                foreach (Referent referent in Referents()) {
                    LimitingQuantifier quant = Quantifier(referent) as LimitingQuantifier;
                    if (quant != null) { result.Add(referent); }
                }
                return result;
            }
        }

        /// <summary> GroupBy quants that are at the end of the clause. </summary>
        public IEnumerable<Referent> GroupBysPosingAsLimitToQuantifierReferents {
            // Holds at most one referent: the group-by quantifier referent with the highest word
            // index, or an empty array when there is none. Example: group-by quantifiers at word
            // indices 3 and 7 give just the one at 7.
            get {
                Referent candidate = CollectionMethods.Last(
                    Referent.SortReferentsByWordIndex(UnsortedGroupByQuantifierReferents), null);

                if (candidate == null) { return new Referent[0]; }
                else { return new Referent[] { candidate }; }
            }
        }

        /// <summary>
        /// True for a topic with no aggregator or with any aggregator other than DefaultAggregator;
        /// with a DefaultAggregator the answer is whether the referent it aggregates is a measure
        /// entity.
        /// </summary>
        public bool DisplayAsAggregated(Referent topicReferent) {
            Aggregator aggregator = Aggregator(topicReferent);
            if (aggregator as DefaultAggregator == null) { return true; }
            Referent aggregatedReferent = AggregatedReferent(topicReferent);
            Entity entity = Entity(aggregatedReferent);
            if (entity.IsMeasure) { return true; }
            return false;
        }

        public IEnumerable<Referent> TopicReferents {
            get {
                Referent questionReferent = TopQuestionReferent;
                // Topics are the referents holding the FocusedObject role under the top question
                // referent, returned in word order.
                Condition condition = new BasicCondition(CategoryEnum.SyntacticRole, -1, SyntacticRoleEnum.FocusedObject, -1, questionReferent, -1, null, 1);
                return Referent.SortReferentsByWordIndex(Satisfiers<Referent>(condition));
            }
        }

        /// <summary>
        /// For each topic, follows first modifiers until reaching a referent with neither an
        /// aggregator nor a quantifier, and returns those end points in topic order. Example: topic
        /// A with an aggregator, modified by Q with a quantifier, modified by E with neither,
        /// yields E.
        /// </summary>
        public IEnumerable<Referent> RequestedTopicEntityReferents() {
            List<Referent> result = new List<Referent>();
            foreach (Referent topicReferent in TopicReferents) {
                Referent requestedReferent = topicReferent;
                while (Aggregator(requestedReferent) != null || Quantifier(requestedReferent) != null) {
                    requestedReferent = FirstModifier(requestedReferent);
                }
                result.Add(requestedReferent);
            }
            return result;
        }

        public IEnumerable<Referent> Referents() {
            // Lists every referent in the world, since the first referent slot is the open one and
            // nothing else is fixed.
            Condition condition = new BasicCondition(CategoryEnum.Referent, -1, null, -1, null, 1, null, -1);
            return Satisfiers<Referent>(condition);
        }

        /// <summary>
        /// The single head of referent, or null for the root.
        /// </summary>
        public Referent Head(Referent referent) {
            return CollectionMethods.TheOne(Heads(referent), null);
        }

        public IEnumerable<Referent> Heads(Referent referent) {
            // Here the open slot is the one being modified, so this returns the referents that
            // referent modifies.
            Condition condition = new BasicCondition(CategoryEnum.Dependency, -1, DependencyEnum.IsModifiedBy, -1, null, 1, referent, -1);
            return Satisfiers<Referent>(condition);
        }

        /// <summary> If word is an entity, the entity's referent. </summary>
        public Referent EntityReferent(int wordIndex) {
            // Takes the first match in Referents() order and stops; null when no referent at that
            // word has an entity.
            Referent answer = null;
            foreach (Referent referent in Referents()) {
                if (referent.WordIndex == wordIndex && IsEntity(referent)) {
                    answer = referent;
                    break;
                }
            }
            return answer;
        }

        public IEnumerable<Referent> EntityReferents() {
            List<Referent> result = new List<Referent>();
            foreach (Referent referent in Referents()) {
                if (IsEntity(referent)) { result.Add(referent); }
            }
            return result;
        }

        public bool IsEntity(Referent referent) {
            return Entity(referent) != null;
        }

        public Entity Entity(Referent referent) {
            Condition condition = new BasicCondition(CategoryEnum.Entity, -1, null, 1, referent, -1, null, -1);
            return CollectionMethods.TheOne(Satisfiers<Entity>(condition), null);
        }

        public SyntacticCategory SyntacticCategory(Referent referent) {
            Condition condition = new BasicCondition(CategoryEnum.SyntacticCategory, -1, null, 1, referent, -1, null, -1);
            return CollectionMethods.TheOne(Satisfiers<SyntacticCategory>(condition), null);
        }

        /// <summary>
        /// Reads the flag from the quantifier on the noun phrase head; false when there is no such
        /// head or no quantifier on it. HasQuantifier and IsApplicableToMultiplicityOfOne make the
        /// same two checks.
        /// </summary>
        public bool IsApplicableToMultiplicityOfMany(Referent entityReferent) {
            Referent npHeadReferent = NPHeadReferent(entityReferent);
            if (npHeadReferent == null) { return false; }
            Quantifier quantifier = Quantifier(npHeadReferent);
            if (quantifier == null) { return false; }
            return quantifier.ApplicableToMultiplicityOfMany;
        }

        public bool HasQuantifier(Referent entityReferent) {
            Referent npHeadReferent = NPHeadReferent(entityReferent);
            if (npHeadReferent == null) { return false; }
            Quantifier quantifier = Quantifier(npHeadReferent);
            if (quantifier == null) { return false; }
            return true;
        }

        public bool IsApplicableToMultiplicityOfOne(Referent entityReferent) {
            Referent npHeadReferent = NPHeadReferent(entityReferent);
            if (npHeadReferent == null) { return false; }
            Quantifier quantifier = Quantifier(npHeadReferent);
            if (quantifier == null) { return false; }
            return quantifier.ApplicableToMultiplicityOfOne;
        }

        /// <summary>
        /// Checks the relation between the NP head and its own head in both directions: the head is
        /// returned when the head-to-NP relation has ModifierMultiplicity One, or else the
        /// NP-to-head relation has HeadMultiplicity One; otherwise null.
        /// </summary>
        public Referent HeadThatImpliesMultiplicityOfOne(Referent entityReferent) {
            Referent npHeadReferent = NPHeadReferent(entityReferent);
            if (npHeadReferent == null) { return null; }
            Referent headReferent = Head(npHeadReferent);
            if (headReferent == null) { return null; }
            Relation relation = Relation(headReferent, npHeadReferent);
            if (relation != null && relation.ModifierMultiplicity == MultiplicityEnum.One) { return headReferent; }
            relation = Relation(npHeadReferent, headReferent);
            if (relation != null && relation.HeadMultiplicity == MultiplicityEnum.One) { return headReferent; }
            return null;
        }

        /// <summary>
        /// Climbs from the entity referent through every head that carries an aggregator, then one
        /// step further if the next head carries a quantifier. Example: E headed by A1
        /// (aggregator), headed by A2 (aggregator), headed by Q (quantifier) gives Q; without Q it
        /// gives A2; with neither above E it gives E.
        /// </summary>
        public Referent NPHeadReferent(Referent entityReferent) {
            Referent result = entityReferent;
            while(true) {
                Referent aggregatorReferent = AggregatorReferent(result);
                if (aggregatorReferent == null) { break; }
                result = aggregatorReferent;
            }
            Referent quantifierReferent = QuantifierReferent(result);
            if (quantifierReferent != null) { result = quantifierReferent; }
            return result;
        }

        /// <summary>
        /// Noun and verb entity referents split entity referents by whether their NP head heads a
        /// relative clause; a non-entity is neither.
        /// </summary>
        public bool IsNounEntityReferent(Referent referent) {
            if (Entity(referent) == null) { return false; }
            if (IsRelativeClauseHead(NPHeadReferent(referent))) { return false; }
            return true;
        }

        public bool IsVerbEntityReferent(Referent referent) {
            if (Entity(referent) == null) { return false; }
            if (!IsRelativeClauseHead(NPHeadReferent(referent))) { return false; }
            return true;
        }

        public bool HasFilter(Referent referent) {
            return Filter(referent) != null;
        }

        public Formula Filter(Referent referent) {
            // Filter, query parameter, default query parameter and selection formula lookups share
            // this shape: a true value, referent fixed, and the attached object in the open slot,
            // giving null when nothing is attached.
            Condition condition = new BasicCondition(CategoryEnum.Filter, -1, true, -1, referent, -1, null, 1);
            return CollectionMethods.TheOne(Satisfiers<Formula>(condition), null);
        }

        public bool HasDefaultQueryParameters(Referent referent) {
            return DefaultQueryParameters(referent) != null;
        }

        public IEnumerable<QueryParameter> DefaultQueryParameters(Referent referent) {
            Condition condition = new BasicCondition(CategoryEnum.DefaultQueryParameters, -1, true, -1, referent, -1, null, 1);
            return CollectionMethods.TheOne(Satisfiers<IEnumerable<QueryParameter>>(condition), null);
        }

        public bool HasQueryParameters(Referent referent) {
            return QueryParameters(referent) != null;
        }

        public IEnumerable<QueryParameter> QueryParameters(Referent referent) {
            Condition condition = new BasicCondition(CategoryEnum.QueryParameters, -1, true, -1, referent, -1, null, 1);
            return CollectionMethods.TheOne(Satisfiers<IEnumerable<QueryParameter>>(condition), null);
        }

        public bool HasSelectionFormula(Referent referent) {
            return SelectionFormula(referent) != null;
        }

        public Formula SelectionFormula(Referent referent) {
            Condition condition = new BasicCondition(CategoryEnum.SelectionFormula, -1, true, -1, referent, -1, null, 1);
            return CollectionMethods.TheOne(Satisfiers<Formula>(condition), null);
        }

        /// <summary>
        /// Relation facts are directional: Relation(a, b) and Relation(b, a) are separate lookups,
        /// which HeadThatImpliesMultiplicityOfOne relies on.
        /// </summary>
        public Relation Relation(Referent referent1, Referent referent2) {
            Condition condition = new BasicCondition(CategoryEnum.Relation, -1, null, 1, referent1, -1, referent2, -1);
            return CollectionMethods.TheOne(Satisfiers<Relation>(condition), null);
        }

        public bool IsAggregator(Referent referent) {
            return Aggregator(referent) != null;
        }

        public Aggregator Aggregator(Referent referent) {
            Condition condition = new BasicCondition(CategoryEnum.Aggregator, -1, null, 1, referent, -1, null, -1);
            return CollectionMethods.TheOne(Satisfiers<Aggregator>(condition), null);
        }

        /// <summary>
        /// Returns the head of referent when that head carries an aggregator, else null;
        /// NPHeadReferent repeats this to climb chains of aggregators.
        /// </summary>
        public Referent AggregatorReferent(Referent referent) {
            Referent dependent = Head(referent);
            if (dependent == null) { return null; }
            Aggregator aggregator = Aggregator(dependent);
            if (aggregator == null) { return null; }
            return dependent;
        }

        public Referent AggregatedReferent(Referent referent) {
            // The referent holding the Aggregator syntactic role under referent, which is what the
            // aggregator is applied to; null if none.
            Condition condition = new BasicCondition(CategoryEnum.SyntacticRole, -1, SyntacticRoleEnum.Aggregator, -1, referent, -1, null, 1);
            return CollectionMethods.TheOne(Satisfiers<Referent>(condition), null);
        }

        /// <summary>
        /// Starts with referent itself, walks up through heads, and returns the first one that
        /// heads a relative clause, or null once past the root.
        /// </summary>
        public Referent FindRelativeClauseHead(Referent referent) {
            for (Referent currReferent = referent; currReferent != null; currReferent = Head(currReferent)) {
                if (IsRelativeClauseHead(currReferent)) { return currReferent; }
            }
            return null;
        }

        public bool IsRelativeClauseHead(Referent head) {
            // True when at least one RelativeClause fact exists for head; the matched values are
            // not used.
            Condition condition = new BasicCondition(CategoryEnum.RelativeClause, -1, true, -1, head, 1, null, -1);
            return !CollectionMethods.IsEmpty(Satisfiers<Referent>(condition));
        }

        public bool IsQuantifier(Referent referent) {
            return Quantifier(referent) != null;
        }

        internal Quantifier Quantifier(Referent referent) {
            Condition condition = new BasicCondition(CategoryEnum.Quant, -1, null, 1, referent, -1, null, -1);
            return CollectionMethods.TheOne(Satisfiers<Quantifier>(condition), null);
        }

        /// <summary>
        /// The head of referent when it carries a quantifier, else null; unlike AggregatorReferent
        /// it is applied only once by NPHeadReferent.
        /// </summary>
        internal Referent QuantifierReferent(Referent referent) {
            Referent dependent = Head(referent);
            if (dependent == null) { return null; }
            if (!IsQuantifier(dependent)) { return null; }
            return dependent;
        }

        internal Referent QuantifiedReferent(Referent quantifierReferent) {
            // The referent in the Determiner role under the quantifier referent, which is what the
            // quantifier applies to; null if none.
            Condition condition = new BasicCondition(CategoryEnum.SyntacticRole, -1, SyntacticRoleEnum.Determiner, -1, quantifierReferent, -1, null, 1);
            return CollectionMethods.TheOne(Satisfiers<Referent>(condition), null);
        }

        internal Referent ReferenceSet(Referent quantifierReferent) {
            Condition condition = new BasicCondition(CategoryEnum.SyntacticRole, -1, SyntacticRoleEnum.ReferenceSet, -1, quantifierReferent, -1, null, 1);
            return CollectionMethods.TheOne(Satisfiers<Referent>(condition), null);
        }

        public IEnumerable<Relation> Relations() {
            Condition condition = new BasicCondition(CategoryEnum.Relation, -1, null, 1, null, -1, null, -1);
            return Satisfiers<Relation>(condition);
        }

        public IEnumerable<Entity> Entities() {
            Condition condition = new BasicCondition(CategoryEnum.Entity, -1, null, 1, null, -1, null, -1);
            return Satisfiers<Entity>(condition);
        }

        /// <summary>
        /// Topics with no aggregated referent, or whose aggregated referent has no entity, are
        /// skipped rather than added as null.
        /// </summary>
        public IEnumerable<Entity> TopicEntities() {
            List<Entity> result = new List<Entity>();
            foreach (Referent topicReferent in TopicReferents) {
                Referent aggregatedReferent = AggregatedReferent(topicReferent);
                if (aggregatedReferent != null) {
                    Entity entity = Entity(aggregatedReferent);
                    if (entity != null) { result.Add(entity); }
                }
            }
            return result;
        }

        /// <summary>
        /// Referents without an entity are skipped, so the result can be shorter than
        /// GroupByEntityReferents.
        /// </summary>
        public IEnumerable<Entity> GroupByEntities() {
            List<Entity> result = new List<Entity>();
            foreach (Referent referent in GroupByEntityReferents) {
                Entity entity = Entity(referent);
                if (entity != null) { result.Add(entity); }
            }
            return result;
        }

        public IEnumerable<Entity> LimitToEntities() {
            List<Entity> result = new List<Entity>();
            foreach (Referent referent in LimitToEntityReferents) {
                Entity entity = Entity(referent);
                if (entity != null) { result.Add(entity); }
            }
            return result;
        }

        /// <summary>
        /// Evaluates the condition against the world from an empty assignment and adds the value
        /// bound to variable 1 from each resulting assignment, cast to T; duplicates are kept, and
        /// a value of another type makes the cast throw InvalidCastException.
        /// </summary>
        private IEnumerable<T> Satisfiers<T>(Condition condition) {
            List<T> result = new List<T>();
            foreach (Assignment assignment in condition.Holds(m_semantics.World, new Assignment(), new Set<Assignment>())) {
                result.Add((T) assignment.Value(1));
            }
            return result;
        }
    }
}
