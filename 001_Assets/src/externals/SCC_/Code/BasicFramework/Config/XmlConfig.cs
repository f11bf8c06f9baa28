/****************************************
 * 加载, 解析Xml配置
 ****************************************/
using System;
using UnityEngine;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Reflection;
using DALRITRO.Basic.Logging;
using DALRITRO.Basic.FileSystem;
using DALRITRO.Basic.BundleResource;

namespace DALRITRO.Basic.Config
{
    /// <summary>
    /// Stores a table as Xml/{name}.xml under Resource.configFolder, with root GameConfig, one
    /// child element per row and one attribute per field.
    /// </summary>
    public class XmlConfig : IConfig
    {
        public void Load<T>(string cfgName, List<Data> dataSet, List<FieldAttribute> lstField) where T : Data, new()
        {
            string filePath = string.Format("{0}Xml/{1}.xml", Resource.configFolder, cfgName);
            XmlDocument xmlDoc = new XmlDocument();
            // No resolver is set, so external DTDs and entities are not fetched.
            xmlDoc.XmlResolver = null;
            // Off Android, a missing file leaves the document empty, so no root is found and no
            // rows are added.
            if (Application.platform == RuntimePlatform.Android)
            {
                WWW www = new WWW(filePath);
                while (!www.isDone) ;
                xmlDoc.LoadXml(www.text);
            }
            else if (File.Exists(filePath))
            {
                xmlDoc.Load(filePath);
            }
            XmlNode rootNode = xmlDoc.SelectSingleNode("GameConfig");
            if (rootNode != null)
            {
                Type type = typeof(T);
                Dictionary<Type, decoder> decoders = Data.decoders;

                // Every child element counts as a row, whatever its tag name.
                foreach (XmlElement elNode in rootNode.SelectNodes("*"))
                {
                    T data = new T();
                    foreach (var field in lstField)
                    {
                        // A missing attribute yields an empty string. String fields then become
                        // "", while numeric decoders throw FormatException.
                        var text = elNode.GetAttribute(field.name);
                        FieldInfo fieldInfo = type.GetField(field.name, Data.bindingFlags);
                        decoder dc = null;
                        // Fields without a decoder keep the value set by the constructor.
                        if (decoders.TryGetValue(fieldInfo.FieldType, out dc))
                        {
                            object val = dc(text);
                            fieldInfo.SetValue(data, val);
                        }
                    }
                    dataSet.Add(data);
                }
            }

        }

        public void Save(string cfgName, Data data, List<FieldAttribute> lstField)
        {
            string filePath = string.Format("{0}Xml/{1}.xml", Resource.configFolder, cfgName);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            XmlNode rootNode;
            // An existing file is loaded and added to. Otherwise a new document with a UTF-8
            // declaration and a GameConfig root is built.
            if (File.Exists(filePath))
            {
                xmlDoc.Load(filePath);
                rootNode = xmlDoc.SelectSingleNode("GameConfig");
            }
            else
            {
                XmlDeclaration declaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
                xmlDoc.AppendChild(declaration);
                rootNode = xmlDoc.CreateElement("GameConfig");
                xmlDoc.AppendChild(rootNode);
            }

            Dictionary<Type, encoder> encoders = Data.encoders;
            Type type = data.GetType();
            // Each save appends a new element named after the table, even when a row with the same
            // id is already in the file.
            XmlElement nodeElement = xmlDoc.CreateElement(cfgName);
            foreach (var field in lstField)
            {
                FieldInfo fieldInfo = type.GetField(field.name, Data.bindingFlags);
                encoder cd = null;

                // Fields whose type has no encoder are left out of the element.
                if (encoders.TryGetValue(fieldInfo.FieldType, out cd))
                {
                    object val = fieldInfo.GetValue(data);
                    string text = cd(val);
                    nodeElement.SetAttribute(field.name, text);
                }
            }
            rootNode.AppendChild(nodeElement);

            xmlDoc.Save(filePath);
        }
    }
}
