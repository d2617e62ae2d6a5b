/*
 * Describes a hierarchy as a level descriptor of a dimension that also records whether the
 * hierarchy has an All member. AddNew both constructs a descriptor and appends it to a caller's
 * list, returning it for further use.
 */
using System;
using System.Collections.Generic;

namespace Jalrelix.MDXAlgebra
{
    /// <summary>
    /// Summary description for MDXHierarchyDesc.
    /// </summary>
    public class MDXHierarchyDesc
        : MDXLevelDesc
    {
        readonly bool m_hasAllMember;

        public static MDXHierarchyDesc AddNew(List<MDXLevelDesc> levelDescs, string name,
            bool hasAllMember, MDXDimensionDesc mdxDimensionDesc)
        {
            MDXHierarchyDesc mdxHierarchyDesc = new MDXHierarchyDesc(name, hasAllMember, mdxDimensionDesc);
            levelDescs.Add(mdxHierarchyDesc);
            return mdxHierarchyDesc;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MDXHierarchyDesc(string name, bool hasAllMember, MDXDimensionDesc dimension)
            : base(name, dimension)
        {
            this.m_hasAllMember = hasAllMember;
        }
        /// <summary>
        /// Property.
        /// </summary>
        public bool HasAllMember
        {
            get { return this.m_hasAllMember; }
        }

        public override string ToString()
        {
            // An empty hierarchy name renders as the quoted dimension name alone; otherwise
            // dimension Time and hierarchy Fiscal are joined into Time.Fiscal and quoted as one
            // name.
            if (this.Name.Equals(""))
            {
                return MDXExpression.Quote(this.DimensionDesc.Name);
            }
            return MDXExpression.Quote(this.DimensionDesc.Name + "." + this.Name);
        }
    }

}
