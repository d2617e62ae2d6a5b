namespace Jalrelix.DomainModelling
{
	/// <summary>
	/// Keys that tag an Entity so query building knows which aggregations, unit semantics, group-by
	/// roles and time handling apply to it. No values are assigned explicitly, so members number
	/// from zero in declaration order. Inserting or reordering members shifts every later value,
	/// which breaks anything that stores or compares these keys as integers, so new keys belong at
	/// the end. IsDimension, IsMeasure and the time-period keys are meant to be set as a consistent
	/// group, with each non-time Entity flagged as exactly one of dimension or measure.
	/// IsTimePeriodPlaceholder marks the abstract time period, while IsSpecificTimePeriod and
	/// IsGenericTimePeriod tell a time dimension tied to one period apart from one that is not.
	/// IsMass and Units only make sense read together.
	/// </summary>
	public enum EntityPropertyKeyEnum
	{
		/// <summary>
		/// The category of this Entity - this relates directly to the SparqlX EntityTypes
		/// </summary>
		Category,
		/// <summary>
		/// Is this Entity countable - basically can aggregates like Count work on these Entities - as opposed to having 
		/// to rely on Measures
		/// </summary>
		IsCountable,
		/// <summary>
		/// Whether unit semantics can be applied to this Entity (Mass, Volumetric, etc)
		/// </summary>
		IsMass,
		/// <summary>
		/// Combined with IsMass, defines the unit semantics - Mass, Volumetric, etc
		/// </summary>
		Units,
		/// <summary>
		/// Relates to the Counting Process, this Key defines whether the user must specify an explicit Count Column to 
		/// use as the denominator in the AVG calculation, or whether the Count column is implicit
		/// </summary>
		HasQuantityKnown,
		/// <summary>
		/// Can this Entity be aggregated using Summable - this, like Average, is driven by the type of column this when
		/// this Entity is an attribute - generally it will be true except for identifier columns
		/// </summary>
		IsSummable,
		/// <summary>
		/// Can this Entity be aggregated using Average
		/// </summary>
		IsAverageable,
		/// <summary>
		/// Can this Entity be aggregated using MinMax
		/// </summary>
		IsMinMaxable,
		/// <summary>
		/// Can this Entity give us a selectable instance - when we suggest the use of a new Entity do we supply the user
		/// with an interface component they can select an instance from
		/// </summary>
		IsInstanceSelectable,
		/// <summary>
		/// Entities project to the select and the main select result query comes from the Entity being present in the 
		/// select - but we also need constraints in the where and the order by.  But not all Entities have all this
		/// information - so flagging those that do with this property is important for the processing
		/// </summary>
		RequiresRelC,
		/// <summary>
		/// When in the context of a group by, Entities can have the core type of Identifier, but identifiers alone are 
		/// not sufficient to have the group by give useful results - so when grouped with an EntityProperty this 
		/// id Entity should be changed to a Relationship that uses the Identifier - essentially a shift from an 
		/// attribute based result to a link based result - we need to detect when this change is necessary and 
		/// understand how the link should be constructed and how its return type should be treated
		/// </summary>
		RequiresRelCForGroupBy,
		/// <summary>
		/// When performing group bys, we need to tag all attributes and identifiers with this property - the distinction
		/// is required as far as the construction of the SELECT is concerned - general consensus suggests setting this
		/// property for all Non-Measure Entities (excluding those already flagged with IsTimeDimension)
		/// </summary>
		IsDimension,
		/// <summary>
		/// When performing aggregates, we need to set a property here to define whether the aggregate should be built
		/// for this Entity - in other words - whether it is a fact - the scenarios in which this will be the case fall
		/// under the rule stated above - non-measure entities that are not IsDimension or IsTimeDimension
		/// </summary>
		IsMeasure,
		/// <summary>
		/// With date columns we want users to be able to specify the type of output they need - like it is represented
		/// in a calendar rather than as its ordinary value - the main construct related to this is the TimePeriod
		/// although it is very possible there are more abstract constructions we can use too - when adding a time period
		/// entity we need to assign this property - to reflect its abstractness in comparison to Specific TimeDimension Entities 
		/// below
		/// </summary>
		IsTimePeriodPlaceholder,
		/// <summary>
		/// This Entity Property is asserted on a time dimension entity when the time dimension is or relates to a specific 
		/// time period entity, i.e.  Day, before we deal with the Ordinal transformations which do not use a time period
		/// but select from the time period values available across the loaded datasources
		/// </summary>
		IsSpecificTimePeriod,
		/// <summary>
		/// This Entity Property is set on a time dimension that is not associated with a specific time period
		/// </summary>
		IsGenericTimePeriod,
		/// <summary>
		/// The names of the categories of this Entity as strings, used as word categories for its nouns
		/// </summary>
		CategoriesAsStrings,
		/// <summary>
		/// Whether string aggregation is applied to the variable of this Entity
		/// </summary>
		DoApplyStringAggregationToVariable,
		/// <summary>
		/// Whether add aggregation is applied to the variable of this Entity
		/// </summary>
		DoApplyAddAggregationToVariable,
		/// <summary>
		/// Whether the quantity can be summed across the group-by entities
		/// </summary>
		Additive,
		/// <summary>
		/// Whether plus and minus are generated for this Entity
		/// </summary>
		GeneratePlusMinus
	}
}
