/*
 * An attribute that maps string keys to error IDs and can be repeated on one target. GetID scans a
 * member's attributes of this type and returns the ID of the first one whose key matches, throwing
 * KeyNotFoundException when none does.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PrinterCalibration
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    class ErrorMessageAttriibute : System.Attribute
    {
        /// <summary>
        /// A key string meant as the key argument of this attribute and of GetID.
        /// </summary>
        public const string C_SET_CARIB_TABLE   = "SET_CARIB_TABLE";          // キャリブレーション補正テーブル取得＆読込
        
        private string m_key;
        private CMsgIniDef.ErrorID m_id;

        public static CMsgIniDef.ErrorID GetID(MemberInfo member, string key)
        {
            // With inherit false, only attributes declared directly on the member are searched;
            // the key match is ordinal and case-sensitive.
            foreach (ErrorMessageAttriibute attr in member.GetCustomAttributes(typeof(ErrorMessageAttriibute), false))
            {
                if (key == attr.m_key)
                {
                    return attr.ID;
                }
            }

            // Reached only when no attribute on the member carries the key.
            throw new KeyNotFoundException();
        }

        public static CMsgIniDef.ErrorID GetID(object obj, string key)
        {
            // Reads the attributes from the runtime type of obj, meaning those on its class; a
            // null obj throws.
            MemberInfo member = (MemberInfo)obj.GetType();
            return GetID(member, key);
        }
        //--------------------------------------------------------------------------------
        // コンストラクタ
        //--------------------------------------------------------------------------------
        public ErrorMessageAttriibute(string key, CMsgIniDef.ErrorID id)
        {
            this.m_key = key;
            this.m_id  = id;
        }

        //--------------------------------------------------------------------------------
        // プロパティ
        //--------------------------------------------------------------------------------

        public CMsgIniDef.ErrorID ID
        {
            get
            {
                return this.m_id;
            }
        }
    }
}
