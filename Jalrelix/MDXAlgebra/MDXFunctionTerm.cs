using System.Collections.Generic;

namespace Jalrelix.MDXAlgebra
{
	/// <summary>
	/// Instances of this class represent mdx functions in an MDX expression.
	/// <para>
	/// MDXFunctionTerms can either be constructed in their most abstract form using
	/// the constructor which takes an enumerational value for the function and a
	/// list of expressions. Or, optionally, a number of expressions can be supplied
	/// when the creating the MDXFunctionTerms. These specialized constructors are
	/// provided so as to make the calling code a lot less verbose.
	/// </para>
	/// </summary>
	[System.Serializable]
	public class MDXFunctionTerm : MDXExpression
	{
		/// <summary>
		/// The MDX function which this term object represents.
		/// </summary>
		private MDXFunctionEnum m_mdxFunction;

		/// <summary>
		/// Constructs a MDX function that does not have any arguments.
		/// </summary>
		/// <param name="mdxFunction">The function to construct.</param>
		public MDXFunctionTerm(MDXFunctionEnum mdxFunction)
			: this(mdxFunction, new MDXExpression[] { })
		{
		}

		/// <summary>
		/// Constructs a MDXFunctionTerm that has a single argument.
		/// </summary>
		/// <param name="mdxFunction">The function to construct.</param>
		public MDXFunctionTerm(MDXFunctionEnum mdxFunction, MDXExpression arg1)
			: this(mdxFunction, new MDXExpression[] { arg1 })
		{
		}

		/// <summary>
		/// Constructs a function that has precisely two arguments.  
		/// </summary>
		/// <param name="mdxFunction">The function to construct.</param>
		public MDXFunctionTerm(MDXFunctionEnum mdxFunction, MDXExpression arg1, MDXExpression arg2)
			: this(mdxFunction, new MDXExpression[] { arg1, arg2 })
		{
		}

		/// <summary>
		/// Constructs a function that has precisely three arguments.  
		/// </summary>
		/// <param name="mdxFunction">The function to construct.</param>
		public MDXFunctionTerm(MDXFunctionEnum mdxFunction, MDXExpression arg1, MDXExpression arg2, MDXExpression arg3)
			: this(mdxFunction, new MDXExpression[] { arg1, arg2, arg3 })
		{
		}

		/// <summary>
		/// The list of arguments to the function.
		/// </summary>
		private List<MDXExpression> m_args = new List<MDXExpression>();

		/// <summary>
		/// Constructs a function that has a variable number of arguments.  
		/// </summary>
		/// <param name="mdxFunction">The function to construct.</param>
		public MDXFunctionTerm(MDXFunctionEnum mdxFunction, IEnumerable<MDXExpression> args)
		{
			// The function is fixed at construction; the argument list stays open to callers
			// through Args.
			m_mdxFunction = mdxFunction;

			// A null argument sequence gives a term with no arguments rather than an error.
			if (args != null)
			{
				// The arguments are copied into this term's own list, so later changes to the
				// source sequence do not affect the term.
				m_args.AddRange(args);
			}
		}

		/// <summary>
		/// Retrieves the function from this mdx term.
		/// </summary>
		public MDXFunctionEnum MDXFunction
		{
			get { return m_mdxFunction; }
		}

		/// <summary>
		/// Retrieves the arguments to this mdx function.
		/// </summary>
		public IList<MDXExpression> Args
		{
			get { return m_args; }
		}

		/// <summary>
		/// Called by objects that implemented the visitor pattern in order to
		/// automatically call the correct method on the termVisior to visit 
		/// this term.  
		/// </summary>
		/// <typeparam name="T">The result type of the visitor that is being 
		/// visited will return as a result.  This can be any user defined type.
		/// </typeparam>
		/// <param name="termVisitor">The MDXTermVisitor instance to visit this
		/// term with.</param>
		/// <returns>A user defined action result of the type that the visitor
		/// returns (T).</returns>
		internal override T Visit<T>(MDXExpressionVisitor<T> termVisitor)
		{
			return termVisitor.Visit(this);
		}

		/// <summary>
		/// Combines the hash codes of the function and of its arguments.
		/// </summary>
		public override int GetHashCode()
		{
			// XOR ignores argument order and cancels equal pairs, so Minus(a, b) and Minus(b, a)
			// hash alike, and any term with two identical arguments hashes like the bare function.
			// That is fine for hashing but means the hash cannot be used to tell such terms apart.
			int hashCode = m_mdxFunction.GetHashCode();

			foreach (MDXExpression e in m_args)
			{
				hashCode ^= e.GetHashCode();
			}

			return hashCode;
		}

		/// <summary>
		/// Using the hash code to order expressions, just because it's fast and consitent.
		/// </summary>
		/// <param name="obj">Object to compare to teh current object</param>
		/// <returns>1 of this is bigger, -1 if obj is bigger, 0 if they are equal</returns>
		public override int  CompareTo(object obj)
		{
			// The base comparison runs first. Only when it returns 0 is obj taken to be an
			// MDXFunctionTerm, and the cast result is used without a null check.
			int ret = base.CompareTo(obj);
			if (ret != 0)
			{
				return ret;
			}

			MDXFunctionTerm term = obj as MDXFunctionTerm;
			// Terms are ordered by their function first, then by comparing their argument lists.
			ret = Utility.ComparableMethods.SafeCompare(m_mdxFunction, term.m_mdxFunction);
			if (ret != 0)
			{
				return ret;
			}

			return Utility.CollectionMethods.Compare(m_args, term.m_args);
		}
		/// <summary>
		/// Converts the MDX expression to a string.
		/// </summary>
		/// <returns>The string representation of the expression.</returns>
		public override string ToString()
		{
			// Arguments are rendered before the operator is known, so each case below only joins
			// the finished strings.
			List<string> stringArgs = new List<string>();

			foreach (MDXExpression arg in m_args)
			{
				MDXFunctionTerm subTerm = arg as MDXFunctionTerm;
				if (subTerm != null)
				{
					// Only nested function terms may need brackets. Constants, members and levels
					// are always written as they are.
					string argString = arg.ToString();

					if (DoesNeedBracket(MDXFunction, subTerm.MDXFunction))
					{
						argString = "(" + argString + ")";
					}

					stringArgs.Add(argString);
				}
				else
				{
					stringArgs.Add(arg.ToString());
				}
			}

			// If comparing to a string inside MDX, we need to add a cast
			// to make sure that the string is not parsed as a date.
			if (m_mdxFunction == MDXFunctionEnum.LessThan
					|| m_mdxFunction == MDXFunctionEnum.MoreThan
					|| m_mdxFunction == MDXFunctionEnum.LessThanOrEqualTo
					|| m_mdxFunction == MDXFunctionEnum.MoreThanOrEqualTo
					|| m_mdxFunction == MDXFunctionEnum.Equal 
					|| m_mdxFunction == MDXFunctionEnum.NotEqual)
			{
				// The cast applies only to a binary comparison whose right operand is a string
				// constant. The left side is then cast, for example [x].Name = 'abc' becomes
				// Cast([x].Name AS STRING) = 'abc'.
				if (m_args.Count == 2)
				{
					MDXConstant constant = m_args[1] as MDXConstant;
					if (constant != null
					 && constant.Value != null
					 && constant.Value is string)
					{
						stringArgs[0] = "Cast(" + stringArgs[0] + " AS STRING)";
					}
				}
			}

			// Each function needs enough arguments for its case. For example, Filter reads two and
			// the dot calls read one, and too few raise an index error here.
			switch (m_mdxFunction)
			{
				case MDXFunctionEnum.Filter:
					return "Filter(" + stringArgs[0] + ", " + stringArgs[1] + ")";

				case MDXFunctionEnum.CurrentSet:
				case MDXFunctionEnum.CrossJoin:
				case MDXFunctionEnum.NonEmptyCrossJoin:
				case MDXFunctionEnum.Aggregate:
				case MDXFunctionEnum.Sum:
				case MDXFunctionEnum.Avg:
				case MDXFunctionEnum.Count:
				case MDXFunctionEnum.Max:
				case MDXFunctionEnum.Min:
				case MDXFunctionEnum.TopCount:
				case MDXFunctionEnum.BottomCount:
				case MDXFunctionEnum.Intersect:
				case MDXFunctionEnum.Union:
				case MDXFunctionEnum.Ascendants:
				case MDXFunctionEnum.Descendants:
				case MDXFunctionEnum.Ancestor:
				case MDXFunctionEnum.CoalesceEmpty:
				case MDXFunctionEnum.Len:
				case MDXFunctionEnum.InStr:
				case MDXFunctionEnum.Mid:
				case MDXFunctionEnum.Format:
				case MDXFunctionEnum.IsEmpty:
				case MDXFunctionEnum.IIf:
					// The enum member's name is written as the MDX function name, so renaming an
					// enum member changes the generated query text.
					return m_mdxFunction.ToString()
						+ "(" + Utility.CollectionMethods.ToString(stringArgs, ", ") + ")";

				case MDXFunctionEnum.CastToChar:
					return "CAST(" + stringArgs[0] + " as STRING)";

				case MDXFunctionEnum.CastToNumber:
					return "CAST(" + stringArgs[0] + " as NUMERIC)";

				case MDXFunctionEnum.CastToDate:
					return "CDate(" + stringArgs[0] + ")";

				case MDXFunctionEnum.CastToBoolean:
					// The trailing AND (1=1) makes the output a logical expression, while still
					// bracketing it when it is nested inside another operator.
					return "CAST(" + stringArgs[0] + " as BOOLEAN) AND (1=1)";

				case MDXFunctionEnum.CountDistinct:
					return "Count(Distinct(" + stringArgs[0] + "))";

				case MDXFunctionEnum.IsNotEmpty:
					return "NOT IsEmpty(" + stringArgs[0] + ")";

				case MDXFunctionEnum.Members:
				case MDXFunctionEnum.CurrentMember:
				case MDXFunctionEnum.DefaultMember:
				case MDXFunctionEnum.PrevMember:
				case MDXFunctionEnum.NextMember:
				case MDXFunctionEnum.Level:
				case MDXFunctionEnum.Ordinal:
				case MDXFunctionEnum.UniqueName:
				case MDXFunctionEnum.Name:
				case MDXFunctionEnum.Value:
				case MDXFunctionEnum.Caption:
					// Dot calls render as arg.Name. For example, Members over [Time].[Year] gives
					// [Time].[Year].Members.
					return stringArgs[0] + "." + m_mdxFunction.ToString();

				case MDXFunctionEnum.And:
					return Utility.CollectionMethods.ToString(stringArgs, " AND ");

				case MDXFunctionEnum.Or:
					return Utility.CollectionMethods.ToString(stringArgs, " OR ");

				case MDXFunctionEnum.Concat:
					return Utility.CollectionMethods.ToString(stringArgs, " || ");

				case MDXFunctionEnum.ConcatWS:
					// The first argument is the separator and sits between every remaining
					// argument. For example, (' ', a, b) gives a || ' ' || b.
					string separator = stringArgs[0];

					// This removes the separator from the local list only, not from m_args.
					stringArgs.RemoveAt(0);

					return Utility.CollectionMethods.ToString(
						stringArgs,
						" || " + separator + " || ");

				case MDXFunctionEnum.Plus:
					return Utility.CollectionMethods.ToString(stringArgs, " + ");

				case MDXFunctionEnum.Minus:
					return Utility.CollectionMethods.ToString(stringArgs, " - ");

				case MDXFunctionEnum.Divide:
					return Utility.CollectionMethods.ToString(stringArgs, " / ");

				case MDXFunctionEnum.Multiply:
					return Utility.CollectionMethods.ToString(stringArgs, " * ");

				case MDXFunctionEnum.Equal:
					return Utility.CollectionMethods.ToString(stringArgs, " = ");

				case MDXFunctionEnum.NotEqual:
					return Utility.CollectionMethods.ToString(stringArgs, " <> ");

				case MDXFunctionEnum.LessThan:
					return Utility.CollectionMethods.ToString(stringArgs, " < ");

				case MDXFunctionEnum.LessThanOrEqualTo:
					return Utility.CollectionMethods.ToString(stringArgs, " <= ");

				case MDXFunctionEnum.MoreThan:
					return Utility.CollectionMethods.ToString(stringArgs, " > ");

				case MDXFunctionEnum.MoreThanOrEqualTo:
					return Utility.CollectionMethods.ToString(stringArgs, " >= ");

				case MDXFunctionEnum.Is:
					return Utility.CollectionMethods.ToString(stringArgs, " IS ");

				case MDXFunctionEnum.Properties:
					return stringArgs[0] + "." + m_mdxFunction.ToString()
						+ "(" + stringArgs[1] + ")";

				case MDXFunctionEnum.Set:
					// A Set with no arguments renders as {}. CreateFilter relies on this to
					// express an always-false filter.
					return "{" + Utility.CollectionMethods.ToString(stringArgs, ",") + "}";

				default:
					// Any enum value added later must get a case here, in IsSimpleFunctionCall and
					// in IsDotCall. Otherwise rendering throws.
					throw new System.ApplicationException("Don't know how to convert MDX operator '"
						+ m_mdxFunction.ToString() + "' to a string.");
			}
		}

		/// <summary>
		/// Determines whether the term needs to be enbraced when converting an
		/// argument to a string.
		/// </summary>
		private bool DoesNeedBracket(MDXFunctionEnum outside, MDXFunctionEnum inside)
		{
			// Arguments of a call-style outer function are separated by commas, so they never need
			// brackets. Infix operators nested in infix operators always get brackets, because
			// precedence is never compared.
			if (IsSimpleFunctionCall(outside))
			{
				return false;
			}

			if (IsDotCall(inside))
			{
				return false;
			}

			if (IsSimpleFunctionCall(inside))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Determines whether the MDX function, when constructed in its most 
		/// basic form, is simply a function call.
		/// </summary>
		private bool IsSimpleFunctionCall(MDXFunctionEnum function)
		{
			// This must agree with the ToString switch. A function listed here is written as
			// Name(args) and can sit inside any operator without brackets.
			switch (function)
			{
				case MDXFunctionEnum.CurrentSet:
				case MDXFunctionEnum.Filter:
				case MDXFunctionEnum.CrossJoin:
				case MDXFunctionEnum.NonEmptyCrossJoin:
				case MDXFunctionEnum.Aggregate:
				case MDXFunctionEnum.Sum:
				case MDXFunctionEnum.Avg:
				case MDXFunctionEnum.Count:
				case MDXFunctionEnum.CountDistinct:
				case MDXFunctionEnum.Max:
				case MDXFunctionEnum.Min:
				case MDXFunctionEnum.TopCount:
				case MDXFunctionEnum.BottomCount:
				case MDXFunctionEnum.Intersect:
				case MDXFunctionEnum.Union:
				case MDXFunctionEnum.Ascendants:
				case MDXFunctionEnum.Descendants:
				case MDXFunctionEnum.Ancestor:
				case MDXFunctionEnum.CoalesceEmpty:
				case MDXFunctionEnum.Len:
				case MDXFunctionEnum.InStr:
				case MDXFunctionEnum.Mid:
				case MDXFunctionEnum.CastToChar:
				case MDXFunctionEnum.CastToNumber:
				case MDXFunctionEnum.CastToDate:
				case MDXFunctionEnum.Format:
				case MDXFunctionEnum.IsEmpty:
				case MDXFunctionEnum.IsNotEmpty:
				case MDXFunctionEnum.IIf:
				case MDXFunctionEnum.Set:
					return true;

				case MDXFunctionEnum.Members:
				case MDXFunctionEnum.CurrentMember:
				case MDXFunctionEnum.DefaultMember:
				case MDXFunctionEnum.PrevMember:
				case MDXFunctionEnum.NextMember:
				case MDXFunctionEnum.Level:
				case MDXFunctionEnum.Ordinal:
				case MDXFunctionEnum.And:
				case MDXFunctionEnum.Or:
				case MDXFunctionEnum.LessThan:
				case MDXFunctionEnum.MoreThan:
				case MDXFunctionEnum.LessThanOrEqualTo:
				case MDXFunctionEnum.MoreThanOrEqualTo:
				case MDXFunctionEnum.Equal:
				case MDXFunctionEnum.NotEqual:
				case MDXFunctionEnum.CastToBoolean:
				case MDXFunctionEnum.Concat:
				case MDXFunctionEnum.ConcatWS:
				case MDXFunctionEnum.Plus:
				case MDXFunctionEnum.Minus:
				case MDXFunctionEnum.Divide:
				case MDXFunctionEnum.Multiply:
				case MDXFunctionEnum.Properties:
				case MDXFunctionEnum.UniqueName:
				case MDXFunctionEnum.Name:
				case MDXFunctionEnum.Value:
				case MDXFunctionEnum.Is:
				case MDXFunctionEnum.Caption:
					return false;

				default:
					throw new System.ApplicationException("Don't know whether MDX operator '" + function.ToString()
						+ "' is a simple function call or not.");
			}
		}

		/// <summary>
		/// Determines whether the MDX function, when constructed in its most 
		/// basic form, is a dot notation call, which means that if will have a 
		/// single argument, which is followed by a dot, and then the function name.
		/// </summary>
		private bool IsDotCall(MDXFunctionEnum function)
		{
			// This must agree with the dot-call case in ToString. These bind tightly, so an infix
			// operator never needs to bracket them.
			switch (function)
			{
				case MDXFunctionEnum.Members:
				case MDXFunctionEnum.CurrentMember:
				case MDXFunctionEnum.DefaultMember:
				case MDXFunctionEnum.PrevMember:
				case MDXFunctionEnum.NextMember:
				case MDXFunctionEnum.Level:
				case MDXFunctionEnum.Ordinal:
				case MDXFunctionEnum.UniqueName:
				case MDXFunctionEnum.Name:
				case MDXFunctionEnum.Value:
				case MDXFunctionEnum.Caption:
					return true;

				case MDXFunctionEnum.CurrentSet:
				case MDXFunctionEnum.Filter:
				case MDXFunctionEnum.CrossJoin:
				case MDXFunctionEnum.NonEmptyCrossJoin:
				case MDXFunctionEnum.Aggregate:
				case MDXFunctionEnum.Sum:
				case MDXFunctionEnum.Avg:
				case MDXFunctionEnum.Count:
				case MDXFunctionEnum.CountDistinct:
				case MDXFunctionEnum.Max:
				case MDXFunctionEnum.Min:
				case MDXFunctionEnum.TopCount:
				case MDXFunctionEnum.BottomCount:
				case MDXFunctionEnum.Intersect:
				case MDXFunctionEnum.Union:
				case MDXFunctionEnum.Ascendants:
				case MDXFunctionEnum.Descendants:
				case MDXFunctionEnum.Ancestor:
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
				case MDXFunctionEnum.IsEmpty:
				case MDXFunctionEnum.IsNotEmpty:
				case MDXFunctionEnum.Is:
				case MDXFunctionEnum.IIf:
				case MDXFunctionEnum.Set:
					return false;

				default:
					throw new System.ApplicationException("Don't know whether MDX operator '" + function.ToString()
						+ "' has a dot form.");
			}
		}
	}
}
