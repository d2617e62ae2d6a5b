/*
 * Models one item of a domain model. Each item holds a name, a noun, a verb, a rank, a property
 * dictionary and a list of referent functions, along with the relations in which it is the head or
 * the modifier. Relations reach those two lists only through the internal Add methods. The derived
 * properties read those lists back, filtering for group-by relations or taking the entity at the
 * other end. Boolean traits such as dimension, measure and the time-period kinds are read from the
 * property dictionary by key. Static helpers find, build, rank-sort and copy entities, and
 * ordering and hashing combine the base class result with rank and name.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Syntax;
using Jalrelix.Utility;
using Jalrelix.Logic;

namespace Jalrelix.DomainModelling
{
    /// <summary>
    /// represents an individual thing in the DomainModel.  It may be a normal entity such as 
    /// customer, or it could be an instance of a relation as in the case of verbs, prepositions, etc.
    /// </summary>
    public class Entity : Comparable, IUnaryPredicate {
        // ---------------------------------------------------------------
        #region static methods
        public static List<Entity> FindEntitiesByNoun(string noun, IEnumerable<Entity> entities) {
            // Matches use ordinal, case-sensitive comparison. Every match is returned in
            // enumeration order, and an empty list means none matched. A null noun matches
            // entities whose noun is null.
            List<Entity> found = new List<Entity>();
            foreach (Entity entity in entities) {
                if (string.Equals(entity.Noun, noun)) {
                    found.Add(entity);
                }
            }
            return found;
        }

        /// <summary>
        /// Only the first entity with the name is returned, so any later duplicates are ignored.
        /// The result is null when nothing matches.
        /// </summary>
        public static Entity FindEntityByName(string name, IEnumerable<Entity> entities) {
            foreach (Entity entity in entities) {
                if (string.Equals(entity.Name, name)) {
                    return entity;
                }
            }
            return null;
        }

        public static Entity AddNew(List<Entity> entities, string name, string noun, string verb, IDictionary<EntityPropertyKeyEnum, object> properties, params ReferentFunction[] columnDefs) {
            // The new entity's rank is its position in the list.
            Entity entity = new Entity(name, noun, verb, entities.Count, properties, columnDefs);
            // The rank equals the list count before the add, so it is also the index the entity
            // then occupies. For example, a list of 3 gives rank 3 at index 3.
            entities.Add(entity);
            return entity;
        }

        /// <summary>
        /// Unlike AddNew, the caller chooses the rank and the entity is not put into any list.
        /// </summary>
        public static Entity Create(string name, string noun, string verb, int rank, IDictionary<EntityPropertyKeyEnum, object> properties, IEnumerable<ReferentFunction> columnDefs) {
            Entity entity = new Entity(name, noun, verb, rank, properties, columnDefs);
            return entity;
        }
        #endregion


        #region instance fields
        string m_name;
        /// <summary>
        /// Rank is the second ordering key in CompareTo, after the base comparison, and the only
        /// key SortByRank uses.
        /// </summary>
        int m_rank;
        /// <summary>
        /// This list is exposed as ReferentFunctions, and Copy passes it on to the new entity.
        /// </summary>
        List<ReferentFunction> m_columnDefs = new List<ReferentFunction>();
        string m_noun;
        string m_verb;
        /// <summary>
        /// Holds relations where this entity is the head; AddAsHeadRelation fills it and the
        /// head-side derived properties read it.
        /// </summary>
        List<Relation> m_asHeadRelations = new List<Relation>();
        /// <summary>
        /// Holds relations where this entity is the modifier; AddAsModifierRelation fills it.
        /// </summary>
        List<Relation> m_asModifierRelations = new List<Relation>();
        /// <summary>
        /// The flag properties such as IsDimension and IsMeasure look up their values here by key.
        /// </summary>
        Dictionary<EntityPropertyKeyEnum, object> m_properties = new Dictionary<EntityPropertyKeyEnum, object>();
        #endregion
        

        // ---------------------------------------------------------------
        #region constructors
        public Entity(string name, string noun, string verb, int rank, IDictionary<EntityPropertyKeyEnum, object> properties, IEnumerable<ReferentFunction> columnDefs) {
            this.m_name = name;
            // With no name, one is built as "noun/verb (id)", e.g. "order/record (42)"; the
            // generated id keeps built names distinct.
            if (name == null || name.Length == 0) {
                this.m_name = "";
                if (noun != null) {
                    noun = noun.Trim();
                    // A noun of "  order " contributes "order". A null noun adds nothing, so a
                    // null noun and a null verb give just " (id)".
                    this.m_name += noun;
                }
                // The slash appears only when both a non-empty noun part and a verb are present.
                if (this.m_name.Length > 0 && verb != null) {
                    this.m_name += "/";
                }
                if (verb != null) {
                    verb = verb.Trim();
                    this.m_name += verb;
                }
                this.m_name = this.m_name + " (" + IdGenerator.GenerateId() + ")";
            }
            // Noun and verb are stored trimmed only when the name was generated. When a name is
            // given, they are kept exactly as passed.
            this.m_noun = noun;
            this.m_verb = verb;
            this.m_rank = rank;
            // AddRange throws on null columnDefs, so callers must pass a collection.
            this.m_columnDefs.AddRange(columnDefs);
            // The passed entries are added into the entity's own dictionary, which Properties
            // exposes.
            DictionaryMethods.AddRange<EntityPropertyKeyEnum, object>(this.m_properties, properties);
        }
        #endregion


        // ---------------------------------------------------------------
        #region accessors
        public string Name
		{
			get
			{
				return this.m_name;
			}
		}

        public string Noun
        {
            get
            {
                return m_noun;
            }
        }

        public string Verb
        {
            get
            {
                return m_verb;
            }
        }

        public int Rank
		{
			get
			{
				return this.m_rank;
			}
		}

        /// <summary>
        /// The live dictionary is returned, so a caller who sets a flag here changes what
        /// IsDimension, IsMeasure and the time properties report.
        /// </summary>
        public IDictionary<EntityPropertyKeyEnum, Object> Properties 
        {
            get
            {
                return this.m_properties;
            }
        }

        /// <summary>
        /// The internal list is returned typed only as an enumerable.
        /// </summary>
        public IEnumerable<ReferentFunction> ReferentFunctions
        {
            get
            {
                return m_columnDefs;
            }
        }
        #endregion


        // ---------------------------------------------------------------
        #region derived properties
        public IEnumerable<Relation> AsHeadRealtions {
            // This is the live list, in the order the relations were registered.
            get {
                return m_asHeadRelations;
            }
        }

        public IEnumerable<Relation> AsModifierRelatins {
            get {
                return m_asModifierRelations;
            }
        }

        /// <summary>
        /// Gives the heads of the group-by relations in which this entity is the modifier.
        /// </summary>
        public IEnumerable<Entity> GroupingEntities {
            get {
                // A set, so a head entity reached by several group-by relations appears once.
                Set<Entity> groupingEntities = new Set<Entity>();
                foreach (Relation relation in AsModifierGroupByRealtions) {
                    groupingEntities.Add(relation.HeadEntity);
                }
                return groupingEntities;
            }
        }

        /// <summary>
        /// Gives the modifiers of the group-by relations this entity heads. For example, two
        /// group-by relations to the same modifier yield it once.
        /// </summary>
        public IEnumerable<Entity> GroupByEntities {
            get {
                Set<Entity> groupingEntities = new Set<Entity>();
                foreach (Relation relation in AsHeadGroupByRealtions) {
                    groupingEntities.Add(relation.ModifierEntity);
                }
                return groupingEntities;
            }
        }

        public IEnumerable<Relation> AsHeadGroupByRealtions {
            get {
                // A fresh list is built on each call, keeping registration order; callers may
                // change it without touching the entity.
                List<Relation> realtions = new List<Relation>();
                foreach(Jalrelix.DomainModelling.Relation r in m_asHeadRelations) {
                    if (r.IsGroupBy) {
                        realtions.Add(r);
                    }
                }
                return realtions;
            }
        }

        public IEnumerable<Relation> AsModifierGroupByRealtions {
            get {
                List<Relation> realtions = new List<Relation>();
                foreach(Relation r in m_asModifierRelations) {
                    if (r.IsGroupBy) {
                        realtions.Add(r);
                    }
                }
                return realtions;
            }
        }

        public Relation FindRelation(SyntacticRoleEnum syntacticRole) {
            // Returns the first head relation with the role; later matches are ignored.
            foreach (Relation relation in m_asHeadRelations) {
                if (relation.SyntacticRole.Equals(syntacticRole)) {
                    return relation;
                }
            }
            return null;            
        }

        /// <summary>
        /// Absent keys give null, so this is true for a missing key only when the expected value is
        /// null.
        /// </summary>
        public bool HasPropertyValue<V>(EntityPropertyKeyEnum propertyKey, V expectedValue) {
			object actualValue = FindProperty(propertyKey);
            return ObjectMethods.SafeEquals (actualValue, expectedValue);
        }

        public object FindProperty(EntityPropertyKeyEnum propertyKey) {
			object property = null;
			// On a missing key TryGetValue sets property to null, which is then returned.
			m_properties.TryGetValue(propertyKey, out property);
			return property;
        }

        public bool IsDimension {
            get {
                object value = FindProperty(EntityPropertyKeyEnum.IsDimension);
                // Missing or non-boolean values count as false.
                return ObjectMethods.SafeEquals(value, true);
            }
        }

        /// <summary>
        /// Like IsDimension, this is true only when the stored value equals true.
        /// </summary>
        public bool IsMeasure {
            get {
                object value = FindProperty(EntityPropertyKeyEnum.IsMeasure);
                return ObjectMethods.SafeEquals(value, true);
            }
        }

        public bool IsTime {
            get {
                // This is true when any one of the three time flags is set; the checks stop at the
                // first true one.
                return IsTimePeriodPlaceholder || IsGenericTimePeriod || IsSpecificTimePeriod;
            }
        }

        public bool IsTimePeriodPlaceholder {
            get {
                object value = FindProperty(EntityPropertyKeyEnum.IsTimePeriodPlaceholder);
                return ObjectMethods.SafeEquals(value, true);
            }
        }

        public bool IsSpecificTimePeriod {
            get {
                object value = FindProperty(EntityPropertyKeyEnum.IsSpecificTimePeriod);
                return ObjectMethods.SafeEquals(value, true);
            }
        }

        public bool IsGenericTimePeriod {
            get {
                object value = FindProperty(EntityPropertyKeyEnum.IsGenericTimePeriod);
                return ObjectMethods.SafeEquals(value, true);
            }
        }

        public Relation FindGroupByRelation (Entity groupByEntity) {
            // Only head-side group-by relations are searched. The first relation whose modifier
            // equals the argument is returned, or null if there is none.
            foreach (Relation r in AsHeadGroupByRealtions) {
                if (r.ModifierEntity.Equals(groupByEntity)) {
                    return r;
                }
            }
            return null;
        }

        #endregion


        #region Object overrides

        public override string ToString() {
            // The leading newline sets each entity apart when several are printed in sequence. The
            // properties follow on their own line, joined with spaces.
            return "\nentity noun: " + m_noun + " verb: " + m_verb + " rank: " + m_rank.ToString() + " name: " + m_name + "\nproperties:" +
            DictionaryMethods.ToString<EntityPropertyKeyEnum, object>(m_properties, @" ");
        }
        #endregion

        #region package local methods
        /// <summary>
        /// The list accepts duplicates, so registering a relation twice makes it appear twice in
        /// FindRelation, the group-by lists and CopyRelations.
        /// </summary>
        internal void AddAsHeadRelation(Relation relation) {
            m_asHeadRelations.Add(relation);
        }

        internal void AddAsModifierRelation(Relation relation) {
            m_asModifierRelations.Add(relation);
        }
		#endregion

        #region Comparable implementation
        public override int GetHashCode() {
            // Mixes in rank and name, so both must stay fixed while the entity sits in a hashed
            // set.
            return base.GetHashCode() ^ m_rank ^ m_name.GetHashCode();
        }

        public override int CompareTo(object obj) {
            // The base comparison decides first; rank and then name only break its ties. For
            // example, with a base tie, ranks 2 and 5 give a negative result whatever the names.
            int compare = base.CompareTo(obj);
            if (compare != 0) {
                return compare;
            }

            // If obj is not an Entity, other is null and the next line throws.
            Entity other = obj as Entity;

            compare = m_rank.CompareTo(other.m_rank);
            if (compare != 0) {
                return compare;
            }

            return m_name.CompareTo(other.m_name);
        }
        #endregion

        #region sort by rank
        public static IEnumerable<Entity> SortByRank(IEnumerable<Entity> entities) {
            // Each entity is paired with its rank so the default sort orders them by it. A new
            // list is returned, and the input is left as it was.
            List<ComparablePair<int, Entity>> rank = new List<ComparablePair<int, Entity>>();
            foreach (Entity entity in entities) {
                rank.Add(new ComparablePair<int, Entity>(entity.Rank, entity));
            }

            IEnumerable<ComparablePair<int, Entity>> sorted = CollectionMethods.DefaultSort<ComparablePair<int, Entity>>(rank);
            List<Entity> result = new List<Entity>();
            foreach (ComparablePair<int, Entity> pair in sorted) {
                result.Add(pair.Second);
            }
            return result;
        }
		#endregion

		#region copy
        /// <summary>
        /// Copies the relations from one entity to another.
        /// </summary>
        public static void CopyRelations(Entity sourceEntity, Entity destinationEntity) {
			// Constructing the Relation is enough; the constructor is expected to register it with
			// both entities.
			foreach(Relation rel in sourceEntity.AsHeadRealtions) {
				// The head-side relations are recreated with the destination as head, keeping the
				// source's modifier, multiplicities, role and properties.
				new Relation(destinationEntity, rel.HeadMultiplicity, rel.ModifierEntity, rel.ModifierMultiplicity, rel.SyntacticRole, rel.Properties);
			}

			// The modifier-side relations keep their original head. For example, if entity A heads
			// a relation to the source, after the copy A also heads one to the destination.
			foreach(Relation rel in sourceEntity.AsModifierRelatins) {
				new Relation(rel.HeadEntity, rel.HeadMultiplicity, destinationEntity, rel.ModifierMultiplicity, rel.SyntacticRole, rel.Properties);
			}
        }

		/// <summary>
		/// The copy keeps the rank, properties and referent functions but takes the new noun and no
		/// verb. Its generated name is therefore "noun (id)" with the noun trimmed.
		/// </summary>
		public static Entity Copy(Entity entity, string noun) {
			// Null name makes the copy generate a fresh one; relations are not copied, see
			// CopyRelations.
			return new Entity(null, noun, null, entity.Rank, entity.Properties, entity.ReferentFunctions);
		}
		#endregion
	}
}
