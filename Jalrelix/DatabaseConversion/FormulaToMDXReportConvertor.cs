/*
 * Translates a logic formula tree into an MDXReport by visiting each node. The report carries the
 * cube name, a level constraint, a map from measure member expressions to their definitions, a
 * constraint expression and the formula's free referents. Create rewrites the formula first, then
 * collects unary predicates per referent and simple level constraints from that same rewritten
 * tree. Each Visit converts its children recursively, merges their member maps and combines their
 * constraints. WrapConstraint turns a compound constraint into a generated calculated member.
 * Aggregation nodes run a nested convertor over their source that shares the mapping and collected
 * dictionaries, then aggregate over a filtered crossjoin.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Jalrelix.Logic;
using Jalrelix.MDXAlgebra;
using Jalrelix.Utility;
using Jalrelix.DatabaseMappings;
using Jalrelix.LogicProcessing;

namespace Jalrelix.DatabaseConversion
{
    /// <summary>
    /// Visitor that returns one MDXReport per formula node. The level constraint and explicit
    /// dimensions are computed once in the constructor and shared by every report this instance
    /// builds.
    /// </summary>
    public class FormulaToMDXReportConvertor : FormulaVisitor<MDXReport>
    {
        /// <summary>
        /// Prepares the formula before anything is collected, so the unary predicates, simple
        /// constraints and visited tree all describe the same rewritten formula.
        /// </summary>
        public static FormulaToMDXReportConvertor Create(MDXMapping mdxMapping, Formula formula, IEnumerable<MDXDimensionDesc> explicitDims)
        {
            var preparedFormula = PrepareFormula(formula);
            return new FormulaToMDXReportConvertor(mdxMapping, GetUnaryPredicates(preparedFormula), GetSimpleConstraints(mdxMapping, preparedFormula), preparedFormula, explicitDims, true);
        }

        /// <summary>
        /// Runs the rewrite pipeline in a fixed order: existential aggregates first, then join
        /// optimization, flattening and a second join optimization over the flattened tree.
        /// </summary>
        private static Formula PrepareFormula(Formula formula) {
            var optimize = true;

            var preparedFormula = formula;

            if (optimize) {
                preparedFormula = new ToExistentialAggregatesConvertor(true).Convert(preparedFormula);
                preparedFormula = new JoinFormulaOptimizer().Optimize(preparedFormula);        
                // Flattening changes the tree's shape, so the join optimizer runs again afterwards
                // on the new shape.
                preparedFormula = new FormulaFlattener(new DependencyCollector(), null).Flatten(preparedFormula);
                preparedFormula = new JoinFormulaOptimizer().Optimize(preparedFormula);
            }
            
            // Sits outside the optimize block, so it runs even when the rewrites above are
            // skipped.
            preparedFormula = new ReferentUniqifier(null).Uniqify(preparedFormula);

            return preparedFormula;
        }

        /// <summary>
        /// Maps each referent to its unary predicate. VisitFormulaWithOperatorIs uses this map to
        /// find the predicate behind an id function term.
        /// </summary>
        private static IDictionary<Referent, IUnaryPredicate> GetUnaryPredicates(Formula formula)
        {
            return new UnaryPredicateCollector(true,false).Collect(formula);
        }

        /// <summary>
        /// Collects per-referent level constraints that need only the mapping. The constructor
        /// passes them to MDXLevelsCollector as its starting point.
        /// </summary>
        private static IDictionary<Referent, MDXLevelConstraint> GetSimpleConstraints(MDXMapping mdxMapping, Formula formula) {
            return MDXLevelsSimpleCollector.Collect(mdxMapping, formula);
        }

        /// <summary>
        /// Replaced in the constructor. The initializer only ensures the field is never null before
        /// that point.
        /// </summary>
        Dictionary<Referent, IUnaryPredicate> m_unaryPredicates = new Dictionary<Referent, IUnaryPredicate>();
        Dictionary<Referent, MDXLevelConstraint> m_simpleConstraints;
        /// <summary>
        /// Level constraint of the formula this instance converts. Every report built here carries
        /// it, and the aggregation logic compares inner levels against it.
        /// </summary>
        MDXLevelConstraint m_levelConstraint;
        Set<MDXDimensionDesc> m_explicitDims = new Set<MDXDimensionDesc>();
        /// <summary>
        /// Synthetic referent under which WrapConstraint registers constraint members. Each gets a
        /// freshly generated function name, so two wrapped constraints never share a measure.
        /// </summary>
        Referent m_constraintReferent = new Referent("Constraints", -3);
        MDXMapping m_mdxMapping;
        Formula m_formula;

        /// <summary>
        /// The optimize argument is not read here; nested convertors for aggregations pass false.
        /// </summary>
        private FormulaToMDXReportConvertor(MDXMapping mdxMapping, IDictionary<Referent, IUnaryPredicate> unaryPredicates, IDictionary<Referent, MDXLevelConstraint> simpleConstraints, Formula formula, IEnumerable<MDXDimensionDesc> explicitDims, bool optimize) {
            m_mdxMapping = mdxMapping;
            m_unaryPredicates = DictionaryMethods.CreateDictionary(unaryPredicates);
            m_simpleConstraints = DictionaryMethods.CreateDictionary(simpleConstraints);
            m_formula = formula;
            // Computed from this instance's own formula. A nested convertor for an aggregation
            // source therefore gets the level constraint of that source, not of the whole query.
            m_levelConstraint = MDXLevelsCollector.Collect(m_mdxMapping,
                                                           m_simpleConstraints,
                                                           m_formula);
            
            m_explicitDims.AddRange(explicitDims);
            // Adds the dimensions of every level bound to a referent in the level constraint on
            // top of the dimensions given by the caller.
            foreach (var referent in m_levelConstraint.ReferentToDims.Keys) {
                m_explicitDims.AddRange(MDXLevelDesc.DimensionDescs(m_levelConstraint.ReferentLevels(referent)));   
            }
        }

        /// <summary>
        /// Visits the prepared formula from its root. Each wrapped constraint draws a new generated
        /// id, so repeated calls produce measures with different names.
        /// </summary>
        public MDXReport Convert() {
            return Visit(m_formula);
        }

        /// <summary>
        /// A true formula has no members and no constraint; the report carries only the cube name.
        /// </summary>
        public override MDXReport Visit(TrueFormula trueFormula) {
            return new MDXReport(m_mdxMapping.CubeName);
        }

        /// <summary>
        /// Converts source and constraint independently, then merges their member maps, source
        /// entries first. The two constraints are joined with AND and then wrapped.
        /// </summary>
        public override MDXReport Visit(ConstraintFormula constraintFormula) {
            var sourceMDXReport = Visit(constraintFormula.Source);
            var constraintMDXReport = Visit(constraintFormula.Constraint);

            var newMemberToReferentsMappingDefs = new Dictionary<MDXMemberExpression, MDXMemberDef>();
            newMemberToReferentsMappingDefs.AddRange(sourceMDXReport.MemberToMemberDef);
            newMemberToReferentsMappingDefs.AddRange(constraintMDXReport.MemberToMemberDef);

            // WrapConstraint may add a calculated member to this dictionary, so it must be the
            // same dictionary handed to the report below.
            var newConstraint = WrapConstraint(newMemberToReferentsMappingDefs,
                MDXExpressionBuilder.CreateAnd(constraintMDXReport.Constraint, sourceMDXReport.Constraint));

            return new MDXReport(m_mdxMapping.CubeName, m_levelConstraint,
                newMemberToReferentsMappingDefs,
                newConstraint, new FreeReferentsCollector().Collect(constraintFormula));
        }

        /// <summary>
        /// Operator "is" compares a referent's id against a member name and needs the mapping.
        /// Every other operator becomes a plain MDX comparison.
        /// </summary>
        public override MDXReport Visit(ComparisonFormula comparisonFormula) {
            var convertor = new TermToMDXExpressionConvertor();

            if (comparisonFormula.Opeartor == ComparisonOperatorEnum.Is) {
                return VisitFormulaWithOperatorIs(comparisonFormula);
            }
            return VisitFormulaWithOperatorOtherThanIs(comparisonFormula, convertor);
        }

        /// <summary>
        /// Accepts only "idFunctionTerm is stringConstant". The head must be a referent function
        /// term whose referent has a collected unary predicate, and the named function must exist
        /// on it and be an id. The modifier must be a string constant, and the predicate's mapping
        /// must have exactly one id level. Any failure throws the same ArgumentException.
        /// </summary>
        private MDXReport VisitFormulaWithOperatorIs(ComparisonFormula comparisonFormula) {
            // A special comparison formula of the form 
            // A is "ImdMovie"
            var idFunctionTerm = comparisonFormula.HeadTerm as ReferentFunctionTerm;
            if (idFunctionTerm == null) {
                throw new ArgumentException("Comparison formula with operator 'is' has to be of the form 'idReferentFunction is constant'", "comparisonFormula");
            }

            IUnaryPredicate unaryPredicate;
            m_unaryPredicates.TryGetValue(idFunctionTerm.Referent, out unaryPredicate);
            if (unaryPredicate == null) {
                throw new ArgumentException("Comparison formula with operator 'is' has to be of the form 'idReferentFunction is constant'", "comparisonFormula");            
            }
            var idFunction = ReferentFunction.Find(unaryPredicate.ReferentFunctions, idFunctionTerm.ReferentFunctionName);
            if (idFunction == null) {
                throw new ArgumentException("Comparison formula with operator 'is' has to be of the form 'idReferentFunction is constant'", "comparisonFormula");
            }
            if (!idFunction.IsId) {
                throw new ArgumentException("Comparison formula with operator 'is' has to be of the form 'idReferentFunction is constant'", "comparisonFormula");
            }
            var constant = comparisonFormula.ModifierTerm as ConstantTerm;
            if (constant == null) {
                throw new ArgumentException("Comparison formula with operator 'is' has to be of the form 'idReferentFunction is constant'", "comparisonFormula");
            }

            var folderName = constant.Value as string;
            if (folderName == null) {
                throw new ArgumentException("Comparison formula with operator 'is' has to be of the form 'idReferentFunction is constant'", "comparisonFormula");
            }

            var idLevels = m_mdxMapping.GetUnaryPredicateMapping(unaryPredicate).IdLevels;
            // Zero id levels leaves nothing to climb to, and two or more would make the ancestor
            // level ambiguous, so both are rejected.
            if ( ( idLevels.Count() > 1) || ( idLevels.Count() == 0 ) ) {
                throw new ArgumentException("Comparison formula with operator 'is' has to be of the form 'idReferentFunction is constant'", "comparisonFormula");
            }
            var idLevel = idLevels.TheOne();
            // The string constant is used directly as a member expression. ancestorLevel is that
            // member's level expression taken at the id level.
            var memberExpr = new MDXMemberExpression(folderName);
            var ancestorLevel = memberExpr.Level(idLevel);
            var referent = idFunctionTerm.Referent;
            var mapping = m_mdxMapping.GetUnaryPredicateMapping(unaryPredicate);
            // The member definitions are rebuilt for this referent only to find how the id measure
            // is expressed. The indexer below throws KeyNotFoundException if the id function has
            // no mapping.
            var memberDefinitions = MappingsFromUnaryPredicate(referent, mapping);
            
            var expr = memberDefinitions[MDXReport.ReferentFunctionTermToMeasure(idFunctionTerm)].Expression;
            var exprTerm = expr as MDXFunctionTerm;
            if (exprTerm == null) {
                throw new ArgumentException("Id columns have to be mapped to a term of the form MemberExpression.UniqueName", "comparisonFormula");
            }
            // Only UniqueName(x) is accepted. Its first argument x is the member whose ancestor is
            // compared against the constant.
            if (!exprTerm.MDXFunction.Equals(MDXFunctionEnum.UniqueName)) {
                throw new ArgumentException("Id columns have to be mapped to a term of the form MemberExpression.UniqueName", "comparisonFormula");
            }
            var arg = exprTerm.Args[0];

            // create the constraint
            return new MDXReport(m_mdxMapping.CubeName, m_levelConstraint, 
                new Dictionary<MDXMemberExpression, MDXMemberDef>(),
                new MDXFunctionTerm(MDXFunctionEnum.Is,
                    MDXExpressionBuilder.AncestorAtLevel(arg, ancestorLevel),
                    memberExpr),
                new FreeReferentsCollector().Collect(comparisonFormula));
        }

        /// <summary>
        /// Converts both sides with the term convertor and maps the operator one to one onto an MDX
        /// comparison function. Any other operator, including "is" if it ever reaches here, throws
        /// ApplicationException.
        /// </summary>
        private MDXReport VisitFormulaWithOperatorOtherThanIs(ComparisonFormula comparisonFormula, TermToMDXExpressionConvertor convertor) {
            var headValue = convertor.Convert(comparisonFormula.HeadTerm);
            var bodyValue = convertor.Convert(comparisonFormula.ModifierTerm);

            MDXFunctionEnum operation;
            switch (comparisonFormula.Opeartor) {
                case ComparisonOperatorEnum.EqualTo:
                    operation = MDXFunctionEnum.Equal;
                    break;
                case ComparisonOperatorEnum.MoreThan:
                    operation = MDXFunctionEnum.MoreThan;
                    break;
                case ComparisonOperatorEnum.MoreThanOrEqualTo:
                    operation = MDXFunctionEnum.MoreThanOrEqualTo;
                    break;
                case ComparisonOperatorEnum.LessThan:
                    operation = MDXFunctionEnum.LessThan;
                    break;
                case ComparisonOperatorEnum.LessThanOrEqualTo:
                    operation = MDXFunctionEnum.LessThanOrEqualTo;
                    break;
                case ComparisonOperatorEnum.NotEqualTo:
                    operation = MDXFunctionEnum.NotEqual;
                    break;
                default:
                    throw new ApplicationException("Unknown comparison operator.");
            }
            // A comparison contributes no members; only its constraint expression travels up to
            // the enclosing join or constraint node.
            return new MDXReport(m_mdxMapping.CubeName, m_levelConstraint,
                new Dictionary<MDXMemberExpression, MDXMemberDef>(),
                new MDXFunctionTerm(operation, headValue, bodyValue),
                new FreeReferentsCollector().Collect(comparisonFormula));
        }

        /// <summary>
        /// Copies the source members, then defines the measure for Referent.Function as the
        /// converted projection term. The cell formatter is reused from the mapped referent
        /// function. The source constraint passes through without wrapping.
        /// </summary>
        public override MDXReport Visit(ProjectionFormula projectionFormula) {
            var sourceMDXReport = Visit(projectionFormula.Source);

            var newMemberToMemberDef = new Dictionary<MDXMemberExpression, MDXMemberDef>();
            newMemberToMemberDef.AddRange(sourceMDXReport.MemberToMemberDef);

            var referentFunctionTerm = new ReferentFunctionTerm(projectionFormula.Referent, projectionFormula.ReferentFunction.Name);
            var measure = MDXReport.ReferentFunctionTermToMeasure(referentFunctionTerm);
            var formulaTerm = projectionFormula.Term;
            var convertor = new TermToMDXExpressionConvertor();
            var expr = convertor.Convert(projectionFormula.Term);

            var mapping = m_mdxMapping.GetUnaryPredicateMapping(projectionFormula.UnaryPredicate);
            // Looks up the mapping of the projected function on its unary predicate only to reuse
            // its cell formatter for the new measure.
            var referentFunctionMapping = ReferentFunctionMDXMapping.Find(mapping.ReferentFunctionMDXMappings, projectionFormula.ReferentFunction);
            var memberDef = referentFunctionMapping.MemberDef;
            // Indexer assignment replaces any definition the source already had for the same
            // measure.
            newMemberToMemberDef[measure] = new MDXMemberDef(expr, memberDef.CellFormatter);

            return new MDXReport(m_mdxMapping.CubeName, m_levelConstraint, newMemberToMemberDef,
                 sourceMDXReport.Constraint, new FreeReferentsCollector().Collect(projectionFormula));
        }

        /// <summary>
        /// Emits one member per mapped referent function for this referent. The predicate mapping's
        /// own constraint is wrapped so it can be referenced as a measure.
        /// </summary>
        public override MDXReport Visit(UnaryPredicateFormula unaryPredicateFormula) {
            var referent = unaryPredicateFormula.Referent;
            var mapping = m_mdxMapping.GetUnaryPredicateMapping(unaryPredicateFormula.Predicate);            
            var newMemberToMemberDef = MappingsFromUnaryPredicate(referent, mapping);
            var constraint = mapping.Constraint;
            var newConstraint = WrapConstraint(newMemberToMemberDef, constraint);
            return new MDXReport(m_mdxMapping.CubeName, m_levelConstraint, newMemberToMemberDef,
                    newConstraint, new FreeReferentsCollector().Collect(unaryPredicateFormula));
        }

        /// <summary>
        /// Returns a constant-true constraint unchanged. A Filter whose first argument is a member
        /// expression is also returned as is. Any other constraint is stored in memberToMemberDef
        /// as a new calculated member with an empty formatter, and the converted reference to that
        /// member is returned instead. For example And(a, b) becomes a member under the Constraints
        /// referent, and callers then combine that member's reference rather than the full
        /// expression.
        /// </summary>
        private MDXExpression WrapConstraint(Dictionary<MDXMemberExpression, MDXMemberDef> memberToMemberDef, MDXExpression constraint) {
            if (constraint.Equals(new MDXConstant(true))) {
                return constraint;
            }
            var filter = constraint as MDXFunctionTerm;
            if (filter != null && filter.MDXFunction.Equals(MDXFunctionEnum.Filter)) {
                var freeConstriantReferent = filter.Args[0] as MDXMemberExpression;
                if (freeConstriantReferent != null) {
                    return constraint; 
                }
            }

            // The generated id keeps each wrapped constraint distinct. Nested wraps therefore add
            // new entries instead of overwriting an earlier one.
            var constriantReferentFunctionTerm = new ReferentFunctionTerm(m_constraintReferent, IdGenerator.GenerateId().ToString());
            var constraintReferentMeasure = MDXReport.ReferentFunctionTermToMeasure(constriantReferentFunctionTerm);
            memberToMemberDef[constraintReferentMeasure] = new MDXMemberDef(constraint, "");
            var convertedConstraint = new TermToMDXExpressionConvertor().Convert(constriantReferentFunctionTerm);
            return convertedConstraint;
        }

        /// <summary>
        /// Emits the members of both referents, the head through the relation's head predicate and
        /// the modifier through its modifier predicate. The constraint is constant true.
        /// </summary>
        public override MDXReport Visit(BinaryPredicate binaryPredicate) {
            var stepObjectReferent = binaryPredicate.HeadReferent;
            var conceptualObjectReferent = binaryPredicate.ModifierReferent;

            var newMemberToMemberDef = new Dictionary<MDXMemberExpression, MDXMemberDef>();
            newMemberToMemberDef.AddRange(MappingsFromUnaryPredicate(stepObjectReferent, m_mdxMapping.GetUnaryPredicateMapping(binaryPredicate.DbRelation.HeadUnaryPredicate)));
            newMemberToMemberDef.AddRange(MappingsFromUnaryPredicate(conceptualObjectReferent, m_mdxMapping.GetUnaryPredicateMapping(binaryPredicate.DbRelation.ModifierUnaryPredicate)));
            return new MDXReport(m_mdxMapping.CubeName, m_levelConstraint, newMemberToMemberDef, new MDXConstant(true), new FreeReferentsCollector().Collect(binaryPredicate));
        }

        /// <summary>
        /// For each referent function in the mapping, the measure is named from referent and
        /// function. Its expression is the mapped one with every CurrentSet replaced by the members
        /// of the current id-level member. This evaluates the expression for one cell instead of a
        /// set.
        /// </summary>
        private static Dictionary<MDXMemberExpression, MDXMemberDef> MappingsFromUnaryPredicate(Referent referent, UnaryPredicateMDXMapping mapping) {
            var newMemberToMemberDef = new Dictionary<MDXMemberExpression, MDXMemberDef>();
            foreach (var referentFunctionMapping in mapping.ReferentFunctionMDXMappings) {
                var newMeasure = MDXReport.ReferentFunctionTermToMeasure(new ReferentFunctionTerm(referent, referentFunctionMapping.ReferentFunction.Name));
                var oldExpr = referentFunctionMapping.MemberDef.Expression;
                var replacementMember = SingleCellCurrentSetSubstitution(mapping);
                var newExpr = new MDXExpressionSubstitutor(new MDXFunctionTerm(MDXFunctionEnum.CurrentSet), replacementMember).Replace(oldExpr);


                newMemberToMemberDef[newMeasure] = new MDXMemberDef(newExpr, referentFunctionMapping.MemberDef.CellFormatter);
            }
            return newMemberToMemberDef;
        }

        /// <summary>
        /// Merges both member maps through MDXReport.Merge and requires both constraints with AND.
        /// </summary>
        public override MDXReport Visit(JoinFormula joinFormula) {
            var leftMDXReport = Visit(joinFormula.Left);
            var rightMDXReport = Visit(joinFormula.Right);

            var newMemberToMemberDef = new Dictionary<MDXMemberExpression, MDXMemberDef>();
            newMemberToMemberDef.AddRange(MDXReport.Merge(leftMDXReport.MemberToMemberDef, rightMDXReport.MemberToMemberDef));
            var newConstraint = WrapConstraint(newMemberToMemberDef,
                MDXExpressionBuilder.CreateAnd(leftMDXReport.Constraint, rightMDXReport.Constraint));
            return new MDXReport(m_mdxMapping.CubeName, m_levelConstraint, newMemberToMemberDef, newConstraint, new FreeReferentsCollector().Collect(joinFormula));            
        }

        /// <summary>
        /// Merges members from both sides but keeps only the left constraint. Rows of the left side
        /// are therefore not filtered by anything the right side demands.
        /// </summary>
        public override MDXReport Visit(LeftJoinFormula leftJoinFormula) {
            var leftMDXReport = Visit(leftJoinFormula.Left);
            var rightMDXReport = Visit(leftJoinFormula.Right);

            var newMemberToMemberDef = new Dictionary<MDXMemberExpression, MDXMemberDef>();
            newMemberToMemberDef.AddRange(MDXReport.Merge(leftMDXReport.MemberToMemberDef, rightMDXReport.MemberToMemberDef));
            var newConstraint = WrapConstraint(newMemberToMemberDef, leftMDXReport.Constraint);

            return new MDXReport(m_mdxMapping.CubeName, m_levelConstraint, newMemberToMemberDef, newConstraint, new FreeReferentsCollector().Collect(leftJoinFormula));
        }

        /// <summary>
        /// Merges members from both sides and combines the two constraints with OR before wrapping.
        /// </summary>
        public override MDXReport Visit(OrFormula orFormula) {
            var leftMDXReport = Visit(orFormula.Left);
            var rightMDXReport = Visit(orFormula.Right);

            var newMemberExpression = new Dictionary<MDXMemberExpression, MDXMemberDef>();
            newMemberExpression.AddRange(MDXReport.Merge(leftMDXReport.MemberToMemberDef, rightMDXReport.MemberToMemberDef));

            var newConstraint = WrapConstraint(newMemberExpression,
                MDXExpressionBuilder.CreateOr(leftMDXReport.Constraint, rightMDXReport.Constraint));

            return new MDXReport(m_mdxMapping.CubeName, m_levelConstraint,
                newMemberExpression, newConstraint, new FreeReferentsCollector().Collect(orFormula));
        }

        /// <summary>
        /// Builds, in order: a report for the source, a set of member sets that forms the crossjoin
        /// to aggregate over, a filter of that crossjoin by the source constraint, and an
        /// aggregated measure under AggregateReferent for each aggregatable referent function. A
        /// count-based existence constraint is added when Exists is set.
        /// </summary>
        public override MDXReport Visit(AggregationFormula aggregateFormula) {
            var convertor = new TermToMDXExpressionConvertor();
            // The nested convertor shares the mapping and the collected dictionaries but computes
            // its own level constraint from the source alone.
            var sourceMDXReport = new FormulaToMDXReportConvertor(m_mdxMapping, m_unaryPredicates, m_simpleConstraints, aggregateFormula.Source,m_explicitDims, false).Convert();
            var sourceLevelConstraint = sourceMDXReport.LevelConstraint;
            var aggregateLevelConstraint = MDXLevelsCollector.Collect(m_mdxMapping, m_simpleConstraints, aggregateFormula);
            
            var sourceReferents = new FreeReferentsCollector().Collect(aggregateFormula);

            // Levels of the referents that stay free outside the aggregation, the aggregate
            // referent excluded, read from the aggregate formula's own level constraint.
            var sourceLevels = Levels(aggregateLevelConstraint,
                sourceReferents.Subtract(aggregateFormula.AggregateReferent));

            var sourceDims = MDXLevelDesc.DimensionDescs(sourceLevels);

            // Levels of the bound referents plus the aggregated referent, read from the source's
            // level constraint; these are the levels iterated over.
            var newReferents = Levels(sourceLevelConstraint,
                aggregateFormula.BoundReferents.Add(aggregateFormula.Referent));

            var dims = MDXLevelDesc.DimensionDescs(newReferents);

            // Dimensions of this instance's level constraint that belong to neither the outer free
            // levels nor the iterated levels.
            var addedDimensions = new Set<MDXDimensionDesc>();
            addedDimensions.AddRange(MDXLevelDesc.DimensionDescs(m_levelConstraint.Levels));
            addedDimensions.RemoveRange(sourceDims);
            addedDimensions.RemoveRange(dims);
            var newMemberList = new List<MDXExpression>();

            // Dimensions fixed from outside that are not iterated contribute only their current
            // member.
            foreach (var dimension in sourceDims.Subtract(dims)) {
                var currentMembers = new MDXFunctionTerm(MDXFunctionEnum.CurrentMember,
                    new MDXDimensionExpression(dimension.Name));
                var membersMDX = new MDXFunctionTerm(MDXFunctionEnum.Members, currentMembers);
                newMemberList.Add(membersMDX);
            }

            // Iterated levels on dimensions not fixed from outside contribute all members of the
            // level. The exception is a level with no parent whose dimension has no outer level or
            // an outer level without a parent; that level contributes only its current member.
            foreach (var level in newReferents) {
                if (!sourceDims.Contains(level.DimensionDesc)) {
                    var dimOfLevel = MDXLevelDesc.FindByDim(m_levelConstraint.Levels, level.DimensionDesc);
                    var members = MDXExpressionBuilder.LevelMembers(level);
                    
                    if (level.Parent == null) {
                        if ((dimOfLevel == null) || (dimOfLevel.Parent == null)) {
                            var levelExpr = new MDXLevelExpression(level);
                            var currentMemberMDX = new MDXFunctionTerm(MDXFunctionEnum.CurrentMember, levelExpr);
                            members = new MDXFunctionTerm(MDXFunctionEnum.Members, currentMemberMDX);
                        }
                    }
                    newMemberList.Add(members);
                }
            }

            // Iterated levels whose dimension also has an outer free level. The set starts from
            // the ancestor of the dimension's current member at the outer level, or Ancestor of
            // that level when it has no parent. It is just the current member when the outer level
            // equals this instance's own level. It is then unioned with the inner level, or used
            // alone when the inner and outer levels coincide.
            foreach (var level in newReferents) {
                var correspondingLevel = MDXLevelDesc.FindByDim(sourceLevels, level.DimensionDesc);
                if (correspondingLevel != null) {
                    var ownDimOfLevel = MDXLevelDesc.FindByDim(m_levelConstraint.Levels, level.DimensionDesc);
                    var levelExpr = new MDXLevelExpression(level.DimensionDesc);
                    var firstnewLevel = new MDXLevelExpression(level);
                    var firstOldLevel = new MDXLevelExpression(correspondingLevel);
                    var currentMemberMDX = new MDXFunctionTerm(MDXFunctionEnum.CurrentMember, levelExpr);
                    MDXExpression members;
                    if (correspondingLevel.Parent == null) {
                        members = new MDXFunctionTerm(MDXFunctionEnum.Ancestor, firstOldLevel);
                    }
                    else {
                        members = MDXExpressionBuilder.AncestorAtLevel(currentMemberMDX, correspondingLevel);
                    }

                    if (ownDimOfLevel.Equals(correspondingLevel)) {
                        members = currentMemberMDX;
                        }
                        var memberDef = new MDXFunctionTerm(MDXFunctionEnum.Union, members, firstnewLevel);
                    if (level.Equals(correspondingLevel)) {
                        memberDef = new MDXFunctionTerm(MDXFunctionEnum.Members, members);
                    }
                    newMemberList.Add(memberDef);
                }
            }

            // Dimensions outside the aggregation use their ancestor when the outer level has a
            // parent and otherwise stay at their current member.
            foreach (var dim in addedDimensions)
            {
                var addedDimension = MDXLevelDesc.FindByDim(m_levelConstraint.Levels, dim.DimensionDesc);
                if (addedDimension.Parent != null)
                {
                    var ancestors = new MDXFunctionTerm(MDXFunctionEnum.Ancestor, new MDXDimensionExpression(dim.Name));
                    var mdx = new MDXFunctionTerm(MDXFunctionEnum.Members, ancestors);
                    newMemberList.Add(mdx);
                }
                else
                {
                    var currentMember = new MDXFunctionTerm(MDXFunctionEnum.CurrentMember, new MDXDimensionExpression(dim.Name));
                    var members = new MDXFunctionTerm(MDXFunctionEnum.Members, currentMember);
                    newMemberList.Add(members);
                };
            }

            // The crossjoin is simplified against the source's member definitions, then filtered
            // by the source constraint. The result, newFilter, is the set every aggregate below
            // ranges over.
            var newCrossjoin = MDXExpressionBuilder.CreateCrossjoin(newMemberList);
            newCrossjoin = new MDXOptimizer(sourceMDXReport.MemberToMemberDef,sourceMDXReport.MemberToMemberDef.Keys, false).OptimizeCrossJoin(newCrossjoin);
            var newFilter = MDXExpressionBuilder.CreateFilter(newCrossjoin,
                sourceMDXReport.Constraint);

            var newMemberToReferentDef = new Dictionary<MDXMemberExpression, MDXMemberDef>();
            newMemberToReferentDef.AddRange(sourceMDXReport.MemberToMemberDef);

            var aggregateFormulaReferent = aggregateFormula.Referent;
            // A separate collector run over the source finds the aggregated referent's predicate.
            // The indexer throws KeyNotFoundException if the referent is absent from that map.
            var map = new UnaryPredicateCollector(false, true).Collect(aggregateFormula.Source);
            var aggregateFormulaUnaryPredicate = map[aggregateFormulaReferent];
            foreach (var oldReferentFunction in aggregateFormulaUnaryPredicate.ReferentFunctions) {
                // Only functions without their own term and with an aggregation other than None or
                // Last receive an aggregated measure.
                if (oldReferentFunction.Term == null) {
                    var oldDefaultAggregation = oldReferentFunction.DefaultAggregation;
                    // Last marks ids and labels, which are not aggregated (as in ReportColumnsCollector).
                    if (oldDefaultAggregation != AggregationEnum.None && oldDefaultAggregation != AggregationEnum.Last) {
                        var oldReferentFunctionTerm = new ReferentFunctionTerm(aggregateFormulaReferent, oldReferentFunction.Name);
                        var oldMeasure = MDXReport.ReferentFunctionTermToMeasure(oldReferentFunctionTerm);
                        var oldValue = convertor.Convert(oldReferentFunctionTerm);
                        // Empty cells count as 0 when values are ranked or compared for Max and
                        // Min.
                        var zero = new MDXFunctionTerm(MDXFunctionEnum.CoalesceEmpty,
                            oldValue,
                            new MDXConstant(0));

                        // Count functions take the formula's operator unless that operator is
                        // CountDistinct. For example a Count function under a Sum aggregation is
                        // summed.
                        if (oldReferentFunction.IsCount && aggregateFormula.Operator != AggregationEnum.CountDistinct) {
                            oldDefaultAggregation = aggregateFormula.Operator;
                        }

                        
                        MDXExpression newValue;
                        switch (oldDefaultAggregation) {
                        // Distinct counts reuse the mapped expression with its CurrentSet replaced
                        // by newFilter, so the count runs over the filtered set.
                        case AggregationEnum.CountDistinct:
                            var unaryMapping = m_mdxMapping.GetUnaryPredicateMapping(aggregateFormulaUnaryPredicate);
                            var memberExpression = ReferentFunctionMDXMapping.Find(unaryMapping.ReferentFunctionMDXMappings, oldReferentFunction).MemberDef.Expression;
                            newValue = new MDXExpressionSubstitutor(new MDXFunctionTerm(MDXFunctionEnum.CurrentSet), newFilter).Replace(memberExpression);
                            var singleMember = SingleCellCurrentSetSubstitution(unaryMapping);
                            var tupleExpr = new MDXExpressionSubstitutor(new MDXFunctionTerm(MDXFunctionEnum.CurrentSet),
                                singleMember).Replace(memberExpression);
                            break;

                        case AggregationEnum.Sum:
                            newValue = new MDXFunctionTerm(MDXFunctionEnum.Aggregate,
                                newFilter,
                                oldValue);
                            break;

                        case AggregationEnum.Avg:
                            newValue = new MDXFunctionTerm(MDXFunctionEnum.Avg,
                                newFilter,
                                oldValue);
                            break;
                        
                        case AggregationEnum.Max:
                            // With MaxRank r, takes the smallest of the top r+1 values. For values
                            // 9, 7, 5, 3 and r = 2, TopCount keeps 9, 7, 5 and Min gives 5.
                            if (aggregateFormula.MaxRank != 0) {
                            newValue = new MDXFunctionTerm(MDXFunctionEnum.Min, 
                                new MDXFunctionTerm(MDXFunctionEnum.TopCount, newFilter, new MDXConstant(aggregateFormula.MaxRank + 1), zero), zero);
                            }
                            else {
                                var maxFunc = MDXFunctionEnum.Max;
                                newValue = new MDXFunctionTerm(maxFunc, newFilter, zero);
                            }
                            break;
                        
                        case AggregationEnum.Min:
                            // Mirror of Max. For values 3, 5, 7, 9 and r = 1, BottomCount keeps 3
                            // and 5, and Max gives 5.
                            if (aggregateFormula.MaxRank != 0) {
                                newValue = new MDXFunctionTerm(MDXFunctionEnum.Max,
                                    new MDXFunctionTerm(MDXFunctionEnum.BottomCount, newFilter, new MDXConstant(aggregateFormula.MaxRank + 1), zero), zero);
                            }
                            else {
                                var minFunc = MDXFunctionEnum.Min;
                                newValue = new MDXFunctionTerm(minFunc, newFilter, zero);
                            }
                            break;

                        case AggregationEnum.Count:
                            var func = MDXFunctionEnum.Count;
                            newValue = MDXExpressionBuilder.CreateAggregation(func, newFilter, oldValue);
                            break;
                        
                        // None falls through to the default and throws, as does any operator
                        // without a case here.
                        case AggregationEnum.None:

                        default:
                            throw new ApplicationException("Cannot translate aggreation function.");
                        }
                        // The formatter comes from the source report's own definition of the old
                        // measure. The indexer throws if the source did not define it.
                        var memberDef = sourceMDXReport.MemberToMemberDef[oldMeasure];

                        var newReferentFunctionTerm = new ReferentFunctionTerm(aggregateFormula.AggregateReferent, oldReferentFunction.Name);
                        var newMeasure = MDXReport.ReferentFunctionTermToMeasure(newReferentFunctionTerm);
                        newMemberToReferentDef[newMeasure] = new MDXMemberDef(newValue, memberDef.CellFormatter);
                    }
                }
            }

            // Without Exists the aggregate does not restrict rows. With it, the count measure of
            // the aggregate referent must be greater than 0.
            MDXExpression newConstraint = new MDXConstant(true);
            if (aggregateFormula.Exists) {
                newConstraint = new MDXFunctionTerm(MDXFunctionEnum.MoreThan,
                    convertor.Convert(new ReferentFunctionTerm(aggregateFormula.AggregateReferent,
                    ReferentFunction.GetCount(aggregateFormulaUnaryPredicate.ReferentFunctions).Name)), new MDXConstant(0));
            }

            return new MDXReport(m_mdxMapping.CubeName, m_levelConstraint, newMemberToReferentDef,
                WrapConstraint(newMemberToReferentDef, newConstraint), new FreeReferentsCollector().Collect(aggregateFormula));
        }

        /// <summary>
        /// Replaces a set by the members of the current member at the mapping's first id level, so
        /// an expression written over CurrentSet yields one cell's value.
        /// </summary>
        private static MDXExpression SingleCellCurrentSetSubstitution(UnaryPredicateMDXMapping mapping)
        {
            var idLevel = mapping.IdLevels.First();
            var levelExpr = new MDXLevelExpression(idLevel);
            var currentMemberExpr = new MDXFunctionTerm(MDXFunctionEnum.CurrentMember, levelExpr);

            return new MDXFunctionTerm(MDXFunctionEnum.Members, currentMemberExpr);
        }

        /// <summary>
        /// For each referent, looks up its dimensions in the constraint and collects the level
        /// stored for each. The result keeps the order in which levels are first found. A referent
        /// missing from ReferentToDims makes the indexer throw.
        /// </summary>
        List<MDXLevelDesc> Levels(MDXLevelConstraint constraint, Set<Referent> referents) {
            var result = new List<MDXLevelDesc>();
            foreach (var referent in referents) {
                var dims = constraint.ReferentToDims[referent];
                foreach (var top in dims) {
                    result.AddIfNotPresent(constraint.Levels[top]);
                }
            }
            return result;
        }
    }
}
