/*
 * Turns a dictionary into a flat list such as (k1 v1 k2 v2) and back, handing each key and value
 * to the serializers it was given; reading relies on each serializer taking exactly one expression
 * so keys and values stay paired.
 */
using System.Collections.Generic;

namespace Jalrelix.Utility
{
    /// <summary>
    /// Reads and writes a dictionary as one list of alternating keys and values, each written by
    /// its own serializer. A null dictionary is written as nil and read back as null.
    /// </summary>
    public class DictionaryLISPSerializer<TKey, TValue> : ILISPTypedSerializer<IDictionary<TKey, TValue>>
    {
        private ILISPTypedSerializer<TKey> m_keySerializer;
        private ILISPTypedSerializer<TValue> m_valueSerializer;

        public DictionaryLISPSerializer(ILISPTypedSerializer<TKey> keySerializer, ILISPTypedSerializer<TValue> valueSerializer)
        {
            m_keySerializer = keySerializer;
            m_valueSerializer = valueSerializer;
        }

        #region ILISPTypedSerializer<IDictionary<TKey, TValue>> Members

        public IDictionary<TKey, TValue> Read(IEnumerator<LISPExpression> expr)
        {
            LISPExpression dictionaryExpr = LISPSerializer.Next(expr);
            if (LISPSerializer.IsNil(dictionaryExpr))
            {
                return null;
            }
            Dictionary<TKey, TValue> result = new Dictionary<TKey, TValue>();
            // The inner enumerator starts before the first item, so MoveNext positions it; each
            // Read then advances past what it takes, and the loop ends once HasCurrent is false.
            LISPExpressionEnumerator entries = new LISPExpressionEnumerator(dictionaryExpr.Items);
            entries.MoveNext();
            while (entries.HasCurrent)
            {
                TKey key = m_keySerializer.Read(entries);
                // Indexer assignment lets a repeated key keep its last value instead of throwing
                // as Add would.
                result[key] = m_valueSerializer.Read(entries);
            }
            return result;
        }

        public void Write(List<LISPExpression> exprs, IDictionary<TKey, TValue> t)
        {
            if (t == null)
            {
                LISPSerializer.WriteAtom(exprs, "nil");
                return;
            }
            List<LISPExpression> entries = new List<LISPExpression>();
            foreach (KeyValuePair<TKey, TValue> entry in t)
            {
                m_keySerializer.Write(entries, entry.Key);
                m_valueSerializer.Write(entries, entry.Value);
            }
            // An empty dictionary becomes the empty list (), which reads back as an empty
            // dictionary, not null.
            exprs.Add(new LISPExpression(entries));
        }

        #endregion
    }
}
