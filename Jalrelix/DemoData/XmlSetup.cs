/*
 * Builds a query engine's domain model and MDX mapping from a parsed model description and its
 * companion cube file. The constructor first loads the cube into a CubeModel, which indexes each
 * level by a bracketed unique name. It then creates one Entity per non-hidden model entity,
 * turning each attribute into a referent function and an MDX member definition. A second pass
 * links the entities through relations. Only after both passes are m_domainModel and m_mdxMapping
 * assigned, and only then are the query engine and executor initialized with the cube's connection
 * string.
 */
using System;
using System.Collections.Generic;
using Jalrelix.DomainModelling;
using Jalrelix.DatabaseMappings;
using Jalrelix.Reports;
using Jalrelix.Engines;
using Jalrelix.Logic;
using Jalrelix.MDXAlgebra;
using Jalrelix.Utility;
using System.Xml;
using Attribute = System.Attribute;

namespace Jalrelix.DemoData
{
    public class XmlSetup : Engine
    {
        private readonly CubeModel m_cubeModel;
        private readonly Dictionary<string, XmlNode> m_relations = new Dictionary<string, XmlNode>();
        /// <summary>
        /// Keyed by model entity name. Its Count at creation time becomes each new entity's
        /// sequential index, so insertion order matters, and a duplicate name overwrites the
        /// earlier entry.
        /// </summary>
        private readonly Dictionary<string, Entity> m_entityMap = new Dictionary<string, Entity>();
        /// <summary>
        /// Shared with UnaryPredicateMDXMapping.AddNew for every created entity, then handed to
        /// MDXMapping once all entities exist.
        /// </summary>
        private readonly List<UnaryPredicateMDXMapping> mdxMappings = new List<UnaryPredicateMDXMapping>();
        private readonly Dictionary<string, Category> m_localCategories = new Dictionary<string, Category>();

        /// <summary>
        /// The base constructor receives true only when Grammar equals "Symmetrics" exactly, with a
        /// case-sensitive ordinal match.
        /// </summary>
        public XmlSetup(Model model) : base(model.Grammar.Equals("Symmetrics"))
        {
            // Example: "Sales.mdl" gives "Sales.cbe". Replace changes every occurrence of ".mdl"
            // in the path. The cube must load before createEntities, because attribute mappings
            // resolve levels through m_cubeModel.
            this.m_cubeModel = new CubeModel(Cube.Load(model.FileName.Replace(".mdl", ".cbe")));
            
            this.createEntities(model.Entities);

            this.InitializeQueryEngine();
            this.InitializeExecutor(this.m_cubeModel.ConnectionString);
        }

        /// <summary>
        /// Two passes are needed because a relation can name an entity that appears later in the
        /// list, and both ends must already be in m_entityMap. Hidden entities are skipped in both
        /// passes, so their own relations are never created.
        /// </summary>
        private void createEntities(List<Model.Entity> entities)
        {
            foreach (Model.Entity entity in entities)
            {
                if (entity.IsHidden)
                {
                    continue;
                }

                this.createEntity(entity);
            }

            foreach (Model.Entity entity in entities)
            {
                if (entity.IsHidden)
                {
                    continue;
                }

                this.createEntityRelations(entity);
            }
            
            // Built from whatever non-hidden entities were created, with an empty string
            // dictionary as the second argument.
            m_domainModel = new DomainModel(m_entityMap.Values, new Dictionary<string, string>());
            m_mdxMapping = new MDXMapping(m_cubeModel.Name, mdxMappings);
        }

        /// <summary>
        /// Relations whose target is not in m_entityMap, such as a hidden or unknown entity, are
        /// skipped silently. The source lookup assumes the entity was created in the first pass;
        /// otherwise the indexer throws KeyNotFoundException.
        /// </summary>
        private void createEntityRelations(Model.Entity entity)
        {
            foreach (Model.Relation relation in entity.Relations)
            {
                if (!this.m_entityMap.ContainsKey(relation.Entity))
                {
                    continue;
                }
                
                // The endpoints come from m_entityMap. The category comes from
                // GetRelationCategory, which throws on an unrecognized string and aborts setup.
                new Relation(
                    this.m_entityMap[entity.Name],
                    relation.GetFrom(),
                    this.m_entityMap[relation.Entity],
                    relation.GetTo(),
                    relation.GetSyntaticRole(),
                    GetRelationCategory(relation)
                );
            }
        }

        /// <summary>
        /// Each attribute adds exactly one referent function and one MDX member definition, so both
        /// lists stay in attribute order and have equal length. An unrecognized Type or MappingType
        /// throws ApplicationException before the entity is registered.
        /// </summary>
        private void createEntity(Model.Entity entity)
        {
            List<ReferentFunction> referentFunctions = new List<ReferentFunction>(); 
            List<Pair<string, MDXMemberDef>> mdxMemberDefs = new List<Pair<string, MDXMemberDef>>();

            // A missing LevelOfExecution is passed on as an empty string rather than null.
            string LevelOfExecution = entity.LevelOfExecution ?? "";

            foreach (Model.Attribute attribute in entity.Attributes)
            {
                string attributeName = attribute.Name;
                string type = attribute.Type;
                switch (type)
                {
                    case "ID":
                        referentFunctions.Add(ColumnDef.Id(attributeName));
                        break;

                    case "Desc":
                        referentFunctions.Add(ColumnDef.Desc(attributeName, attribute.Format));
                        break;

                    case "LabelAndDesc":
                        referentFunctions.Add(ColumnDef.LabelAndDesc(attributeName, attribute.Format));
                        break;

                    case "OneCount":
                        referentFunctions.Add(ColumnDef.OneCount(attributeName));
                        break;

                    case "Quantity":
                        // Units comes from the entity, not the attribute, so every Quantity
                        // attribute of one entity shares the same units.
                        referentFunctions.Add(ColumnDef.Quantity(attributeName, attribute.GetAggregation(), entity.Units, attribute.Format));
                        break;

                    default:
                        throw new ApplicationException("Unknown referentFunction type: " + type);
                }

                string mappingType = attribute.MappingType;
                switch (mappingType)
                {
                    case "MDXOneCount":
                        mdxMemberDefs.Add(UnaryPredicateMDXMapping.MDXOneCount(attributeName));
                        break;

                    case "MDXId":
                        mdxMemberDefs.Add(UnaryPredicateMDXMapping.MDXId(
                            attributeName, 
                            this.m_cubeModel.GetLevel(attribute.MappingLevel)
                            ));
                        break;

                    case "MDXLabel":
                        mdxMemberDefs.Add(UnaryPredicateMDXMapping.MDXLabel(
                            attributeName,
                            this.m_cubeModel.GetLevel(attribute.MappingLevel)
                            ));
                        break;

                    case "MDXLabelQuarter":
                        mdxMemberDefs.Add(UnaryPredicateMDXMapping.MDXLabelQuarter(
                            attributeName,
                            this.m_cubeModel.GetLevel(attribute.MappingLevel)
                            ));
                        break;

                    case "MDXLabelMonth":
                        mdxMemberDefs.Add(UnaryPredicateMDXMapping.MDXLabelMonth(
                            attributeName,
                            this.m_cubeModel.GetLevel(attribute.MappingLevel),
                            attribute.Format
                            ));
                        break;

                    case "MDXLabelDay":
                        mdxMemberDefs.Add(UnaryPredicateMDXMapping.MDXLabelDay(
                            attributeName,
                            this.m_cubeModel.GetLevel(attribute.MappingLevel),
                            attribute.Format
                            ));
                        break;

                    // Unlike the other cases, the member is named with the literal "Count", and
                    // MappingLevel is passed as a raw string instead of being resolved through
                    // GetLevel.
                    case "MDXMeasure":
                        mdxMemberDefs.Add(UnaryPredicateMDXMapping.MDXMeasure(
                            "Count", 
                            attribute.MappingLevel,
                            attribute.Format
                            ));
                        break;

                    case "MDXProperty":
                        mdxMemberDefs.Add(UnaryPredicateMDXMapping.MDXProperty(
                            attributeName,
                            this.m_cubeModel.GetLevel(attribute.MappingLevel),
                            attribute.Property
                            ));
                        break;

                    default:
                        throw new ApplicationException("Unknown mapping type: " + mappingType);
                }
            }

            {
                // Noun and plural are joined with a backslash: Noun "order" and Plural "orders"
                // give "order\orders". When the noun is empty the result is null, and the plural
                // is ignored.
                string str = this.EmptyStringToNull(entity.Noun);
                if (str != null)
                {
                    str = str + "\\" + entity.Plural;
                }
                // m_entityMap.Count is read before the insertion below, so the first created
                // entity gets index 0, the next 1, and so on.
                Entity entity2 = Entity.Create(null, str, this.EmptyStringToNull(entity.Verb), this.m_entityMap.Count, this.GetEntityCategory(entity), referentFunctions);
                this.m_entityMap[entity.Name] = entity2;
                // Every entity is registered with the constant true and the cube's level
                // descriptors, plus the member definitions collected above.
                UnaryPredicateMDXMapping.AddNew(this.mdxMappings, this.m_cubeModel.LevelDescs, entity2, LevelOfExecution, new MDXConstant(true), mdxMemberDefs.ToArray());
            }
        }
        
        /// <summary>
        /// Returns null for strings that IsEmpty reports as empty; any other string is returned
        /// unchanged.
        /// </summary>
        private string EmptyStringToNull(string source)
        {
            if (source.IsEmpty())
            {
                return null;
            }
            return source;
        }
        
        /// <summary>
        /// Matches are exact and case-sensitive. An empty string means NonGroupBy, and a null value
        /// fails at the first Equals call with NullReferenceException.
        /// </summary>
        private RelationCategory GetRelationCategory(Model.Relation relation)
        {
            string rc = relation.RelationCategory;
            if (rc.Equals("GroupBy"))
            {
                return RelationCategory.GroupBy;
            }

            if (rc.Equals("GroupByRequresRelativeClause"))
            {
                return RelationCategory.GroupByRequresRelativeClause;
            }

            if (rc.Equals(""))
            {
                return RelationCategory.NonGroupBy;
            }

            throw new ApplicationException(string.Format("RelationCategory {0} is unknown.", rc));
        }

        /// <summary>
        /// Only a null category defaults to Thing. An empty string is not equal to "Measure" or
        /// "Level", so it reaches the exception.
        /// </summary>
        private Category GetEntityCategory(Model.Entity entity)
        {
            string category = entity.Category;
            Category result = null;
            if (category == null)
            {
                result = Category.Thing;
            }
            else if (category.Equals("Measure"))
            {
                // Empty units become null before Measure is created.
                string units = this.EmptyStringToNull(entity.Units);
                bool isSummable = entity.IsSummable;

                result = Category.Measure(units, isSummable);
            }
            else if (category.Equals("Level"))
            {
                string groupName = entity.GroupName;
                
                result = Category.CreateLevel(groupName);
            }
            else
            {
                throw new ApplicationException("Unknown category type:" + category);
            }

            return result;
        }
        
        private void ParseLevel(string level)
        {
            // Splits on every dot. For example, "[Time.Calendar].[Year]" gives "[Time",
            // "Calendar]" and "[Year]".
            string[] levels = level.Split('.');
            List<string> parts = new List<string>();

            int startAt = 0;
            // A first segment that closes its own bracket has no hierarchy part. Otherwise the
            // first two segments together hold "[dimension.hierarchy]".
            if (levels[0].EndsWith("]"))
            {
                string dimensionName = levels[0].Substring(1, levels[0].Length - 2);
                startAt += 1;
            }
            else
            {
                string dimensionName = levels[0].Substring(1, levels[0].Length - 1);
                string hierarchyName = levels[1].Substring(0, levels[1].Length - 1);
                startAt += 2;
            }

            for (int i = startAt; i < levels.Length; ++i)
            {
                // Each remaining segment loses its outer brackets, so "[Year]" becomes "Year".
                parts.Add(levels[i].Substring(1, levels[i].Length - 2));
            }

            return;
        }

        #region Code for cube
        /// <summary>
        /// Flattens the cube into the LevelDescs list of dimension, hierarchy and level
        /// descriptors, and keeps a lookup from each level's unique name to its descriptor.
        /// </summary>
        class CubeModel
        {
            public readonly string Name;
            public readonly string ConnectionString;
            private readonly Dictionary<string, MDXDimensionDesc> m_dimensions = new Dictionary<string, MDXDimensionDesc>();
            private readonly Dictionary<string, MDXHierarchyDesc> m_hiearchies = new Dictionary<string, MDXHierarchyDesc>();
            private readonly Dictionary<string, MDXLevelProperDesc> m_levels = new Dictionary<string, MDXLevelProperDesc>();
            public readonly List<MDXLevelDesc> LevelDescs = new List<MDXLevelDesc>();

            public CubeModel(Cube cube)
            {
                this.Name = cube.Name;
                this.ConnectionString = cube.ConnectionString;
                
                foreach (var dimension in cube.Dimensions)
                {
                    string dimensionName = dimension.Name;

                    // Keyed by dimension name only, so a repeated dimension name overwrites the
                    // earlier descriptor in this map.
                    this.m_dimensions[dimensionName] = MDXDimensionDesc.AddNew(this.LevelDescs, dimensionName);
                    
                    foreach (var hierarchy in dimension.Hierarchies)
                    {
                        string hierarchyName = hierarchy.Name;
                        MDXHierarchyDesc hierarchyDesc = MDXHierarchyDesc.AddNew(this.LevelDescs, hierarchyName, hierarchy.HasAllMember, this.m_dimensions[dimensionName]);
                        // Keyed by hierarchy name alone, so equally named hierarchies in different
                        // dimensions overwrite one another here.
                        this.m_hiearchies[hierarchyName] = hierarchyDesc;
                        // Reset for each hierarchy. The first level attaches to the hierarchy
                        // descriptor, and each later level attaches to the level before it,
                        // forming a chain in cube order.
                        MDXLevelProperDesc level = null;
                        
                        foreach (var lvl in hierarchy.Levels)
                        {
                            string levelName = lvl.Name;
                            string levelUniqueName;

                            // Example: dimension "Time" with an unnamed hierarchy and level "Year"
                            // gives "[Time].[Year]". With hierarchy "Calendar" it gives
                            // "[Time.Calendar].[Year]".
                            if (hierarchyName.Length == 0)
                            {
                                // No named hierarchy in current dimension
                                levelUniqueName = "[" + dimensionName + "].[" + levelName + "]";
                            }
                            else
                            {
                                levelUniqueName = "[" + dimensionName + "." + hierarchyName + "].[" + levelName + "]";
                            }

                            if (level == null)
                            {
                                level = MDXLevelProperDesc.AddNew(this.LevelDescs, levelName, hierarchyDesc);
                            }
                            else
                            {
                                level = MDXLevelProperDesc.AddNew(this.LevelDescs, levelName, level);
                            }

                            this.m_levels[levelUniqueName] = level;
                        }
                    }
                }
            }
            
            /// <summary>
            /// Uses the dictionary indexer, so an unknown name throws KeyNotFoundException instead
            /// of returning null.
            /// </summary>
            public MDXLevelProperDesc GetLevel(string uniqueName)
            {
                return this.m_levels[uniqueName];
            }
        }
        #endregion
        
    }
}
