/*
 * Attaches a link text to an enum member and reads it back by reflection from that member's field.
 */
using System;

namespace PrinterCalibration
{
    /// <summary>
    /// カスタム属性クラス
    /// Enumの Linkテキスト を定義する
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class CEnumLinkTextAttribute : Attribute
    {
        string m_text;

        public CEnumLinkTextAttribute(string text)
        {
            this.m_text = text;
        }

        // 列挙型を指定してLinkテキストを返す(static)
        public static String GetText(Enum e)
        {
            Type type = e.GetType();
            String name = Enum.GetName(type, e);
            // A value with no named member, or a member that lacks the attribute, throws instead
            // of returning text. At most one attribute can exist per field.
            CEnumLinkTextAttribute[] attr = (CEnumLinkTextAttribute[])
                type.GetField(name).GetCustomAttributes(typeof(CEnumLinkTextAttribute), false);
            return attr[0].m_text;
        }
    }
}
