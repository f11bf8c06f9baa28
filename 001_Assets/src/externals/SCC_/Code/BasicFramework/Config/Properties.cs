/*
 * 属性适配器, 支持key, val的类型自定义
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using DALRITRO.Basic.Logging;

namespace DALRITRO.Basic.Config
{
    /// <summary>
    /// Key-value table filled from "key=value" text lines through caller-supplied decoders, with
    /// keys kept in first-seen order.
    /// </summary>
    public class Properties<K, V>
    {
        public delegate K key_decoder(string data);
        public delegate V value_decoder(string data);

        /// <summary>
        /// A missing key returns default(V) instead of throwing.
        /// </summary>
        public V this[K key] { get { if (m_table.ContainsKey(key)) return m_table[key]; return default(V); } }
        public List<K> keys { get { return m_keys; } }

        public Properties() { }

        public bool Load(string filePath, key_decoder kd, value_decoder vd)
        {
            m_keyDecoder = kd;
            m_valueDecoder = vd;
            // On Android the file is read through WWW and split on '\n' only, so a trailing '\r'
            // stays in values. Split always returns at least one element, so this branch reports
            // true even for empty text.
            if (Application.platform == RuntimePlatform.Android)
            {
                WWW www = new WWW(filePath);
                while (!www.isDone) ;
                string dataString = www.text;
                string[] arrayString = dataString.Split('\n');
                int nLength = arrayString.Length;
                for (int i = 0; i < nLength; ++i)
                    ParseVeyAndValue(arrayString[i]);
                return nLength > 0;
            }
            else if (File.Exists(filePath))
            {
                // Reads with the system default encoding. ReadLine strips line endings.
                StreamReader streamReader = new StreamReader(filePath, Encoding.Default);
                String line;
                while ((line = streamReader.ReadLine()) != null) ParseVeyAndValue(line);
                streamReader.Close();
                return true;
            }
            return false;
        }
        public void Unload()
        {
            m_table.Clear();
            m_keys.Clear();
        }
        public bool ContainsKey(K key) { return m_table.ContainsKey(key); }
        public int IndexOf(K key) { return m_keys.IndexOf(key); }

        private void ParseVeyAndValue(string line)
        {
            if (!String.IsNullOrEmpty(line))
            {
                // Only the first two parts are used: "a=b=c" stores b under a, and lines without
                // '=' are ignored.
                string[] viVal = line.Split('=');
                if (viVal.Length < 2) return;
                Save(m_keyDecoder(viVal[0]), m_valueDecoder(viVal[1]));
            }
        }

        /// <summary>
        /// A repeated key overwrites the value but keeps its original position in keys.
        /// </summary>
        private void Save(K key, V value)
        {
            if (m_table.ContainsKey(key))
                m_table[key] = value;
            else
            {
                m_keys.Add(key);
                m_table.Add(key, value);
            }
        }

        private Dictionary<K, V> m_table = new Dictionary<K, V>();
        private List<K> m_keys = new List<K>();
        private key_decoder m_keyDecoder;
        private value_decoder m_valueDecoder;
    }

}
