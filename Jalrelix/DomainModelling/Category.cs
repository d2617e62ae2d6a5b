/*
 * Builds preset property bags that describe how an entity behaves, each as a dictionary from
 * EntityPropertyKeyEnum to a boxed value. Every factory member creates a new instance on each
 * call, so a caller can change its copy without affecting later calls. Outside the assembly, only
 * these members can create a category. All presets fill the same fifteen keys and differ only in a
 * few flags and the category name. A reader must cast each value back, for example to bool or to
 * string[].
 */
using System.Collections.Generic;


using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.DomainModelling
{
	/// <summary>
	/// Entity Category
	/// </summary>
	public class Category : Dictionary<EntityPropertyKeyEnum, object>
	{       
		/// <summary>
		/// Create a generic time category
		/// </summary>
		public static Category GenericTime
		{
			// The getter runs again on every access, so two reads of GenericTime give two separate
			// dictionaries with equal contents.
			get
			{
				Category c = new Category();
				// The name list is a string array even when it has one entry; readers cast this
				// value to string[].
				c[EntityPropertyKeyEnum.CategoriesAsStrings] = new string[] { "Time" };
				c[EntityPropertyKeyEnum.HasQuantityKnown] = true;
				c[EntityPropertyKeyEnum.IsAverageable] = true;
				c[EntityPropertyKeyEnum.IsCountable] = true;
				c[EntityPropertyKeyEnum.IsInstanceSelectable] = true;
				c[EntityPropertyKeyEnum.IsMass] = false;
				c[EntityPropertyKeyEnum.IsMinMaxable] = true;
				c[EntityPropertyKeyEnum.IsSummable] = true;
				c[EntityPropertyKeyEnum.RequiresRelC] = false;
				c[EntityPropertyKeyEnum.RequiresRelCForGroupBy] = true;
				c[EntityPropertyKeyEnum.IsMeasure] = false;
				c[EntityPropertyKeyEnum.IsDimension] = true;
				c[EntityPropertyKeyEnum.IsTimePeriodPlaceholder] = false;
				c[EntityPropertyKeyEnum.IsSpecificTimePeriod] = false;
				// Among the three time flags, exactly one is true in each time preset; here it is
				// the generic one.
				c[EntityPropertyKeyEnum.IsGenericTimePeriod] = true;
				return c;
			}
		}

		/// <summary>
		/// Create a specific time category
		/// </summary>
		public static Category SpecificTime
		{
			// Same as GenericTime except that IsSpecificTimePeriod is true and IsGenericTimePeriod
			// is false.
			get
			{
				Category c = new Category();
				c[EntityPropertyKeyEnum.CategoriesAsStrings] = new string[] { "Time" };
				c[EntityPropertyKeyEnum.HasQuantityKnown] = true;
				c[EntityPropertyKeyEnum.IsAverageable] = true;
				c[EntityPropertyKeyEnum.IsCountable] = true;
				c[EntityPropertyKeyEnum.IsInstanceSelectable] = true;
				c[EntityPropertyKeyEnum.IsMass] = false;
				c[EntityPropertyKeyEnum.IsMinMaxable] = true;
				c[EntityPropertyKeyEnum.IsSummable] = true;
				c[EntityPropertyKeyEnum.RequiresRelC] = false;
				c[EntityPropertyKeyEnum.RequiresRelCForGroupBy] = true;
				c[EntityPropertyKeyEnum.IsMeasure] = false;
				c[EntityPropertyKeyEnum.IsDimension] = true;
				c[EntityPropertyKeyEnum.IsTimePeriodPlaceholder] = false;
				// The specific flag is the only true time flag here, which sets this preset apart
				// from the generic and placeholder ones.
				c[EntityPropertyKeyEnum.IsSpecificTimePeriod] = true;
				c[EntityPropertyKeyEnum.IsGenericTimePeriod] = false;
				return c;
			}
		}
    
		/// <summary>
		/// Create a time period placeholder category
		/// </summary>
		public static Category TimePeriodPlaceholder
		{
			// Same as the other time presets, but it marks only IsTimePeriodPlaceholder as true.
			get
			{
				Category c = new Category();
				c[EntityPropertyKeyEnum.CategoriesAsStrings] = new string[] { "Time" };
				c[EntityPropertyKeyEnum.HasQuantityKnown] = true;
				c[EntityPropertyKeyEnum.IsAverageable] = true;
				c[EntityPropertyKeyEnum.IsCountable] = true;
				c[EntityPropertyKeyEnum.IsInstanceSelectable] = true;
				c[EntityPropertyKeyEnum.IsMass] = false;
				c[EntityPropertyKeyEnum.IsMinMaxable] = true;
				c[EntityPropertyKeyEnum.IsSummable] = true;
				c[EntityPropertyKeyEnum.RequiresRelC] = false;
				c[EntityPropertyKeyEnum.RequiresRelCForGroupBy] = true;
				c[EntityPropertyKeyEnum.IsMeasure] = false;
				c[EntityPropertyKeyEnum.IsDimension] = true;
				// The placeholder flag is the only true time flag in this preset.
				c[EntityPropertyKeyEnum.IsTimePeriodPlaceholder] = true;
				c[EntityPropertyKeyEnum.IsSpecificTimePeriod] = false;
				c[EntityPropertyKeyEnum.IsGenericTimePeriod] = false;
				return c;
			}
		}


		/// <summary>
		/// Create a places category
		/// </summary>
		public static Category Place
		{
			// Same flags as the time presets, with all three time flags false and the name
			// "Places"; it still requires RelC for group by.
			get
			{
				Category c = new Category();
				c[EntityPropertyKeyEnum.CategoriesAsStrings] = new string[] { "Places" };
				c[EntityPropertyKeyEnum.HasQuantityKnown] = true;
				c[EntityPropertyKeyEnum.IsAverageable] = true;
				c[EntityPropertyKeyEnum.IsCountable] = true;
				c[EntityPropertyKeyEnum.IsInstanceSelectable] = true;
				c[EntityPropertyKeyEnum.IsMass] = false;
				c[EntityPropertyKeyEnum.IsMinMaxable] = true;
				c[EntityPropertyKeyEnum.IsSummable] = true;
				c[EntityPropertyKeyEnum.RequiresRelC] = false;
				c[EntityPropertyKeyEnum.RequiresRelCForGroupBy] = true;
				c[EntityPropertyKeyEnum.IsMeasure] = false;
				c[EntityPropertyKeyEnum.IsDimension] = true;
				c[EntityPropertyKeyEnum.IsTimePeriodPlaceholder] = false;
				c[EntityPropertyKeyEnum.IsSpecificTimePeriod] = false;
				c[EntityPropertyKeyEnum.IsGenericTimePeriod] = false;
				return c;
			}
		}

		/// <summary>
		/// Create a things category
		/// </summary>
		public static Category Thing
		{
			// Differs from Place in that RequiresRelCForGroupBy is false.
			get
			{
				Category c = new Category();
				c[EntityPropertyKeyEnum.CategoriesAsStrings] = new string[] { "Things" };
				c[EntityPropertyKeyEnum.HasQuantityKnown] = true;
				c[EntityPropertyKeyEnum.IsAverageable] = true;
				c[EntityPropertyKeyEnum.IsCountable] = true;
				c[EntityPropertyKeyEnum.IsInstanceSelectable] = true;
				c[EntityPropertyKeyEnum.IsMass] = false;
				c[EntityPropertyKeyEnum.IsMinMaxable] = true;
				c[EntityPropertyKeyEnum.IsSummable] = true;
				c[EntityPropertyKeyEnum.RequiresRelC] = false;
				// False here, unlike Time, Place and CreateLevel, which set it to true.
				c[EntityPropertyKeyEnum.RequiresRelCForGroupBy] = false;
				c[EntityPropertyKeyEnum.IsMeasure] = false;
				c[EntityPropertyKeyEnum.IsDimension] = true;
				c[EntityPropertyKeyEnum.IsTimePeriodPlaceholder] = false;
				c[EntityPropertyKeyEnum.IsSpecificTimePeriod] = false;
				c[EntityPropertyKeyEnum.IsGenericTimePeriod] = false;
				return c;
			}
		}
    
		/// <summary>
		/// Create a People category
		/// </summary>
		public static Category Person 
		{
			// Same flag values as Thing; only the category name differs.
			get
			{
				Category c = new Category();
				c[EntityPropertyKeyEnum.CategoriesAsStrings] = new string[] {"People and Organizations"};
				c[EntityPropertyKeyEnum.HasQuantityKnown] = true;
				c[EntityPropertyKeyEnum.IsAverageable] = true;
				c[EntityPropertyKeyEnum.IsCountable] = true;
				c[EntityPropertyKeyEnum.IsInstanceSelectable] = true;
				c[EntityPropertyKeyEnum.IsMass] = false;
				c[EntityPropertyKeyEnum.IsMinMaxable] = true;
				c[EntityPropertyKeyEnum.IsSummable] = true;
				c[EntityPropertyKeyEnum.RequiresRelC] = false;
				c[EntityPropertyKeyEnum.RequiresRelCForGroupBy] = false;
				c[EntityPropertyKeyEnum.IsMeasure] = false;
				c[EntityPropertyKeyEnum.IsDimension] = true;
				c[EntityPropertyKeyEnum.IsTimePeriodPlaceholder] = false;
				c[EntityPropertyKeyEnum.IsSpecificTimePeriod] = false;
				c[EntityPropertyKeyEnum.IsGenericTimePeriod] = false;
				return c;
			}
		}
    
		/// <summary>
		/// Create a concept for a level
		/// </summary>
		public static Category CreateLevel(string name)
		{
			// Has the same flags as Place, but the caller supplies the name. A null name is not
			// rejected and becomes a one-element array that holds null.
			Category c = new Category();
			// The caller's name becomes the only entry of the category name list.
			c[EntityPropertyKeyEnum.CategoriesAsStrings] = new string[] { name };
			c[EntityPropertyKeyEnum.HasQuantityKnown] = true;
			c[EntityPropertyKeyEnum.IsAverageable] = true;
			c[EntityPropertyKeyEnum.IsCountable] = true;
			c[EntityPropertyKeyEnum.IsInstanceSelectable] = true;
			c[EntityPropertyKeyEnum.IsMass] = false;
			c[EntityPropertyKeyEnum.IsMinMaxable] = true;
			c[EntityPropertyKeyEnum.IsSummable] = true;
			c[EntityPropertyKeyEnum.RequiresRelC] = false;
			c[EntityPropertyKeyEnum.RequiresRelCForGroupBy] = true;
			c[EntityPropertyKeyEnum.IsMeasure] = false;
			c[EntityPropertyKeyEnum.IsDimension] = true;
			c[EntityPropertyKeyEnum.IsTimePeriodPlaceholder] = false;
			c[EntityPropertyKeyEnum.IsSpecificTimePeriod] = false;
			c[EntityPropertyKeyEnum.IsGenericTimePeriod] = false;
			return c;
		}
	
		/// <summary>
		/// Create an events category
		/// </summary>
		public static Category Event
		{
			// The only dimension preset whose instances cannot be selected; it also does not
			// require RelC for group by.
			get
			{
				Category c = new Category();
				c[EntityPropertyKeyEnum.CategoriesAsStrings] = new string[] { "Events" };
				c[EntityPropertyKeyEnum.HasQuantityKnown] = true;
				c[EntityPropertyKeyEnum.IsAverageable] = true;
				// Written before IsCountable here, but order does not matter because each key is
				// set once through the dictionary indexer.
				c[EntityPropertyKeyEnum.IsInstanceSelectable] = false;
				c[EntityPropertyKeyEnum.IsCountable] = true;
				c[EntityPropertyKeyEnum.IsMass] = false;
				c[EntityPropertyKeyEnum.IsMinMaxable] = true;
				c[EntityPropertyKeyEnum.IsSummable] = true;
				c[EntityPropertyKeyEnum.RequiresRelC] = false;
				c[EntityPropertyKeyEnum.RequiresRelCForGroupBy] = false;
				c[EntityPropertyKeyEnum.IsMeasure] = false;
				c[EntityPropertyKeyEnum.IsDimension] = true;
				c[EntityPropertyKeyEnum.IsTimePeriodPlaceholder] = false;
				c[EntityPropertyKeyEnum.IsSpecificTimePeriod] = false;
				c[EntityPropertyKeyEnum.IsGenericTimePeriod] = false;
				return c;
			}
		}

		/// <summary>
		/// Create a measures category
		/// </summary>
		/// <param name="units">Units, if null then countable, if not null then mass</param>
		/// <param name="isSummable">True if the measure is summable</param>
		public static Category Measure(string units = null, bool isSummable = true)
		{
			// The only preset with IsMeasure true and IsDimension false. For example, Measure()
			// gives IsCountable true, IsMass false and no Units key, while Measure("kg", false)
			// gives IsCountable false, IsMass true, Units "kg" and IsSummable false.
			Category c = new Category();
			c[EntityPropertyKeyEnum.CategoriesAsStrings] = new string[] { "Measures" };
			c[EntityPropertyKeyEnum.HasQuantityKnown] = true;
			c[EntityPropertyKeyEnum.IsAverageable] = true;
			c[EntityPropertyKeyEnum.IsInstanceSelectable] = false;
			// Countable and mass are always opposites, decided only by whether units is null; any
			// non-null string, even an empty one, counts as mass.
			c[EntityPropertyKeyEnum.IsCountable] = (units == null);
			c[EntityPropertyKeyEnum.IsMass] = (units != null);
			// Units is added only when given, so a countable measure has no Units key; reading it
			// with the indexer throws, so use TryGetValue or ContainsKey.
			if (units != null) { c[EntityPropertyKeyEnum.Units] = units; }
			c[EntityPropertyKeyEnum.IsMinMaxable] = true;
			// The only preset that takes its summable flag from the caller; the default is true.
			c[EntityPropertyKeyEnum.IsSummable] = isSummable;
			c[EntityPropertyKeyEnum.RequiresRelC] = false;
			c[EntityPropertyKeyEnum.RequiresRelCForGroupBy] = false;
			c[EntityPropertyKeyEnum.IsMeasure] = true;
			// A measure is never a dimension, which keeps IsMeasure and IsDimension opposite here
			// as in every other preset.
			c[EntityPropertyKeyEnum.IsDimension] = false;
			c[EntityPropertyKeyEnum.IsTimePeriodPlaceholder] = false;
			c[EntityPropertyKeyEnum.IsSpecificTimePeriod] = false;
			c[EntityPropertyKeyEnum.IsGenericTimePeriod] = false;
			return c;
		}
		/// <summary>
		/// Create attribute category
		/// </summary>
		/// <param name="entity">Entity name</param>
		/// <returns>Entity category defualts</returns>
		public static Category createAttributeCategory(string entity)
		{
			// Like CreateLevel, it names the category after the argument, but IsSummable and
			// RequiresRelCForGroupBy are both false.
			Category c = new Category();
			c[EntityPropertyKeyEnum.CategoriesAsStrings] = new string[] { entity };
			c[EntityPropertyKeyEnum.HasQuantityKnown] = true;
			c[EntityPropertyKeyEnum.IsAverageable] = true;
			c[EntityPropertyKeyEnum.IsCountable] = true;
			c[EntityPropertyKeyEnum.IsInstanceSelectable] = true;
			c[EntityPropertyKeyEnum.IsMass] = false;
			c[EntityPropertyKeyEnum.IsMinMaxable] = true;
			// The only fixed preset that turns summing off; values in this category can still be
			// averaged, counted and taken as min or max.
			c[EntityPropertyKeyEnum.IsSummable] = false;
			c[EntityPropertyKeyEnum.RequiresRelC] = false;
			// False here, whereas CreateLevel sets it to true for the same kind of caller-named
			// category.
			c[EntityPropertyKeyEnum.RequiresRelCForGroupBy] = false;
			c[EntityPropertyKeyEnum.IsMeasure] = false;
			c[EntityPropertyKeyEnum.IsDimension] = true;
			c[EntityPropertyKeyEnum.IsTimePeriodPlaceholder] = false;
			c[EntityPropertyKeyEnum.IsSpecificTimePeriod] = false;
			c[EntityPropertyKeyEnum.IsGenericTimePeriod] = false;
			return c;
		}

		/// <summary>
		/// Categories are created through the factory members
		/// </summary>
		internal Category()
		{
		}
	}
}
