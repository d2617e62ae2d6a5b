/*
 * Rewrites a set of calculated-member definitions, each mapping a member expression to an
 * expression plus a cell formatter, into a smaller, simpler set. It also answers structural
 * questions about MDX expressions against those definitions. OptimizePreQueryGeneration drops
 * unused definitions and inlines constants, aliases and single-use definitions until a round
 * changes nothing. Optimize then rewrites each definition's expression tree by folding filters,
 * aggregations, constant comparisons and cross joins. Both work in place on the shared definition
 * map and visible-member list, and many helpers resolve references by following member and
 * Value(member) chains through that map. The analysis methods
 * CanEvaluateAtAncestorOfCurrentMember, DoesCoverDimension and LevelsConstrainedToSmallNumber walk
 * expression trees by function kind and throw on kinds they do not handle.
 */
namespace Jalrelix.MDXAlgebra {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Jalrelix.Utility;
	public class MDXOptimizer {
		/// <summary>
		/// Definitions keyed by the member they define, each holding the defining expression and a
		/// cell formatter. Every rewrite here replaces or removes entries, and reference resolution
		/// (the UnWrap methods, OperatorArg) reads them, so a change to one definition is seen by
		/// every later step.
		/// </summary>
		Dictionary<MDXMemberExpression, MDXMemberDef> m_memberToMemberDef;
		/// <summary>
		/// Members the caller shows. Each one counts as a use in UsageCount, so a visible member's
		/// definition is never removed. Inline can reassign this field to the list returned by
		/// ReplaceAll.
		/// </summary>
		IList<MDXMemberExpression> m_visibleMembers;
		/// <summary>
		/// Gates only the visible-list substitution at the end of Inline; all other rewrites run
		/// whatever its value.
		/// </summary>
		readonly bool m_areSimplificationsAllowed;
		/// <summary>
		/// Starts with no definitions, no visible members and that substitution switched off;
		/// entries can still be added through the properties, which hand out the fields themselves.
		/// </summary>
		public MDXOptimizer(): this (new Dictionary<MDXMemberExpression, MDXMemberDef>(), new List<MDXMemberExpression>(), false){}
		/// <summary>
		/// Pass areSimplificationsAllowed as true to let Inline replace a visible alias with the
		/// undefined member it stands for.
		/// </summary>
		public MDXOptimizer(
			IDictionary<MDXMemberExpression, MDXMemberDef> memberToMemberDef,
			IEnumerable<MDXMemberExpression> visibleMembers,
			bool areSimplificationsAllowed) {
			this.m_memberToMemberDef = DictionaryMethods.CreateDictionary<MDXMemberExpression, MDXMemberDef>(memberToMemberDef);
			this.m_visibleMembers = CollectionMethods.CreateList<MDXMemberExpression>(visibleMembers);
			this.m_areSimplificationsAllowed = areSimplificationsAllowed;
		}
		/// <summary>
		/// Returns the field itself, so the caller sees every later rewrite, and changes made
		/// through it affect this optimizer.
		/// </summary>
		public IDictionary<MDXMemberExpression, MDXMemberDef> MemberToMemberDef {
			get { return this.m_memberToMemberDef; }
		}
		public IList<MDXMemberExpression> VisibleMembers {
			get { return this.m_visibleMembers; }
		}
		public bool AreSimplificationsAllowed {
			get { return this.m_areSimplificationsAllowed; }
		}
		/// <summary>
		/// Repeats two rewrite loops until a full round changes nothing. The first inlines a
		/// definition into every other definition when its expression is a constant, when it
		/// resolves to a plain member (an alias), or when it is used exactly once. The inlined
		/// definition itself stays and is removed by ConsolidateExpressions on the next round once
		/// its usage count falls to zero. The second loop moves a definition onto the visible
		/// member that aliases it.
		/// </summary>
		public void OptimizePreQueryGeneration() {
			bool changed = true;
			while (changed) {
				changed = false;
				// Unused definitions go first so that UsageCount below counts only uses from
				// definitions that survive.
				this.ConsolidateExpressions();
				// Keys are snapshotted because assigning into a Dictionary while enumerating its
				// Keys makes the enumerator throw. Each key is rechecked with ContainsKey in case
				// an earlier step in this round removed it.
				IList<MDXMemberExpression> keys = CollectionMethods.CreateList<MDXMemberExpression>(this.m_memberToMemberDef.Keys);
				foreach (MDXMemberExpression key in keys) {
					if (this.m_memberToMemberDef.ContainsKey(key)) {
						// Example: with A defined as 5 and B as Plus(Value(A), 1), A is a
						// constant, so Inline turns B into Plus(5, 1). A then has no uses unless
						// visible and is dropped on the next round.
						MDXExpression expr = this.m_memberToMemberDef[key].Expression;
						if (expr is MDXConstant ||
							this.MemberExpressionThatTheKeyEvaluatesTo(key) != null ||
							this.UsageCount(key) == 1) {
							if (this.Inline(key, expr)) {
								changed = true;
							}
						}
					}
				}
				foreach (MDXMemberExpression key in keys) {
					if (this.m_memberToMemberDef.ContainsKey(key)) {
						// When a visible key only aliases a non-visible member expr that has its
						// own definition, the definition moves to key, expr's entry is dropped,
						// and other references to expr become Value(key). Example: visible A
						// defined as B, B defined as Sum(...), B not visible: A becomes Sum(...),
						// B disappears, and uses of B now read Value(A).
						MDXMemberExpression expr = this.MemberExpressionThatTheKeyEvaluatesTo(key);
						if (expr != null &&
							this.m_visibleMembers.Contains(key) &&
							!this.m_visibleMembers.Contains(expr)) {
							if (this.m_memberToMemberDef.ContainsKey(expr)) {
								// The definition is copied to key before expr's entry is removed;
								// in the reverse order it would be lost.
								this.m_memberToMemberDef[key] = this.m_memberToMemberDef[expr];
								this.m_memberToMemberDef.Remove(expr);
								this.Inline(
									expr, 
									new MDXFunctionTerm(
										MDXFunctionEnum.Value,
										key)
									);
								changed = true;
							}
						}
					}
				}
			}
		}			
		/// <summary>
		/// Substitutes expr for key in every other definition and reports whether anything changed.
		/// Each definition is rewritten first for Value(key), then for the bare key. In the reverse
		/// order the key inside Value(key) would be replaced first, leaving Value(expr) instead of
		/// expr. The key's own definition is neither rewritten nor removed here.
		/// </summary>
		bool Inline(MDXMemberExpression key, MDXExpression expr) {
			bool changed = false;
			IList<MDXMemberExpression> keys = CollectionMethods.CreateList<MDXMemberExpression>(this.m_memberToMemberDef.Keys);
			foreach (MDXMemberExpression inlinedKey in keys) {
				if (!key.Equals(inlinedKey)) {
					MDXExpression inlinedExpr = this.m_memberToMemberDef[inlinedKey].Expression;
					inlinedExpr = new MDXExpressionSubstitutor(
						new MDXFunctionTerm(MDXFunctionEnum.Value, key),
						expr).Replace(inlinedExpr);
					inlinedExpr = new MDXExpressionSubstitutor(key, expr).Replace(inlinedExpr);

					// A definition is replaced, keeping its cell formatter, only when the rewrite
					// is not Equals to the old expression. This keeps changed false on a round
					// with nothing left to do, which lets the caller's loop stop.
					if (!inlinedExpr.Equals(this.m_memberToMemberDef[inlinedKey].Expression)) {
						changed = true;
						this.m_memberToMemberDef[inlinedKey] = new MDXMemberDef(
							inlinedExpr,
							this.m_memberToMemberDef[inlinedKey].CellFormatter);
					}
				}
			}
			// With simplifications allowed, a visible key whose inlined expression resolves to a
			// member that has no definition is handed to ReplaceAll together with that member, and
			// the result becomes the visible list. Example: A visible and defined as Value(M), M
			// undefined: MemberExpr gives M, so ReplaceAll receives A and M.
			if (this.m_areSimplificationsAllowed) {
				MDXMemberExpression substituteKey = this.MemberExpr(expr);
				if (substituteKey != null) {
					if (!this.m_memberToMemberDef.ContainsKey(substituteKey)) {
						if (this.m_visibleMembers.Contains(key)) {
							changed = true;
							this.m_visibleMembers = CollectionMethods.ReplaceAll<MDXMemberExpression>(this.m_visibleMembers, key, substituteKey);
						}
					}
				}
			}
			return changed;
		}
		/// <summary>
		/// Returns the member a definition aliases, or null when it is neither a bare member nor
		/// resolves to Value(member). The key must be defined, or the Dictionary indexer throws
		/// KeyNotFoundException; callers check ContainsKey first.
		/// </summary>
		MDXMemberExpression MemberExpressionThatTheKeyEvaluatesTo(MDXMemberExpression key) {
			MDXExpression expr = this.m_memberToMemberDef[key].Expression;
			return this.MemberExpr(expr);
		}
		/// <summary>
		/// A bare member expression is returned as is, even when it has its own definition.
		/// Anything else is resolved through definitions by OperatorArg, and if the result is
		/// Value(x) with x a member, x is returned. Example: Value(B) with B defined as Value(C)
		/// and C undefined resolves to Value(C) and gives C. If B were defined as Sum(...), the
		/// result would be null.
		/// </summary>
		MDXMemberExpression MemberExpr(MDXExpression expr) {
			MDXMemberExpression memberExpression = expr as MDXMemberExpression;
			if (memberExpression == null) {
				MDXExpression memberExpressionTerm = this.OperatorArg(expr, MDXFunctionEnum.Value, 0);
				memberExpression = memberExpressionTerm as MDXMemberExpression;
			}
			return memberExpression;
		}
		/// <summary>
		/// Removes unused definitions one at a time. The scan breaks right after a removal because
		/// changing the Dictionary invalidates the Keys enumerator. The outer loop then rescans,
		/// since removing one definition can drop another's count to zero. Example: B used only
		/// inside A, and A neither visible nor used: the first scan removes A, the next removes B.
		/// </summary>
		void ConsolidateExpressions() {
			bool changed = true;
			while (changed) {
				changed = false;
				foreach (MDXMemberExpression curKey in this.m_memberToMemberDef.Keys) {
					int usageCount = this.UsageCount(curKey);
					if (usageCount == 0) {
						this.m_memberToMemberDef.Remove(curKey);
						changed = true;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Counts one for being visible, however often the member appears in the list, plus one for
		/// each other definition that contains it according to MDXSubexpressionChecker. Several
		/// occurrences inside one definition count once, and a definition mentioning its own key is
		/// skipped. Example: A visible and used in B and in C gives 3.
		/// </summary>
		int UsageCount(MDXMemberExpression memberExpression) {
			int usageCount = 0;
			if (this.m_visibleMembers.Contains(memberExpression)) {
				usageCount++;
			}
			MDXSubexpressionChecker subexpressionChecker = new MDXSubexpressionChecker(memberExpression);
			foreach (MDXMemberExpression curKey in this.m_memberToMemberDef.Keys) {
				if (memberExpression.Equals(curKey)) { continue; }
				MDXExpression curExpr = this.m_memberToMemberDef[curKey].Expression;
				if (subexpressionChecker.IsContainedIn(curExpr)) {
					usageCount++;
				}
			}
			return usageCount;
		}
		/// <summary>
		/// Rewrites every definition with Optimize(MDXMemberDef) and repeats until a pass leaves
		/// each one Equals to its entry in the dictionary built at the start of that pass. Results
		/// are stored in m_memberToMemberDef during the loop, so later keys in a pass already
		/// resolve references to the rewritten earlier definitions. The field itself is returned.
		/// </summary>
		public IDictionary<MDXMemberExpression, MDXMemberDef> Optimize() {
			bool changed;
			do {
				changed = false;
				Dictionary<MDXMemberExpression, MDXMemberDef> memberToMemberDef = DictionaryMethods.CreateDictionary<MDXMemberExpression, MDXMemberDef>(this.m_memberToMemberDef);
				foreach (MDXMemberExpression key in memberToMemberDef.Keys) {
					MDXMemberDef optimizedDef = this.Optimize(memberToMemberDef[key]);
					changed |= !memberToMemberDef[key].Equals(optimizedDef);
					this.m_memberToMemberDef[key] = optimizedDef;
				}
			} while (changed);
			return this.m_memberToMemberDef;
		}
		/// <summary>
		/// Only the expression is optimized; the cell formatter is kept.
		/// </summary>
		public MDXMemberDef Optimize(MDXMemberDef memberDef) {
			MDXExpression expr = this.OptimizeTerm(memberDef.Expression);
			return new MDXMemberDef(expr, memberDef.CellFormatter);
		}
		/// <summary>
		/// The expression is first reduced by UnWrapToLastMember, so a chain of aliases collapses
		/// to its last reference instead of being inlined. Example: A defined as Value(B) and B as
		/// Plus(x, y): optimizing A gives Value(B), whose argument B stays B. Function terms then
		/// get their arguments optimized bottom-up before the operator-specific rewrite; anything
		/// else is returned as reduced.
		/// </summary>
		public MDXExpression OptimizeTerm(MDXExpression expression) {
			MDXExpression lastMemberExpression = this.UnWrapToLastMember(expression);
			MDXFunctionTerm term = lastMemberExpression as MDXFunctionTerm;
			if (term != null) {
				// expression is a MDXFunctionTerm
				List<MDXExpression> args = new List<MDXExpression>();
				foreach (MDXExpression arg in term.Args) {
					args.Add(this.OptimizeTerm(arg));
				}
				MDXFunctionTerm optimizedTerm = new MDXFunctionTerm(term.MDXFunction, args);
				switch (term.MDXFunction) {
					case MDXFunctionEnum.CurrentSet:
						throw new ApplicationException("Programming Error: Did not expect CurrentSet() function at this point");
					case MDXFunctionEnum.Aggregate:
					case MDXFunctionEnum.Sum:
					case MDXFunctionEnum.Avg:
						// These need at least two arguments, the set and the aggregated
						// expression; any further argument is not passed on.
						return this.OptimizeAggregation(term.MDXFunction, args[0], args[1]);
					case MDXFunctionEnum.Filter:
						return this.OptimizeFilter(args[0], args[1]);
					case MDXFunctionEnum.And:
						return MDXExpressionBuilder.CreateAnd(args[0], args[1]);
					case MDXFunctionEnum.Or:
						return MDXExpressionBuilder.CreateOr(args[0], args[1]);
					case MDXFunctionEnum.LessThan:
						// Only a comparison of two constants is folded, into a boolean constant
						// holding whether SafeCompare ranks the first value below the second;
						// otherwise the term is kept with its optimized arguments.
						if (!(args[0] is MDXConstant)) { return optimizedTerm; }
						if (!(args[1] is MDXConstant)) { return optimizedTerm; }
						return new MDXConstant(ComparableMethods.SafeCompare(((MDXConstant)args[0]).Value, ((MDXConstant)args[1]).Value) < 0);
					case MDXFunctionEnum.CrossJoin:
					case MDXFunctionEnum.NonEmptyCrossJoin:
						return this.OptimizeCrossJoin(optimizedTerm);
					default:
						return optimizedTerm;
				}
			} else {
				// expression is not a MDXFunctionTerm
				return lastMemberExpression;
			}
		}
		/// <summary>
		/// A filter whose constraint Equals the constant true is replaced by its set, one with
		/// constant false by an empty Set(), and any other filter is rebuilt from the same set and
		/// constraint.
		/// </summary>
		MDXExpression OptimizeFilter(MDXExpression set, MDXExpression constraint) {
			if (constraint.Equals(new MDXConstant(true))) {
				return set;
			}
			if (new MDXConstant(false).Equals(constraint)) {
				return new MDXFunctionTerm(MDXFunctionEnum.Set, new List<MDXExpression>());
			}
			return new MDXFunctionTerm(MDXFunctionEnum.Filter, set, constraint);
		}
		/// <summary>
		/// The aggregated expression is reduced to its last member reference. If the set consists
		/// only of current-member sets, or of such a set filtered on 0 &lt; measure, the
		/// aggregation is replaced by the measure itself. Otherwise the set is trimmed and the
		/// aggregation rebuilt with the same function. Example: Sum(Set(CurrentMember(D)), M) gives
		/// M.
		/// </summary>
		MDXExpression OptimizeAggregation(MDXFunctionEnum aggregationFunction, MDXExpression set, MDXExpression expression) {
			MDXExpression measure = this.UnWrapToLastMember(expression);
			if (this.IsCrossJoinOfCurrentMemberSets(set)) {
				return measure;
			}
			if (this.IsFilterOfCrossJoinOfCurrentMemeberSetsAndOnMoreThanZeroMeasure(set, measure)) {
				return measure;
			}
			if (this.IsFilterOnMoreThanZeroMeasure(set, measure)) {
				// The test is only to see whether it filters out rows where 
				// the measure is zero.
				// It is OK to change the set because cells with 0 value
				// evaluate to null cell values.
				set = ((MDXFunctionTerm)set).Args[0];
			}
			// Runs on the set after any filter was dropped, so current-member sets uncovered that
			// way are removed as well. Example: Sum(Filter(CrossJoin(Set(CurrentMember(D)), S),
			// LessThan(0.0, M)), M) is rebuilt as an aggregation of M over S.
			set = this.OptimizeCrossJoin(set);
			return MDXExpressionBuilder.CreateAggregation(aggregationFunction, set, measure);
		}
		/// <summary>
		/// Rewrites nested CrossJoin calls into NonEmptyCrossJoin calls, recursing only through
		/// CrossJoin arguments. The first expression that is not a CrossJoin call, including a
		/// NonEmptyCrossJoin, is left as it is, and member definitions are not resolved.
		/// </summary>
		static MDXExpression ConvertToNonEmptyCrossJoins(MDXExpression set) {
			MDXFunctionTerm term = set as MDXFunctionTerm;
			if (term == null) { return set; }
			if (!term.MDXFunction.Equals(MDXFunctionEnum.CrossJoin)) { return set; }
			List<MDXExpression> args = new List<MDXExpression>();
			foreach (MDXExpression arg in term.Args) {
				args.Add(ConvertToNonEmptyCrossJoins(arg));
			}
			return new MDXFunctionTerm(MDXFunctionEnum.NonEmptyCrossJoin, args);
		}
		/// <summary>
		/// True for Set(CurrentMember(x)) after resolving definitions, or for a CrossJoin or
		/// NonEmptyCrossJoin every argument of which passes this same test. Only the Set's first
		/// argument is examined. A member expression gives false at the first check, and a join
		/// with no arguments gives true.
		/// </summary>
		public bool IsCrossJoinOfCurrentMemberSets(MDXExpression expression) {
			MDXFunctionTerm term = expression as MDXFunctionTerm;
			if (term == null) { return false; }
			MDXExpression currentMemberSetArg = 
				this.OperatorArg(
					this.OperatorArg(term, MDXFunctionEnum.Set, 0),
					MDXFunctionEnum.CurrentMember,
					0);
			if (currentMemberSetArg != null) { return true; }
			if (term.MDXFunction.Equals(MDXFunctionEnum.CrossJoin) ||
				term.MDXFunction.Equals(MDXFunctionEnum.NonEmptyCrossJoin)) {
				foreach (MDXExpression arg in term.Args) {
					if (!this.IsCrossJoinOfCurrentMemberSets(arg)) {
						return false;
					}
				}
				return true;
			} else {
				return false;
			}
		}
		/// <summary>
		/// Matches Filter(s, c) where s passes IsCrossJoinOfCurrentMemberSets and c resolves to
		/// LessThan(0.0, x), with x resolving to the same expression as measure; that is, a filter
		/// keeping cells where the measure is above zero. The zero must be Equals to the constant
		/// 0.0.
		/// </summary>
		bool IsFilterOfCrossJoinOfCurrentMemeberSetsAndOnMoreThanZeroMeasure(MDXExpression expression, MDXExpression measure) {
			MDXFunctionTerm filterTerm = expression as MDXFunctionTerm;
			if (filterTerm == null) { return false; }
			if (!filterTerm.MDXFunction.Equals(MDXFunctionEnum.Filter)) { return false; }
			if (!this.IsCrossJoinOfCurrentMemberSets(filterTerm.Args[0])) { return false; }
			MDXFunctionTerm comparisonTerm = 
				this.UnWrapToFirstUnexpandableExpression(filterTerm.Args[1]) as MDXFunctionTerm;
			if (comparisonTerm == null) { return false; }
			if (!comparisonTerm.MDXFunction.Equals(MDXFunctionEnum.LessThan)) { return false; }
			if (
				!comparisonTerm.Args[0].Equals(
					new MDXConstant(0.0))) {
				return false;
			}
			if (this.UnWrapToFirstUnexpandableExpression(comparisonTerm.Args[1]).Equals(this.UnWrapToFirstUnexpandableExpression(measure))) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// The same test as above, except that the filtered set may be anything.
		/// </summary>
		bool IsFilterOnMoreThanZeroMeasure(MDXExpression expression, MDXExpression measure) {
			MDXFunctionTerm filterTerm = expression as MDXFunctionTerm;
			if (filterTerm == null) { return false; }
			if (!filterTerm.MDXFunction.Equals(MDXFunctionEnum.Filter)) { return false; }
			MDXFunctionTerm comparisonTerm = 
				this.UnWrapToFirstUnexpandableExpression(filterTerm.Args[1]) as MDXFunctionTerm;
			if (comparisonTerm == null) { return false; }
			if (!comparisonTerm.MDXFunction.Equals(MDXFunctionEnum.LessThan)) { return false; }
			if (
				!comparisonTerm.Args[0].Equals(
					new MDXConstant(0.0))) {
				return false;
			}
			if (this.UnWrapToFirstUnexpandableExpression(comparisonTerm.Args[1]).Equals(this.UnWrapToFirstUnexpandableExpression(measure))) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Rewrites a two-argument CrossJoin or NonEmptyCrossJoin, found after resolving
		/// definitions, by optimizing both sides and dropping a side made only of current-member
		/// sets. Example: CrossJoin(Set(CurrentMember(D)), S) becomes S. When both sides are such
		/// sets the right one is returned. Any other expression, including a join with fewer than
		/// two arguments, is returned unchanged.
		/// </summary>
		public MDXExpression OptimizeCrossJoin(MDXExpression expression) {
			MDXExpression lhs = this.OperatorArg(expression, new MDXFunctionEnum[]{MDXFunctionEnum.CrossJoin, MDXFunctionEnum.NonEmptyCrossJoin}, 0);
			MDXExpression rhs = this.OperatorArg(expression, new MDXFunctionEnum[]{MDXFunctionEnum.CrossJoin, MDXFunctionEnum.NonEmptyCrossJoin}, 1);
			if (lhs == null || rhs == null) { return expression; }

			lhs = this.OptimizeCrossJoin(lhs);
			rhs = this.OptimizeCrossJoin(rhs);

			if (this.IsCrossJoinOfCurrentMemberSets(lhs)) { return rhs; }
			if (this.IsCrossJoinOfCurrentMemberSets(rhs)) { return lhs; }

			// The operator is read from the resolved expression because the argument may be a
			// member whose definition is the join. Arguments past the second are not kept.
			return new MDXFunctionTerm(((MDXFunctionTerm)this.UnWrapToFirstUnexpandableExpression(expression)).MDXFunction, lhs, rhs);
		}

		/// <summary>
		/// Follows member references and Value(member) wrappers through their definitions until
		/// reaching an expression that is neither, and returns it. Example: A defined as Value(B)
		/// and B as Plus(x, y) gives Plus(x, y). A reference to an undefined member is returned as
		/// is. The chain must end: a definition that leads back to itself keeps the recursion
		/// going.
		/// </summary>
		public MDXExpression UnWrapToFirstUnexpandableExpression(MDXExpression expression) {
			MDXMemberExpression memberExpression = expression as MDXMemberExpression;
			if (memberExpression != null && this.m_memberToMemberDef.ContainsKey(memberExpression)) {
				return
					this.UnWrapToFirstUnexpandableExpression(
						this.m_memberToMemberDef[memberExpression].Expression);
			}
			MDXFunctionTerm term = expression as MDXFunctionTerm;
			if (term != null && term.MDXFunction.Equals(MDXFunctionEnum.Value)) {
				memberExpression = term.Args[0] as MDXMemberExpression;
				if (memberExpression != null && this.m_memberToMemberDef.ContainsKey(memberExpression)) {
					return
						this.UnWrapToFirstUnexpandableExpression(
							this.m_memberToMemberDef[memberExpression].Expression);
				}
			}
			return expression;
		}
		/// <summary>
		/// Like UnWrapToFirstUnexpandableExpression, but returns the last reference in the chain
		/// rather than what it points to. For A defined as Value(B) and B as Plus(x, y) it gives
		/// Value(B). An expression that is not a defined reference comes back unchanged.
		/// </summary>
		public MDXExpression UnWrapToLastMember(MDXExpression expression) {
			return this.UnWrapToLastMember(expression, expression);
		}
		/// <summary>
		/// lastMemberExpression carries the most recent reference passed through; it is returned
		/// once expression stops being a defined member or Value(member).
		/// </summary>
		public MDXExpression UnWrapToLastMember(MDXExpression expression, MDXExpression lastMemberExpression) {
			MDXMemberExpression memberExpression = expression as MDXMemberExpression;
			if (memberExpression != null && this.m_memberToMemberDef.ContainsKey(memberExpression)) {
				return
					this.UnWrapToLastMember(
						this.m_memberToMemberDef[memberExpression].Expression, expression
						);
			}
			MDXFunctionTerm term = expression as MDXFunctionTerm;
			if (term != null && term.MDXFunction.Equals(MDXFunctionEnum.Value)) {
				memberExpression = term.Args[0] as MDXMemberExpression;
				if (memberExpression != null && this.m_memberToMemberDef.ContainsKey(memberExpression)) {
					return
						this.UnWrapToLastMember(
							this.m_memberToMemberDef[memberExpression].Expression, expression
							);
				}
			}
			return lastMemberExpression;
		}
		/// <summary>
		/// Follows a member through definitions that are bare members or Value(member) and returns
		/// the last member reached. That is a member with no definition, one whose definition has a
		/// null expression, or one whose definition has any other shape. Example: A defined as B, B
		/// as Value(C), C as Sum(...) gives C, and C is also the answer if C had no definition.
		/// </summary>
		public MDXMemberExpression UnWrapMeasureToLastMember(MDXMemberExpression member) {
			MDXMemberDef def;
			// TryGetValue leaves def null for a missing key, so a member with no definition
			// returns itself.
			this.m_memberToMemberDef.TryGetValue(member, out def);
			if (def == null) {
				return member;
			}
			if (def.Expression == null) {
				return member;
			}
			MDXExpression expr = def.Expression;
			MDXMemberExpression lastMemberExpression = expr as MDXMemberExpression;
			if (lastMemberExpression != null) {
				return this.UnWrapMeasureToLastMember(lastMemberExpression);
			}
			MDXFunctionTerm term = expr as MDXFunctionTerm;
			if (term != null && term.MDXFunction.Equals(MDXFunctionEnum.Value)) {
				lastMemberExpression = term.Args[0] as MDXMemberExpression;
				if (lastMemberExpression != null) {
					return this.UnWrapMeasureToLastMember(lastMemberExpression);
				}
			}
			return member;
		}
		
		/// <summary>
		/// Every recursive call of the check goes through this method, which passes the work on to
		/// CanEvaluateAtAncestorOfCurrentMember1.
		/// </summary>
		public bool CanEvaluateAtAncestorOfCurrentMember(MDXExpression constraint, MDXLevelDesc level) {
			return CanEvaluateAtAncestorOfCurrentMember1(constraint,level);
		}
		
		
		/// <summary>
		/// Dimension and hierarchy descriptions give false before the constraint is looked at.
		/// Constants and dimension, level and member expressions give true. Any other constraint is
		/// expected to be a function term and is judged by its function below. A function kind not
		/// listed throws.
		/// </summary>
		public bool CanEvaluateAtAncestorOfCurrentMember1(MDXExpression constraint, MDXLevelDesc level) {
			if(level as MDXDimensionDesc != null) {
				return false;
			}
			if(level as MDXHierarchyDesc != null) {
				return false;
			}
			MDXConstant constantConstraint = constraint as MDXConstant;
			if(constantConstraint != null) {
				return true;
			}
			MDXDimensionExpression dimensionConstraint = constraint as MDXDimensionExpression;
			if(dimensionConstraint != null) {
				return true;
			}
			MDXLevelExpression levelConstraint = constraint as MDXLevelExpression;
			if(levelConstraint != null) {
				return true;
			}
			MDXMemberExpression memberConstraint = constraint as MDXMemberExpression;
			if(memberConstraint != null) {
				return true;
			}
			MDXFunctionTerm termConstraint = constraint as MDXFunctionTerm;
			
			switch(termConstraint.MDXFunction) {
				case MDXFunctionEnum.CurrentSet:
					throw new ApplicationException(
						"Programming Error: Did not expect CurrentSet() function at this point");

				// CurrentMember counts against level only when it names level's dimension: a
				// dimension argument is compared by name, a level argument by its dimension
				// description. Example: with level on Time, CurrentMember(Product) gives true and
				// CurrentMember(Time) gives false.
				case MDXFunctionEnum.CurrentMember:
					MDXDimensionExpression de = termConstraint.Args[0] as MDXDimensionExpression;
					if (de != null) {
						return !de.Name.Equals(level.DimensionDesc.Name);
					} else {
						MDXLevelExpression le = termConstraint.Args[0] as MDXLevelExpression;
						return !le.LevelDesc.DimensionDesc.Equals(level.DimensionDesc);
					}

				// A defined member is judged by its definition. For an undefined member the first
				// check is always true, so the result is whatever DoesCoverDimension returns,
				// which for an undefined member is its IsDimension answer for level's dimension.
				case MDXFunctionEnum.Value:
					MDXMemberExpression meterm = termConstraint.Args[0] as  MDXMemberExpression;
					if (meterm != null &&
					    this.m_memberToMemberDef.ContainsKey(meterm)) {
						return 
							this.CanEvaluateAtAncestorOfCurrentMember(
								this.m_memberToMemberDef[meterm].Expression,
								level);
					} else if (this.CanEvaluateAtAncestorOfCurrentMember(termConstraint.Args[0], level)
						&& this.DoesCoverDimension(termConstraint.Args[0], level.DimensionDesc)) {
						return true;
					} else {
						return false;
					}
				
				case MDXFunctionEnum.Filter:
				case MDXFunctionEnum.Aggregate:
				case MDXFunctionEnum.Sum:
				case MDXFunctionEnum.Avg:
				case MDXFunctionEnum.Count:
				case MDXFunctionEnum.CountDistinct:
				case MDXFunctionEnum.Max:
				case MDXFunctionEnum.Min:	
				case MDXFunctionEnum.TopCount:
				case MDXFunctionEnum.BottomCount:
					// if top 1 argument can be evaluated at the current ancestor
					//    AND of those parameters are of dimension type.
					// Otherwise have to check all parameters that argument can be
					//    evaluated at current ancestor
					//    i.e. pass the recursion down.
					if (this.CanEvaluateAtAncestorOfCurrentMember(termConstraint.Args[0], level)
						&& this.DoesCoverDimension(termConstraint.Args[0], level.DimensionDesc)) {
						return true;
					} else {
						// examine whether all the arguments can be evaluated at the ancestor of
						// the current member
						foreach (MDXExpression parameter in termConstraint.Args) {
							if (!this.CanEvaluateAtAncestorOfCurrentMember(parameter, level)) {
								return false;
							}
						}
						return true;
					}

				// case statements involving evaluation of all arguments to be able to have
				// ancestor of current member assignment
				case MDXFunctionEnum.CrossJoin:
				case MDXFunctionEnum.NonEmptyCrossJoin:
				case MDXFunctionEnum.Members:
				case MDXFunctionEnum.DefaultMember:
				case MDXFunctionEnum.PrevMember:
				case MDXFunctionEnum.NextMember:
				case MDXFunctionEnum.Level:
				case MDXFunctionEnum.Ordinal:
				case MDXFunctionEnum.Intersect:
				case MDXFunctionEnum.Union:
				case MDXFunctionEnum.Ascendants:
				case MDXFunctionEnum.Descendants:
				case MDXFunctionEnum.And: 
				case MDXFunctionEnum.Or: 
				case MDXFunctionEnum.LessThan:
				case MDXFunctionEnum.MoreThan:
				case MDXFunctionEnum.LessThanOrEqualTo:
				case MDXFunctionEnum.MoreThanOrEqualTo:
				case MDXFunctionEnum.Equal:
				case MDXFunctionEnum.NotEqual: 
				case MDXFunctionEnum.CoalesceEmpty:
				case MDXFunctionEnum.Concat:
				case MDXFunctionEnum.ConcatWS:
				case MDXFunctionEnum.Len:
				case MDXFunctionEnum.InStr:
				case MDXFunctionEnum.Mid:
				case MDXFunctionEnum.CastToChar:
				case MDXFunctionEnum.CastToNumber:
				case MDXFunctionEnum.CastToBoolean:
				case MDXFunctionEnum.CastToDate:				
				case MDXFunctionEnum.Format:
				case MDXFunctionEnum.Plus:
				case MDXFunctionEnum.Minus:
				case MDXFunctionEnum.Divide:
				case MDXFunctionEnum.Multiply:
				case MDXFunctionEnum.Properties:
				case MDXFunctionEnum.UniqueName:
				case MDXFunctionEnum.Name:
				case MDXFunctionEnum.IsEmpty:
				case MDXFunctionEnum.IsNotEmpty:
				case MDXFunctionEnum.Is:
				case MDXFunctionEnum.IIf:
				case MDXFunctionEnum.Set:
                case MDXFunctionEnum.Caption:
					// Every argument must pass; a term with no arguments gives true.
					foreach (MDXExpression parameter in termConstraint.Args) {
						if (!this.CanEvaluateAtAncestorOfCurrentMember(parameter, level)) {
							return false;
						}
					}
					return true;
				
				// When the first argument fails, the answer turns on the target level. A level of
				// another dimension gives true, and so does one found by walking up from level's
				// parent. Example: Month under Quarter under Year with level Month:
				// Ancestor(CurrentMember(Time), Year) gives true, while
				// Ancestor(CurrentMember(Time), Month) gives false because the walk starts at the
				// parent.
				case MDXFunctionEnum.Ancestor:
					// Ancestor(<MDXExpression> , <Level> )
					if (this.CanEvaluateAtAncestorOfCurrentMember(termConstraint.Args[0], level)) {
						return true;
					} else {
						MDXLevelExpression ancestorLevel = termConstraint.Args[1] as MDXLevelExpression;
						MDXLevelDesc parentDesc = ancestorLevel.LevelDesc;
						if (!parentDesc.DimensionDesc.Equals(level.DimensionDesc)) {
							return true;
						}
						for (MDXLevelDesc childDesc = level.Parent; childDesc != null; childDesc = childDesc.Parent) {
							if (childDesc.Equals(parentDesc)) {
								return true;
							}
						}
						return false;

					}
							
				default:
					throw new ApplicationException("Don't know how to check whether MDX operator '"
						+ termConstraint.MDXFunction.ToString()
						+ "' depends on a current member of dimension.");
					
			}
		}
		/// <summary>
		/// Tells whether a member, set or tuple expression involves dimension. Defined members are
		/// judged by their definitions, undefined ones by IsDimension, dimension expressions by
		/// name and level expressions by their dimension description. Filter, TopCount and
		/// BottomCount look only at their first argument, and the set builders listed below give
		/// true if any argument covers the dimension. Another non-function expression throws
		/// ArgumentException, and an unlisted function throws ApplicationException.
		/// </summary>
		public bool DoesCoverDimension(MDXExpression expression, MDXDimensionDesc dimension) {
			MDXMemberExpression memberExpression = expression as MDXMemberExpression;
			if (memberExpression != null) {
				if (this.m_memberToMemberDef.ContainsKey(memberExpression)) {
					return this.DoesCoverDimension(this.m_memberToMemberDef[memberExpression].Expression, dimension);
				} else {
					return memberExpression.IsDimension(dimension);
				}
			}
			
			MDXDimensionExpression dimensionExpression = expression as MDXDimensionExpression;
			if (dimensionExpression != null) {
				return dimensionExpression.Name.Equals(dimension.Name);
			}
			
			MDXLevelExpression levelExpression = expression as MDXLevelExpression;
			if (levelExpression != null) {
				return levelExpression.LevelDesc.DimensionDesc.Equals(dimension);
			}
			
			MDXFunctionTerm term = expression as MDXFunctionTerm;
			if (term == null) {
				throw new ArgumentException("Expression is expected to return a member, set or tuple", "expr");
			}
			switch(term.MDXFunction) {
				case MDXFunctionEnum.Filter:
				case MDXFunctionEnum.TopCount:
				case MDXFunctionEnum.BottomCount:
					return this.DoesCoverDimension(term.Args[0], dimension);
				
				case MDXFunctionEnum.CrossJoin:
				case MDXFunctionEnum.NonEmptyCrossJoin:
				case MDXFunctionEnum.Members:
				case MDXFunctionEnum.CurrentMember:
				case MDXFunctionEnum.DefaultMember:
				case MDXFunctionEnum.PrevMember:
				case MDXFunctionEnum.NextMember:
				case MDXFunctionEnum.Level:
				case MDXFunctionEnum.Ordinal:
				case MDXFunctionEnum.Intersect:
				case MDXFunctionEnum.Union:
				case MDXFunctionEnum.Ascendants:
				case MDXFunctionEnum.Descendants:
				case MDXFunctionEnum.Ancestor:
				case MDXFunctionEnum.Set:
					foreach (MDXExpression arg in term.Args) {
						if (this.DoesCoverDimension(arg, dimension)) {
							return true;
						}
					}
					return false;

				default:
					throw new ApplicationException("Don't know how to check whether MDX operator '"
						+ term.MDXFunction.ToString()
						+ "' covers a dimension.");
					
				
			}	
		}
		
		/// <summary>
		/// Collects the levels that recognised constraint patterns tie to an enumerated set of
		/// members. Leaves and most scalar functions give no levels. And-like operators gather the
		/// levels of every argument, while Or-like ones keep only levels common to all arguments.
		/// Comparisons are matched against a few fixed shapes whose enumerated sets go to
		/// CollectEnumeratedLevels.
		/// </summary>
		public IEnumerable<MDXLevelDesc> LevelsConstrainedToSmallNumber(MDXExpression constraint) {
			List<MDXLevelDesc> levels = new List<MDXLevelDesc>();
			// determine the type of the expression
			MDXConstant constantConstraint = constraint as MDXConstant;
			if(constantConstraint != null) {
				return levels;
			}
			MDXDimensionExpression dimensionConstraint = constraint as MDXDimensionExpression;
			if(dimensionConstraint != null) {
				return levels;
			}
			MDXLevelExpression levelConstraint = constraint as MDXLevelExpression;
			if(levelConstraint != null) {
				return levels;
			}
			MDXMemberExpression memberConstraint = constraint as MDXMemberExpression;
			if(memberConstraint != null) {
				return levels;
			}
			// Any constraint not matched above is expected to be a function term.
			MDXFunctionTerm termConstraint = constraint as MDXFunctionTerm;
			switch(termConstraint.MDXFunction) {
				case MDXFunctionEnum.CurrentSet:
					throw new ApplicationException(
						"Programming Error: Did not expect CurrentSet() function at this point");

				case MDXFunctionEnum.Filter:
				case MDXFunctionEnum.CrossJoin:
				case MDXFunctionEnum.NonEmptyCrossJoin:
				case MDXFunctionEnum.Intersect:
				case MDXFunctionEnum.And: 
					// Each argument's levels are added in, so a level reported for any one
					// argument is reported for the whole term.
					Set<MDXLevelDesc> intersect = new Set<MDXLevelDesc>();
					foreach (MDXExpression parameter in termConstraint.Args) {
						intersect.AddRange(this.LevelsConstrainedToSmallNumber(parameter));
					}
					return intersect;
					
				case MDXFunctionEnum.TopCount:
				case MDXFunctionEnum.BottomCount:
				case MDXFunctionEnum.CastToChar:
                case MDXFunctionEnum.CastToNumber:
                case MDXFunctionEnum.CastToBoolean:
                case MDXFunctionEnum.CastToDate:
					return this.LevelsConstrainedToSmallNumber(termConstraint.Args[0]);

				case MDXFunctionEnum.Union:
				case MDXFunctionEnum.Or: 
				case MDXFunctionEnum.Set:
					// An empty argument list gives no levels. Otherwise the first argument's
					// levels are passed through CollectionMethods.Intersect with each argument's
					// levels in turn, the first argument included.
					if (termConstraint.Args.Count == 0) { return levels; }
					IEnumerable<MDXLevelDesc> union = LevelsConstrainedToSmallNumber(termConstraint.Args[0]);
					foreach (MDXExpression parameter in termConstraint.Args) {
						union = CollectionMethods.Intersect(union, LevelsConstrainedToSmallNumber(parameter));
					}
					return union; 

				case MDXFunctionEnum.Is:
					// Only a first argument that resolves to Ancestor(_, L), with L a level
					// expression, reports L.
					MDXLevelExpression ancestorLevel = this.OperatorArg(termConstraint.Args[0], MDXFunctionEnum.Ancestor, 1) as MDXLevelExpression;
					if (ancestorLevel == null) { return levels; }
					return new MDXLevelDesc[]{ancestorLevel.LevelDesc};

				case MDXFunctionEnum.Equal:
					// Equal recognises two shapes on its left side. First, Caption(...) or
					// Properties(...) of Ancestor(_, L) reports L. Second, CoalesceEmpty(Max(s,
					// ...)) or CoalesceEmpty(Min(s, ...)), where s may be Filter(s2, ...), hands
					// s2 or s to CollectEnumeratedLevels. OperatorArg returns null on a null
					// input, so a failed match anywhere in a chain falls through to the next test.
					MDXExpression printableExpression = this.OperatorArg(termConstraint.Args[0], MDXFunctionEnum.Caption, 0);
					if (printableExpression == null) {
						printableExpression = this.OperatorArg(termConstraint.Args[0], MDXFunctionEnum.Properties, 0);
					}
					MDXLevelExpression printableAncestorLevel = this.OperatorArg(printableExpression, MDXFunctionEnum.Ancestor, 1) as MDXLevelExpression;
					if (printableAncestorLevel != null) { 
						return new MDXLevelDesc[]{printableAncestorLevel.LevelDesc}; 
					}

					MDXExpression lhs = termConstraint.Args[0];
					MDXExpression devaluedLHS = this.OperatorArg(lhs, MDXFunctionEnum.CoalesceEmpty, 0);
					MDXExpression extremeValueComputation = this.OperatorArg(devaluedLHS, MDXFunctionEnum.Max, 0);
					if (extremeValueComputation == null) { 
						extremeValueComputation = this.OperatorArg(devaluedLHS, MDXFunctionEnum.Min, 0);
					}
					MDXExpression filteredExtremeValueComputation = this.OperatorArg(extremeValueComputation, MDXFunctionEnum.Filter, 0);
					if (filteredExtremeValueComputation == null) {
						filteredExtremeValueComputation = extremeValueComputation;
					}
					if (filteredExtremeValueComputation != null) {
						return this.CollectEnumeratedLevels(filteredExtremeValueComputation);
					}
					return levels; 

				case MDXFunctionEnum.LessThan:
				case MDXFunctionEnum.LessThanOrEqualTo:
					// Example: a left side of
					// CoalesceEmpty(Min(TopCount(Filter(CrossJoin(Members(L1), Members(L2)), c),
					// n))) passes the CrossJoin to CollectEnumeratedLevels. The MoreThan case
					// below mirrors this with Max over BottomCount.
					lhs = termConstraint.Args[0];
					devaluedLHS = this.OperatorArg(lhs, MDXFunctionEnum.CoalesceEmpty, 0);
					extremeValueComputation = this.OperatorArg(devaluedLHS, MDXFunctionEnum.Min, 0);
					MDXExpression topCount = this.OperatorArg(extremeValueComputation, MDXFunctionEnum.TopCount, 0);
					MDXExpression filteredTopCount = this.OperatorArg(topCount, MDXFunctionEnum.Filter, 0);
					if (filteredTopCount == null) {
						filteredTopCount = topCount;
					}
					if (filteredTopCount != null) {
						return this.CollectEnumeratedLevels(filteredTopCount);
					}
					return levels; 

				case MDXFunctionEnum.MoreThan:
				case MDXFunctionEnum.MoreThanOrEqualTo:
					lhs = termConstraint.Args[0];
					devaluedLHS = this.OperatorArg(lhs, MDXFunctionEnum.CoalesceEmpty, 0);
					extremeValueComputation = this.OperatorArg(devaluedLHS, MDXFunctionEnum.Max, 0);
					MDXExpression bottomCount = this.OperatorArg(extremeValueComputation, MDXFunctionEnum.BottomCount, 0);
					MDXExpression filteredBottomCount = this.OperatorArg(bottomCount, MDXFunctionEnum.Filter, 0);
					if (filteredBottomCount == null) {
						filteredBottomCount = bottomCount;
					}
					if (filteredBottomCount != null) {
						return this.CollectEnumeratedLevels(filteredBottomCount);
					}
					return levels; 

				// A defined member is judged by its definition; anything else gives no levels.
				case MDXFunctionEnum.Value:
					MDXMemberExpression memberRef = termConstraint.Args[0] as MDXMemberExpression;
					if (memberRef != null &&
					    this.m_memberToMemberDef.ContainsKey(memberRef)) {
						return this.LevelsConstrainedToSmallNumber(
							this.m_memberToMemberDef[memberRef].Expression);
					}
					return levels;

				case MDXFunctionEnum.Members:
				case MDXFunctionEnum.CurrentMember:
				case MDXFunctionEnum.DefaultMember:
				case MDXFunctionEnum.PrevMember:
				case MDXFunctionEnum.NextMember:
				case MDXFunctionEnum.Level:
				case MDXFunctionEnum.Ordinal:
				case MDXFunctionEnum.Aggregate:
				case MDXFunctionEnum.Sum:
				case MDXFunctionEnum.Avg:
				case MDXFunctionEnum.Count:
				case MDXFunctionEnum.CountDistinct:
				case MDXFunctionEnum.Max:
				case MDXFunctionEnum.Min:
					
				case MDXFunctionEnum.Ascendants:
				case MDXFunctionEnum.Descendants:
				case MDXFunctionEnum.Ancestor: 
				case MDXFunctionEnum.NotEqual: 

				case MDXFunctionEnum.CoalesceEmpty:
				case MDXFunctionEnum.Concat:
				case MDXFunctionEnum.ConcatWS:
				case MDXFunctionEnum.Len:
				case MDXFunctionEnum.InStr:
				case MDXFunctionEnum.Mid:

				case MDXFunctionEnum.Format:
				case MDXFunctionEnum.Plus:
				case MDXFunctionEnum.Minus:
				case MDXFunctionEnum.Divide:
				case MDXFunctionEnum.Multiply:
				case MDXFunctionEnum.Properties:
				case MDXFunctionEnum.UniqueName:
				case MDXFunctionEnum.Name:
				case MDXFunctionEnum.IsEmpty:
				case MDXFunctionEnum.IsNotEmpty: 
				case MDXFunctionEnum.IIf: 
                case MDXFunctionEnum.Caption:
					// These functions are recognised but report no levels.
					return levels;
				
				default:
					throw new ApplicationException("Don't know how to check whether MDX operator '"
						+ termConstraint.MDXFunction.ToString()
						+ "' depends on a current member of dimension.");
					
			}			
		}
		/// <summary>
		/// Reads the levels a set enumerates: Members(L) gives L, and Descendants(_, L) gives L. A
		/// two-argument CrossJoin or NonEmptyCrossJoin passes the levels of both sides to
		/// CollectionMethods.Union. Anything else gives none, including Members of something other
		/// than a level expression. Each match resolves definitions first through OperatorArg.
		/// </summary>
		IEnumerable<MDXLevelDesc> CollectEnumeratedLevels(MDXExpression crossJoin) {
				MDXLevelExpression levelExpression 
					= this.OperatorArg(crossJoin, MDXFunctionEnum.Members, 0) as MDXLevelExpression;
				if (levelExpression != null) {
					return new MDXLevelDesc[]{levelExpression.LevelDesc};
				}
				levelExpression
					= this.OperatorArg(crossJoin, MDXFunctionEnum.Descendants, 1) as MDXLevelExpression;
				if (levelExpression != null) {
					return new MDXLevelDesc[]{levelExpression.LevelDesc};
				}
			
			
			MDXExpression lhs 
				= this.OperatorArg(crossJoin, new MDXFunctionEnum[]{MDXFunctionEnum.CrossJoin, MDXFunctionEnum.NonEmptyCrossJoin}, 0);
			MDXExpression rhs 
				= this.OperatorArg(crossJoin, new MDXFunctionEnum[]{MDXFunctionEnum.CrossJoin, MDXFunctionEnum.NonEmptyCrossJoin}, 1);
			if (lhs == null || rhs == null) { return new MDXLevelDesc[]{}; }
			IEnumerable<MDXLevelDesc> lhsLevels = this.CollectEnumeratedLevels(lhs);
			IEnumerable<MDXLevelDesc> rhsLevels = this.CollectEnumeratedLevels(rhs);
			return CollectionMethods.Union(lhsLevels, rhsLevels);
		}

		/// <summary>
		/// Returns the argument for whichever listed operator the resolved term uses, trying them
		/// in order, or null when it uses none of them.
		/// </summary>
		MDXExpression OperatorArg(MDXExpression term, IEnumerable<MDXFunctionEnum> ops, int argIndex) {
			foreach (MDXFunctionEnum op in ops) {
				MDXExpression arg = this.OperatorArg(term, op, argIndex);
				if (arg != null) { return arg; }
			}
			return null;
		}
		/// <summary>
		/// Gives the argument at argIndex after unwrapping the term through member definitions, but
		/// only if the term is a call to op. It returns null for a null term, a different operator,
		/// or an expression that is not a function term, and also when the term has no argument
		/// at argIndex.
		/// </summary>
		MDXExpression OperatorArg(MDXExpression term, MDXFunctionEnum op, int argIndex) {
			if (term == null) { return null; }
			// Resolving first means a member whose definition is a call to op matches too: with A
			// defined as Members(L), OperatorArg(A, Members, 0) gives L.
			MDXExpression unwrappedTerm = this.UnWrapToFirstUnexpandableExpression(term);
			MDXFunctionTerm functionTerm = unwrappedTerm as MDXFunctionTerm;
			if (functionTerm == null) { return null; }
			if (!functionTerm.MDXFunction.Equals(op)) { return null; }
			if (argIndex >= functionTerm.Args.Count) { return null; }
			return functionTerm.Args[argIndex];
		}
	}
}
