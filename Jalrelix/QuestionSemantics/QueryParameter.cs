/*
 * Holds one titled, typed query parameter with an optional value and a fallback default, and
 * round-trips it through the LISP serializer. WriteMembers emits title, type, value and default in
 * that order, and ReadMembers must consume them in the same order. Create and the parameterless
 * constructor supply a blank instance for ReadMembers to fill during reading. ToString renders the
 * same serialized form.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Utility;

namespace Jalrelix.QuestionSemantics
{
    [Serializable]
    public class QueryParameter : ILISPSerializableWithCreation
    {
        #region Data members

        private string m_title;
        private QueryParameterTypeEnum m_queryParameterType;
        private object m_value;
        private object m_defaultValue;

        #endregion

        public QueryParameter(string title, QueryParameterTypeEnum queryParameterType, object value, object defaultValue)
        {
            m_title = title;
            m_queryParameterType = queryParameterType;
            m_value = value;
            m_defaultValue = defaultValue;
        }

        /*=======+
        | Access |
        +=======*/

        public string Title
        {
            get { return m_title; }
        }

        public QueryParameterTypeEnum QueryParameterType
        {
            get { return m_queryParameterType; }
        }

        public object Value
        {
            get { return m_value; }
        }

        public object DefaultValue
        {
            get { return m_defaultValue; }
        }
        /// <summary>
        /// The default is used only when the value is null: a value of 5 with default 0 gives 5,
        /// while a null value with default 0 gives 0.
        /// </summary>
        public object CurrentValue
        {
            get { return m_value ?? m_defaultValue; }
        }

        /*============+
        | Persistence |
        +============*/

        #region ILISPSerializable Members

        public virtual void WriteMembers(List<LISPExpression> exprs)
        {
            LISPSerializer.WriteString(exprs, m_title);
            LISPSerializer.WriteEnum(exprs, m_queryParameterType);
            // Value and default are written as typed values, so their runtime type travels with
            // them instead of being taken from the parameter type.
            LISPSerializer.WriteTypedValue(exprs, m_value);
            LISPSerializer.WriteTypedValue(exprs, m_defaultValue);
        }

        /// <summary>
        /// Reads fields in exactly the order WriteMembers wrote them; reordering either method
        /// breaks existing serialized data.
        /// </summary>
        public virtual void ReadMembers(IEnumerator<LISPExpression> exprEnumerator)
        {
            m_title = LISPSerializer.ReadString(exprEnumerator);
            m_queryParameterType = LISPSerializer.ReadEnum<QueryParameterTypeEnum>(exprEnumerator, QueryParameterTypeEnum.String);
            m_value = LISPSerializer.ReadTypedValue(exprEnumerator);
            m_defaultValue = LISPSerializer.ReadTypedValue(exprEnumerator);
        }

        #endregion

        #region ILISPSerializableWithCreation Members

        /// <summary>
        /// Returns a fresh blank instance rather than a copy of this one, so no state carries over
        /// into the object being read.
        /// </summary>
        public ILISPSerializableWithCreation Create()
        {
            return new QueryParameter();
        }

        #endregion

        public QueryParameter()
        {
            // Blank defaults leave the value null, so CurrentValue returns the default until
            // ReadMembers replaces these fields.
            m_title = "Undefined";
            m_queryParameterType = QueryParameterTypeEnum.String;
            m_value = null;
            m_defaultValue = "";
        }

        public override string ToString()
        {
            return LISPSerializer.ToString(this);
        }
    }
}
