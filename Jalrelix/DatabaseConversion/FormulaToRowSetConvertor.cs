/*
 * Translates a logic formula into a relational-algebra row set. The constructor first normalises
 * the formula in a fixed order: existential aggregates, then flattening, then join optimisation.
 * It then walks the formula with the Visit overloads, wraps the result in a projection that
 * renames internal columns to the caller's names, and runs a group-by optimisation. Convert only
 * hands back that stored tree. Every visit case names its output columns as referent text, a
 * separator and a referent-function name. Joins, aggregates and pass-through columns find each
 * other by matching those names, so the name-mangling methods are what ties the cases together.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Jalrelix.Logic;
using Jalrelix.DatabaseMappings;
using Jalrelix.Utility;
using Jalrelix.RelationalAlgebra;
using Jalrelix.LogicProcessing;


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
	using UnaryPredicateRelAlgMapping = Jalrelix.DatabaseMappings.UnaryPredicateRelAlgMapping;
	using BinaryPredicateRelAlgMapping = Jalrelix.DatabaseMappings.BinaryPredicateRelAlgMapping;
	using Jalrelix.Utility;
	using ReferentFunctionRelAlgMapping = Jalrelix.DatabaseMappings.ReferentFunctionRelAlgMapping;
	using ReferentFunctionTerm = Jalrelix.Logic.ReferentFunctionTerm;


	public class FormulaToRowSetConvertor : FormulaVisitor<RowSet> {
		/// <summary>
		/// Joins referent text to a function name in every internal column. DoesMatchReferent tests
		/// only the referent text followed by "/", so the two must stay consistent.
		/// </summary>
		private const string ColumnNameSeparator = "/RelAlg/";

		private RelAlgMapping m_relAlgMapping;
		private RowSet m_result;


		public FormulaToRowSetConvertor(RelAlgMapping relAlgMapping, Formula formula, IDictionary<string, ReferentFunctionTerm> columnNames) {			
			if(relAlgMapping == null) {
				throw new ArgumentNullException("RelAlgMapping cannot be null");
				}			
			m_relAlgMapping = relAlgMapping;
				
			// The rewrites run before the walk, and in this order, because
			// Visit(AggregationFormula) rejects any aggregate that is not existential.
			formula = new ToExistentialAggregatesConvertor(false).Convert(formula);
			
			formula = new FormulaFlattener(new DependencyCollector(), null).Flatten(formula);
			
			formula = new JoinFormulaOptimizer().Optimize(formula);
			
			m_result = Visit(formula);			
			List<ProjectionColumn> projectionColumns = new List<ProjectionColumn>();
			// Each caller key becomes an output column that reads the mangled column of its term.
			// For example, key "Total" mapped to a term with referent r and function Amount reads
			// "r/RelAlg/Amount", where r stands for the referent's text.
			foreach(string name in columnNames.Keys) {
				projectionColumns.Add(
					 new ProjectionColumn(name, 
					 	new Column(RelAlgColumnName(columnNames[name])),
					 	false));
				}
				
			m_result = new Projection(m_result, projectionColumns);
			
			// The group-by optimisation runs last, over the final projection, so it sees the
			// renamed output columns too.
			m_result = new GroupByOptimizer().Optimize(m_result);
			
			}		
		
		/// <summary>
		/// All work happens in the constructor, so repeated calls return the same row set object.
		/// </summary>
		public RowSet Convert() {
			return m_result;
			}


		protected override RowSet Visit(Formula formula) {
			RowSet result = base.Visit(formula);
			return result;
			}


		#region Visit cases

		public override RowSet Visit(TrueFormula trueFormula) {
			// A true formula yields a projection with neither a source nor any columns.
			return new Projection(null, null);
			}


		public override RowSet Visit(ComparisonFormula comparisonFormula) {
			throw new ApplicationException("The method or operation is not implemented.");
			}

		public override RowSet Visit(UnaryPredicateFormula unaryPredicateFormula) {
			UnaryPredicateRelAlgMapping mapping = m_relAlgMapping.GetUnaryPredicateMapping(unaryPredicateFormula.Predicate);			
			Referent parameter = unaryPredicateFormula.Referent;
			// Each referent-function mapping of the predicate becomes one column of its table,
			// named under this formula's referent.
			Projection result = new Projection(mapping.RowSet, ProjectionColumnsFromReferentFunctionRelAlgMappings(parameter, mapping.ReferentFunctionRelAlgMappings));
			return result;
			}

		public override RowSet Visit(BinaryPredicate dbRelationFormula) {
			BinaryPredicateRelAlgMapping mapping = m_relAlgMapping.GetBinaryPredicateMapping(dbRelationFormula.DbRelation);
			Referent headReferent = dbRelationFormula.HeadReferent;
			Referent modifierReferent = dbRelationFormula.ModifierReferent;	
			List<ProjectionColumn> columns = new List<ProjectionColumn>();
			 
			// Head columns come before modifier columns. Each set is prefixed with its own
			// referent, so later joins can match them separately.
			columns.AddRange(ProjectionColumnsFromReferentFunctionRelAlgMappings(headReferent, mapping.HeadIdMappings));
			columns.AddRange(ProjectionColumnsFromReferentFunctionRelAlgMappings(modifierReferent, mapping.ModifierIdMappings));

			Projection result = new Projection(mapping.RowSet, columns);
			return result;
			}

		private IEnumerable<ProjectionColumn> ProjectionColumnsFromReferentFunctionRelAlgMappings(Referent referent, IEnumerable<ReferentFunctionRelAlgMapping> mappings) {
			List<ProjectionColumn> columns = new List<ProjectionColumn>();
			foreach(ReferentFunctionRelAlgMapping mapping in mappings) {
				// A column counts as a grouping column only when its mapped expression contains no
				// aggregate.
				ProjectionColumn column = new ProjectionColumn(RelAlgColumnName(referent, mapping.ReferentFunction.Name), mapping.Expression, !new AggregateChecker().ContainsAggregates(mapping.Expression));
				columns.Add(column);
				}
			return columns;
			}

		public override RowSet Visit(JoinFormula joinFormula) {
			return CreateNaturalJoin(joinFormula.Left, joinFormula.Right, JoinTypeEnum.Inner);
			}

		public override RowSet Visit(LeftJoinFormula leftJoinFormula) {
			return CreateNaturalJoin(leftJoinFormula.Left, leftJoinFormula.Right, JoinTypeEnum.Left);			
			}

		/// <summary>
		/// Builds the join condition from the referents free on both sides. For each such referent
		/// that has a unary predicate in the merged dictionary, every id mapping of that predicate
		/// adds an equality on its mangled column name, and these are ANDed together. A shared
		/// referent with no predicate adds no term.
		/// </summary>
		private RowSet CreateNaturalJoin(Formula left, Formula right, JoinTypeEnum joinType) {
			RowSet leftSet = Visit(left);
			IEnumerable<Referent> leftReferents = new FreeReferentsCollector().Collect(left);
			IDictionary<Referent, IUnaryPredicate> leftPredicates = new UnaryPredicateCollector(true, true).Collect(left);

			RowSet rightSet = Visit(right);
			IEnumerable<Referent> rightReferents = new FreeReferentsCollector().Collect(right);
			IDictionary<Referent, IUnaryPredicate> rightPredicates = new UnaryPredicateCollector(true, true).Collect(right);

			Set<Referent> intersectReferents = CollectionMethods.Intersect(leftReferents, rightReferents);
			IDictionary<Referent, IUnaryPredicate> predicates = DictionaryMethods.Union(leftPredicates, rightPredicates);
			
			Expression joinExpression = null;
			IUnaryPredicate joinPredicate;
			UnaryPredicateRelAlgMapping mapping;
			foreach(Referent referent in intersectReferents) {
				// When the referent is absent, TryGetValue leaves joinPredicate null, and the
				// referent is skipped.
				predicates.TryGetValue(referent, out joinPredicate);
				if(joinPredicate != null) {
					mapping = m_relAlgMapping.GetUnaryPredicateMapping(joinPredicate);
					foreach(ReferentFunctionRelAlgMapping referentFunctionMapping in mapping.IdMappings) {
						string joinColumnName = RelAlgColumnName(referent, referentFunctionMapping.ReferentFunction.Name);
						joinExpression = ExpressionBuilder.CreateAnd(joinExpression, ExpressionBuilder.CreateJoinExpression(joinColumnName));
						}
					}
				}
			
			// When no shared referent yields a join term, the condition is constant true, so an
			// inner join pairs every left row with every right row.
			if(joinExpression == null) {
				joinExpression = new Constant(true);
				}
			
			Join join = new Join(leftSet, rightSet, joinType, joinExpression);			

			return join;			 
			}

		public override RowSet Visit(OrFormula orFormula) {			
			throw new ArgumentException("The method or operation is not implemented for this type of formulas.", "orFormula");
			}

		public override RowSet Visit(ConstraintFormula constraintFormula) {
			RowSet source = Visit(constraintFormula.Source);
			Expression constraint = new FormulaToExpressionConvertor().Convert(constraintFormula.Constraint);
			Filter result = new Filter(source, constraint);
			return result;
			}

		public override RowSet Visit(ProjectionFormula projectionFormula) {
			RowSet source = Visit(projectionFormula.Source);

			// The new column groups only when the projection binds referents. The same flag is
			// passed to the carried-over free-referent columns.
			bool isGroupBy = !CollectionMethods.IsEmpty(projectionFormula.BoundReferents);
			
			List<ProjectionColumn> columns = new List<ProjectionColumn>();

			Referent referent = projectionFormula.Referent;
			// The computed term is stored under this projection's referent and function name, so
			// later joins and outer projections can find it by the mangled name.
			string projectionColumnName = RelAlgColumnName(referent, projectionFormula.ReferentFunction.Name);
			ProjectionColumn projectionColumn = new ProjectionColumn(
				projectionColumnName, new TermToExpressionConverter().Convert(projectionFormula.Term), isGroupBy);
			columns.Add(projectionColumn);
			
			AddFreeReferentColumns(projectionFormula, source, isGroupBy, columns);
			
			Projection projection = new Projection(source, columns);

			return projection;
			}

		public override RowSet Visit(AggregationFormula aggregateFormula) {
			// The constructor's rewrite should already have made aggregates existential; any
			// aggregate that is not existential fails here.
			if(!aggregateFormula.Exists) {
				throw new ArgumentException("Only existential aggregate formulas can be converted to relational algebra expressions.", "formula");
				}

			RowSet source = Visit(aggregateFormula.Source);
			IDictionary<Referent, IUnaryPredicate> predicates = new UnaryPredicateCollector(false, true).Collect(aggregateFormula.Source);
			Set<Referent> free = new FreeReferentsCollector().Collect(aggregateFormula);
			Referent referent = aggregateFormula.Referent;			
			Referent aggregateReferent = aggregateFormula.AggregateReferent;

			List<ProjectionColumn> columns = new List<ProjectionColumn>();			
			// The free referents' source columns become grouping keys and are added before the
			// aggregated columns.
			AddFreeReferentColumns(aggregateFormula, source, true, columns);
		
			// The indexer throws KeyNotFoundException when the source holds no unary predicate for
			// the aggregated referent.
			IUnaryPredicate predicate = predicates[referent];
			foreach(ReferentFunction referentFunction in predicate.ReferentFunctions) {		
				// skip iff we have a term (as we only need some identifier for counting)
				if(referentFunction.Term == null) {
					AggregationEnum aggregation = referentFunction.DefaultAggregation;
					// Last marks ids and labels, which are not aggregated (as in ReportColumnsCollector).
					if(aggregation != AggregationEnum.None && aggregation != AggregationEnum.Last) {	
						string columnName = RelAlgColumnName(referent, referentFunction.Name);
						// The aggregated value is renamed from the aggregated referent's prefix to
						// the aggregate referent's prefix. For example, with referents r and a and
						// function Amount defaulting to Sum, SUM over "r/RelAlg/Amount" becomes
						// "a/RelAlg/Amount".
						string aggregatedColumnName = RelAlgColumnName(aggregateReferent, referentFunction.Name);
						// A count function takes the formula's operator, so the output reflects
						// SUM or MIN as well as COUNT. CountDistinct keeps the default.
						if(referentFunction.IsCount && aggregateFormula.Operator != AggregationEnum.CountDistinct) {
							aggregation = aggregateFormula.Operator;
							}
						Expression expression = null;
						bool isGroupBy = false;
						switch(aggregation) {
							case AggregationEnum.Sum:
								expression = new Operator(OperatorEnum.Sum, new Column(columnName));
								break;
							case AggregationEnum.Avg:
								expression = new Operator(OperatorEnum.Avg, new Column(columnName));
								break;
							case AggregationEnum.Count:
								expression = new Operator(OperatorEnum.Count, new Column(columnName));
								break;
							// MIN and MAX keep the raw column as a grouping column. The ranking
							// below picks the rows rather than an aggregate function. A hidden
							// GroupBy (ReportLevel) keeps it too, and ranks nothing.
							case AggregationEnum.GroupBy:
							case AggregationEnum.Min:
								expression = new Column(columnName);
								isGroupBy = true;
								break;
							case AggregationEnum.Max:
								expression = new Column(columnName);
								isGroupBy = true;
								break;
							// Any other aggregation, such as CountDistinct as a default on a
							// non-count function, throws.
							default:
								throw new ApplicationException("Unknown aggregate operator " +  aggregateFormula.Operator);
							}
						
						ProjectionColumn projectionColumn = null;
						projectionColumn = new ProjectionColumn(aggregatedColumnName, expression, isGroupBy);
						columns.Add(projectionColumn);
						}
					}
				}

			// Min and Max pick rows by rank instead of aggregating. The source is ordered within
			// groups, and MinRank and MaxRank bound the rank kept.
			if(aggregateFormula.Operator == AggregationEnum.Min || aggregateFormula.Operator == AggregationEnum.Max) {
				List<Expression> groupingNames = new List<Expression>();
				// The partition keys are the source columns that belong to the aggregate's free
				// referents, which are the same columns projected as grouping keys above.
				IEnumerable<string> columnNames = new ColumnNameCollector(source).Names;
				foreach(string columnName in columnNames) {
					if(DoesMatchAReferent(columnName, free)) {
						groupingNames.Add(new Column(columnName));
						}
					}

				// Rows are ranked by the referent's count function. Min ranks in ascending order
				// and Max in descending order.
				ReferentFunction count = ReferentFunction.GetCount(predicate.ReferentFunctions);
				string orderByColumn = RelAlgColumnName(referent, count.Name);
				source = new OrderConstraint(source, new OrderByExpression[]{new OrderByExpression(new Column(orderByColumn), aggregateFormula.Operator == AggregationEnum.Min ? OrderDirectionEnum.Ascending : OrderDirectionEnum.Descending)}, groupingNames, aggregateFormula.MinRank, aggregateFormula.MaxRank);
				}

			// When ranking applies, the projection reads the ranked source, but the column list
			// was built from the source before ranking.
			Projection projection = new Projection(source, columns);
			return projection;
			}
		
		
		/// <summary>
		/// Carries through, under their own names, every column of the row set whose name starts
		/// with the prefix of one of the formula's free referents.
		/// </summary>
		private static void AddFreeReferentColumns(Formula formula, RowSet rowSet, bool isGroupBy, List<ProjectionColumn> projectionColumns) {
			Set<Referent> free = new FreeReferentsCollector().Collect(formula);
			IEnumerable<string> columns = new ColumnNameCollector(rowSet).Names;
			foreach(string columnName in columns) {
				if(DoesMatchAReferent(columnName, free)) {
					projectionColumns.Add(new ProjectionColumn(columnName, new Column(columnName), isGroupBy));
					}
				}			
			}

		#endregion

		#region Name mangling

		/// <summary>
		/// Lets callers outside the class map a term to the same column name the visit cases
		/// produce.
		/// </summary>
		internal static string RelAlgColumnName(ReferentFunctionTerm referentFunctionTerm) {			
			return RelAlgColumnName(referentFunctionTerm.Referent, referentFunctionTerm.ReferentFunctionName);
			}

		private static string RelAlgColumnName(Referent referent, string referentFunctionName) {
			// For example, a referent whose text is r with function Amount gives
			// "r/RelAlg/Amount".
			return referent.ToString() + ColumnNameSeparator + referentFunctionName;
			}

		private static bool DoesMatchAReferent(string relAlgColumnName, IEnumerable<Referent> referents) {
			foreach(Referent referent in referents) {
				if(DoesMatchReferent(relAlgColumnName, referent)) {
					return true;
					}
				}
			return false;
			}

		private static bool DoesMatchReferent(string relAlgColumnName, Referent referent) {
			// Matching includes the "/", so a referent whose text is "a" does not claim
			// "ab/RelAlg/x".
			return relAlgColumnName.StartsWith(referent.ToString() + "/");
			}

		#endregion


		}
	}
