using System.Collections.Generic;

namespace Jalrelix.MDXAlgebra
{
	/// <summary>
	/// Checks whether an expression is default on an empty set of facts
	/// in the database.
	/// </summary>
	public class MDXChecker
	{
	}

	/// <summary>
	/// This is an MDX visitor that determines whether MDX conditions are default
	/// on the empty cell.
	/// </summary>
	public class MDXExprIsDefaultOnEmptyCellChecker : MDXExpressionVisitor<bool>
	{
		/// <summary>
		/// Maps MDX members to their definitions.
		/// </summary>
		private readonly System.Collections.Generic.IDictionary<MDXMemberExpression, MDXMemberDef> m_memberToMemberDef;

		/// <summary>
		/// Constructs an object that visits an MDX tree to find out what the result
		/// is going to be on an empty cell.
		/// </summary>
		public MDXExprIsDefaultOnEmptyCellChecker(System.Collections.Generic.IDictionary<MDXMemberExpression, MDXMemberDef> memberToMemberDef)
		{
			m_memberToMemberDef = memberToMemberDef;
		}

		/// <summary>
		/// A dimension is never default on an empty cell.
		/// </summary>
		/// <param name="dimension">Dimension specification</param>
		public override bool Visit(MDXDimensionExpression dimension)
		{
			return false;
		}

		/// <summary>
		/// A level is never default on an empty cell.
		/// </summary>
		/// <param name="level">Level specification</param>
		public override bool Visit(MDXLevelExpression level)
		{
			return false;
		}

		/// <summary>
		/// Returns true if the constant has no value.
		/// </summary>
		public override bool Visit(MDXConstant mdxConstant)
		{
			return mdxConstant.Value == null;
		}

		/// <summary>
		/// Structures a condition or expression based on the condition
		/// </summary>
		/// <param name="mdxFunctionTerm">the MDX function expression</param>
		public override bool Visit(MDXFunctionTerm mdxFunctionTerm)
		{
			// All arguments are checked first, even where a case reads only some of them, so a
			// failing argument throws for every function.
			List<bool> args = new List<bool>();
			foreach (MDXExpression a in mdxFunctionTerm.Args)
			{
				args.Add(this.Visit(a));
			}

			switch (mdxFunctionTerm.MDXFunction)
			{
				case MDXFunctionEnum.CurrentSet:
					// CurrentSet is expected to be replaced before this check runs. Meeting it
					// here is treated as a caller error.
					throw new System.ApplicationException("Programming Error: Did not expect CurrentSet() function at this point");
				case MDXFunctionEnum.CurrentMember:
				case MDXFunctionEnum.CastToChar:
				case MDXFunctionEnum.CastToNumber:
				case MDXFunctionEnum.CastToBoolean:
				case MDXFunctionEnum.CastToDate:
				case MDXFunctionEnum.Value:
					return args[0];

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
					// An aggregate over a set is default when its measure argument is default and
					// its set is either default or built from Members or CurrentMember
					// drill-downs.
					return (args[0] || DoesDrillDown(mdxFunctionTerm.Args[0]))
						&& args[1];

				case MDXFunctionEnum.NonEmptyCrossJoin:
					// A non-empty cross join has no rows on an empty cell, so it counts as default
					// whatever its arguments are.
					return true;

				case MDXFunctionEnum.CrossJoin:
					return false;

				case MDXFunctionEnum.Intersect:
					// Intersect is default when any input is default, while Union needs all of its
					// inputs to be default.
					return Utility.CollectionMethods.Or(args);

				case MDXFunctionEnum.Union:
					return Utility.CollectionMethods.And(args);

				case MDXFunctionEnum.IIf:
					// When the condition is default, the false branch is taken. Otherwise either
					// branch may be taken, so both must be default.
					if (args[0])
					{
						return args[2];
					}
					else
					{
						return args[1] && args[2];
					}

				case MDXFunctionEnum.CoalesceEmpty:
					return Utility.CollectionMethods.And(args);

				case MDXFunctionEnum.IsEmpty:
					// IsEmpty over default arguments is true on an empty cell, which differs from
					// its default, so the check is negated.
					return !Utility.CollectionMethods.And(args);

				case MDXFunctionEnum.IsNotEmpty:
					return Utility.CollectionMethods.And(args);

				case MDXFunctionEnum.And:
					// AND is default when any operand is default, and OR only when all operands
					// are. This mirrors the Intersect and Union cases.
					return Utility.CollectionMethods.Or(args);

				case MDXFunctionEnum.Or:
					return Utility.CollectionMethods.And(args);

				case MDXFunctionEnum.LessThan:
				case MDXFunctionEnum.MoreThan:
				case MDXFunctionEnum.LessThanOrEqualTo:
				case MDXFunctionEnum.MoreThanOrEqualTo:
				case MDXFunctionEnum.Equal:
				case MDXFunctionEnum.NotEqual:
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
					return Utility.CollectionMethods.Or(args);

				case MDXFunctionEnum.Set:
					// Only the empty set {} is default. A set with any members is not.
					return mdxFunctionTerm.Args.Count == 0;

				case MDXFunctionEnum.Members:
				case MDXFunctionEnum.DefaultMember:
				case MDXFunctionEnum.PrevMember:
				case MDXFunctionEnum.NextMember:
				case MDXFunctionEnum.Level:
				case MDXFunctionEnum.Ordinal:
				case MDXFunctionEnum.Ascendants:
				case MDXFunctionEnum.Descendants:
				case MDXFunctionEnum.Ancestor:
				case MDXFunctionEnum.Properties:
				case MDXFunctionEnum.UniqueName:
				case MDXFunctionEnum.Name:
				case MDXFunctionEnum.Is:
				case MDXFunctionEnum.Caption:
					return Utility.CollectionMethods.Or(args);

				default:
					throw new System.ApplicationException("Don't know how to check whether MDX operator '"
						+ mdxFunctionTerm.MDXFunction.ToString() + "' evaluated to null on empty records.");
			}
		}

		/// <summary>
		/// Checks to see if a function term drills down to members from within a crossjoin.
		/// </summary>
		/// <param name="expression">MDX expression to check</param>
		private bool DoesDrillDown(MDXExpression expression)
		{
			MDXFunctionTerm term = expression as MDXFunctionTerm;

			// if the expression is not a function, we don't drill down to any members
			if (term == null)
			{
				return false;
			}

			// check each function argument to see if it's a drill down
			List<bool> args = new List<bool>();
			foreach (MDXExpression a in term.Args)
			{
				args.Add(this.DoesDrillDown(a));
			}

			// if the function itself is a drill down, return
			switch (term.MDXFunction)
			{
				case MDXFunctionEnum.CrossJoin:
				case MDXFunctionEnum.NonEmptyCrossJoin:
					// A cross join counts as a drill-down only when every side of it does.
					return Utility.CollectionMethods.And(args);

				case MDXFunctionEnum.Members:
				case MDXFunctionEnum.CurrentMember:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Checks the definition of the member, or whether it is a measure when
		/// no definition is known.
		/// </summary>
		public override bool Visit(MDXMemberExpression mdxMemberExpression)
		{
			// Find out what the member is, since if it is a measure it is always 
			// defaulted

			MDXMemberDef memberDef;
			// When the member is not in the map, memberDef stays null and the name check below is
			// used.
			m_memberToMemberDef.TryGetValue(mdxMemberExpression, out memberDef);

			if (memberDef == null)
			{
				// Members without a definition are default only when they are measures. The check
				// ignores case, for example [Measures].[Sales].
				return mdxMemberExpression.ExpressionString.ToLower().
					StartsWith("[measures].");
			}
			else
			{
				// Calculated members are judged by their defining expression. A definition that
				// refers to itself would recurse without end.
				return this.Visit(memberDef.Expression);
			}
		}

		/// <summary>
		/// Determines whether the expression is default on an empty cell.
		/// </summary>
		public bool IsDefaultOnEmptyCell(MDXExpression result)
		{
			return Visit(result);
		}

	}

	/// <summary>
	/// A class that holds the MDX definition of a member, as well as all tags that
	/// were orignally defined in the member.
	/// </summary>
	public class MDXMemberDef
	{
		/// <summary>
		/// The MDX expression that this member definition represents.
		/// </summary>
		private readonly MDXExpression m_mdxExpression;

		/// <summary>
		/// The .NET format that will be used to display the MDX members' cell in
		/// the database.
		/// </summary>
		private readonly string m_cellFormatter;

		/// <summary>
		/// Constructs a member definition from an expression and a cell format.
		/// </summary>
		public MDXMemberDef(MDXExpression expr, string cellFormatter)
		{
			m_cellFormatter = cellFormatter;
			m_mdxExpression = expr;
		}

		/// <summary>
		/// Retrieves the MDX expression for the object.
		/// </summary>
		public MDXExpression Expression
		{
			get { return m_mdxExpression; }
		}

		/// <summary>
		/// Retrieves the cell formatter for the expression.
		/// </summary>
		public string CellFormatter
		{
			get { return m_cellFormatter; }
		}

		/// <summary>
		/// Retrieves the hash code of the definition.
		/// </summary>
		public override int GetHashCode()
		{
			// A null expression throws here, while a null formatter is allowed.
			return 142353
				^ m_mdxExpression.GetHashCode()
				^ (m_cellFormatter == null ? 0 : m_cellFormatter.GetHashCode());
		}

		/// <summary>
		/// Compares the expression and the cell formatter of both definitions.
		/// </summary>
		public override bool Equals(object obj)
		{
			// Exact type equality is required, so a subclass instance never equals a base
			// instance.
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			MDXMemberDef memberDef = (MDXMemberDef) obj;
			return Utility.ObjectMethods.SafeEquals(m_mdxExpression, memberDef.m_mdxExpression)
				&& Utility.ObjectMethods.SafeEquals(m_cellFormatter, memberDef.m_cellFormatter);
		}

		/// <summary>
		/// Returns a string representation of the definition.
		/// </summary>
		public override string ToString()
		{
			// A null formatter prints as empty text after "format".
			return m_mdxExpression.ToString() + " format " + m_cellFormatter;
		}
	}
}
