// Stand-in for the maker's Ipublic framework (XmlClass, MyPublic, UpLocaData); not the real library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using ZnCommon.ZnClass;
using ZnDatabaseConnection;

namespace Ipublic.Iclass
{
    public class XmlClass
    {
        /// <summary>新建文档，返回根节点</summary>
        public XmlNode CreateXmlDocument(string encoding, string root)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", encoding, null));
            return doc.AppendChild(doc.CreateElement(root));
        }

        public XmlNode NewXmlNode(ref XmlNode node, string name)
        {
            return node.AppendChild(node.OwnerDocument.CreateElement(name));
        }

        public void NewXmlNode(ref XmlNode node, Dictionary<string, string> dict)
        {
            foreach (KeyValuePair<string, string> item in dict)
            {
                NewXmlNode(ref node, item.Key).InnerText = item.Value ?? string.Empty;
            }
        }

        public void NewXmlNode(ref XmlNode node, DataTable dt, string rowName)
        {
            foreach (DataRow dr in dt.Rows)
            {
                XmlNode row = NewXmlNode(ref node, rowName);
                foreach (DataColumn dc in dt.Columns)
                {
                    NewXmlNode(ref row, dc.ColumnName).InnerText = Convert.ToString(dr[dc], CultureInfo.InvariantCulture);
                }
            }
        }

        private static XmlNodeList Select(string xml, string path)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.SelectNodes(path.TrimEnd('/'));
        }

        public string QueryXmlNode(string xml, string path)
        {
            XmlNodeList nodes = Select(xml, path);
            return nodes != null && nodes.Count > 0 ? nodes[0].InnerText : string.Empty;
        }

        /// <summary>节点的子节点作为一行</summary>
        public DataRow GetXmlToDr(string xml, string path)
        {
            XmlNodeList nodes = Select(xml, path);
            return nodes == null || nodes.Count == 0 ? null : ToTable(new[] { nodes[0] }).Rows[0];
        }

        /// <summary>每个匹配的节点一行，没有时为 null</summary>
        public DataTable GetXmlToDt(string xml, string path)
        {
            XmlNodeList nodes = Select(xml, path);
            if (nodes == null || nodes.Count == 0)
            {
                return null;
            }
            return ToTable(nodes.Cast<XmlNode>().ToArray());
        }

        private static DataTable ToTable(XmlNode[] nodes)
        {
            DataTable dt = new DataTable();
            foreach (XmlNode node in nodes)
            {
                DataRow dr = dt.NewRow();
                dt.Rows.Add(dr);
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    if (!dt.Columns.Contains(child.Name))
                    {
                        dt.Columns.Add(child.Name, typeof(string));
                    }
                    dr[child.Name] = child.InnerText;
                }
            }
            return dt;
        }
    }

    public static class MyPublic
    {
        private static readonly RunSqlCommon _runsqlcommon = new RunSqlCommon();

        /// <summary>追加到程序目录下的 ZenbeRio.log</summary>
        public static void LogWrite(string text)
        {
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenbeRio.log"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text + Environment.NewLine);
        }

        /// <summary>HIS 科室对应的医保科室编码</summary>
        public static string GetKsbm(string ks)
        {
            DataTable dt = _runsqlcommon.GetDataTableSql(string.Format("SELECT YB_KSBM FROM GY_KSDM WHERE KS_MC='{0}'", ks.Replace("'", "''")), "GY_KSDM");
            return dt.Rows.Count > 0 ? ZnGeneral.GetValueString(dt.Rows[0][0]) : string.Empty;
        }

        /// <summary>HIS 医师对应的医保医师编码、姓名</summary>
        public static string[] GetYsbm(string ks, string ys)
        {
            DataTable dt = _runsqlcommon.GetDataTableSql(string.Format("SELECT YB_YSBM FROM GY_YSDM WHERE KS_MC='{0}' AND YS_XM='{1}'", ks.Replace("'", "''"), ys.Replace("'", "''")), "GY_YSDM");
            return new[] { dt.Rows.Count > 0 ? ZnGeneral.GetValueString(dt.Rows[0][0]) : string.Empty, ys };
        }
    }

    public static class UpLocaData
    {
        private static readonly RunSqlCommon _runsqlcommon = new RunSqlCommon();

        /// <summary>写 (mz, akc190) 的 GZ_YBMAIN 行：列取 values[映射名]，没有时取 drOut[映射名]</summary>
        public static void UpGzYbmain(string mz, string akc190, Hashtable map, Hashtable values, DataRow drOut, ref DataRow drNew)
        {
            DataTable dt = _runsqlcommon.GetDataTableSql(string.Format("SELECT * FROM GZ_YBMAIN WHERE MZ='{0}' AND ZY_ZYH='{1}'", mz.Replace("'", "''"), akc190.Replace("'", "''")), "GZ_YBMAIN");
            bool isNew = dt.Rows.Count == 0;
            drNew = isNew ? dt.NewRow() : dt.Rows[0];
            foreach (DictionaryEntry item in map)
            {
                string name = item.Value.ToString();
                object value = values.ContainsKey(name) ? values[name]
                    : drOut != null && drOut.Table.Columns.Contains(name) ? drOut[name] : null;
                DataColumn dc = dt.Columns[item.Key.ToString()];
                if (value == null)
                {
                    continue;
                }
                drNew[dc] = value is string s && s.Trim().Length == 0 && dc.DataType != typeof(string) ? DBNull.Value : value;
            }
            if (isNew)
            {
                dt.Rows.Add(drNew);
                _runsqlcommon.RunDataAdd(drNew);
            }
            else
            {
                _runsqlcommon.RunDataEdit(drNew);
            }
        }
    }
}
