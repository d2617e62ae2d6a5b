using System.Collections.Generic;
using Jalrelix.Parsing;
using Jalrelix.Utility;

namespace Jalrelix.GrammarGeneration
{
    /// <summary>
    /// An NLI terminal symbol for an NLI grammar.
    /// </summary>
    [System.Serializable]
    public class NLITerminal : ITerminalSymbol
    {
        /// <summary>
        /// Creates a new instance of an NLITerminal.
        /// </summary>
        public static NLITerminal Create(string surfaceForm, string category)
        {
            // The candidate is built before the cache lookup because its key comes from the
            // constructor's fields; it is thrown away when an instance with the same key already
            // exists.
            NLITerminal t = new NLITerminal(surfaceForm, category);
            string k = t.Key;
            NLITerminal terminal = null;
            // Instances are interned by key, so each surface form and category pair yields one
            // shared object, which is what lets Equals compare references.
            m_instances.TryGetValue(k, out terminal);
            if (terminal != null)
                return terminal;
            m_instances[k] = t;
            return t;
        }
        
        private NLITerminal(string surfaceForm, string category)
        {
            m_surfaceForm = surfaceForm;
            m_category = category;
            m_hashCode = ComputeHashCode();
        }
        
        private string m_surfaceForm;
        
        private string m_category;
        
        /// <summary>
        /// This static cache is shared by all grammars and is never cleared, so every distinct pair
        /// created stays alive for the process lifetime.
        /// </summary>
        private static Dictionary<string, NLITerminal> m_instances = new Dictionary<string, NLITerminal>();

        /// <summary>
        /// Gets the surface form of the symbol.
        /// </summary>
        public string SurfaceForm
        {
            get { return m_surfaceForm; }
        }
        
        /// <summary>
        /// Gets the category of the symbol.
        /// </summary>
        public string Category
        {
            get { return m_category; }
        }
        
        /// <summary>
        /// Returns a string representation of the instance.
        /// </summary>
        public override string ToString()
        {
            return Key;
        }
        private string Key
        {
            get
            {
                // A null surface form or category concatenates as empty, so null and empty produce
                // the same key and the same instance.
                return "t:" + m_surfaceForm + ":" + m_category;
            }
        }
        #region Hash code

        private readonly int m_hashCode;
        public override int GetHashCode()
        {
            return m_hashCode;
        }
        private int ComputeHashCode()
        {
            return ObjectMethods.SafeHash(m_surfaceForm)
                ^ ObjectMethods.SafeHash(m_category);
        }
    
        #endregion

        /// <summary>
        /// Reference equality is sound only because Create interns by key; two equal-keyed
        /// terminals from deserialization would not compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return object.ReferenceEquals(this, obj);
                
        }
    }
}
