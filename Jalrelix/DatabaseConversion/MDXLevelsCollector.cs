/*
 * Computes the MDX level constraint that a formula places on its referents, by walking the formula
 * bottom-up. Unary and binary predicate leaves read the per-referent simple constraints given to
 * Collect. Joins, left joins, or-formulas and constraint formulas unify the constraints of their
 * two parts. Projections and aggregates add a referent whose levels depend on other referents. The
 * constructor is private, so Collect is the entry point: it builds one collector and visits the
 * whole formula once.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Utility;

using Jalrelix.Logic;
using Jalrelix.MDXAlgebra;
using Jalrelix.DatabaseMappings;


namespace Jalrelix.DatabaseConversion {
	using AggregationFormula = Jalrelix.Logic.AggregationFormula;
	using BinaryPredicate = Jalrelix.Logic.BinaryPredicate;
	using ComparisonFormula = Jalrelix.Logic.ComparisonFormula;
	using ConstraintFormula = Jalrelix.Logic.ConstraintFormula;
	using Formula = Jalrelix.Logic.Formula;
	using FreeReferentsCollector = Jalrelix.Logic.FreeReferentsCollector;
	using JoinFormula = Jalrelix.Logic.JoinFormula;
	using LeftJoinFormula = Jalrelix.Logic.LeftJoinFormula;
	using OrFormula = Jalrelix.Logic.OrFormula;
	using ProjectionFormula = Jalrelix.Logic.ProjectionFormula;
	using TrueFormula = Jalrelix.Logic.TrueFormula;
	using UnaryPredicateFormula = Jalrelix.Logic.UnaryPredicateFormula;
	using Term = Jalrelix.Logic.Term;
	using TermFreeReferentsCollector = Jalrelix.Logic.TermFreeReferentsCollector;
	using Jalrelix.Utility;
		

	public class MDXLevelsCollector : FormulaVisitor<MDXLevelConstraint> {
		private MDXMapping m_mdxMapping;
		private Dictionary<Referent, MDXLevelConstraint> m_simpleConstraints;

		private MDXLevelsCollector(MDXMapping mdxMapping, IDictionary<Referent, MDXLevelConstraint> simpleConstraints, IEnumerable<Referent> constraintReferents) {
			m_mdxMapping = mdxMapping;
			// Lookups by referent go through this dictionary, and an absent key throws
			// KeyNotFoundException in the leaf cases.
			m_simpleConstraints = DictionaryMethods.CreateDictionary(simpleConstraints);
			}

		public static MDXLevelConstraint Collect(MDXMapping mdxMapping, IDictionary<Referent, MDXLevelConstraint> simpleConstraints, Formula formula) {
			MDXLevelsCollector collector = new MDXLevelsCollector(mdxMapping, simpleConstraints, new FreeReferentsCollector().Collect(formula));
			return collector.Visit(formula);
			}

		protected override MDXLevelConstraint Visit(Formula formula) {
			MDXLevelConstraint result = base.Visit(formula);						
			return result;
			}

		#region Visit cases

		public override MDXLevelConstraint Visit(AggregationFormula aggregateFormula) {
			// The source's constraint is raised to dimensions before the levels of unconstrained
			// referents are read from it.
			MDXLevelConstraint constraint = Visit(aggregateFormula.Source).RaiseToDims();			
			Set<Referent> referents = new FreeReferentsCollector().Collect(aggregateFormula);			
			// The free referents are split into those with a simple constraint and those without,
			// and each part is handled differently below.
			Set<Referent> constrainedReferents = CollectionMethods.Intersect(referents, m_simpleConstraints.Keys);
			Set<Referent> unconstrainedReferents = CollectionMethods.Subtract(referents, m_simpleConstraints.Keys);

			MDXLevelConstraint result = new MDXLevelConstraint();
			// Referents with a simple constraint contribute that constraint directly.
			foreach(Referent referent in constrainedReferents) {
				result = MDXLevelConstraint.Unify(result, m_simpleConstraints[referent]);
				}
			foreach(Referent referent in unconstrainedReferents) {
				MDXLevelConstraint result2;
				// The aggregate referent has no levels of its own, so it is added as dependent on
				// the constrained referents. Other unconstrained referents take their levels from
				// the raised source constraint.
				if(referent.Equals(aggregateFormula.AggregateReferent)) {
					result2 = MDXLevelConstraint.AddDependentReferent(result, constrainedReferents, referent);
					} else {
					result2 = new MDXLevelConstraint(constraint.ReferentLevels(referent), referent);
					}				
				result = MDXLevelConstraint.Unify(result, result2);
				}
			return result;
			}
		
		public override MDXLevelConstraint Visit(BinaryPredicate binaryPredicate) {
			Referent head = binaryPredicate.HeadReferent; 
			Referent modifier = binaryPredicate.ModifierReferent;
			// Both ends of the relation must have simple constraints, and their unification is the
			// result.
			MDXLevelConstraint headConstraint = m_simpleConstraints[head];
			MDXLevelConstraint modifierConstraint = m_simpleConstraints[modifier];
			MDXLevelConstraint result = MDXLevelConstraint.Unify(headConstraint, modifierConstraint);
			return result;
			}

		public override MDXLevelConstraint Visit(ComparisonFormula comparisonFormula) {
			// A comparison contributes an empty constraint of its own.
			return new MDXLevelConstraint();
			}

		public override MDXLevelConstraint Visit(ConstraintFormula constraintFormula) {
			// The constraint part is visited before the source, and the two results are unified.
			MDXLevelConstraint constrainConstraint = Visit(constraintFormula.Constraint);
			MDXLevelConstraint sourceConstraint = Visit(constraintFormula.Source);
			
			MDXLevelConstraint result = MDXLevelConstraint.Unify(constrainConstraint, sourceConstraint);
			return result;
			}

		public override MDXLevelConstraint Visit(JoinFormula joinFormula) {
			MDXLevelConstraint leftConstraint = Visit(joinFormula.Left);
			MDXLevelConstraint rightConstraint = Visit(joinFormula.Right);
			
			MDXLevelConstraint result = MDXLevelConstraint.Unify(leftConstraint, rightConstraint);
			
			return result;
			}

		public override MDXLevelConstraint Visit(LeftJoinFormula leftJoinFormula) {
			MDXLevelConstraint leftConstraint = Visit(leftJoinFormula.Left);
			MDXLevelConstraint rightConstraint = Visit(leftJoinFormula.Right);
			
			MDXLevelConstraint result = MDXLevelConstraint.Unify(leftConstraint, rightConstraint);
			
			return result;
			}

		public override MDXLevelConstraint Visit(OrFormula orFormula) {
			MDXLevelConstraint leftConstraint = Visit(orFormula.Left);
			MDXLevelConstraint rightConstraint = Visit(orFormula.Right);
			
			MDXLevelConstraint result = MDXLevelConstraint.Unify(leftConstraint, rightConstraint);
			
			return result;
			}

		public override MDXLevelConstraint Visit(ProjectionFormula projectionFormula) {
			MDXLevelConstraint sourceConstraint = Visit(projectionFormula.Source);
			Referent referent = projectionFormula.Referent;
			Term term = projectionFormula.Term;
			Set<Referent> termReferents = new TermFreeReferentsCollector().Collect(term);
			// The projected referent's levels depend on the referents free in its term.
			MDXLevelConstraint result = MDXLevelConstraint.AddDependentReferent(sourceConstraint, termReferents, referent);
			return result;
			}
		
		public override MDXLevelConstraint Visit(TrueFormula trueFormula) {
			return new MDXLevelConstraint();
			}
		
		public override MDXLevelConstraint Visit(UnaryPredicateFormula unaryPredicateFormula) {			
			// A unary predicate contributes exactly the simple constraint of its referent.
			return m_simpleConstraints[unaryPredicateFormula.Referent];
			}

		#endregion
		}
	}
