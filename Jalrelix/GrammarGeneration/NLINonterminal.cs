/*
 * Represents a grammar nonterminal identified by category, subcategory, tag, case frame id and
 * entity name. Instances are interned in a static table keyed by a string built from those five
 * fields. Because Create returns the stored instance for a repeated key, Equals is reference
 * identity. The hash is computed once from the fields in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Jalrelix.Syntax;
using Jalrelix.Utility;
using Jalrelix.Parsing;

namespace Jalrelix.GrammarGeneration
{
    /// <summary>
    /// A NLI nonterminal for an NLI grammar.
    /// </summary>
    [System.Serializable]
    public class NLINonterminal : INonterminalSymbol
    {
        /// <summary>
        /// Shorthand for Create with no subcategory and no case frame id.
        /// </summary>
        public static NLINonterminal Create(string category, NLINonterminalTagEnum tag,
            string entityName)
        {
            return Create(category, null, tag, null, entityName);
        }

        /// <summary>
        /// Builds a candidate only to compute its key. If that key is already stored, the candidate
        /// is dropped and the stored instance returned. Null and empty strings produce the same
        /// key, so Create("A", "", t, null, e) and Create("A", null, t, null, e) return one
        /// instance whose fields hold whichever value came first.
        /// </summary>
        public static NLINonterminal Create(string category, string subcategory, NLINonterminalTagEnum tag,
            string caseFrameId, string entityName)
        {
            NLINonterminal nt = new NLINonterminal(category, subcategory, tag, caseFrameId, entityName);
            string k = nt.Key;
            NLINonterminal nonterminal = null;
            m_instances.TryGetValue(k, out nonterminal);
            if (nonterminal != null)
                return nonterminal;
            m_instances[k] = nt;
            return nt;
        }

        private NLINonterminal(string category, string subcategory, NLINonterminalTagEnum tag,
            string caseFrameId, string entityName)
        {
            m_category = category;
            m_subcategory = subcategory;
            m_tag = tag;
            m_caseFrameId = caseFrameId;
            m_entityName = entityName;
            m_hashCode = ComputeHashCode();
        }

        private string m_category;
        private string m_subcategory;
        private NLINonterminalTagEnum m_tag;
        private string m_caseFrameId;
        private string m_entityName;

        /// <summary>
        /// A process-wide table shared by every grammar. Entries are never removed.
        /// </summary>
        private static Dictionary<string, NLINonterminal> m_instances = new Dictionary<string, NLINonterminal>();

        /// <summary>
        /// Gets the category name of the nonterminal.
        /// </summary>
        public string Category
        {
            get { return m_category; }
        }
        /// <summary>
        /// Gets the subcategory of the nonterminal.
        /// </summary>
        public string Subcategory
        {
            get { return m_subcategory; }
        }

        /// <summary>
        /// Gets the NLI tag of the nonterminal.
        /// </summary>
        public NLINonterminalTagEnum Tag
        {
            get { return m_tag; }
        }

        /// <summary>
        /// Gets the case frame id.
        /// </summary>
        public string CaseFrameId
        {
            get { return m_caseFrameId; }
        }

        /// <summary>
        /// Gets the entity name.
        /// </summary>
        public string EntityName
        {
            get { return m_entityName; }
        }

        /// <summary>
        /// Returns a string representation of the instance.
        /// </summary>
        public override string ToString()
        {
            return Key;
        }
        
        
        /// <summary>
        /// Joins the five fields after an "nt:" prefix, separated by colons, writing null fields as
        /// empty. For example, category RelC with only the tag set yields "nt:RelC::" followed by
        /// the tag name and "::".
        /// </summary>
        private string Key
        {
            get
            {
                StringBuilder b = new StringBuilder();
                b.Append("nt:");
                b.Append(m_category == null ? "" : m_category);
                b.Append(":");
                b.Append(m_subcategory == null ? "" : m_subcategory);
                b.Append(":");
                b.Append(m_tag);
                b.Append(":");
                b.Append(m_caseFrameId == null ? "" : m_caseFrameId);
                b.Append(":");
                b.Append(m_entityName == null ? "" : m_entityName);
                return b.ToString();
            }
        }
        #region Hash code
        private int m_hashCode;
        public override int GetHashCode()
        {
            return m_hashCode;
        }
        /// <summary>
        /// XOR of the five field hashes, fixed at construction. No field can change afterwards, so
        /// the value stays consistent with the reference-based Equals.
        /// </summary>
        private int ComputeHashCode()
        {
            return ObjectMethods.SafeHash(m_category)
                ^ ObjectMethods.SafeHash(m_subcategory)
                ^ ObjectMethods.SafeHash(m_tag)
                ^ ObjectMethods.SafeHash(m_caseFrameId)
                ^ ObjectMethods.SafeHash(m_entityName);
        }

        #endregion
        
        
        /// <summary>
        /// Reference equality works because Create interns instances by key, so equal keys share
        /// one object.
        /// </summary>
        public override bool Equals(object obj)
        {
            return object.ReferenceEquals(this, obj); 
        }
    }
}
