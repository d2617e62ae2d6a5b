using System;
using System.Collections.Generic;
using System.Text;

using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Jalrelix.Utility;
using Jalrelix.Logic;
using Jalrelix.Syntax;

namespace Jalrelix.DomainModelling
{
	/// <summary>
	/// Domain model
	/// </summary>
	public class Model
	{
		#region Model properties

		#region Model properties

		/// <summary>
		/// Cube name
		/// </summary>
		public string CubeName;

		/// <summary>
		/// File extension for a model
		/// </summary>
		public const string MODEL_EXTENSION = ".mdl";

		/// <summary>
		/// File name of the model
		/// </summary>
		[XmlIgnore]
		public string FileName;

		/// <summary>
		/// Grammar
		/// </summary>
		public string Grammar;

		/// <summary>
		/// Name of the Model
		/// </summary>
		public string Name;

		/// <summary>
		/// Description
		/// </summary>
		public string Description;

		/// <summary>
		/// Version
		/// </summary>
		public string Version;

		/// <summary>
		/// Date
		/// </summary>
		public string Date;
		#endregion

		/// <summary>
		/// Entities
		/// </summary>
		public List<Entity> Entities = new List<Entity>();
	
		#endregion

		#region Construcors

		/// <summary>
		/// Create a new model
		/// </summary>
		public Model()
		{
		}

		/// <summary>
		/// Load a model from disk
		/// </summary>
		/// <param name="filename">Name of the file to load</param>
		/// <returns>A new model</returns>
		public static Model Load(string filename)
		{
			// XmlSerializer needs the public parameterless constructor and public fields; FileName
			// is ignored, so it is set after loading.
			XmlSerializer serializer = new XmlSerializer(typeof(Model));
			using (FileStream input = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				Model model = (Model) serializer.Deserialize(input);
				model.FileName = filename;
				return model;
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Save the model to disk
		/// </summary>
		/// <param name="filename">Name of the file to save to</param>
		public void Save(string filename)
		{
			using (FileStream output = File.Create(filename))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(Model));
				// The writer is not flushed or closed explicitly; the using block disposes only
				// the file stream.
				XmlTextWriter writer = new XmlTextWriter(output, Encoding.UTF8);
				writer.Formatting = Formatting.Indented;
				serializer.Serialize(writer, this);
				// FileName is updated only after serialization succeeds.
				FileName = filename;
			}
		}

		/// <summary>
		/// Find an entity by its name
		/// </summary>
		/// <param name="name">Name of the entity</param>
		/// <returns>The entity, throws if it does not exist</returns>
		public Entity FindEntity(string name)
		{
			foreach (Entity entity in Entities)
			{
				// Names match case-sensitively; the first match wins if names repeat, and a miss
				// throws rather than returning null.
				if (entity.Name.Equals(name))
				{
					return entity;
				}
			}
			throw new ApplicationException("Entity (" + name + ") does not exist in model");
		}

		/// <summary>
		/// Replace an entity with a new entity of the same name
		/// </summary>
		/// <param name="newEntity">The new entity</param>
		public void ReplaceEntity(Entity newEntity)
		{
			int index = -1;
			for (int i = 0; i < Entities.Count; i++)
			{
				if (Entities[i].Name.Equals(newEntity.Name))
				{
					index = i;
					break;
				}
			}
			if (index >= 0)
			{
				// The replacement goes to the end of the list, so entity order changes.
				Entities.RemoveAt(index);
				Entities.Add(newEntity);
			}
			else
			{
				throw new ApplicationException("Entity (" + newEntity.Name + ") does not exist in model");
			}
		}

		/// <summary>
		/// Build a dictionary of the entities indexed by name
		/// </summary>
		/// <returns>Entities by name</returns>
		public Dictionary<string, Entity> NameDictionary()
		{
			Dictionary<string, Entity> names = new Dictionary<string, Entity>();
			foreach (Entity entity in Entities)
			{
				// A later entity with a repeated name overwrites an earlier one rather than
				// throwing.
				names[entity.Name] = entity;
			}
			return names;
		}

		/// <summary>
		/// Add an entity
		/// </summary>
		/// <param name="entity">Entity to add</param>
		public void Add(Entity entity)
		{
			// No duplicate check is made, so the list may hold two entities with one name.
			Entities.Add(entity);
		}

		/// <summary>
		/// Remove an entity by its name
		/// </summary>
		/// <param name="name">Name of the entity</param>
		public void RemoveEntity(string name)
		{
			int index = -1;
			for (int i = 0; i < Entities.Count; i++)
			{
				if (Entities[i].Name.Equals(name))
				{
					index = i;
					break;
				}
			}
			if (index >= 0)
			{
				Entities.RemoveAt(index);
			}
			else
			{
				throw new ApplicationException("Entity (" + name + ") does not exist in model");
			}
		}

		/// <summary>
		/// Remove an entity
		/// </summary>
		/// <param name="entity">Entity to remove</param>
		public void RemoveEntity(Entity entity)
		{
		}

		#endregion

		#region Sample Sentence

		/// <summary>
		/// A sample sentence container
		/// </summary>
		public class SampleSentence
		{
			/// <summary>
			/// The subject
			/// </summary>
			public string Subject;

			/// <summary>
			/// The object
			/// </summary>
			public string Object;

			/// <summary>
			/// A verb
			/// </summary>
			public string Verb;
		}

		#endregion

		#region Entity container

		/// <summary>
		/// Entity container
		/// </summary>
		public class Entity
		{
			#region Properties

			/// <summary>
			/// Name
			/// </summary>
			[XmlAttribute]
			public string Name;

			/// <summary>
			/// Noun
			/// </summary>
			[XmlAttribute]
			public string Noun;

			/// <summary>
			/// Plural
			/// </summary>
			[XmlAttribute]
			public string Plural;

			/// <summary>
			/// Should the plural be generated automatically
			/// </summary>
			[XmlAttribute]
			public bool AutoGeneratePlural;
		
			/// <summary>
			/// Relations
			/// </summary>
			public List<Relation> Relations = new List<Relation>();
		
			/// <summary>
			/// Null or the verb
			/// </summary>
			[XmlAttribute]
			public string Verb;
		
			/// <summary>
			/// True if the entity is a verb
			/// </summary>
			public bool IsVerbEntity
			{
				get
				{
					// An entity counts as a verb only when its Verb text is non-empty.
					return !StringMethods.IsEmpty(Verb);
				}
			}
		
			/// <summary>
			/// Attributes
			/// </summary>
			public List<Attribute> Attributes = new List<Attribute>();
		
			/// <summary>
			/// Group name
			/// </summary>
			[XmlAttribute]
			public string GroupName;
		
			/// <summary>
			/// Category
			/// </summary>
			[XmlAttribute]
			public string Category;
		
			/// <summary>
			/// Level of execution
			/// </summary>
			[XmlAttribute]
			public string LevelOfExecution;
		
			/// <summary>
			/// True if the entity is summable
			/// </summary>
			public bool IsSummable;
		
			/// <summary>
			/// The units (which may be null)
			/// </summary>
			public string Units;
		
			/// <summary>
			/// If it is used inside of other concepts/common use references
			/// </summary>
			public bool IsInternal;
		
			/// <summary>
			/// If the concept is hidden
			/// </summary>
			public bool IsHidden;
		
			/// <summary>
			/// True if this is a measure
			/// </summary>
			public bool IsMeasure
			{
				get
				{
					// Throws if Category is null; the match is exact and case-sensitive.
					return this.Category.Equals("Measure");
				}
			}

			#endregion

			/// <summary>
			/// Find an attribute by its property
			/// </summary>
			/// <param name="property">Property to look for</param>
			/// <returns>Null or an attribute</returns>
			public Attribute FindPropertyAttribute(string property)
			{
				foreach (Attribute a in Attributes)
				{
					// Only attributes of type Desc qualify; a null Type throws here.
					if (a.Property != null && a.Property.Equals(property) && a.Type.Equals("Desc"))
					{
						return a;
					}
				}
				return null;
			}

			/// <summary>
			/// Look for a relation on this entity for the other entity
			/// </summary>
			/// <param name="other">Find it in relation</param>
			/// <returns>The first matching relation</returns>
			public Relation GetRelation(Entity other)
			{
				foreach(Relation r in this.Relations)
				{
					// Matches by the related entity's name, so the first relation to that entity
					// is returned even if more exist.
					if (r.Entity.Equals(other.Name))
					{
						return r;
					}
				}
				return null;
			}

			/// <summary>
			/// Remove a relation
			/// </summary>
			/// <param name="name">Name of the relation</param>
			public void RemoveRelation(string name)
			{

			}

			/// <summary>
			/// True if a relation with the given name is contained
			/// </summary>
			/// <param name="name">Name of the relation</param>
			/// <returns>True if a relation could be found</returns>
			public bool ContainsRelation(string name)
			{
				foreach (Relation r in this.Relations)
				{
					// Throws if any relation before a match has a null Name.
					if (r.Name.Equals(name))
					{
						return true;
					}
				}
				return false;
			}
		}
		#endregion

		#region Attribute container


		/// <summary>
		/// Attribute is an instance of a page or model element
		/// </summary>
		public class Attribute
		{
			/// <summary>
			/// Name (syntax name)
			/// </summary>
			[XmlAttribute]
			public string Name;

			/// <summary>
			/// The type class {Desc, Measure, etc}
			/// </summary>
			[XmlAttribute]
			public string Type;

			/// <summary>
			/// Mapping type
			/// </summary>
			public string MappingType;

			/// <summary>
			/// Mapping level
			/// </summary>
			public string MappingLevel;
		
			/// <summary>
			/// Format
			/// </summary>
			public string Format;
        
			/// <summary>
			/// Property
			/// </summary>
			public string Property;
		
			/// <summary>
			/// The aggregation of the attribute
			/// </summary>
			public string Aggregation = AggregationEnum.Default.ToString();
			
			/// <summary>
			/// Default Constructor
			/// </summary>
			public Attribute()
			{
			}
		
			/// <summary>
			/// Attribute Container
			/// </summary>
			/// <param name="name">Name of the attribute</param>
			/// <param name="type">The relational type of the attribute</param>
			/// <param name="mappingType">How to map the attribute to an underlying database</param>
			/// <param name="mappingLevel">Mapping level</param>
			/// <param name="format">Format for formating the attribute</param>
			public Attribute(string name, string type, string mappingType, string mappingLevel, string format)
			{
				this.Name = name;
				this.Type = type;
				this.MappingType = mappingType;
				this.MappingLevel = mappingLevel;
				this.Format = format;
			}

			/// <summary>
			/// Return the aggregation
			/// </summary>
			/// <returns>Aggregation</returns>
			public AggregationEnum GetAggregation()
			{
				// Throws if the stored string is not an AggregationEnum name; the initial Default
				// always parses.
				return (AggregationEnum) Enum.Parse(typeof(AggregationEnum), this.Aggregation);
			}

			/// <summary>
			/// Set the aggregation
			/// </summary>
			/// <param name="agg">Aggregation</param>
			public void SetAggregation(AggregationEnum agg)
			{
				this.Aggregation = agg.ToString();
			}
		}
		#endregion

		#region Relation container

		/// <summary>
		/// Membership relation between entities
		/// </summary>
		public class Relation
		{
		
			/// <summary>
			/// Name
			/// </summary>
			[XmlAttribute]
			public string Name;

			/// <summary>
			/// Related entity
			/// </summary>
			[XmlAttribute("relatedTo")]
			public string Entity;

			/// <summary>
			/// From
			/// </summary>
			[XmlAttribute]
			public string From;

			/// <summary>
			/// To
			/// </summary>
			[XmlAttribute]
			public string To;

			/// <summary>
			/// SyntaticRole
			/// </summary>
			[XmlAttribute]
			public string SyntaticRole;

			/// <summary>
			/// RelationCategory
			/// </summary>
			[XmlAttribute]
			public string RelationCategory;

			/// <summary>
			/// Get the from
			/// </summary>
			/// <returns>From multiplicity</returns>
			public MultiplicityEnum GetFrom()
			{
				// Stored as text for XML attributes; parsing throws if the text is null or not a
				// valid name.
				return (MultiplicityEnum)System.Enum.Parse(typeof(MultiplicityEnum), this.From);
			}

			/// <summary>
			/// Set the from
			/// </summary>
			/// <param name="agg">From multiplicity</param>
			public void SetFrom(MultiplicityEnum agg)
			{
				this.From = agg.ToString();
			}

			/// <summary>
			/// Get the to
			/// </summary>
			/// <returns>To multiplicity</returns>
			public MultiplicityEnum GetTo()
			{
				return (MultiplicityEnum)System.Enum.Parse(typeof(MultiplicityEnum), this.To);
			}

			/// <summary>
			/// Set the to
			/// </summary>
			/// <param name="agg">To multiplicity</param>
			public void SetTo(MultiplicityEnum agg)
			{
				this.To = agg.ToString();
			}

			/// <summary>
			/// Get the syntactic role
			/// </summary>
			/// <returns>Syntactic role</returns>
			public SyntacticRoleEnum GetSyntaticRole()
			{
				return (SyntacticRoleEnum) System.Enum.Parse(typeof(SyntacticRoleEnum), this.SyntaticRole);
			}

			/// <summary>
			/// Set the syntactic role
			/// </summary>
			/// <param name="agg">Syntactic role</param>
			public void SetSyntaticRole(SyntacticRoleEnum agg)
			{
				this.SyntaticRole = agg.ToString();
			}
			
			/// <summary>
			/// Construct an empty relation
			/// </summary>
			public Relation()
			{
			}

			/// <summary>
			/// Construct a relation
			/// </summary>
			/// <param name="name">Name of the relation</param>
			/// <param name="relatedEntity">Name of the entity</param>
			/// <param name="from">From</param>
			/// <param name="to">To</param>
			/// <param name="syntaticRole">Syntactic role</param>
			/// <param name="relationCategory">Relation category</param>
			public Relation(string name, string relatedEntity, MultiplicityEnum from, MultiplicityEnum to, SyntacticRoleEnum syntaticRole, string relationCategory)
			{
				this.Name = name;
				this.Entity = relatedEntity;

				// The enum setters store names as strings so the Get methods can parse them back.
				this.SetFrom(from);
				this.SetTo(to);
				this.SetSyntaticRole(syntaticRole);
				
				this.RelationCategory = relationCategory;
			}
		}
		#endregion
	}
}
