/*
 * Holds the element, attribute and value strings shared by the cube readers and ModelBuilder.
 * Dimension, Hierarchy and Level read the name attribute and select child nodes through Hierarchy,
 * CubeLevel and CubeProperty. ModelBuilder stamps record, Measure, GroupBy and the MDX kinds onto
 * entities, attributes and relations. As public const fields, their values are copied into each
 * compiled caller, so a changed value reaches other assemblies only after they are rebuilt.
 */
namespace Jalrelix.DomainModelling
{
    /// <summary>
    /// element, attribute and value names used in cube and model files.
    /// </summary>
    public class XmlConst {
        public const string ConnectionString = "ConnectionString";
        public const string Cube = "Cube";
        public const string Desc = "Desc";
        public const string Dimension = "Dimension";
        public const string DomainModel = "DomainModel";
        public const string Entity = "Entity";
        public const string GroupBy = "GroupBy";
        public const string GroupByRequresRelativeClause = "GroupByRequresRelativeClause";
        public const string Hierarchy = "Hierarchy";
        public const string ID = "ID";
        /// <summary>
        /// The C# name differs from the value: level nodes under a hierarchy are selected by
        /// "Level".
        /// </summary>
        public const string CubeLevel = "Level";
        public const string MDXId = "MDXId";
        public const string MDXLabel = "MDXLabel";
        public const string MDXLabelQuarter = "MDXLabelQuarter";
        public const string MDXLabelMonth = "MDXLabelMonth";
        public const string MDXLabelDay = "MDXLabelDay";
        public const string MDXMeasure = "MDXMeasure";
        public const string MDXOneCount = "MDXOneCount";
        public const string Many = "Many";
        public const string Mapping = "Mapping";
        public const string Measure = "Measure";
        public const string Object = "Object";
        public const string One = "One";
        public const string OneCount = "OneCount";
        /// <summary>
        /// Likewise, child nodes named "Property" under a level become its properties.
        /// </summary>
        public const string CubeProperty = "Property";
        public const string Quantity = "Quantity";
        public const string ReferentFunction = "ReferentFunction";
        public const string Relation = "Relation";
        public const string Subject = "Subject";
        public const string Sum = "Sum";
        public const string aggregationType = "aggregationType";
        public const string category = "category";
        public const string categoryName = "categoryName";
        public const string cube = "cube";
        public const string cubeFile = "cubeFile";
        /// <summary>
        /// Prefixed because default is a C# keyword; xtrue follows the same pattern.
        /// </summary>
        public const string xdefault = "default";
        public const string domainFile = "domainFile";
        public const string domainOutput = "domainOutput";
        public const string entity = "entity";
        public const string from = "from";
        public const string grammar = "grammar";
        public const string input = "input";
        public const string isSummable = "isSummable";
        public const string level = "level";
        public const string levelOfExecution = "levelOfExecution";
        public const string measure = "measure";
        /// <summary>
        /// Attribute read for dimension, hierarchy, level and property names; only a hierarchy may
        /// lack it.
        /// </summary>
        public const string name = "name";
        public const string estimatedNumberOfMembers = "estimatedNumberOfMembers";
        public const string noun = "noun";
        public const string plural = "plural";
        /// <summary>
        /// The @ only lets the word serve as an identifier; callers write XmlConst.record, the verb
        /// given to every entity ModelBuilder creates.
        /// </summary>
        public const string @record = "record";
        public const string relationCategory = "relationCategory";
        public const string stream = "stream";
        public const string syntaticRole = "syntaticRole";
        public const string to = "to";
        public const string xtrue = "true";
        public const string type = "type";
        public const string units = "units";
        public const string formatString = "formatString";
        public const string verb = "verb";
        public const string writer = "writer";
        public const string Symmetrics = "Symmetrics";
        public const string Category = "Category";
        public const string LabelAndDesc = "LabelAndDesc";
        public const string Count = "Count";
        public const string property = "property";
        public const string MDXProperty = "MDXProperty";
    }
}
