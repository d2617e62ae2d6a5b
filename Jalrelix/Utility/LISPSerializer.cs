using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Jalrelix.Utility
{
    /// <summary>
    /// Writes values as LISPExpressions and reads them back. Each Write method appends exactly one
    /// expression, and the matching Read method takes exactly one, so members written in a given
    /// order are read back in the same order.
    ///
    /// Reading works on an enumerator that is already positioned: the caller calls MoveNext
    /// once before the first read, and every Read method takes the current expression and then
    /// advances past it. Once the expressions are used up, a Read method returns its default
    /// (null, 0, false, or the prototype passed in), which is how data written by an older
    /// layout with fewer members is read. A value written as nil is read back as null.
    ///
    /// Null strings, objects, collections and typed values are written as the identifier nil.
    /// </summary>
    public static class LISPSerializer
    {
        private const string Nil = "nil";
        private const string True = "true";
        private const string False = "false";

        #region Atoms

        /// <summary>
        /// Writes atom as an identifier, e.g. a type name.
        /// </summary>
        public static void WriteAtom(List<LISPExpression> exprs, string atom)
        {
            exprs.Add(new LISPExpression(LISPTokenTypeEnum.Identifier, atom));
        }

        /// <summary>
        /// Reads an atom and returns its text (null when the expressions are used up).
        /// </summary>
        public static string ReadAtom(IEnumerator<LISPExpression> exprs)
        {
            LISPExpression expr = Next(exprs);
            return expr == null ? null : expr.Text;
        }

        public static void WriteString(List<LISPExpression> exprs, string value)
        {
            if (value == null)
            {
                WriteNil(exprs);
            }
            else
            {
                exprs.Add(new LISPExpression(LISPTokenTypeEnum.String, value));
            }
        }

        public static string ReadString(IEnumerator<LISPExpression> exprs)
        {
            LISPExpression expr = Next(exprs);
            if (IsNil(expr))
            {
                return null;
            }
            return expr.Text;
        }

        public static void WriteInt(List<LISPExpression> exprs, int value)
        {
            exprs.Add(new LISPExpression(LISPTokenTypeEnum.Number, value.ToString(CultureInfo.InvariantCulture)));
        }

        public static int ReadInt(IEnumerator<LISPExpression> exprs)
        {
            LISPExpression expr = Next(exprs);
            if (IsNil(expr))
            {
                return 0;
            }
            return int.Parse(expr.Text, CultureInfo.InvariantCulture);
        }

        public static void WriteBool(List<LISPExpression> exprs, bool value)
        {
            WriteAtom(exprs, value ? True : False);
        }

        public static bool ReadBool(IEnumerator<LISPExpression> exprs)
        {
            LISPExpression expr = Next(exprs);
            return !IsNil(expr) && expr.Text == True;
        }

        /// <summary>
        /// Writes the enum value by its name.
        /// </summary>
        public static void WriteEnum<TEnum>(List<LISPExpression> exprs, TEnum value) where TEnum : struct
        {
            WriteAtom(exprs, value.ToString());
        }

        /// <summary>
        /// Reads an enum value by its name; returns prototype when no value can be read.
        /// </summary>
        public static TEnum ReadEnum<TEnum>(IEnumerator<LISPExpression> exprs, TEnum prototype) where TEnum : struct
        {
            LISPExpression expr = Next(exprs);
            TEnum value;
            if (IsNil(expr) || !Enum.TryParse<TEnum>(expr.Text, out value))
            {
                return prototype;
            }
            return value;
        }

        #endregion

        #region Typed values

        /// <summary>
        /// Writes a value together with its type, as (TypeCode text), e.g. (Double 10) or
        /// (DateTime "2008-01-31T00:00:00.0000000"), so ReadTypedValue gives back a value of the
        /// same type. Takes null, DBNull and the primitive types (string, char, bool, the
        /// integer types, float, double, decimal, DateTime).
        /// </summary>
        public static void WriteTypedValue(List<LISPExpression> exprs, object value)
        {
            if (value == null)
            {
                WriteNil(exprs);
                return;
            }
            TypeCode typeCode = Convert.GetTypeCode(value);
            if (typeCode == TypeCode.Object || typeCode == TypeCode.Empty || value is Enum)
            {
                throw new NotSupportedException("A value of type " + value.GetType().FullName + " cannot be written as a typed value.");
            }

            List<LISPExpression> items = new List<LISPExpression>();
            WriteAtom(items, typeCode.ToString());
            switch (typeCode)
            {
                case TypeCode.DBNull:
                    break;
                case TypeCode.String:
                case TypeCode.Char:
                    items.Add(new LISPExpression(LISPTokenTypeEnum.String, Convert.ToString(value, CultureInfo.InvariantCulture)));
                    break;
                case TypeCode.Boolean:
                    WriteBool(items, (bool)value);
                    break;
                case TypeCode.DateTime:
                    items.Add(new LISPExpression(LISPTokenTypeEnum.String, ((DateTime)value).ToString("o", CultureInfo.InvariantCulture)));
                    break;
                case TypeCode.Single:
                    items.Add(new LISPExpression(LISPTokenTypeEnum.Number, ((float)value).ToString("R", CultureInfo.InvariantCulture)));
                    break;
                case TypeCode.Double:
                    items.Add(new LISPExpression(LISPTokenTypeEnum.Number, ((double)value).ToString("R", CultureInfo.InvariantCulture)));
                    break;
                default:
                    items.Add(new LISPExpression(LISPTokenTypeEnum.Number, Convert.ToString(value, CultureInfo.InvariantCulture)));
                    break;
            }
            exprs.Add(new LISPExpression(items));
        }

        /// <summary>
        /// Reads what WriteTypedValue wrote; null when nil or used up.
        /// </summary>
        public static object ReadTypedValue(IEnumerator<LISPExpression> exprs)
        {
            LISPExpression expr = Next(exprs);
            if (IsNil(expr))
            {
                return null;
            }
            TypeCode typeCode = (TypeCode)Enum.Parse(typeof(TypeCode), expr.Items[0].Text);
            if (typeCode == TypeCode.DBNull)
            {
                return DBNull.Value;
            }
            string text = expr.Items[1].Text;
            switch (typeCode)
            {
                case TypeCode.Boolean:
                    return text == True;
                case TypeCode.DateTime:
                    return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                default:
                    return Convert.ChangeType(text, typeCode, CultureInfo.InvariantCulture);
            }
        }

        #endregion

        #region Objects and collections

        /// <summary>
        /// Writes the object as the list of the expressions its WriteMembers writes.
        /// </summary>
        public static void WriteObject(List<LISPExpression> exprs, ILISPSerializable obj)
        {
            if (obj == null)
            {
                WriteNil(exprs);
                return;
            }
            exprs.Add(new LISPExpression(MembersOf(obj)));
        }

        /// <summary>
        /// Reads an object written by WriteObject. The object is made by prototype.Create() when
        /// the prototype is an ILISPSerializableWithCreation, otherwise the prototype itself is
        /// filled. A null object (nil) is read back as null; when the expressions are used up,
        /// i.e. the stored data has no such member, the prototype is returned as it is.
        /// </summary>
        public static T ReadObject<T>(IEnumerator<LISPExpression> exprs, T prototype)
        {
            LISPExpression expr = Next(exprs);
            if (expr == null)
            {
                return prototype;
            }
            if (IsNil(expr))
            {
                return default(T);
            }
            ILISPSerializable obj;
            ILISPSerializableWithCreation creator = prototype as ILISPSerializableWithCreation;
            if (creator != null)
            {
                obj = creator.Create();
            }
            else
            {
                obj = (ILISPSerializable)prototype;
            }
            LISPExpressionEnumerator members = new LISPExpressionEnumerator(expr.Items);
            members.MoveNext();
            obj.ReadMembers(members);
            return (T)obj;
        }

        /// <summary>
        /// Writes the items as one list, each item written by itemSerializer.
        /// </summary>
        public static void WriteCollection<T>(List<LISPExpression> exprs, IEnumerable<T> items, ILISPTypedSerializer<T> itemSerializer)
        {
            if (items == null)
            {
                WriteNil(exprs);
                return;
            }
            List<LISPExpression> itemExprs = new List<LISPExpression>();
            foreach (T item in items)
            {
                itemSerializer.Write(itemExprs, item);
            }
            exprs.Add(new LISPExpression(itemExprs));
        }

        /// <summary>
        /// Reads a list written by WriteCollection and adds its items to items.
        /// </summary>
        public static void ReadCollection<T>(IEnumerator<LISPExpression> exprs, ICollection<T> items, ILISPTypedSerializer<T> itemSerializer)
        {
            LISPExpression expr = Next(exprs);
            if (IsNil(expr))
            {
                return;
            }
            LISPExpressionEnumerator itemExprs = new LISPExpressionEnumerator(expr.Items);
            itemExprs.MoveNext();
            while (itemExprs.HasCurrent)
            {
                items.Add(itemSerializer.Read(itemExprs));
            }
        }

        #endregion

        #region Text form

        /// <summary>
        /// The text form of the object's members, e.g. ("N" Integer nil (Double 10)).
        /// </summary>
        public static string ToString(ILISPSerializable obj)
        {
            return new LISPExpression(MembersOf(obj)).ToString();
        }

        #endregion

        #region Helpers

        private static List<LISPExpression> MembersOf(ILISPSerializable obj)
        {
            List<LISPExpression> members = new List<LISPExpression>();
            obj.WriteMembers(members);
            return members;
        }

        private static void WriteNil(List<LISPExpression> exprs)
        {
            WriteAtom(exprs, Nil);
        }

        /// <summary>
        /// True for a missing expression (the expressions are used up) and for nil.
        /// </summary>
        internal static bool IsNil(LISPExpression expr)
        {
            return expr == null || (expr.IsAtom && expr.AtomType == LISPTokenTypeEnum.Identifier && expr.Text == Nil);
        }

        /// <summary>
        /// Takes the current expression and advances past it; null when the expressions are
        /// used up.
        /// </summary>
        internal static LISPExpression Next(IEnumerator<LISPExpression> exprs)
        {
            LISPExpression expr = exprs.Current;
            exprs.MoveNext();
            return expr;
        }

        #endregion
    }

    /// <summary>
    /// Enumerates the expressions of a list; Current is null once they are used up.
    /// </summary>
    internal class LISPExpressionEnumerator : IEnumerator<LISPExpression>
    {
        private IList<LISPExpression> m_items;
        private int m_index = -1;

        public LISPExpressionEnumerator(IList<LISPExpression> items)
        {
            m_items = items;
        }

        public bool HasCurrent
        {
            get { return m_index >= 0 && m_index < m_items.Count; }
        }

        public LISPExpression Current
        {
            get { return HasCurrent ? m_items[m_index] : null; }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            if (m_index < m_items.Count)
            {
                m_index++;
            }
            return m_index < m_items.Count;
        }

        public void Reset()
        {
            m_index = -1;
        }

        public void Dispose()
        {
        }
    }
}
