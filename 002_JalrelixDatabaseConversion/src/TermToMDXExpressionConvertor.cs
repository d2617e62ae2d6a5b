using System;
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.MDXAlgebra;

namespace Jalrelix.DatabaseConversion
{
    /// <summary>
    /// Converts a logic term tree into an MDX expression tree by visiting each node, so constants,
    /// value functions and referent functions each map to one MDX node kind.
    /// </summary>
    public class TermToMDXExpressionConvertor : TermVisitor<MDXExpression>
    {
        #region Constructor

        public TermToMDXExpressionConvertor()
        {
            
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Entry point; the result mirrors the term's structure, one MDX node per term node.
        /// </summary>
        public MDXExpression Convert(Term term)
        {
            return Visit(term);
        }

        #endregion Public Methods

        #region TermVisitor Overrides

        public override MDXExpression Visit(ConstantTerm constantTerm)
        {
            return new MDXConstant(constantTerm.Value);
        }

        /// <summary>
        /// Arguments are converted recursively in their original order, which matters for
        /// non-commutative functions such as Sub, Div, Pow and Cond.
        /// </summary>
        public override MDXExpression Visit(ValueFunctionTerm valueFunctionTerm)
        {
            MDXFunctionEnum functionOp;
            switch (valueFunctionTerm.Function)
            {
                case ValueFunctionEnum.Add:
                    functionOp = MDXFunctionEnum.Add;
                    break;
                case ValueFunctionEnum.Sub:
                    functionOp = MDXFunctionEnum.Subtract;
                    break;
                case ValueFunctionEnum.Mul:
                    functionOp = MDXFunctionEnum.Multiply;
                    break;
                case ValueFunctionEnum.Div:
                    functionOp = MDXFunctionEnum.Divide;
                    break;
                case ValueFunctionEnum.Pow:
                    functionOp = MDXFunctionEnum.Power;
                    break;
                case ValueFunctionEnum.Sqrt:
                    functionOp = MDXFunctionEnum.Sqrt;
                    break;
                case ValueFunctionEnum.Ln:
                    functionOp = MDXFunctionEnum.Ln;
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
                    functionOp = MDXFunctionEnum.Lt;
                    break;
                case ValueFunctionEnum.Le:
                    functionOp = MDXFunctionEnum.Le;
                    break;
                case ValueFunctionEnum.Eq:
                    functionOp = MDXFunctionEnum.Eq;
                    break;
                case ValueFunctionEnum.Ne:
                    functionOp = MDXFunctionEnum.Ne;
                    break;
                case ValueFunctionEnum.Gt:
                    functionOp = MDXFunctionEnum.Gt;
                    break;
                case ValueFunctionEnum.Ge:
                    functionOp = MDXFunctionEnum.Ge;
                    break;
                case ValueFunctionEnum.Cond:
                    functionOp = MDXFunctionEnum.Cond;
                    break;
                // Any function value not listed here, including one added to the enum later, fails
                // the whole conversion instead of producing a partial expression.
                default:
                    throw new ApplicationException("Unkonwn function.");
            }

            var args = new List<MDXExpression>();
            foreach (var arg in valueFunctionTerm.Args)
            {
                args.Add(Visit(arg));
            }
            return new MDXFunctionTerm(functionOp, args);
        }

        /// <summary>
        /// A referent function term becomes a measure reference; the measure itself is resolved by
        /// MDXReport from the term.
        /// </summary>
        public override MDXExpression Visit(ReferentFunctionTerm referentFunctionTerm)
        {
            return
                new MDXFunctionTerm(MDXFunctionEnum.MdxMeasure, 
                    MDXReport.ReferentFunctionTermToMeasure(referentFunctionTerm)); 
        }

        #endregion
    }
}
