/*
 * Holds one item's index, raw value and display string; the Value setter turns an XmlNode[] into
 * an int, float, DateTime or string by trying each parse in turn.
 */
using System;
using System.Xml;

public class ItemData
{
    int m_idx;
    object m_value;
    string m_formattedValue;

    public ItemData()
    {
    }
    public ItemData( int idx, object value, string formattedValue )
	{
        m_idx = idx;
        m_value = value;
        m_formattedValue = formattedValue;
	}

    public int Idx
    {
        get { return m_idx; }
        set { m_idx = value; }
    }
    public object Value
    {
        get { return m_value; }
        set 
        {
            if (value != null)
            {
                // values of unknown type arrive as an underlying XmlNode[]
                if (value.GetType().Equals(typeof(XmlNode[])))
                {
                    // Only the first node's text is read.
                    string str = ((XmlNode[])value)[0].InnerText;

                    int i;
                    // Order matters: "42" becomes int 42, "4.5" fails the int parse and becomes
                    // float 4.5, and only text rejected by both number parses can become a
                    // DateTime.
                    if (int.TryParse(str, out i))
                    {
                        m_value = i;
                        return;
                    }
                    float f;
                    if (float.TryParse(str, out f))
                    {
                        m_value = f;
                        return;
                    }
                    DateTime t;
                    if (DateTime.TryParse(str, out t))
                    {
                        m_value = t;
                        return;
                    }
                    // Text that no parse accepts is kept as the plain string.
                    m_value = str;
                    return;
                }
            }
            // Null and values of any other type are stored unchanged.
            m_value = value; 
        }
    }

    public string FormattedValue
    {
        get { return m_formattedValue; }
        set { m_formattedValue = value; }
    }
}
