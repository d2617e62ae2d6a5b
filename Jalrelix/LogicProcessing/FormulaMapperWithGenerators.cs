/*
 * Base for passes that rewrite aggregations using two pieces of context gathered on the way down:
 * referents that an enclosing constraint ties to more than zero, and potential generators, the
 * sibling formulas the visited subtree is joined with. Context is not changed after construction;
 * each scope gets a fresh mapper from the abstract Clone with its own copies. Joins pass each side
 * the other, left joins pass only the left to the right side, constraints add what
 * ConstrainedByMoreThanReferentCollector finds, and an aggregation narrows both kinds of context
 * for its source. Derived classes read the context through ProperGenerator,
 * DoesGeneratorCoverFormula and IsConstrainedToBeMoreThan0.
 */
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.LogicProcessing
{
    public abstract class FormulaMapperWithGenerators : FormulaMapper
    {
        /// <summary>
        /// Starts with empty context; the field initializers create the empty set and list.
        /// </summary>
        public FormulaMapperWithGenerators()
        {
        }

        private Set<Referent> m_constraintedToMoreThanZeroReferents = new Set<Referent>();
        private List<Formula> m_potentialGenerators = new List<Formula>();

        protected FormulaMapperWithGenerators(
            IEnumerable<Referent> constraintedToMoreThanZeroReferents, 
            IEnumerable<Formula> potentialGenerators
        )
        {
            // Null arguments mean empty context.
            if (constraintedToMoreThanZeroReferents != null)
                m_constraintedToMoreThanZeroReferents.AddRange(constraintedToMoreThanZeroReferents);
 
            if (potentialGenerators != null)
                m_potentialGenerators.AddRange(potentialGenerators);
        }

        public override Formula Visit(ConstraintFormula constraintFormula)
        {            
            // Referents the constraint ties to more than zero hold throughout its source, so they
            // join the inherited set for the mapper that visits it; generators pass on unchanged
            // and the constraint itself is not mapped.
            var constrainedReferents = new ConstrainedByMoreThanReferentCollector().Collect(constraintFormula.Constraint);
            var mapper = Clone(constraintedToMoreThanZeroReferents: m_constraintedToMoreThanZeroReferents.Union(constrainedReferents),
                               potentialGenerators: m_potentialGenerators);

            return new ConstraintFormula(constraintFormula.Constraint, constraintFormula.BoundReferents, mapper.Visit(constraintFormula.Source));
        }

        public override Formula Visit(ProjectionFormula projectionFormula)
        {
            // A projection changes no context, so its source is visited by this same mapper.
            return new ProjectionFormula(projectionFormula.Referent, 
                                         projectionFormula.Term,
                                         projectionFormula.UnaryPredicate,
                                         projectionFormula.ReferentFunction,
                                         projectionFormula.BoundReferents,
                                         Visit(projectionFormula.Source));
        }

        public override Formula Visit(JoinFormula joinFormula)
        {
            // The right side becomes a potential generator for the left on top of the inherited
            // ones; a new list leaves the inherited one untouched for the other side.
            List<Formula> potentialGeneratorsForLeft = new List<Formula>();
            potentialGeneratorsForLeft.AddRange(m_potentialGenerators);
            potentialGeneratorsForLeft.Add(joinFormula.Right);

            var mapperForLeft = Clone(m_constraintedToMoreThanZeroReferents, potentialGeneratorsForLeft);
            
            var mappedLeft = mapperForLeft.Visit(joinFormula.Left);

            var potentialGeneratorsForRight = new List<Formula>();
            potentialGeneratorsForRight.AddRange(m_potentialGenerators);
            // Symmetrically, the right side gets the original left formula, not its mapped form.
            potentialGeneratorsForRight.Add(joinFormula.Left);

            var mapperForRight = Clone(m_constraintedToMoreThanZeroReferents, potentialGeneratorsForRight);
            
            var mappedRight = mapperForRight.Visit(joinFormula.Right);
            return new JoinFormula(mappedLeft, mappedRight);
        }

        public override Formula Visit(LeftJoinFormula leftJoinFormula)
        {
            // Only the right side of a left join gets the left as a generator; the left is visited
            // by this mapper with the inherited context alone.
            List<Formula> potentialGeneratorsForRight = new List<Formula>();
            potentialGeneratorsForRight.AddRange(m_potentialGenerators);
            potentialGeneratorsForRight.Add(leftJoinFormula.Left);
            
            var mapper = Clone(m_constraintedToMoreThanZeroReferents, potentialGeneratorsForRight);
            
            var mappedLeft = Visit(leftJoinFormula.Left);
            var mappedRight = mapper.Visit(leftJoinFormula.Right);
            return new LeftJoinFormula(mappedLeft, mappedRight);
        }

        public override Formula Visit(AggregationFormula aggregateFormula)
        {
            Set<Formula> createdGenerators = new Set<Formula>();
            Set<Referent> freeReferents = new Set<Referent>();

            freeReferents.AddRange(new FreeReferentsCollector().Collect(aggregateFormula));
            // Generators are limited to the aggregation's free referents other than its aggregate
            // referent. Example: free {x, y, s} with aggregate referent s limits each generator to
            // {x, y}.
            freeReferents.Remove(aggregateFormula.AggregateReferent);
            foreach (var potentialGenerator in m_potentialGenerators)
            {
                // Each inherited generator is first reduced by GeneratorCollector, then limited by
                // FormulaLimiter.
                createdGenerators.Add(new FormulaLimiter(freeReferents).Limit(new GeneratorCollector().Collect(potentialGenerator)));
            }

            Set<Referent> constraintedToMoreThanZeroReferents = new Set<Referent>();
            constraintedToMoreThanZeroReferents.AddRange(m_constraintedToMoreThanZeroReferents);
            // Referent, the aggregate referent and the bound referents are local names inside the
            // source, so a constraint on an outer referent with the same name no longer applies
            // there.
            constraintedToMoreThanZeroReferents.Remove(aggregateFormula.Referent);
            constraintedToMoreThanZeroReferents.Remove(aggregateFormula.AggregateReferent);
            constraintedToMoreThanZeroReferents.RemoveRange(aggregateFormula.BoundReferents);

             var mapper = Clone(constraintedToMoreThanZeroReferents,
                                createdGenerators);

            var mappedSource = mapper.Visit(aggregateFormula.Source);

            // This result always has Exists set to true; ToExistentialAggregatesConvertor reads
            // only its Source.
            return new AggregationFormula(aggregateFormula.Operator,
                                          true, 
                                          aggregateFormula.AggregateReferent, 
                                          aggregateFormula.Referent,
                                          aggregateFormula.BoundReferents,
                                          aggregateFormula.MinRank,
                                          aggregateFormula.MaxRank,
                                          mappedSource);
        }

        /// <summary>
        /// Returns a new mapper of the derived type holding the given context; every scope change
        /// above goes through it.
        /// </summary>
        protected abstract FormulaMapperWithGenerators Clone(IEnumerable<Referent> constraintedToMoreThanZeroReferents,
                                                             IEnumerable<Formula> potentialGenerators);

        protected static bool DoesGeneratorCoverFormula(
            Formula completeGenerator,
            AggregationFormula aggregateFormula)
        {
             Set<Referent> generatorFreeReferents = new GeneratingReferentsCollector().Collect(completeGenerator);
             Set<Referent> formulaFreeReferents = new IndependentReferentsCollector().Collect(aggregateFormula);
            formulaFreeReferents.Remove(aggregateFormula.AggregateReferent);
            
            // Coverage holds when each independent referent of the aggregation, apart from its
            // aggregate referent, is among those the generator produces. Example: a generator
            // producing {x, y} covers an aggregation independent on {x, s} with aggregate referent
            // s, but not one on {x, z}.
            bool coversReferents = formulaFreeReferents.IsSubsetOf(generatorFreeReferents);
            return coversReferents;
        }

        protected Formula ProperGenerator(Formula formula)
        {
            // Each potential generator is limited to the free referents of the given formula, and
            // all are joined into one; with no potential generators the loop never runs and null
            // is returned.
            var freeReferentsInFormula = new FreeReferentsCollector().Collect(formula);
            var formulaLimiter = new FormulaLimiter(freeReferentsInFormula);
            var generatorCollector = new GeneratorCollector();

            Formula generator = null;
            foreach (var potentialGenerator in m_potentialGenerators)
            {
                var limitedGenerator = formulaLimiter.Limit(generatorCollector.Collect(potentialGenerator));
                // The accumulator starts as null, so the first iteration passes null as the left
                // side to CreateJoin.
                generator = FormulaBuilder.CreateJoin(generator, limitedGenerator);
            }
            return generator;
        }

        protected bool IsConstrainedToBeMoreThan0(Referent referent)
        {
            return m_constraintedToMoreThanZeroReferents.Contains(referent);
        }
    }
}
