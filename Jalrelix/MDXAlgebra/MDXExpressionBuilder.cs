using System.Collections.Generic;

namespace Jalrelix.MDXAlgebra
{
	/// <summary>
	/// Provides a set of convenient mechanisms for creating MDXExpressions.
	/// This class provides more feature-rich support over and above the default
	/// constructors that are provided by MDXExpression.
	/// </summary>
	public class MDXExpressionBuilder
	{
		/// <summary>
		/// Creates a new mdx conjunction between the two provided expressions.
		/// </summary>
		public static MDXExpression CreateAnd(MDXExpression expr1, MDXExpression expr2)
		{
			// Constant operands are folded away: true is the identity of AND and false absorbs it.
			// Comparison uses Equals, so only terms equal to a boolean constant are folded.
			if (expr1.Equals(new MDXConstant(true)))
			{
				return expr2;
			}
			if (expr1.Equals(new MDXConstant(false)))
			{
				return expr1;
			}
			if (expr2.Equals(new MDXConstant(true)))
			{
				return expr1;
			}
			if (expr2.Equals(new MDXConstant(false)))
			{
				return expr2;
			}

			return new MDXFunctionTerm(MDXFunctionEnum.And, expr1, expr2);
		}

		/// <summary>
		/// Creates a new mdx disjunction between the two provided expressions.
		/// </summary>
		public static MDXExpression CreateOr(MDXExpression expr1, MDXExpression expr2)
		{
			// This is the mirror of CreateAnd: false is the identity of OR and true absorbs it.
			if (expr1.Equals(new MDXConstant(true)))
			{
				return expr1;
			}
			if (expr1.Equals(new MDXConstant(false)))
			{
				return expr2;
			}
			if (expr2.Equals(new MDXConstant(true)))
			{
				return expr2;
			}
			if (expr2.Equals(new MDXConstant(false)))
			{
				return expr1;
			}

			return new MDXFunctionTerm(MDXFunctionEnum.Or, expr1, expr2);
		}

		/// <summary>
		/// Creates a new set cross join using the provided sets.
		/// </summary>
		public static MDXExpression CreateCrossjoin(MDXExpression expr1, MDXExpression expr2)
		{
			// A null side means no set yet, so a cross join can be built up starting from null. If
			// both are null, the result is null.
			if( expr1 == null )
			{
				return expr2;
			}

			if (expr2 == null)
			{
				return expr1;
			}

			return new MDXFunctionTerm(MDXFunctionEnum.CrossJoin, expr1, expr2);
		}

		/// <summary>
		/// Creates a non empty cross join expression using the two provided axes.
		/// </summary>
		public static MDXExpression CreateNonEmtpyCrossJoin(MDXExpression expr1, MDXExpression expr2)
		{
			if (expr1 == null)
			{
				return expr2;
			}

			if (expr2 == null)
			{
				return expr1;
			}

			return new MDXFunctionTerm(MDXFunctionEnum.NonEmptyCrossJoin, expr1, expr2);
		}

		/// <summary>
		/// Creates a filter expression using the provided set and constraint.
		/// </summary>
		public static MDXExpression CreateFilter(MDXExpression set, MDXExpression constraint)
		{
			if (constraint.Equals(new MDXConstant(true)))
			{
				return set;
			}

			// An always-false filter becomes the empty set {}, rather than Filter(set, false).
			if (new MDXConstant(false).Equals(constraint))
			{
				return new MDXFunctionTerm(MDXFunctionEnum.Set, new List<MDXExpression>());
			}

			return new MDXFunctionTerm(MDXFunctionEnum.Filter, set, constraint);
		}


		/// <summary>
		/// Creates an expression that represents the provided level.
		/// </summary>
		public static MDXLevelExpression Level(MDXLevelDesc levelDesc)
		{
			return new MDXLevelExpression(levelDesc);
		}

		/// <summary>
		/// Creates an expression that represents the provided hierarchy.
		/// </summary>
		public static MDXLevelExpression Hierarchy(MDXLevelDesc levelDesc)
		{
			return new MDXLevelExpression(levelDesc.HierarchyDesc);
		}

		/// <summary>
		/// Creates a set that represents all members at a specified level.
		/// </summary>
		public static MDXExpression LevelMembers(MDXLevelDesc levelDesc)
		{
			// Hierarchies and dimensions yield a one-member set holding their default member,
			// instead of all their members.
			if (levelDesc is MDXHierarchyDesc
				|| levelDesc is MDXDimensionDesc)
			{
				return new MDXFunctionTerm(
					MDXFunctionEnum.Set,
					new MDXFunctionTerm(
						MDXFunctionEnum.DefaultMember, new MDXLevelExpression(levelDesc)
					));
			}
			else
			{
				return new MDXFunctionTerm(MDXFunctionEnum.Members, new MDXLevelExpression(levelDesc));
			}
		}

		/// <summary>
		/// Retrieves the ancestor at the provided level for the given expression.
		/// </summary>
		public static MDXExpression AncestorAtLevel(MDXExpression member, MDXLevelDesc level)
		{
			// First check to see whether the level is a level we can use the
			// ancestor function on.
			if (level as MDXLevelProperDesc != null)
			{
				return new MDXFunctionTerm(MDXFunctionEnum.Ancestor,
					member, Level(level));
			}
			else
			{
				// There is a simpler way to get the ancestor at the top
				// level that doesn't use the ancestor function.  Note that
				// this only works under the assumption that the hierarchy has an
				// all member. 
				MDXHierarchyDesc hierarchyDesc = level as MDXHierarchyDesc;
				// Above proper levels, the ancestor is taken to be the hierarchy's default member.
				// This is accepted only when the hierarchy has an all member, since that is
				// assumed to be the default.
				if (hierarchyDesc != null
					&& hierarchyDesc.HasAllMember)
				{
					return new MDXFunctionTerm(MDXFunctionEnum.DefaultMember,
						Hierarchy(level));
				}

				throw new System.ArgumentException("Could not create 'AncestorAtLevel' expression from "
				   + "a dimension or for a hierarchy without all member.", "level");
			}
		}

		/// <summary>
		/// Creates an expression that aggregates the provided measure over the
		/// provided set.
		/// </summary>
		public static MDXExpression CreateAggregation(MDXFunctionEnum aggregation, MDXExpression set, MDXExpression measure)
		{
			// Check whether the set expression is nothing more than a crossjoin
			// of measures and CurrentSet. If that is the case, then we can compact
			// the expression by simply supplying the measure expression.
			if (new MDXOptimizer().IsCrossJoinOfCurrentMemberSets(set))
			{
				// The aggregation wrapper is dropped, so the measure is evaluated in the current
				// cell context.
				return measure;
			}

			return new MDXFunctionTerm(
				aggregation,
				set,
				measure);
		}

		/// <summary>
		/// Creates a crossjoin expression using the set expressions provided.
		/// </summary>
		public static MDXExpression CreateCrossjoin(IList<MDXExpression> crossJoinArgs)
		{
			if (crossJoinArgs.Count == 0)
			{
				throw new System.ArgumentException("Can't create a cross join of zero args.");
			}

			if (crossJoinArgs.Count == 1)
			{
				return crossJoinArgs[0];
			}

			MDXExpression expr = crossJoinArgs[0];

			// The join nests to the left. For example, [a, b, c] gives CrossJoin(CrossJoin(a, b),
			// c).
			for (int i = 1; i < crossJoinArgs.Count; ++i)
			{
				expr = new MDXFunctionTerm(
					MDXFunctionEnum.CrossJoin, 
					expr,
					crossJoinArgs[i]);
			}

			return expr;
		}
	}
}
