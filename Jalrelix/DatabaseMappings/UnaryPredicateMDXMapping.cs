using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Jalrelix.Utility;
using Jalrelix.MDXAlgebra;
using Jalrelix.Logic;

namespace Jalrelix.DatabaseMappings
{
	/// <summary>
	/// The mapping of an UnarayPredicate to one or many rows in an MDX result.
	/// </summary>
	public class UnaryPredicateMDXMapping
	{		
		#region Build

		/// <summary>
		/// Create a new instance of UnaryPredicateMDXMapping and add it to a list.
		/// </summary>
		/// <param name="mappings"></param>
		/// <param name="levelDescs"></param>
		/// <param name="unaryPredicate"></param>
		/// <param name="idNamesString"></param>
		/// <param name="constraint"></param>
		/// <param name="memberDefs"></param>
		/// <returns></returns>
		public static UnaryPredicateMDXMapping AddNew(List<UnaryPredicateMDXMapping> mappings, IEnumerable<MDXLevelDesc> levelDescs, IUnaryPredicate unaryPredicate, string idNamesString, MDXExpression constraint, params Pair<string,MDXMemberDef>[] memberDefs)
		{
            // The new mapping is appended even if the list already holds one for the same
            // predicate, and Find would then still return the earlier one.
            UnaryPredicateMDXMapping mapping = new UnaryPredicateMDXMapping(levelDescs, unaryPredicate, idNamesString, constraint, memberDefs);
			mappings.Add(mapping);
			return mapping;
		}



        /// <summary>
        /// Constructor.  For each ReferentFunction specified in each memberDef (the key member of the Pair), 
        /// create a ReferentFunctionMDXMapping to be used to map the ReferentFunction to the given MDXMemberDef (the values member of the Pair).
        /// </summary>
        /// <param name="levelDescs">The LevelDescs that the idNamesString refers to.</param>
        /// <param name="unaryPredicate"></param>
        /// <param name="idNamesString">Names of the levels that the Id function maps to.</param>
        /// <param name="constraint"></param>
        /// <param name="memberDefs"></param>
        public UnaryPredicateMDXMapping(IEnumerable<MDXLevelDesc> levelDescs, IUnaryPredicate unaryPredicate, string idNamesString, MDXExpression constraint, IEnumerable<Pair<string, MDXMemberDef>> memberDefs)
            : this(levelDescs, unaryPredicate, idNamesString, constraint, DictionaryMethods.FromPairs(memberDefs))
        {

        }



        /// <summary>
        /// Constructor.  For each ReferentFunction specified in each memberDef (the key member of the Pair), 
        /// create a ReferentFunctionMDXMapping to be used to map the ReferentFunction to the given MDXMemberDef (the values member of the Pair).
        /// </summary>
        /// <param name="levelDescs">The LevelDescs that the idNamesString refers to.</param>
        /// <param name="unaryPredicate"></param>
        /// <param name="idNamesString">Names of the levels that the Id function maps to.</param>
        /// <param name="constraint"></param>
        /// <param name="memberDefs"></param>
		public UnaryPredicateMDXMapping(IEnumerable<MDXLevelDesc> levelDescs, IUnaryPredicate unaryPredicate, string idNamesString, MDXExpression constraint, IDictionary<string,MDXMemberDef> memberDefs)
            : this(unaryPredicate, MDXLevelDesc.GetByExpressionStrings(levelDescs, idNamesString), constraint, ComputeExpressions(unaryPredicate, memberDefs))
		{
			
		}


        /// <summary>
        /// Constructor.  For each ReferentFunction named in memberDefs, 
        /// create a ReferentFunctionMDXMapping to be used to map the ReferentFunction to the given MDXMemberDef.
        /// </summary>
        /// <param name="levelDescs"></param>
        /// <param name="unaryPredicate"></param>
        /// <param name="idLevels">The levels that the Id function maps to.</param>
        /// <param name="constraint"></param>
        /// <param name="memberDefs"></param>
        public UnaryPredicateMDXMapping(IEnumerable<MDXLevelDesc> levelDescs, IUnaryPredicate unaryPredicate, IEnumerable<MDXLevelDesc> idLevels, MDXExpression constraint, IDictionary<string, MDXMemberDef> memberDefs)
            : this(unaryPredicate, idLevels, constraint, ComputeExpressions(unaryPredicate, memberDefs))
        {

        }


		/// <summary>
		/// Compute the ReferentFunctionMDXMappings for the unary predicate, based on the given member definitions.
		/// </summary>
		/// <param name="unaryPredicate"></param>
		/// <param name="memberDefs"></param>
		private static IEnumerable<ReferentFunctionMDXMapping> ComputeExpressions(IUnaryPredicate unaryPredicate, IDictionary<string,MDXMemberDef> memberDefs)
		{
			List<ReferentFunctionMDXMapping> ret = new List<ReferentFunctionMDXMapping>();

			// Make sure all the given RFs are in this unary predicate.
			// This should alert engineers of RF name changes.
			foreach(string rfName in memberDefs.Keys)
			{
				ReferentFunction rf = ReferentFunction.Find(unaryPredicate.ReferentFunctions, rfName);
				
				if(rf == null)
				{
					throw new ArgumentException("Unknown column '"+rfName+"' specified for unary predicate '"+unaryPredicate.ToString()+"'.", "expressions");
				}
			}
		
			// Find each referent function in the corresponding pair.
			foreach (ReferentFunction referentFunction in unaryPredicate.ReferentFunctions)
			{
				MDXMemberDef memberDef;
				memberDefs.TryGetValue(referentFunction.Name, out memberDef);
			
				// If a mapping was found, create what we want to return.
				if(memberDef != null)
					ret.Add(new ReferentFunctionMDXMapping(referentFunction, memberDef));
			}

			return ret;
		}


        /// <summary>
        /// Create a new UnaryPredicateMDXMapping.
        /// </summary>
        /// <param name="unaryPredicate"></param>
        /// <param name="idLevels"></param>
        /// <param name="constraint"></param>
        /// <param name="referentFunctionMDXMappings"></param>
        /// <remarks>This constructor is primarily for computer testing.</remarks>
        public UnaryPredicateMDXMapping(IUnaryPredicate unaryPredicate, IEnumerable<MDXLevelDesc> idLevels, MDXExpression constraint, IEnumerable<ReferentFunctionMDXMapping> referentFunctionMDXMappings)
            : this(unaryPredicate, idLevels, new SimpleMDXExpressionFactory(constraint), referentFunctionMDXMappings)
		{
			
		}
		#endregion
		
		#region Members
		/// <summary>
		/// Both lists are copied from the constructor arguments, so later changes to the caller's
		/// collections do not reach this mapping.
		/// </summary>
		private List<MDXLevelDesc> m_idLevels = new List<MDXLevelDesc>();
		private List<ReferentFunctionMDXMapping> m_referentFunctionMDXMappings = new List<ReferentFunctionMDXMapping>();

		/// <summary>
		/// Create a new Instance of UnaryPredicateMDXMapping.
		/// </summary>
		/// <param name="unaryPredicate"></param>
		/// <param name="idLevels"></param>
		/// <param name="constraintFactory"></param>
		/// <param name="referentFunctionMDXMappings"></param>
		public UnaryPredicateMDXMapping(IUnaryPredicate unaryPredicate, IEnumerable<MDXLevelDesc> idLevels, IMDXExpressionFactory constraintFactory, IEnumerable<ReferentFunctionMDXMapping> referentFunctionMDXMappings)
		{
			m_unaryPredicate = unaryPredicate;
			// AddRange throws if idLevels or referentFunctionMDXMappings is null.
			m_idLevels.AddRange(idLevels);
			m_constraintFactory = constraintFactory;
			m_referentFunctionMDXMappings.AddRange(referentFunctionMDXMappings);
		}
		
		/// <summary>
		/// Get the unary predicate mapped from.
		/// </summary>
		public IUnaryPredicate UnaryPredicate
		{
			get
			{
				return m_unaryPredicate;
			}
		}
		#endregion
		
		#region IUnaryPredicateDBMapping Members
		
        /// <summary>
        /// Get the levels that identify the unary predicate.
        /// </summary>
		public IEnumerable<MDXLevelDesc> IdLevels
		{
			get
			{
				return m_idLevels;
			}
		}

		/// <summary>
		/// Get the constraint that is necessary to apply this mapping.
		/// </summary>
		public MDXExpression Constraint
		{
			get
			{
				// The expression is read from the factory on every access, not cached here. With
				// SimpleMDXExpressionFactory it is the constraint passed in.
				return m_constraintFactory.Expression;
			}
		}
		#endregion
		
		IUnaryPredicate m_unaryPredicate;
		IMDXExpressionFactory m_constraintFactory;
		
		#region IUnaryPredicateDBMapping Members


        /// <summary>
        /// Get the ReferentFunctionMDXMappings.
        /// </summary>
		public IEnumerable<ReferentFunctionMDXMapping> ReferentFunctionMDXMappings
		{
			get { return m_referentFunctionMDXMappings; }
		}


        /// <summary>
        /// Find the MDXExpression that is mapped to by a ReferentFunction.
        /// </summary>
        /// <param name="referentFunction"></param>
        /// <returns></returns>
		public MDXExpression Map(ReferentFunction referentFunction)
		{
			// The first mapping for an equal ReferentFunction wins, matching
			// ReferentFunctionMDXMapping.Find.
			foreach(ReferentFunctionMDXMapping rasqlRFMapping in m_referentFunctionMDXMappings)
			{
				if(rasqlRFMapping.ReferentFunction.Equals(referentFunction))
				{
					return rasqlRFMapping.MemberDef.Expression;
				}
			}

			// Unlike Find, this throws rather than returning null, so an unmapped function stops
			// the query build.
			throw new ApplicationException("Cannot map column: "+referentFunction.Name);
		}

		#endregion
		
		#region Utility

		public override string ToString()
		{
			return "mapping from :"+m_unaryPredicate.ToString()+" to: "+ CollectionMethods.ToString(m_idLevels, "\n");
		}
		
		/// <summary>
		/// Get a UnaryPredicateMDXMapping from a list of UnaryPredicateMDXMappings given the unary
		/// predicate.  Throws an ApplicationException if one cannot be found.
		/// </summary>
		/// <param name="mappings"></param>
		/// <param name="unaryPredicate"></param>
		/// <returns></returns>
		public static UnaryPredicateMDXMapping Get(IEnumerable<UnaryPredicateMDXMapping> mappings, IUnaryPredicate unaryPredicate)
		{
			// Find returns null when no mapping matches; this method turns that case into an
			// exception.
			UnaryPredicateMDXMapping mapping = Find(mappings, unaryPredicate);
			
			if(mapping == null)
			{
				throw new ApplicationException("Could not find a database mapping for unary predicate '"+unaryPredicate.ToString()+"'.");
			}
			
			return mapping;
		}
		
		
		/// <summary>
		/// Find a UnaryPredicateMDXMapping from a list of UnaryPredicateMDXMappings given the unary
		/// predicate.
		/// </summary>
		/// <param name="mappings"></param>
		/// <param name="unaryPredicate"></param>
		/// <returns></returns>
		public static UnaryPredicateMDXMapping Find(IEnumerable<UnaryPredicateMDXMapping> mappings, IUnaryPredicate unaryPredicate)
		{
			foreach(UnaryPredicateMDXMapping mapping in mappings)
			{
				// Throws if a mapping in the list has a null UnaryPredicate.
				if(mapping.UnaryPredicate.Equals(unaryPredicate))
				{
					return mapping;
				}
			}
			
			return null;
		}
		#endregion

        #region Helper methods for MDXMemberDefs and MDXExpressions
        /// <summary>
        /// The measure name goes through MeasureNameToExpression, which wraps it as a cast of
        /// [Measures].&lt;quoted name&gt;.
        /// </summary>
        public static Pair<string, MDXMemberDef> MDXMeasure(string referentFunctionName, string measure, string formatString)
        {
            MDXExpression measureExpr = MeasureNameToExpression(measure);

            return MDXMeasure(referentFunctionName, measureExpr, formatString);
        }

        public static Pair<string, MDXMemberDef> MDXMeasure(string referentFunctionName, MDXExpression measureExpr, string formatString)
        {
            return new Pair<string, MDXMemberDef>(referentFunctionName, new MDXMemberDef(measureExpr, formatString));
        }

        public static MDXFunctionTerm MeasureNameToExpression(string measure)
        {
            // The name is quoted by MDXExpression.Quote before it is appended to "[Measures].", so
            // the caller passes it without brackets.
            return new MDXFunctionTerm(MDXFunctionEnum.Value, new MDXMemberExpression("[Measures]." + MDXExpression.Quote(measure)));
        }


        public static Pair<string, MDXMemberDef> MDXProperty(string referentFunctionName, MDXLevelDesc levelDesc, string propertyName)
        {
            // The property is read from the current member's ancestor at levelDesc, so it resolves
            // even when the current member sits at a deeper level of the hierarchy. The format
            // string is empty.
            return new Pair<string, MDXMemberDef>(referentFunctionName, new MDXMemberDef(
                    new MDXFunctionTerm(
                        MDXFunctionEnum.Properties,
                        MDXExpressionBuilder.AncestorAtLevel(new MDXFunctionTerm(MDXFunctionEnum.CurrentMember, MDXExpressionBuilder.Hierarchy(levelDesc)), levelDesc),

                        new MDXConstant(propertyName)),
                    "")
                );
        }


        public static Pair<string, MDXMemberDef> MDXOneCount(string _referentFunctionName)
        {
            // The name is always "Count" and the argument is not used, so the mapping is keyed
            // "Count" whatever name is passed in.
            return MDXExpr("Count", new MDXConstant(1));
        }

        public static Pair<string, MDXMemberDef> MDXId(string referentFunctionName, MDXLevelProperDesc levelDesc)
        {
            return MDXExpr(referentFunctionName,
                new MDXFunctionTerm(MDXFunctionEnum.UniqueName,
                    MDXExpressionBuilder.AncestorAtLevel(new MDXFunctionTerm(MDXFunctionEnum.CurrentMember, MDXExpressionBuilder.Hierarchy(levelDesc)), levelDesc)));
        }

        public static Pair<string, MDXMemberDef> MDXLabel(string referentFunctionName, MDXLevelProperDesc levelDesc)
        {
            return MDXExpr(referentFunctionName,
                new MDXFunctionTerm(MDXFunctionEnum.CastToChar,
                    MDXExpressionBuilder.AncestorAtLevel(new MDXFunctionTerm(MDXFunctionEnum.CurrentMember, MDXExpressionBuilder.Hierarchy(levelDesc)), levelDesc)));
        }


        public static Pair<string, MDXMemberDef> MDXLabelQuarter(string referentFunctionName, MDXLevelProperDesc levelDesc)
        {
            // This uses the same ancestor pattern, with levelDesc for the quarter and
            // levelDesc.Parent for the part before the dash.
            MDXExpression quarter = new MDXFunctionTerm(MDXFunctionEnum.CastToChar,
                MDXExpressionBuilder.AncestorAtLevel(new MDXFunctionTerm(MDXFunctionEnum.CurrentMember, MDXExpressionBuilder.Hierarchy(levelDesc)), levelDesc));

            MDXExpression month = new MDXFunctionTerm(MDXFunctionEnum.CastToChar,
                MDXExpressionBuilder.AncestorAtLevel(new MDXFunctionTerm(MDXFunctionEnum.CurrentMember, MDXExpressionBuilder.Hierarchy(levelDesc)), levelDesc.Parent));

            // The result is Parent-label "-" quarter-label; for labels "2004" and "Q1" that gives
            // "2004-Q1". The format is null here, not empty.
            MDXExpression concat = new MDXFunctionTerm(MDXFunctionEnum.Concat, month, new MDXFunctionTerm(MDXFunctionEnum.Concat, new MDXConstant("-"), quarter));

            return new Pair<string, MDXMemberDef>(referentFunctionName, new MDXMemberDef(concat, null));
        }

        /// <summary>
        /// The format argument is not used in this method; the member format is null.
        /// </summary>
        public static Pair<string, MDXMemberDef> MDXLabelMonth(string referentFunctionName, MDXLevelProperDesc levelDesc, string format)
        {
            MDXExpression month = new MDXFunctionTerm(MDXFunctionEnum.CastToChar,
                MDXExpressionBuilder.AncestorAtLevel(new MDXFunctionTerm(MDXFunctionEnum.CurrentMember, MDXExpressionBuilder.Hierarchy(levelDesc)), levelDesc));

            // The year is taken two levels up (Parent.Parent), so the hierarchy must have a level
            // between month and year. A missing parent throws here, while the expression is being
            // built.
            MDXExpression year = new MDXFunctionTerm(MDXFunctionEnum.CastToChar,
                MDXExpressionBuilder.AncestorAtLevel(new MDXFunctionTerm(MDXFunctionEnum.CurrentMember, MDXExpressionBuilder.Hierarchy(levelDesc)), levelDesc.Parent.Parent));

            MDXExpression concat = new MDXFunctionTerm(MDXFunctionEnum.Concat, year, new MDXFunctionTerm(MDXFunctionEnum.Concat, new MDXConstant("-"), month));

            return new Pair<string, MDXMemberDef>(referentFunctionName, new MDXMemberDef(concat, null));
        }

        /// <summary>
        /// This needs three ancestor levels above the day (month, then two more up to the year).
        /// For labels "2004", "3" and "15" the string is "2004-3-15" before FormattedDateTime is
        /// applied.
        /// </summary>
        public static Pair<string, MDXMemberDef> MDXLabelDay(string referentFunctionName, MDXLevelProperDesc levelDesc, string format)
        {
            MDXExpression day = new MDXFunctionTerm(MDXFunctionEnum.CastToChar,
                MDXExpressionBuilder.AncestorAtLevel(new MDXFunctionTerm(MDXFunctionEnum.CurrentMember, MDXExpressionBuilder.Hierarchy(levelDesc)), levelDesc));

            MDXExpression month = new MDXFunctionTerm(MDXFunctionEnum.CastToChar,
                MDXExpressionBuilder.AncestorAtLevel(new MDXFunctionTerm(MDXFunctionEnum.CurrentMember, MDXExpressionBuilder.Hierarchy(levelDesc)), levelDesc.Parent));

            MDXExpression year = new MDXFunctionTerm(MDXFunctionEnum.CastToChar,
                MDXExpressionBuilder.AncestorAtLevel(new MDXFunctionTerm(MDXFunctionEnum.CurrentMember, MDXExpressionBuilder.Hierarchy(levelDesc)), levelDesc.Parent.Parent.Parent));


            MDXExpression concat = new MDXFunctionTerm(MDXFunctionEnum.Concat, year, 
                new MDXFunctionTerm(MDXFunctionEnum.Concat, new MDXConstant("-"),
                    new MDXFunctionTerm(MDXFunctionEnum.Concat, month, 
                        new MDXFunctionTerm(MDXFunctionEnum.Concat, new MDXConstant("-"), day))));

            MDXExpression formatted = new MDXFunctionTerm(MDXFunctionEnum.FormattedDateTime, concat);

            // Unlike the month and quarter labels, this one passes format through to the member
            // definition.
            return new Pair<string, MDXMemberDef>(referentFunctionName, new MDXMemberDef(formatted, format));
        }




        public static Pair<string, MDXMemberDef> MDXExpr(string referentFunctionName, MDXExpression expression)
        {
            // The format string is empty, not null, for plain expressions.
            return new Pair<string, MDXMemberDef>(referentFunctionName, new MDXMemberDef(expression, ""));
        }
        #endregion
    }
}
