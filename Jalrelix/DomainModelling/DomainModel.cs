using System;
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.Syntax;
using Jalrelix.Utility;

namespace Jalrelix.DomainModelling
{
	/// <summary>
	/// The formal domain model
	/// </summary>
	public class DomainModel
	{
		#region Private fields for type, instances and relationships

		/// <summary>
		/// Entities indexed by name
		/// </summary>
		private readonly Dictionary<string,Entity> m_entities = new Dictionary<string, Entity>();

		/// <summary>
		/// Spot word categories
		/// </summary>
		private readonly Dictionary<string, string> m_wordToCategory = new Dictionary<string, string>();
		#endregion

		#region Constructor
		/// <summary>
		/// Domain Model container containes entity, relation and category information for the domain model
		/// </summary>
		/// <remarks>
		/// This is the main container for the domain model.
		/// </remarks>
		/// <param name="entities">Registered entities, the list must not contain duplicate entities</param>
		/// <param name="wordToCategory">Word to category mapping, word and category values cannot be empty</param>
		public DomainModel(
			IEnumerable<Entity> entities, 
			Dictionary<string, string> wordToCategory)
		{
			foreach(Entity entity in entities)
			{
				// Names must be unique; the first duplicate aborts construction with the entities
				// read so far discarded.
				if (m_entities.ContainsKey(entity.Name))
				{
					throw new ArgumentException("Entity '" + entity.Name + "' is defined twice.", "entities");
				}
				m_entities[entity.Name] = entity;
			}

			// The word map is copied so the caller's dictionary can change without affecting the
			// model.
			DictionaryMethods.AddRange<string, string>(m_wordToCategory, wordToCategory);
		}
		#endregion

		#region Properties

		/// <summary>
		/// Get all of the entities
		/// </summary>
		public IEnumerable<Entity> Entities
		{
			get 
			{ 
				// Order follows the dictionary, not necessarily the input order.
				return m_entities.Values; 
			}
		}

		#endregion
		#region Internal Methods

		/// <summary>
		/// Get an entity from its name, always succeeds or throws and exception
		/// </summary>
		/// <param name="entityName">Entitys name</param>
		/// <returns>The entity, never returns a null</returns>
		public Entity GetEntity(string entityName)
		{
			//-- This always returns non-null or throws and exception
			return m_entities[entityName];
		}

		/// <summary>
		/// Find an entity, returns null if not found
		/// </summary>
		/// <param name="entityName">Entity name</param>
		/// <returns>Null or a valid instance</returns>
		public Entity FindEntity(string entityName)
		{
			Entity entity;
			// Returns null for an unknown name, while GetEntity throws a KeyNotFoundException
			// instead.
			m_entities.TryGetValue(entityName, out entity);
			if (entity != null) { return entity; }
			
			return null;
		}

		/// <summary>
		/// Get the category for a surface form (a word/phrase), returns null if not found
		/// </summary>
		/// <param name="surfaceForm">Surface form for lookup</param>
		/// <returns>Category, null if not found</returns>
		public string WordCategory(string surfaceForm)
		{
			string category = null;
			// Lookup is an exact, case-sensitive match on the surface form.
			m_wordToCategory.TryGetValue(surfaceForm, out category);
			return category;
		}
		#endregion

	}
}
