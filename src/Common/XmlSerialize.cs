/*
 * Converts objects of any type XmlSerializer can handle to and from XML, either as in-memory
 * strings or as files. Each method builds its own XmlSerializer for T and shares no state with the
 * others. The string pair works as a round trip. Reading a file uses the path exactly as given,
 * while writing a file puts the path under the application base directory.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Xml;

namespace Common
{
    public static class XmlSerialize
    {
        public static string XMLSerialize<T>(T entity)
        {
            StringBuilder sb = new StringBuilder();
            System.Xml.Serialization.XmlSerializer xml = new System.Xml.Serialization.XmlSerializer(typeof(T));
            // StringWriter reports UTF-16, so the XML declaration in the returned text names
            // utf-16.
            using (TextWriter writer = new StringWriter(sb))
            {
                xml.Serialize(writer, entity);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Throws if the text is not valid XML for T.
        /// </summary>
        public static T DeXMLSerialize<T>(string xmlString)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(xmlString);
            System.Xml.Serialization.XmlSerializer xml = new System.Xml.Serialization.XmlSerializer(typeof(T));
            using (TextReader reader = new StringReader(sb.ToString()))
            {
                return (T)xml.Deserialize(reader);
            }
        }

        #region xml文件与Object互换方法

        /// <summary>
        /// 从xml文件获取object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path">完整路径</param>
        /// <returns>返回泛型类型数据</returns>
        public static T XmlFileToObjct<T>(string path)
        {
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(T));
            // FileShare.ReadWrite lets the file be opened while another handle is still writing to
            // it.
            using (Stream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return (T)xs.Deserialize(fs);
            }
        }

        /// <summary>
        /// 创建xml文件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cl"></param>
        /// <param name="path"></param>
        public static void ObjctToXmlFile<T>(T cl, string path)
        {
            // The path is appended to the application base directory by plain string
            // concatenation, so it must be relative to that folder; FileMode.Create replaces any
            // existing file.
            string curpath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            XmlSerializer xs = new XmlSerializer(typeof(T));
            FileStream fs = new FileStream(curpath + path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            TextWriter writer = new StreamWriter(fs, Encoding.UTF8);
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            xs.Serialize(writer, cl, ns);

            fs.Close();
        }

        #endregion
    }
}
