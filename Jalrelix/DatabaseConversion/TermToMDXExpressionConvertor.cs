/*
 * Converts a logic Term tree into an MDX expression tree by recursive visiting, in the same shape
 * as the relational converter. Convert hands the term to the TermVisitor base, whose overrides
 * build one node each. Constants become MDXConstant, value functions become MDXFunctionTerm calls
 * with their arguments converted first, and referent function terms become a Value call on a
 * measure. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.MDXAlgebra;

namespace Jalrelix.DatabaseConversion
{
    /// <summary>
    /// Declares no fields of its own, so each conversion depends only on the term passed in.
    /// </summary>
    public class TermToMDXExpressionConvertor : TermVisitor<MDXExpression>
    {
        #region Constructor

        public TermToMDXExpressionConvertor()
        {
            
        }

        #endregion Constructor

        #region Public Methods

        public MDXExpression Convert(Term term)
        {
            // Visit(Term) comes from the TermVisitor base; the overrides below cover constant,
            // value-function and referent-function terms.
            return Visit(term);
        }

        #endregion Public Methods

        #region TermVisitor Overrides

        public override MDXExpression Visit(ConstantTerm constantTerm)
        {
            return new MDXConstant(constantTerm.Value);
        }

        public override MDXExpression Visit(ValueFunctionTerm valueFunctionTerm)
        {
            MDXFunctionEnum functionOp;
            // Maps each ValueFunctionEnum onto an MDX function. Several names differ from the
            // logic side: Coalesce becomes CoalesceEmpty, Ln becomes Log, Eq becomes Equal, Ne
            // becomes NotEqual and Cond becomes IIf.
            switch (valueFunctionTerm.Function)
            {
                case ValueFunctionEnum.Coalesce:
                    functionOp = MDXFunctionEnum.CoalesceEmpty;
                    break;
                case ValueFunctionEnum.Plus:
                    functionOp = MDXFunctionEnum.Plus;
                    break;
                case ValueFunctionEnum.Minus:
                    functionOp = MDXFunctionEnum.Minus;
                    break;
                case ValueFunctionEnum.Multiply:
                    functionOp = MDXFunctionEnum.Multiply;
                    break;
                case ValueFunctionEnum.Divide:
                    functionOp = MDXFunctionEnum.Divide;
                    break;
                case ValueFunctionEnum.Pow:
                    functionOp = MDXFunctionEnum.Power;
                    break;
                case ValueFunctionEnum.Sqrt:
                    functionOp = MDXFunctionEnum.Sqrt;
                    break;
                case ValueFunctionEnum.Ln:
                    functionOp = MDXFunctionEnum.Log;
                    break;
                case ValueFunctionEnum.Or:
                    functionOp = MDXFunctionEnum.Or;
                    break;
                case ValueFunctionEnum.And:
                    functionOp = MDXFunctionEnum.And;
                    break;
                case ValueFunctionEnum.Not:
                    functionOp = MDXFunctionEnum.Not;
                    break;
                case ValueFunctionEnum.Lt:
                    functionOp = MDXFunctionEnum.LessThan;
                    break;
                case ValueFunctionEnum.Le:
                    functionOp = MDXFunctionEnum.LessThanOrEqualTo;
                    break;
                case ValueFunctionEnum.Eq:
                    functionOp = MDXFunctionEnum.Equal;
                    break;
                case ValueFunctionEnum.Ne:
                    functionOp = MDXFunctionEnum.NotEqual;
                    break;
                case ValueFunctionEnum.Gt:
                    functionOp = MDXFunctionEnum.MoreThan;
                    break;
                case ValueFunctionEnum.Ge:
                    functionOp = MDXFunctionEnum.MoreThanOrEqualTo;
                    break;
                case ValueFunctionEnum.Cond:
                    functionOp = MDXFunctionEnum.IIf;
                    break;
                default:
                    // Any function value without a case throws before its arguments are visited,
                    // so each new ValueFunctionEnum member needs a mapping here as well as in the
                    // relational converter.
                    throw new ApplicationException("Unkonwn function.");
            }

            // Arguments are converted recursively and keep their order, so Cond(c, a, b) becomes
            // IIf(c', a', b') with the condition first.
            var args = new List<MDXExpression>();
            foreach (var arg in valueFunctionTerm.Args)
            {
                args.Add(Visit(arg));
            }
            return new MDXFunctionTerm(functionOp, args);
        }

        public override MDXExpression Visit(ReferentFunctionTerm referentFunctionTerm)
        {
            // The measure is chosen by MDXReport.ReferentFunctionTermToMeasure and wrapped in a
            // Value call, so the referent's value is read from that measure.
            return
                new MDXFunctionTerm(MDXFunctionEnum.Value, 
                    MDXReport.ReferentFunctionTermToMeasure(referentFunctionTerm)); 
        }

        #endregion
    }
}
