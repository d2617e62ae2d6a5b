using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.Utility;
using Jalrelix.Syntax;

using DM = Jalrelix.DomainModelling;

namespace Jalrelix.DomainModelling
{
	/// <summary>
	/// Relation category
	/// </summary>
	public class RelationCategory : Dictionary<RelationPropertyKeyEnum, object>
	{
		/// <summary>
		/// Create a group by container for membership relation
		/// </summary>
		/// <returns>All membership relations</returns>
		public static RelationCategory GroupBy
		{
			// Each access builds a new dictionary, so callers may change the result without
			// affecting other users.
			get
			{
				RelationCategory mr = new RelationCategory();
				// Both keys are always set so readers never meet a missing key for these flags.
				mr[RelationPropertyKeyEnum.IsGroupByRelation] = true;
				mr[RelationPropertyKeyEnum.RequiresRelativeClauseForGroupBy] = false;
				return mr;
			}
		}

		/// <summary>
		/// Create a group by container for membership relation
		/// </summary>
		/// <returns>All membership relations</returns>
		public static RelationCategory GroupByRequresRelativeClause
		{
			get
			{
				RelationCategory mr = new RelationCategory();
				mr[RelationPropertyKeyEnum.IsGroupByRelation] = true;
				mr[RelationPropertyKeyEnum.RequiresRelativeClauseForGroupBy] = true;
				return mr;
			}
		}

		/// <summary>
		/// Create a group by container for relation
		/// </summary>
		/// <returns>Relation</returns>
		public static RelationCategory NonGroupBy
		{
			get
			{
				RelationCategory mr = new RelationCategory();
				mr[RelationPropertyKeyEnum.IsGroupByRelation] = false;
				mr[RelationPropertyKeyEnum.RequiresRelativeClauseForGroupBy] = false;
				return mr;
			}
		}
	}
	
	/// <summary>
	/// A relation containeses two entity instances
	/// </summary>
	public class Relation : IBinaryPredicate
	{
		#region Private fields

		/// <summary>
		/// Head entity
		/// </summary>
		private Entity m_headEntity;

		/// <summary>
		/// Head multiplicity
		/// </summary>
		private MultiplicityEnum m_headMultiplicity;

		/// <summary>
		/// Modifier entity
		/// </summary>
		private Entity m_modifierEntity;

		/// <summary>
		/// Modifier multiplicity
		/// </summary>
		private MultiplicityEnum m_modifierMultiplicity;

		/// <summary>
		/// Syntactic role of the relation 
		/// </summary>
		private SyntacticRoleEnum m_syntacticRole;

		/// <summary>
		/// Properties for the relation
		/// </summary>
		private Dictionary<RelationPropertyKeyEnum, object> m_properties = new Dictionary<RelationPropertyKeyEnum, object>();

		#endregion

		#region Implementations of IBinaryPredicate

		/// <summary>
		/// Head UnaryPredicate
		/// </summary>
		public IUnaryPredicate HeadUnaryPredicate
		{
			get 
			{ 
				return m_headEntity; 
			}
		}

		/// <summary>
		/// Head 
		/// </summary>
		public Entity HeadEntity
		{
			get 
			{ 
				return m_headEntity; 
			}
		}

		/// <summary>
		/// HeadMultiplicity
		/// </summary>
		public MultiplicityEnum HeadMultiplicity
		{
			get 
			{ 
				return m_headMultiplicity; 
			}
		}

		/// <summary>
		/// Modifier UnaryPredicate
		/// </summary>
		public IUnaryPredicate ModifierUnaryPredicate
		{
			get 
			{ 
				return m_modifierEntity; 
			}
		}

		/// <summary>
		/// Modifier 
		/// </summary>
		public Entity ModifierEntity
		{
			get 
			{ 
				return m_modifierEntity; 
			}
		}

		/// <summary>
		/// Modifier multiplicity
		/// </summary>
		public MultiplicityEnum ModifierMultiplicity
		{
			get 
			{ 
				return m_modifierMultiplicity; 
			}
		}

		/// <summary>
		/// Syntactic Role
		/// </summary>
		public SyntacticRoleEnum SyntacticRole
		{
			get 
			{ 
				return m_syntacticRole; 
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Properties for the relation
		/// </summary>
		public IDictionary<RelationPropertyKeyEnum, object> Properties
		{
			get 
			{
				return m_properties;
			}
		}

		/// <summary>
		/// True if the relation can be used for GROUP BY
		/// </summary>
		public bool IsGroupBy
		{
			get
			{
				// A missing key yields null, which counts as false.
				object pv = FindProperty(RelationPropertyKeyEnum.IsGroupByRelation);
				return ObjectMethods.SafeEquals(pv, true);
			}
		}

		#endregion


		#region Constructors

		/// <summary>
		/// Membership Relation
		/// </summary>
		/// <param name="headEntity">UnaryPredicate implementation for head</param>
		/// <param name="headMultiplicity">Head multiplicity</param>
		/// <param name="modifierEntity">UnaryPredicate implementation for modifier</param>
		/// <param name="modifierMultiplicity">Modifier multiplicity</param>
		/// <param name="syntacticRole">Syntactic role of the relation</param>
		/// <param name="properties">Properties to initialize with</param>
		public Relation(
			Entity headEntity,
			MultiplicityEnum headMultiplicity,
			Entity modifierEntity,
			MultiplicityEnum modifierMultiplicity,
			SyntacticRoleEnum syntacticRole,
			IDictionary<RelationPropertyKeyEnum, object> properties
		)
		{
			//-- Fill in properties
			m_headEntity = headEntity;
			m_headMultiplicity = headMultiplicity;
			m_modifierEntity = modifierEntity;
			m_modifierMultiplicity = modifierMultiplicity;
			m_syntacticRole = syntacticRole;
			// Properties are copied in, so later changes to the caller's dictionary do not reach
			// this relation.
			DictionaryMethods.AddRange<RelationPropertyKeyEnum, object>(m_properties, properties);

			// Registering with both entities is done last, after all fields are set, so the
			// entities see a complete relation; a null entity throws here after nothing has been
			// registered.
			m_headEntity.AddAsHeadRelation(this);
			m_modifierEntity.AddAsModifierRelation(this);
		}


		#endregion

		#region Methods

		/// <summary>
		/// Find a property but return null otherwise
		/// </summary>
		/// <param name="propertyKey">Key for the property</param>
		/// <returns>Null or the value</returns>
		public object FindProperty(RelationPropertyKeyEnum propertyKey)
		{
			object o = null;
			m_properties.TryGetValue(propertyKey, out o);
			return o;
		}

		public override string ToString()
		{
			return "relation: " + m_syntacticRole.ToString();
		}

		#endregion
	}
}
