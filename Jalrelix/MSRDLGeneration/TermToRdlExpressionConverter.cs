/*
 * Converts logic terms into RDL expression strings by visiting each kind of term. Constants become
 * their ToString text. Referent function terms become field references, and the report decides
 * whether such a reference is wrapped in an aggregate function. Value function terms are not
 * converted and throw.
 */
using System;
using Jalrelix.Logic;
using Jalrelix.QueryViewing;
using Jalrelix.Utility;

namespace Jalrelix.MSRDLGeneration {
    class TermToRdlExpressionConverter : TermVisitor<String> {
        private StructuredReport m_structuredReport;

        public TermToRdlExpressionConverter(StructuredReport report) {
            m_structuredReport = report;
        }

        public String Convert(Term term) { return base.Visit(term); }

        public override string Visit(ConstantTerm constantTerm) {
            return constantTerm.ToString();
        }

        public override string Visit(ReferentFunctionTerm referentFunctionTerm) {
            return TermToRdlExpression(referentFunctionTerm);
        }

        public override string Visit(ValueFunctionTerm valueFunctionTerm) {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Maps each supported aggregation type to the name of the RDL aggregate function; any
        /// other type throws.
        /// </summary>
        private String AggregationTypeToExpression(AggregationEnum type) {
            switch(type) {
            case AggregationEnum.Avg:
                return "Avg";
            case AggregationEnum.Count:
                return "Sum";
            case AggregationEnum.Max:
                return "Max";
            case AggregationEnum.Min:
                return "Min";
            case AggregationEnum.Last:
                return "First";
            default:
                throw new Exception("Unsupport aggregation type: " + type);
            }
        }

        /// <summary>
        /// A plain term gives "Fields!&lt;id&gt;.Value". An aggregated term uses the field of its
        /// source term instead of its own: with aggregation Max and a source whose identifier is
        /// "Amount", the result is "Max(Fields!Amount.Value)".
        /// </summary>
        private String TermToRdlExpression(ReferentFunctionTerm term) {
            if(!m_structuredReport.IsAggregation(term)) {
                return "Fields!" + MSRDLGenerator.ToClsIdentifier(term + "") + ".Value";
            } else {
                var aggregation = m_structuredReport.GetAggregation(term);
                return String.Format("{0}(Fields!{1}.Value)", AggregationTypeToExpression(aggregation.AggregationType), MSRDLGenerator.ToClsIdentifier(aggregation.SourceTerm + ""));
            }           
        }     
    }
}
