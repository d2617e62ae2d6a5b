/*
 * Describes an entity by the levels that identify it, a constraint expression, a count expression
 * and the aggregate function applied to that count. All four are set once in the constructor and
 * exposed read-only, with the id levels copied into an internal list. IsCompatibleWith decides
 * whether two entities share identity and counting while ignoring their constraints.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Utility;

namespace Jalrelix.MDXAlgebra
{
    /// <summary>
    /// Summary description for MDXEntity.
    /// </summary>
    public class MDXEntity
    {
        #region Member variables
        readonly MDXExpression m_constraint;
        readonly MDXExpression m_countExpression;
        readonly MDXFunctionEnum m_aggregateFunction;
        #endregion
        /// <summary>
        /// Default entity: no id levels, an always-true constraint, a zero count (stored as 0.0 by
        /// MDXConstant) and the Aggregate function.
        /// </summary>
        public MDXEntity()
            : this(new List<MDXLevelDesc>(), new MDXConstant(true), new MDXConstant(0), MDXFunctionEnum.Aggregate)
        {
        }

        readonly List<MDXLevelDesc> m_idLevels = new List<MDXLevelDesc>();

        public MDXEntity(IEnumerable<MDXLevelDesc> idLevels, MDXExpression constraint, MDXExpression countExpression, MDXFunctionEnum aggregateFunction)
        {
            // AddRange copies the elements, so later changes to the caller's collection do not
            // reach this entity.
            m_idLevels.AddRange(idLevels);
            m_constraint = constraint;
            m_countExpression = countExpression;
            m_aggregateFunction = aggregateFunction;
        }

        public IEnumerable<MDXLevelDesc> IdLevels
        {
            get
            {
                return m_idLevels;
            }
        }

        public MDXExpression Constraint
        {
            get { return m_constraint; }
        }

        public MDXExpression CountExpression
        {
            get { return m_countExpression; }
        }

        public MDXFunctionEnum AggregateFunction
        {
            get { return m_aggregateFunction; }
        }

        public override string ToString()
        {
            return "ids: " + m_idLevels.ToString(", ") + "\nconstraint: " + m_constraint + "\ncountExpression: " + m_countExpression + "\nagg: " + m_aggregateFunction;
        }

        public bool IsCompatibleWith(MDXEntity mdxEntity)
        {
            // The constraint is not compared, so two entities that differ only in their
            // constraints are still compatible.
            bool idsAreEqual = this.m_idLevels.AreElementsPairwiseEqual(mdxEntity.m_idLevels);
            bool countSpecsAreEqual = this.m_countExpression.Equals(mdxEntity.m_countExpression) && this.m_aggregateFunction.Equals(mdxEntity.m_aggregateFunction);
            return idsAreEqual && countSpecsAreEqual;
        }
    }
}
