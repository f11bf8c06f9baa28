/*
 * Attributes read by Message.Register: one marks a message class with its protocol ID and
 * auto-coding flag, the other marks each field to be coded.
 */
using System;

namespace UT_NetWorker
{
    public class ProtocolAttribute : Attribute
    {
        public ProtocolAttribute(uint id, bool bAuto)
        {
            m_nID = id;
            m_bAuto = bAuto;
        }

        public uint ID { get { return m_nID; } }

        public bool Auto { get { return m_bAuto; } }

        private uint m_nID;
        private bool m_bAuto;
    }

    public class FieldAttribute : Attribute
    {
        /// <summary>
        /// name must equal the field's declared name, because lookup uses it; id only sets the
        /// coding order.
        /// </summary>
        public FieldAttribute(string name, int id)
        {
            m_strName = name;
            m_nID = id;
        }

        public string Name { get { return m_strName; } }

        public int ID { get { return m_nID; } }

        private string m_strName;
        private int m_nID;
    }
}
