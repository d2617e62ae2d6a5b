/*
 * Turns an MDX expression tree into Analysis Services MDX text by walking it as a visitor. Convert
 * starts the walk, and each leaf node (constant, dimension, level, member) yields its own string.
 * Each function term first converts all its arguments recursively, then places them into a pattern
 * chosen by the function kind. No state is kept between calls, so one instance can convert any
 * number of expressions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Jalrelix.Utility;

namespace Jalrelix.MDXAlgebra
{
    public class MDXExpressionToAnalysisServicesStringConvertor : MDXExpressionVisitor<string>, IMDXExpressionToStringConvertor
    {
        /// <summary>
        /// Goes through the base class dispatch, so the expression's own Visit picks which overload
        /// below produces the text.
        /// </summary>
        public string Convert(MDXExpression expression)
        {
            return base.Visit(expression);
        }

        /// <summary>
        /// Booleans become always-true or always-false comparisons so they can sit inside AND/OR
        /// and IIf. Strings are quoted, and every other value is written in the invariant culture.
        /// </summary>
        public override string Visit(MDXConstant mdxConstant)
        {
            object value = mdxConstant.Value;
            if (value == null)
                return "null"; // means Empty, but that won't work for Sets.
            if (value.Equals(true))
                return "(1=1)";
            if (value.Equals(false))
                return "(1=0)";
            if (value is string)
                return MDXExpression.QuoteString(value as string);
            // The invariant culture fixes the number format whatever the machine's settings, so
            // 1.5 is written as 1.5 and not as 1,5.
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public override string Visit(MDXDimensionExpression dimension)
        {
            return dimension.ToString();
        }

        public override string Visit(MDXLevelExpression level)
        {
            return level.ToString();
        }

        public override string Visit(MDXMemberExpression mdxMemberExpression)
        {
            return mdxMemberExpression.ToString();
        }

        public override string Visit(MDXFunctionTerm mdxFunctionTerm)
        {
            // Arguments are converted in their order before the function kind is looked at, and
            // the cases below read them by position, so args[0] is the term's first argument.
            List<string> args = new List<string>();
            foreach (MDXExpression arg in mdxFunctionTerm.Args)
            {
                // A nested function term is wrapped in parentheses so it keeps its grouping inside
                // the outer one: Multiply(Plus(a, b), c) becomes (a + b) * c rather than a + b *
                // c.
                if (arg is MDXFunctionTerm)
                    args.Add("(" + Visit(arg) + ")");
                else
                    args.Add(Visit(arg));
            }

            switch (mdxFunctionTerm.MDXFunction)
            {
                // Casts map to the CStr, CDec, CDate and CBool conversion functions and read only
                // the first argument, so any further arguments are dropped.
                case MDXFunctionEnum.CastToChar:
                    return "CStr(" + args[0] + ")";
                case MDXFunctionEnum.CastToNumber:
                    return "CDec(" + args[0] + ")";
                case MDXFunctionEnum.CastToDate:
                    return "CDate(" + args[0] + ")";
                case MDXFunctionEnum.CastToBoolean:
                    return "CBool(" + args[0] + ")";
                case MDXFunctionEnum.CurrentSet:
                    throw new ApplicationException("Programming Error: Did not expect CurrentSet() function at this point");
                // These functions keep their enum name as the MDX function name, with all
                // arguments inside parentheses and separated by commas, for example Filter(set,
                // cond).
                case MDXFunctionEnum.Filter:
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
                    return mdxFunctionTerm.MDXFunction.ToString() + "(" + args.ToString(", ") + ")";
                case MDXFunctionEnum.CountDistinct:
                    return "Count(Distinct(" + args[0] + "))";
                case MDXFunctionEnum.IsNotEmpty:
                    return "NOT IsEmpty(" + args[0] + ")";
                // These become properties of their first argument: CurrentMember over [Time] gives
                // [Time].CurrentMember, and any arguments after the first are ignored.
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
                    return args[0] + "." + mdxFunctionTerm.MDXFunction.ToString();
                // Caption is emitted as .Name, so it yields the same text as the Name case.
                case MDXFunctionEnum.Caption:
                    return args[0] + ".Name";
                case MDXFunctionEnum.And:
                    return args.ToString(" AND ");
                case MDXFunctionEnum.Or:
                    return args.ToString(" OR ");
                case MDXFunctionEnum.Concat:
                    return args.ToString(" + ");
                // The first argument is the separator and is removed from the list before joining,
                // so only the remaining arguments appear with it between each pair. ConcatWS("-",
                // a, b) becomes a + "-" + b, because the constant case has already quoted the
                // separator.
                case MDXFunctionEnum.ConcatWS:
                    string separator = args[0];
                    args.RemoveAt(0);
                    return args.ToString(" + " + separator + " + ");
                case MDXFunctionEnum.Plus:
                    return args.ToString(" + ");
                case MDXFunctionEnum.Minus:
                    return args.ToString(" - ");
                case MDXFunctionEnum.Divide:
                    return args.ToString(" / ");
                case MDXFunctionEnum.Multiply:
                    return args.ToString(" * ");
                case MDXFunctionEnum.Equal:
                    return args.ToString(" = ");
                case MDXFunctionEnum.NotEqual:
                    return args.ToString(" <> ");
                case MDXFunctionEnum.LessThan:
                    return args.ToString(" < ");
                case MDXFunctionEnum.LessThanOrEqualTo:
                    return args.ToString(" <= ");
                case MDXFunctionEnum.MoreThan:
                    return args.ToString(" > ");
                case MDXFunctionEnum.MoreThanOrEqualTo:
                    return args.ToString(" >= ");
                case MDXFunctionEnum.Is:
                    return args.ToString(" IS ");
                case MDXFunctionEnum.Properties:
                    // The first argument is the member and the second the property name, giving
                    // for example m.Properties("Key").
                    return args[0] + "." + mdxFunctionTerm.MDXFunction.ToString() + "(" + args[1] + ")";
                case MDXFunctionEnum.Set:
                    return "{" + args.ToString(",") + "}";
                default:
                    // Shouldn't get here.
                    throw new ApplicationException("Don't know how to convert MDX operator '" + mdxFunctionTerm.MDXFunction.ToString() + "' to a string.");
            }
        }
    }
}
