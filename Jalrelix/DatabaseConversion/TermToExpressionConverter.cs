/*
 * Converts a logic Term tree into a relational-algebra Expression tree by recursive visiting.
 * Convert hands the term to the TermVisitor base, and each override below builds one node type.
 * Constants become Constant nodes, value functions become Operator nodes whose arguments are
 * converted first, and referent function terms become Column references. The converter keeps no
 * state between calls.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.RelationalAlgebra;

namespace Jalrelix.DatabaseConversion
{
    /// <summary>
    /// Declares no fields of its own, so the result of a conversion depends only on the term passed
    /// in.
    /// </summary>
    public class TermToExpressionConverter : TermVisitor<Expression>
    {
        #region Constructor
        
        public TermToExpressionConverter()
        {
            
        }

        #endregion Constructor
                
        #region Public Methods

        public Expression Convert(Term term)
        {
            // Visit(Term) comes from the TermVisitor base; the three overrides below handle
            // constant, value-function and referent-function terms.
            return Visit(term);
        }

        #endregion Public Methods

        #region TermVisitor Overrides

        public override Expression Visit(ConstantTerm constantTerm)
        {
            return new Constant(constantTerm.Value);
        }

        public override Expression Visit(ValueFunctionTerm valueFunctionTerm)
        {
            OperatorEnum functionOp;
            // Maps each ValueFunctionEnum one to one onto an OperatorEnum. Most names match; the
            // differing pairs are Pow to Power, Lt/Le to LessThan/LessThanOrEqualTo, Eq/Ne to
            // EqualTo/NotEqualTo and Gt/Ge to MoreThan/MoreThanOrEqualTo.
            switch (valueFunctionTerm.Function)
            {
                case ValueFunctionEnum.Coalesce:
                    functionOp = OperatorEnum.Coalesce;
                    break;
                case ValueFunctionEnum.Plus:
                    functionOp = OperatorEnum.Plus;
                    break;
                case ValueFunctionEnum.Minus:
                    functionOp = OperatorEnum.Minus;
                    break;
                case ValueFunctionEnum.Multiply:
                    functionOp = OperatorEnum.Multiply;
                    break;
                case ValueFunctionEnum.Divide:
                    functionOp = OperatorEnum.Divide;
                    break;
                case ValueFunctionEnum.Pow:
                    functionOp = OperatorEnum.Power;
                    break;
                case ValueFunctionEnum.Sqrt:
                    functionOp = OperatorEnum.Sqrt;
                    break;
                case ValueFunctionEnum.Ln:
                    functionOp = OperatorEnum.Ln;
                    break;
                case ValueFunctionEnum.Or:
                    functionOp = OperatorEnum.Or;
                    break;
                case ValueFunctionEnum.And:
                    functionOp = OperatorEnum.And;
                    break;
                case ValueFunctionEnum.Not:
                    functionOp = OperatorEnum.Not;
                    break;
                case ValueFunctionEnum.Lt:
                    functionOp = OperatorEnum.LessThan;
                    break;
                case ValueFunctionEnum.Le:
                    functionOp = OperatorEnum.LessThanOrEqualTo;
                    break;
                case ValueFunctionEnum.Eq:
                    functionOp = OperatorEnum.EqualTo;
                    break;
                case ValueFunctionEnum.Ne:
                    functionOp = OperatorEnum.NotEqualTo;
                    break;
                case ValueFunctionEnum.Gt:
                    functionOp = OperatorEnum.MoreThan;
                    break;
                case ValueFunctionEnum.Ge:
                    functionOp = OperatorEnum.MoreThanOrEqualTo;
                    break;
                case ValueFunctionEnum.Cond:
                    functionOp = OperatorEnum.Cond;
                    break;
                default:
                    // Any function value not listed throws here, before any argument is converted,
                    // so a new ValueFunctionEnum member needs a case added.
                    throw new ApplicationException("Unkonwn op.");
            }

            // Arguments are converted recursively and kept in order, which matters for Minus,
            // Divide, Pow and Cond; for example Plus(1, f(x)) becomes Operator(Plus, [Constant(1),
            // Column(name of f(x))]).
            var args = new List<Expression>();
            foreach (var arg in valueFunctionTerm.Args)
            {
                args.Add(Visit(arg));
            }
            return new Operator(functionOp, args);
        }

        public override Expression Visit(ReferentFunctionTerm referentFunctionTerm)
        {
            // The column name comes from FormulaToRowSetConvertor.RelAlgColumnName, so a change to
            // that naming changes which column this expression reads.
            return new Column(FormulaToRowSetConvertor.RelAlgColumnName(referentFunctionTerm));
        }

        #endregion
    }
}
