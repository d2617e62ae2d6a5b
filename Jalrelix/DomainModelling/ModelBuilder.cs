/*
 * Brings a Model in line with a Cube. Update first prunes entities and relations whose names the
 * cube no longer produces. It then adds entities for new levels and measures, adds missing
 * property attributes to existing level entities, and rebuilds the measure, verb and level
 * relations. Objects are linked only by name strings, so the MakeEntityName, MakeRelationName and
 * GetFullLevelName formats are the keys that tie pruning, lookup and creation together. Changing a
 * format makes existing entities look foreign, and they are pruned. Create starts an empty model
 * and runs Update on it.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Utility;
using Jalrelix.Logic;
using Jalrelix.Syntax;

namespace Jalrelix.DomainModelling
{
	/// <summary>
	/// Yet Another Hack. This class creates a QLTranslator Model from a DLite Cube.
	/// </summary>
	public class ModelBuilder
	{
        /// <summary>
        /// Shared by every call with a default InflectorConfig; it derives nouns and plurals for
        /// new level and measure entities.
        /// </summary>
        static Inflector m_inflector = new Inflector(new InflectorConfig());

        /// <summary>
        /// given a cube definition and a model, update the model to reflect the cube
        /// message contains a set containing messages explaining what changes have been made.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="cube"></param>
        /// <returns></returns>
        static public List<String> Update(Model model, Cube cube) {
            // Notes on entities added or removed; relation changes are not reported here.
            List<String> messages = new List<string>();

            // Pruning comes first so the name dictionary below never holds entities that are about
            // to be removed.
            PruneEntities(model, cube, messages);
            // A snapshot: entities added further down are not put into it, so lookups in this
            // method see only entities that existed after pruning.
            Dictionary<string, Model.Entity> modelNameEntityMap = model.NameDictionary();
            foreach (Dimension dim in cube.Dimensions) {
                foreach (Hierarchy hierarchy in dim.Hierarchies) {
                    foreach (Level level in hierarchy.Levels) {
                        // An existing level entity only gains missing property attributes; its
                        // noun, IsHidden and other settings stay as they were.
                        string entityName =  MakeEntityName(level);
                        if (!modelNameEntityMap.ContainsKey(entityName)) {
                            messages.Add(string.Format("Added new entity for level {0}", entityName));
                            AddEntity(model, dim, hierarchy, level);
                        } else {
                            CheckProperties(modelNameEntityMap[entityName], level);
                        }
                    }
                    // Only the first hierarchy of each dimension gets entities here, and the
                    // relation builders follow the same rule. PruneEntities still keeps levels of
                    // later hierarchies.
                    break;  // only one hierarchy.
                }
            }
            foreach (Measure measure in cube.Measures) {
                string entityName = MakeEntityName(measure);
                if (!modelNameEntityMap.ContainsKey(entityName)) {
                    AddEntity(model, cube, measure);
                    messages.Add(string.Format("Added new entity for measure {0}", entityName));
                }
                // Looked up afresh because a just-added measure entity is not in the snapshot;
                // existing measure entities also get their execution level reset.
                SetExecutionLevelToAllDims(model.FindEntity(entityName), cube);
            }            
            // Runs last because the relation passes need every measure entity and first-hierarchy
            // level entity to exist already.
            CheckRelations(model, cube);
            return messages;
        }

        /// <summary>
        /// Joins bracketed dimension names with semicolons, e.g. Time and Product give
        /// "[Time];[Product]"; no dimensions give an empty string.
        /// </summary>
        static void SetExecutionLevelToAllDims(Model.Entity entity, Cube cube) {
            string level = "";
            string delim = "";
            foreach (Dimension dim in cube.Dimensions) {
                level += delim;
                level += "[" + dim.Name + "]";
                delim = ";";
            }
            entity.LevelOfExecution = level;
        }

        /// <summary>
        /// Lower-cased, so "Units" gives "[Measure].[units]" and measures differing only by case
        /// share one entity name.
        /// </summary>
        static public string MakeEntityName(Measure measure) {
            return string.Format("[Measure].[{0}]", measure.Name.ToLower());
        }

        static public string MakeEntityName(Level level) {
            return GetFullLevelName(level);
        }

        /// <summary>
        /// Verb entity name for a dimension and measure pair, e.g. Product and Units give
        /// "product_units_VERB".
        /// </summary>
        static public string MakeEntityName(Dimension dim, Measure measure) {
            return string.Format("{0}_{1}_VERB", dim.Name.ToLower(), measure.Name.ToLower());
        }

        static public string MakeRelationName(Level from, Level to) {
            return string.Format("{0}-{1}", GetFullLevelName(from), GetFullLevelName(to));
        }

        static public string MakeRelationName(Measure measure, Level level) {
            return string.Format("{0}-{1}", measure.Name.ToLower(), GetFullLevelName(level));
        }

        /// <summary>
        /// The dimension keeps its case here, e.g. "Verb-units-Product"; CheckMeasureRelations
        /// appends "_verb".
        /// </summary>
        static public string MakeRelationName(Measure measure, Dimension dim) {
            return string.Format("Verb-{0}-{1}", measure.Name.ToLower(), dim.Name);
        }

        static public string MakeRelationName(Measure measure, Model.Entity entity) {
            return string.Format("{0}-{1}", measure.Name.ToLower(), entity.Name);
        }

        /// <summary>
        /// E.g. Units, Time and [Product].[Category] give
        /// "GroupBy-units-Time-[Product].[Category]".
        /// </summary>
        static string MakeGroupByRelationName(Measure measure, Dimension dim, Level level) {
            return string.Format("GroupBy-{0}-{1}-{2}", measure.Name.ToLower(), dim.Name, GetFullLevelName(level));
        }

        /// <summary>
        /// Marks the entity internal, with an empty noun and plural and one summed attribute.
        /// Relations are left for CheckMeasureRelations, which assigns a new list right after.
        /// </summary>
        static Model.Entity AddVerbEntity(Model model, Dimension dim, Measure measure) {
            Model.Entity entity = new Model.Entity();
            model.Add(entity);
            entity.Name = MakeEntityName(dim, measure);
            entity.Noun = "";
            entity.Plural = "";
            entity.Verb = XmlConst.record; // "record";
            entity.IsHidden = false;
            entity.IsInternal = true;
            entity.Category = XmlConst.Measure;
            entity.IsSummable = true;
            entity.GroupName = XmlConst.Measure;

            List<Model.Attribute> attributes = new List<Model.Attribute>();
            Model.Attribute attr = new Model.Attribute(measure.Name, XmlConst.Quantity, XmlConst.MDXMeasure, measure.Name, measure.FormatString);
            attr.SetAggregation(AggregationEnum.Sum);
            attributes.Add(attr);
            entity.Attributes = attributes;
            return entity;
        }

        /// <summary>
        /// remove entities that don't occur in the cube
        /// </summary>
        /// <param name="model"></param>
        /// <param name="cube"></param>
        static void PruneEntities(Model model, Cube cube, List<string> messages) {
            // create a set of Ids that must occur.
            Set<string> mustIds = new Set<string>();

            // here we generate entity IDs for all level entities in the cube
            foreach (Dimension dim in cube.Dimensions) {
                // Every hierarchy counts here, unlike in Update, so entities of levels in later
                // hierarchies survive pruning.
                foreach (Hierarchy hierarchy in dim.Hierarchies) {
                    foreach (Level level in hierarchy.Levels) {
                        mustIds.Add(MakeEntityName(level));
                    }
                }
            }

            // here we generate the entity IDs for the Measure entities and the Verb entities.
            foreach (Measure measure in cube.Measures) {
                mustIds.Add(MakeEntityName(measure));
                foreach (Dimension dim in cube.Dimensions) {
                    mustIds.Add(MakeEntityName(dim, measure));
                }
            }

            // prune model
            for (int ii=model.Entities.Count-1; ii>=0; ii--) {
                // Walking from the last index down means RemoveAt shifts only entries already
                // checked.
                Model.Entity entity = model.Entities[ii];
                if (!mustIds.Contains(entity.Name)) {
                    messages.Add(string.Format("Removed entity {0}", entity.Name));
                    model.Entities.RemoveAt(ii);
                } else {
                    // prune the relationships.
                    for (int jj=entity.Relations.Count-1; jj>=0; jj--) {
                        // A relation is dropped when its target entity name is no longer produced;
                        // the relation's own name is not checked.
                        if (!mustIds.Contains(entity.Relations[jj].Entity)) {
                            entity.Relations.RemoveAt(jj);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each measure and dimension, fetches or creates the verb entity and rebuilds its
        /// relations. It also adds missing relations on the measure entity. Measure-entity
        /// relations accumulate across runs, while verb-entity relations are replaced on each run.
        /// </summary>
        static void CheckMeasureRelations(Model model, Cube cube) {
            Dictionary<string, Model.Entity> modelIdDictionary = model.NameDictionary();

            // check the relations between measure, verb and groupby entities.
            foreach (Measure measure in cube.Measures) {

                // we create an ordered list of all the verb entities so that the
                // relation above them can be created.
                List<Model.Entity> verbEntities = new List<Model.Entity>();
                foreach (Dimension dim in cube.Dimensions) {

                    // create the verb entity
                    string name = MakeEntityName(dim, measure);
                    Model.Entity verbEntity;
                    if (modelIdDictionary.ContainsKey(name)) {
                        verbEntity = modelIdDictionary[name];
                    } else {
                        verbEntity = AddVerbEntity(model, dim, measure);
                    }
                    SetExecutionLevelToAllDims(verbEntity, cube);

                    verbEntities.Add(verbEntity);
                    List<Model.Relation> relations = new List<Model.Relation>();
                    // The fresh list discards the verb entity's earlier relations, so they are
                    // rebuilt from the cube every time.
                    verbEntity.Relations = relations;

                    // Relies on Update having added every measure entity before CheckRelations
                    // runs.
                    Model.Entity groupbyEntity = model.FindEntity(MakeEntityName(measure));

                    // create the relation between the verb entity and the measure and groupby entities.
                    foreach (Hierarchy hierarchy in dim.Hierarchies) {
                        foreach (Level level in hierarchy.Levels) {
                            // One name, e.g. "units-[Time].[Month]", serves both the verb-side
                            // NounModifier relation and the measure-side GroupBy relation to the
                            // level entity.
                            string relationName = MakeRelationName(measure, level);
                            if (!verbEntity.ContainsRelation(relationName)) {
                                relations.Add(new Model.Relation(relationName, MakeEntityName(level), MultiplicityEnum.One, MultiplicityEnum.Zero, SyntacticRoleEnum.NounModifier, XmlConst.GroupBy));
                            }

                            // create the relation between the groupby and the measure entities.
                            if (!groupbyEntity.ContainsRelation(relationName)) {
                                groupbyEntity.Relations.Add(new Model.Relation(relationName, MakeEntityName(level), MultiplicityEnum.One, MultiplicityEnum.One, SyntacticRoleEnum.GroupBy, XmlConst.GroupBy));
                            }
                        }
                        break;
                    }

                    // create the relation between the verb entity and the groupby entities.
                    foreach (Dimension dim2 in cube.Dimensions) {
                        // Every dimension's first-hierarchy levels, this one's included, get a
                        // GroupBy relation from this verb entity. So n dimensions with m levels
                        // each give n·m such relations per verb entity.
                        foreach (Hierarchy hierarchy2 in dim2.Hierarchies) {
                            foreach (Level level2 in hierarchy2.Levels) {
                                string relationName = MakeGroupByRelationName(measure, dim, level2);
                                if (!verbEntity.ContainsRelation(relationName)) {
                                    relations.Add(new Model.Relation(relationName, MakeEntityName(level2), MultiplicityEnum.One, MultiplicityEnum.Zero, SyntacticRoleEnum.GroupBy, XmlConst.GroupBy));
                                }
                            }
                            break;
                        }
                    }

                    // create the relation from the verb entity to the measure.
                    string verbRelationName = MakeRelationName(measure, dim) + "_verb";
                    // E.g. "Verb-units-Product_verb", pointing at the measure entity with role
                    // Verb.
                    if (!verbEntity.ContainsRelation(verbRelationName)) {
                        relations.Add(new Model.Relation(verbRelationName, MakeEntityName(measure), MultiplicityEnum.Zero, MultiplicityEnum.Zero, SyntacticRoleEnum.Verb, XmlConst.GroupBy));
                    }
                }
            }
        }

        /// <summary>
        /// In each dimension's first hierarchy, a level gets a GroupBy relation to every level
        /// listed before it. For Year, Quarter, Month: Year gets none, Quarter one to Year, and
        /// Month two, to Year and Quarter.
        /// </summary>
        static void CheckLevelRelations(Model model, Cube cube) {
            Dictionary<string, Model.Entity> modelNameDictionary = model.NameDictionary();

            // check the relations between levels
            foreach (Dimension dim in cube.Dimensions) {
                foreach (Hierarchy hierarchy in dim.Hierarchies) {
                    foreach (Level fromLevel in hierarchy.Levels) {
                        // The indexer throws KeyNotFoundException if the level entity is missing;
                        // this dictionary is built after Update has added them.
                        Model.Entity fromEntity = modelNameDictionary[MakeEntityName(fromLevel)];
                        foreach (Level toLevel in hierarchy.Levels) {
                            // Reference comparison; stopping here restricts targets to earlier
                            // levels.
                            if (toLevel == fromLevel) {
                                break;
                            }
                            string relationName = MakeRelationName(fromLevel, toLevel);
                            if (!fromEntity.ContainsRelation(relationName)) {
                                Model.Relation relation = new Model.Relation();
                                relation.Entity = MakeEntityName(toLevel);
                                relation.Name = relationName;
                                relation.SetFrom(MultiplicityEnum.One);
                                relation.SetTo(MultiplicityEnum.Zero);
                                relation.SetSyntaticRole(SyntacticRoleEnum.GroupBy);
                                relation.RelationCategory = XmlConst.GroupBy;
                                fromEntity.Relations.Add(relation);
                            }
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// The passes write to different entities: verb and measure ones first, then level ones.
        /// </summary>
        static void CheckRelations(Model model, Cube cube) {
            CheckMeasureRelations(model, cube);
            CheckLevelRelations(model, cube);
        }

        /// <summary>
        /// The noun comes from the lower-cased name, and the plural from that noun. Relations
        /// starts empty so CheckMeasureRelations can add to it; Update sets LevelOfExecution.
        /// </summary>
        public static Model.Entity AddEntity(Model model, Cube cube, Measure measure) {
            // create an entity for this measure
            Model.Entity entity = new Model.Entity();
            model.Add(entity);

            // setup the entity properties
            string entityName = MakeEntityName(measure);
            entity.Name = entityName;
            entity.Noun = m_inflector.NormalizeMeasureName(measure.Name.ToLower());
            entity.AutoGeneratePlural = true;
            entity.Plural = m_inflector.PluralizeMeasureName(entity.Noun);
            entity.Verb = XmlConst.record; // "record";
            entity.Category = XmlConst.Measure;
            entity.IsSummable = true;
            entity.GroupName = XmlConst.Measure;

            List<Model.Attribute> attributes = new List<Model.Attribute>();
            Model.Attribute attr = new Model.Attribute(measure.Name, XmlConst.Quantity, XmlConst.MDXMeasure, measure.Name, measure.FormatString);
            attr.SetAggregation(AggregationEnum.Sum);
            attributes.Add(attr);
            entity.Attributes = attributes;

            entity.Relations = new List<Model.Relation>();
            return entity;
        }

        /// <summary>
        /// called when a level is new to the model, add the entity for it.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="dim"></param>
        /// <param name="hierarchy"></param>
        /// <param name="level"></param>
		public static Model.Entity AddEntity(Model model, Dimension dim, Hierarchy hierarchy, Level level) {
            // create an entity for this level
			Model.Entity entity = new Model.Entity();
			model.Add(entity);

            // set up the basic properties
			entity.Name = MakeEntityName(level);
            entity.Noun = m_inflector.NormalizeLevelName(level.Name.ToLower());
            entity.AutoGeneratePlural = true;
            entity.Plural = m_inflector.PluralizeLevelName(entity.Noun);
            // An estimate above MaxMembersInLevel, e.g. 25000, hides the entity; 0 means unknown
            // and keeps it visible.
            entity.IsHidden = level.EstimatedNumberOfMembers > MaxMembersInLevel;
            entity.Verb = XmlConst.record; // "record";
            entity.Category = XmlConst.CubeLevel;
            entity.GroupName = dim.Name;
            // Level entities execute at their own level, whereas measure entities get the full
            // dimension list.
            entity.LevelOfExecution = GetFullLevelName(level);

            // add the attributes from this level.

            // first the id and descripton
            List<Model.Attribute> attributes = entity.Attributes;
            // The ID and label attributes are bound to the full level name, and the count
            // attribute has an empty path; property attributes follow in cube order.
            attributes.Add(new Model.Attribute(level.Name + " ID", XmlConst.ID, XmlConst.MDXId, GetFullLevelName(level), null));
            attributes.Add(new Model.Attribute(level.Name, XmlConst.LabelAndDesc, XmlConst.MDXLabel, GetFullLevelName(level), null));
            attributes.Add(new Model.Attribute(level.Name + " Count", XmlConst.OneCount, XmlConst.MDXOneCount, "", null));

            // then the properties
            foreach (Property prop in level.Properties) {
                Model.Attribute attribute = new Model.Attribute(prop.Name, XmlConst.Desc, XmlConst.MDXProperty, GetFullLevelName(level), null);
                attribute.Property = prop.Name;
                attributes.Add(attribute);
            }

            return entity;
        }

        /// <summary>
        /// Adds attributes only for properties that lack one; attributes of properties dropped from
        /// the cube remain.
        /// </summary>
        public static void CheckProperties(Model.Entity entity, Level level) {
            foreach (Property prop in level.Properties) {
                if (entity.FindPropertyAttribute(prop.Name) == null) {
                    Model.Attribute attribute = new Model.Attribute(prop.Name, XmlConst.Desc, XmlConst.MDXProperty, GetFullLevelName(level), null);
                    attribute.Property = prop.Name;
                    entity.Attributes.Add(attribute);
                }
            }
        }

		public static Model Create(Cube cube) {
            Model model = new Model();
			model.Grammar = "Default";
            model.CubeName = cube.Filename;
            // Replace acts on every occurrence, e.g. "sales.cbe" becomes "sales.mdl"; a name
            // without ".cbe" is kept unchanged.
            model.FileName = cube.Filename.Replace(".cbe", ".mdl");
			// Update's messages are discarded here.
			ModelBuilder.Update(model, cube);

            return model;
        }

		// ================================================================
		#region constructors
		private ModelBuilder() {
		}
		#endregion


		#region helpers
        /// <summary>
        /// Time, Fiscal and Month give "[Time.Fiscal].[Month]"; an empty hierarchy name gives
        /// "[Time].[Month]", with the format skipping argument {1}. This string is the level entity
        /// name, so renaming a hierarchy renames its entities.
        /// </summary>
        static string GetFullLevelName(Level level) {
            if (level.ParentHierarchy.Name.Length > 0) {
                return string.Format("[{0}.{1}].[{2}]", level.ParentHierarchy.ParentDimension.Name, level.ParentHierarchy.Name, level.Name);
            } else {
                return string.Format("[{0}].[{2}]", level.ParentHierarchy.ParentDimension.Name, level.ParentHierarchy.Name, level.Name);
            }
        }

        /// <summary>
        /// Raw measure names and level names from every hierarchy share one namespace; the first
        /// repeat throws ApplicationException naming it.
        /// </summary>
        static void CheckNameUniqueness(Cube cube) {
            Set<string> entities = new Set<string>();
            foreach (Measure measure in cube.Measures) {
                if (entities.Contains(measure.Name)) {
					throw new System.ApplicationException("Duplicate entity name in Cube definition: " + measure.Name);
                }
                entities.Add(measure.Name);
            }
            foreach (Dimension dim in cube.Dimensions) {
                foreach (Hierarchy hierarchy in dim.Hierarchies) {
                    foreach (Level level in hierarchy.Levels) {
                        if (entities.Contains(level.Name)) {
							throw new System.ApplicationException("Duplicate entity name in Cube definition: " + level.Name);
                        }
                        entities.Add(level.Name);
                    }
                }
            }
        }
		#endregion

        /// <summary>
        /// The hiding test is strictly greater, so a level of exactly 10000 members stays visible.
        /// </summary>
        private const long MaxMembersInLevel = 10000;
    }
}
