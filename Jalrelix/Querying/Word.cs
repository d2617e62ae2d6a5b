/*
 * Defines a vocabulary word for building queries, optionally tied to a domain entity. It turns the
 * word's filter formula, word expression, selected instances and query parameters into display
 * text, into formulas over one shared "Instance" referent, and into a single-column report. The
 * Set... methods that return a Word build a new copy and leave the current one unchanged.
 * Properties with setters and SetQueryParam change the word in place. LISP serialization writes
 * the entity's name but not the entity itself or the filter formula, so a word that has been read
 * back has only its entity name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Jalrelix.DomainModelling;
using Jalrelix.Logic;
using Jalrelix.Reports;
using Jalrelix.Utility;
using Jalrelix.Syntax;
using Jalrelix.QuestionSemantics;

namespace Jalrelix.Querying
{
    [Serializable]
    public class Word : Comparable, IWord, ILISPSerializableWithCreation
    {
        /// <summary>
        /// WriteMembers writes this marker first, and ReadMembers uses it to tell layouts apart. It
        /// equals VERSION2, so anything written now is read back through the VERSION2 branch.
        /// </summary>
        private const string CURRENT_VERSION = "###2###";
        private const string VERSION1 = "###1###";
        private const string VERSION2 = "###2###";

        private string m_baseSurfaceForm;
        private string m_category;
        private bool m_isPunctuation;
        private Entity m_entity;
        /// <summary>
        /// Kept apart from m_entity because serialization stores only the name; a word read back
        /// has this name while m_entity stays unset.
        /// </summary>
        private string m_entityName;
        private PartOfSpeechEnum m_partOfSpeech;
        private Formula m_filterFormula;
        private WordExpression m_wordExpression;
        /// <summary>
        /// Each call returns a new Referent named "Instance" with index 0. Every formula, filter
        /// map and report column in this class is built on it.
        /// </summary>
        public static Referent InstanceReferent { get { return new Referent("Instance", 0); } }
        /// <summary>
        /// Each dictionary maps column names to the values of one chosen instance; several
        /// selections are treated as alternatives joined by OR.
        /// </summary>
        private List<IDictionary<string, object>> m_selections = new List<IDictionary<string, object>>();
        private List<QueryParameter> m_queryParameters = new List<QueryParameter>();

        internal Word()
        {
        }

        /// <summary>
        /// AddRange copies the given items into this word's own lists, so later changes to those
        /// lists do not reach the caller's collections. A null collection leaves its list empty.
        /// </summary>
        internal Word(string baseSurfaceForm, string category, bool isPunctuation, Entity entity, 
            PartOfSpeechEnum partOfSpeech, Formula filterFormula, 
            WordExpression wordExpression, IEnumerable<IDictionary<string, object>> selections, IEnumerable<QueryParameter> queryParameters)
        {
            m_baseSurfaceForm = baseSurfaceForm;
            m_category = category;
            m_isPunctuation = isPunctuation;
            m_entity = entity;
            if (entity != null)
            {
                m_entityName = entity.Name;
            }
            m_partOfSpeech = partOfSpeech;
            m_filterFormula = filterFormula;
            m_wordExpression = wordExpression;
            if (selections != null) m_selections.AddRange(selections);
            if (queryParameters != null) m_queryParameters.AddRange(queryParameters);
        }

        public string BaseSurfaceForm { get { return m_baseSurfaceForm; } }
        /// <summary>
        /// Copies every field into a new Word with only the surface form changed.
        /// </summary>
        internal Word SetBaseSurfaceForm(string baseSurfaceForm)
        {
            return new Word(baseSurfaceForm, m_category, m_isPunctuation, m_entity, m_partOfSpeech,
                m_filterFormula,
                m_wordExpression, m_selections, m_queryParameters);
        }
        /// <summary>
        /// Builds the text in stages: parameter titles in the base form are replaced by their
        /// values; any selections then replace the whole text with their main-description values
        /// joined by " or "; and the filter, ORed with the word expression, is appended as natural
        /// language.
        /// </summary>
        public string DisplaySurfaceForm
        {
            get
            {
                string s = m_baseSurfaceForm;
                if (m_queryParameters != null)
                {
                  foreach (QueryParameter qp in m_queryParameters)
                  {
                    string rep = SimpleFormatter.Format(qp.CurrentValue);
                    // A null Value means the parameter still uses its current default, so that
                    // value is wrapped as "[value...]". HasDefaultQueryParameters uses the same
                    // test.
                    if (qp.Value != null)
                    {
                      s = s.Replace(qp.Title, rep);
                    }
                    else
                    {
                      s = s.Replace(qp.Title, "[" + rep + "...]");
                    }
                  }
                }
                if (m_selections != null && m_selections.Count > 0)
                {
                    // Each selection is read through the main-description column's name; a
                    // selection without that key shows as "undefined instance".
                    ColumnDef main = ColumnDef.GetMainDescription(ColumnDefs);
                    List<string> values = new List<string>();
                    foreach (IDictionary<string, object> selection in m_selections)
                    {
                        object v = null;
                        selection.TryGetValue(main.Name, out v);
                        if (v == null)
                        {
                            values.Add("undefined instance");
                        }
                        else
                        {
                            values.Add(SimpleFormatter.Format(v));
                        }
                    }
                    s = CollectionMethods.ToString(values, " or ");
                }
                Formula filterFormula = m_filterFormula;
                if (m_wordExpression != null)
                {
                    // The word expression is translated against InstanceReferent, so the converter
                    // sees one formula over the same referent as the filter.
                    filterFormula = FormulaBuilder.CreateOr(filterFormula, m_wordExpression.TranslateToFormula(InstanceReferent));
                }
                if (filterFormula != null)
                {
                    s = s + " " + new FormulaToNaturalLanguageConvertor(ColumnDefs).Convert(filterFormula);
                }
                return s;
            }
        }
        /// <summary>
        /// Views the entity's referent functions as column definitions; returns null when the word
        /// has no entity.
        /// </summary>
        private IEnumerable<ColumnDef> ColumnDefs 
        {
            get
            {
                if (m_entity != null)
                {
                    return CollectionMethods.Cast<ReferentFunction, ColumnDef>(
                        m_entity.ReferentFunctions, null);
                }
                return null;
            }
        }

        public string Category { get { return m_category; } }
        public bool IsPunctuation { get { return false; } }

        public Entity Entity { get { return m_entity; } }
        /// <summary>
        /// The filter formula, word expression and selections are kept only when there was no
        /// entity before or the new entity equals the old one; otherwise they are dropped, and the
        /// null selections become an empty list. Query parameters are always kept.
        /// </summary>
        internal Word SetEntity(Entity entity, PartOfSpeechEnum partOfSpeech)
        {
          return new Word(m_baseSurfaceForm, m_category, m_isPunctuation, entity, partOfSpeech,
              m_entity == null || ObjectMethods.SafeEquals(entity, m_entity) ? m_filterFormula : null,
              m_entity == null || ObjectMethods.SafeEquals(entity, m_entity) ? m_wordExpression : null,
              m_entity == null || ObjectMethods.SafeEquals(entity, m_entity) ? m_selections : null,
              m_queryParameters);
        }

        public string EntityName { get { return m_entityName; } }

        public PartOfSpeechEnum PartOfSpeech { get { return m_partOfSpeech; } }

        /// <summary>
        /// Returns null without an entity. Otherwise it wraps the given filter in a
        /// ConstraintFormula that binds InstanceReferent to instances of the entity. It returns a
        /// report with one column, titled by the base surface form, over that referent, plus a
        /// filter map holding the joined formula.
        /// </summary>
        public Report Report(Formula filter)
        {
            if (m_entity == null) return null;
            Formula joinedFormula = new ConstraintFormula(filter, new Referent[0], 
                new UnaryPredicateFormula(m_entity, InstanceReferent));
            Dictionary<Referent, Formula> filterFormulaMap = new Dictionary<Referent, Formula>();
            filterFormulaMap[InstanceReferent] = joinedFormula;
            return new Report(joinedFormula, 
                new ReferentDesc[] { new ReferentDesc(InstanceReferent, this.BaseSurfaceForm, new ColumnKindEnum[0], InstanceReferent) },
                new Referent[] { InstanceReferent }, new Referent[0], new Referent[] { InstanceReferent }, filterFormulaMap);
        }
        public bool CanBeFiltered
        {
          get
          {
            // The entity must carry the IsInstanceSelectable property set to true. A missing
            // property counts as not filterable.
            return m_entity != null && ObjectMethods.SafeEquals(m_entity.FindProperty(EntityPropertyKeyEnum.IsInstanceSelectable), true);
          }
        }
        /// <summary>
        /// Unlike the Set... methods, this setter changes this instance rather than returning a
        /// copy.
        /// </summary>
        public Formula FilterFormula
        {
          get
          {
            return m_filterFormula;
          }
          set
          {
            m_filterFormula = value;
          }
        }
      public void SetNamedFilter(string name)
      {
      }
        public WordExpression WordExpression
        {
          get
          {
            return m_wordExpression;
          }
          set
          {
            m_wordExpression = value;
          }
        }
        public bool HasWordExpressions
        {
          get
          {
            return m_wordExpression != null;
          }
        }
        /// <summary>
        /// Uses the same translation against InstanceReferent that DisplaySurfaceForm ORs into the
        /// filter.
        /// </summary>
        internal Formula WordExpressionFormula
        {
          get
          {
            if (m_wordExpression == null) return null;
            return m_wordExpression.TranslateToFormula(InstanceReferent);
          }
        }
        public IEnumerable<IDictionary<string, object>> Selections
        {
            get
            {
                return m_selections;
            }
            // The list is cleared before refilling. A null value makes AddRange throw
            // ArgumentNullException and leaves the selections empty.
            set
            {
                m_selections.Clear();
                m_selections.AddRange(value);
            }
        }
        public bool HasSelections { get { return m_selections.Count > 0; } }
        /// <summary>
        /// For each selection, equality tests on main-description columns are joined; the
        /// per-selection formulas are then ORed. For example, {Name: "Paris"} and {Name: "Rome"},
        /// with Name as the main description, give Instance.Name = "Paris" OR Instance.Name =
        /// "Rome". Keys for other columns add nothing, and a value that is not IComparable becomes
        /// a null constant through the "as" cast.
        /// </summary>
        internal Formula SelectionsFormula 
        {
            get
            {
                if (m_selections == null) return null;
                if (m_entity == null) return null;
                IEnumerable<ColumnDef> columnDefs = ColumnDefs;
                Formula columnsFormula = null;
                foreach (IDictionary<string, object> selection in m_selections)
                {
                    Formula instanceFormula = null;
                    foreach (string key in selection.Keys)
                    {
                        ColumnDef columnDef = ColumnDef.Get(columnDefs, key);
                        if (columnDef.IsOfKind(ColumnKindEnum.MainDescriptionField))
                        {
                            instanceFormula = FormulaBuilder.CreateJoin(instanceFormula,
                                new ComparisonFormula(ComparisonOperatorEnum.EqualTo, 
                                    new ReferentFunctionTerm(InstanceReferent, key), 
                                    new ConstantTerm(selection[key] as IComparable)));
                        }
                    }
                    columnsFormula = FormulaBuilder.CreateOr(columnsFormula, instanceFormula);
                }
                return columnsFormula;
            }
        }

        public IEnumerable<QueryParameter> QueryParameters { get { return m_queryParameters; } }
        /// <summary>
        /// Rebuilds the list and replaces each parameter whose title matches exactly with a copy
        /// carrying the new value, keeping its type and default. An unknown title leaves every
        /// parameter as it was. This changes the word in place.
        /// </summary>
        public void SetQueryParam(string title, object val)
        {
          List<QueryParameter> changed = new List<QueryParameter>();
          for (int i = 0; i < m_queryParameters.Count; i++)
          {
            QueryParameter qp = m_queryParameters[i];
            if (qp.Title.Equals(title))
            {
              changed.Add(new QueryParameter(qp.Title, qp.QueryParameterType, val, qp.DefaultValue));
            }
            else
            {
              changed.Add(qp);
            }
          }
          m_queryParameters = changed;
        }
        internal Word SetQueryParams(IEnumerable<QueryParameter> queryParams)
        {
          // Only the first assignment counts: a word that already has parameters is returned
          // unchanged, and the new ones are ignored.
          if (m_queryParameters.Count > 0) return this;
          return new Word(m_baseSurfaceForm, m_category, m_isPunctuation, m_entity, m_partOfSpeech,
              m_filterFormula,
              m_wordExpression, m_selections, queryParams);
        }
        public bool HasQueryParameters { get { return m_queryParameters.Count > 0; } }
        /// <summary>
        /// True as soon as one parameter has no explicit Value, meaning DisplaySurfaceForm shows it
        /// with brackets.
        /// </summary>
        public bool HasDefaultQueryParameters
        {
            get
            {
                foreach (QueryParameter qp in m_queryParameters)
                {
                    if (qp.Value == null) return true;
                }
                return false;
            }
        }

        #region Overrides of Comparable

        public override int GetHashCode()
        {
            // Combines the base hash with the same two fields that CompareTo checks after the base
            // comparison.
            return base.GetHashCode() ^ m_baseSurfaceForm.GetHashCode() ^ m_isPunctuation.GetHashCode();
        }

        /// <summary>
        /// Orders first by the base comparison, then by surface form using string.CompareTo, which
        /// is culture-sensitive, and finally by the punctuation flag, with false before true.
        /// </summary>
        public override int CompareTo(object obj)
        {
            int n = base.CompareTo(obj);
            if (n != 0) return n;
            Word w = obj as Word;
            n = m_baseSurfaceForm.CompareTo(w.m_baseSurfaceForm);
            if (n != 0) return n;
            return m_isPunctuation.CompareTo(w.m_isPunctuation);
        }

        #endregion

        public override string ToString()
        {
            return m_baseSurfaceForm;
        }

        #region Implementation of ILISPSerializable

        /// <summary>
        /// Writes in this order: version marker, surface form, category, punctuation flag, entity
        /// name, part of speech, query parameters, selections and word expression. ReadMembers must
        /// read in the same order, and the filter formula is not written.
        /// </summary>
        public virtual void WriteMembers(List<LISPExpression> exprs)
        {
            LISPSerializer.WriteString(exprs, CURRENT_VERSION);
            LISPSerializer.WriteString(exprs, m_baseSurfaceForm);
            LISPSerializer.WriteString(exprs, m_category);
            LISPSerializer.WriteBool(exprs, m_isPunctuation);
            LISPSerializer.WriteString(exprs, m_entityName);
            LISPSerializer.WriteEnum(exprs, m_partOfSpeech);
            PrototypeLISPSerializer<QueryParameter> qpLISP = new PrototypeLISPSerializer<QueryParameter>(new QueryParameter());
            LISPSerializer.WriteCollection(exprs, m_queryParameters, qpLISP);
            DictionaryLISPSerializer<string, object> deLISP = new DictionaryLISPSerializer<string, object>(new StringLISPSerializer(), new TypedValueLISPSerializer());
            LISPSerializer.WriteCollection(exprs, m_selections, deLISP);
            LISPSerializer.WriteObject(exprs, m_wordExpression);
        }

        public virtual void ReadMembers(IEnumerator<LISPExpression> exprEnumerator)
        {
            // The first string is either a marker beginning with "###" or, in the oldest layout,
            // the surface form itself.
            string version = LISPSerializer.ReadString(exprEnumerator);
            if (!version.StartsWith("###"))
            {
                // version 0 was before version numbers were auto-written
                m_baseSurfaceForm = version;
                m_category = LISPSerializer.ReadString(exprEnumerator);
                m_isPunctuation = LISPSerializer.ReadBool(exprEnumerator);
                // The oldest layout has no entity name or part of speech, so the name is cleared
                // and the part of speech keeps its default.
                m_entityName = null;
                PrototypeLISPSerializer<QueryParameter> qpLISP = new PrototypeLISPSerializer<QueryParameter>(new QueryParameter());
                // ReadCollection adds to the existing lists, which are empty on a word made by
                // Create.
                LISPSerializer.ReadCollection(exprEnumerator, m_queryParameters, qpLISP);
                DictionaryLISPSerializer<string, object> deLISP = new DictionaryLISPSerializer<string, object>(new StringLISPSerializer(), new TypedValueLISPSerializer());
                LISPSerializer.ReadCollection(exprEnumerator, m_selections, deLISP);
                m_wordExpression = LISPSerializer.ReadObject(exprEnumerator, 
                    WordExpression.BuildExpression(WordExpressionOperatorEnum.RepeatAny, "", ""));
            }
            else if (version.Equals(VERSION2))
            {
                m_baseSurfaceForm = LISPSerializer.ReadString(exprEnumerator);
                m_category = LISPSerializer.ReadString(exprEnumerator);
                m_isPunctuation = LISPSerializer.ReadBool(exprEnumerator);
                m_entityName = LISPSerializer.ReadString(exprEnumerator);
                m_partOfSpeech = LISPSerializer.ReadEnum(exprEnumerator, PartOfSpeechEnum.Any);
                PrototypeLISPSerializer<QueryParameter> qpLISP = new PrototypeLISPSerializer<QueryParameter>(new QueryParameter());
                LISPSerializer.ReadCollection(exprEnumerator, m_queryParameters, qpLISP);
                DictionaryLISPSerializer<string, object> deLISP = new DictionaryLISPSerializer<string, object>(new StringLISPSerializer(), new TypedValueLISPSerializer());
                LISPSerializer.ReadCollection(exprEnumerator, m_selections, deLISP);
                m_wordExpression = LISPSerializer.ReadObject(exprEnumerator,
                    WordExpression.BuildExpression(WordExpressionOperatorEnum.RepeatAny, "", ""));
            }
        }

        /// <summary>
        /// Returns an empty word that ReadMembers fills in; apart from the two empty lists, every
        /// field starts at its default.
        /// </summary>
        public ILISPSerializableWithCreation Create()
        {
            return new Word();
        }

        #endregion
    }
}
