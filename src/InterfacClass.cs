/*
 * Builds request XML for the native "hisinterface" entry point, calls it, and reads the reply. A
 * caller uses one of the Irun overloads. GetInputMain fills the header fields, first from the
 * cached ini-backed properties and then from the caller's overrides. GetInputXml places the header
 * and the optional INPUT, KC21XML and KC22XML payloads under HOSDATA/REQUESTDATA. Runhisinterface
 * then logs the request, calls the DLL, checks RETURNNUM, reports errors and logs the reply.
 * GetKc21, GetKc22 and GetKc33 build those payloads from a grid row, a prescription table and
 * diagnosis strings, and they only produce content when mz is "m".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Runtime.InteropServices;

namespace ZenbeRio.MyClass
{
    public class InterfacClass
    {
        /// <summary>
        /// Shared SQL runner that GetKc22 uses for its two lookups on each prescription row.
        /// </summary>
        private static readonly ZnDatabaseConnection.RunSqlCommon _runsqlcommon = new ZnDatabaseConnection.RunSqlCommon();
        /// <summary>
        /// Shared XML helper, used both to build the request document and to query nodes in the
        /// reply.
        /// </summary>
        private static readonly Ipublic.Iclass.XmlClass _xmlClass = new Ipublic.Iclass.XmlClass();

        /// <summary>
        /// Cache for _akb020. The getter reads ZnIgdjm.ini again on every access while this stays
        /// null or empty, so an empty ini value is never cached.
        /// </summary>
        private static string akb020;
        public static string _akb020
        {
            get
            {
                if (string.IsNullOrEmpty(akb020))
                {
                    akb020 = ZnDatabaseConnection.ZnPub.DataPublic._znrw.IniReadN("ZnIgdjm.ini", "AKB020", "");
                }
                return akb020;
            }
            set
            {
                akb020 = value;
            }
        }

        /// <summary>
        /// _Xzqh follows the same lazy ini pattern. Its value starts every MSGID built by
        /// GetInputMain.
        /// </summary>
        private static string Xzqh;//行政区号
        public static string _Xzqh
        {
            get
            {
                if (string.IsNullOrEmpty(Xzqh))
                {
                    Xzqh = ZnDatabaseConnection.ZnPub.DataPublic._znrw.IniReadN("ZnIgdjm.ini", "XZQH", "");
                }
                return Xzqh;
            }
            set
            {
                Xzqh = value;
            }
        }



        /// <summary>
        /// Lazily read GRANTID. GetInputMain copies it into every request header.
        /// </summary>
        private static string grantid;
        public static string _grantid
        {
            get
            {
                if (string.IsNullOrEmpty(grantid))
                {
                    grantid = ZnDatabaseConnection.ZnPub.DataPublic._znrw.IniReadN("ZnIgdjm.ini", "GRANTID", "");
                }
                return grantid;
            }
            set
            {
                grantid = value;
            }
        }

        /// <summary>
        /// Lazily read CZYID, sent as OPERID. The setter replaces the cached value, so later
        /// requests use the new one.
        /// </summary>
        private static string czyid;
        public static string _czyid
        {
            get
            {
                if (string.IsNullOrEmpty(czyid))
                {
                    czyid = ZnDatabaseConnection.ZnPub.DataPublic._znrw.IniReadN("ZnIgdjm.ini", "CZYID", "");
                }
                return czyid;
            }
            set
            {
                czyid = value;
            }
        }

        /// <summary>
        /// Lazily read CZYXM, sent as OPERNAME, with the same cache-on-non-empty rule.
        /// </summary>
        private static string czyxm;
        public static string _czyxm
        {
            get
            {
                if (string.IsNullOrEmpty(czyxm))
                {
                    czyxm = ZnDatabaseConnection.ZnPub.DataPublic._znrw.IniReadN("ZnIgdjm.ini", "CZYXM", "");
                }
                return czyxm;
            }
            set
            {
                czyxm = value;
            }
        }

        /// <summary>
        /// Cdecl native call. The reply is written into the caller's StringBuilder, whose capacity
        /// serves as the output buffer. Runhisinterface treats a return of 1 as "the call ran".
        /// </summary>
        [DllImport("hisinterface.dll", EntryPoint = "hisinterface", CallingConvention = CallingConvention.Cdecl)]
        public static extern int hisinterface(
        String input, //入参Xml  (Input)
   StringBuilder output//出参
    );
        /// <summary>
        /// Header-only request. GetInputXml still emits empty INPUT, KC21XML and KC22XML elements.
        /// </summary>
        public static Boolean Irun(string msgno, Dictionary<string, string> dictMain, out string jylsh, out string xmlOutput, out string msgid)
        {
            return Irun(msgno, dictMain, null, null, null, null, out jylsh, out xmlOutput, out msgid);
        }
        /// <summary>
        /// Header plus flat INPUT fields, with no KC21, KC22 or INROW content.
        /// </summary>
        public static Boolean Irun(string msgno, Dictionary<string, string> dictMain, Dictionary<string, string> dictInput, out string jylsh, out string xmlOutput, out string msgid)
        {
            return Irun(msgno, dictMain, null, null, dictInput, null, out jylsh, out xmlOutput, out msgid);
        }
        /// <summary>
        /// msgid is fixed by GetInputMain before the DLL is called, so the caller gets it even when
        /// the call fails.
        /// </summary>
        public static Boolean Irun(string msgno, Dictionary<string, string> dictMain, Dictionary<string, string> kc21,
                                    DataTable kc22, Dictionary<string, string> dictInput, DataTable dtInRow,
                                    out string jylsh, out string xmlOutput, out string msgid)
        {
            string xmlInput = GetInputXml(GetInputMain(msgno, dictMain, out msgid), kc21, kc22, dictInput, dtInRow);

            return Runhisinterface(xmlInput, out jylsh, out xmlOutput);
        }
        /// <summary>
        /// Returns true only when the DLL returns 1 and RETURNNUM is exactly "1". jylsh and
        /// xmlOutput are set only when the DLL returns 1 and stay empty otherwise.
        /// </summary>
        private static Boolean Runhisinterface(string xmlInput, out string jylsh, out string xmlOutput)
        {
            StringBuilder txtLog = new StringBuilder();//日志记录
            Boolean result = false;
            jylsh = string.Empty;
            xmlOutput = string.Empty;
            // Preallocates a large capacity because the native side writes into this buffer and
            // cannot grow it.
            StringBuilder stringBuilder = new StringBuilder(8192000);
            try
            {
                // The request is logged before the call, so it is on record even if the call
                // throws.
                txtLog.AppendLine("入参：" + xmlInput);
                Ipublic.Iclass.MyPublic.LogWrite(txtLog.ToString());

                int ret = hisinterface(xmlInput, stringBuilder);

                if (ret == 1)
                {
                    string msgType = _xmlClass.QueryXmlNode(stringBuilder.ToString(), "/HOSDATA/RESPONSEDATA/RETURNNUM");//1成功，2失败
                    jylsh = _xmlClass.QueryXmlNode(stringBuilder.ToString(), "/HOSDATA/RESPONSEDATA/REFMSGID");//医保交易流水号
                    xmlOutput = stringBuilder.ToString();
                    // With ret 1 but RETURNNUM "2", xmlOutput and jylsh are still filled while
                    // result stays false.
                    result = msgType == "1";
                }
                // Covers both failure paths, a non-1 return and a RETURNNUM other than "1".
                // ERRORMSG is read from whatever the buffer holds, and a generic message is shown
                // when it is blank.
                if (!result)
                {
                    string error = _xmlClass.QueryXmlNode(stringBuilder.ToString(), "/HOSDATA/RESPONSEDATA/ERRORMSG").Trim();
                    if (!string.IsNullOrEmpty(error))
                    {
                        ZnCommon.ZnClass.ZnGeneral.JbMess(error);
                    }
                    else
                    {
                        ZnCommon.ZnClass.ZnGeneral.JbMess("（-1）运行接口失败!");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                // A fresh log buffer, so the reply is logged as its own entry whether or not an
                // exception occurred.
                txtLog = new StringBuilder();
                txtLog.AppendLine("出参：" + stringBuilder?.ToString());
                Ipublic.Iclass.MyPublic.LogWrite(txtLog.ToString());
            }
            return result;
        }
        /// <summary>
        /// Fills the KC21 fields only when mz equals "m", compared case-insensitively but without
        /// trimming, unlike GetKc22 and GetKc33. Any other value returns an empty dictionary.
        /// upDict must contain AKC190, AKA130, AKC193, AKC140, AMC026, AMC100, AKC120 and AKC069,
        /// or the indexer throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, string> GetKc21(string mz, DataRow drGrid, Dictionary<string, string> upDict, string[] zdxx)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            if (mz.ToLower() == "m")
            {
                string ksbm = Ipublic.Iclass.MyPublic.GetKsbm(ZnCommon.ZnClass.ZnGeneral.GetValueString(drGrid["CF_KS"]));
                // GetYsbm returns an array, and only its first element is used as the doctor code.
                string ysbm = Ipublic.Iclass.MyPublic.GetYsbm(ZnCommon.ZnClass.ZnGeneral.GetValueString(drGrid["CF_KS"]), ZnCommon.ZnClass.ZnGeneral.GetValueString(drGrid["CF_YS"]))[0];
                // The prescription date string is used for AKC192 and also passed to GetKc33, so
                // KC21 and KC33 carry the same date.
                string akc192 = ZnCommon.ZnClass.ZnGeneral.GetDateTimeToString(ZnCommon.ZnClass.ZnGeneral.GetValueDateTime(drGrid["CF_CFRQ"]), 14);

                dict.Add("AKC190", upDict["AKC190"]);
                dict.Add("AKA130", upDict["AKA130"]);
                dict.Add("AKC192", akc192);
                dict.Add("AKC193", upDict["AKC193"]);
                dict.Add("AKC194", "");
                dict.Add("AKC195", "");
                // AKC196 repeats the AKC193 value, just as AKC141 repeats AKC140 below.
                dict.Add("AKC196", upDict["AKC193"]);

                dict.Add("AAE011", ZnCommon.ZnClass.ZnPublicClass.StrCzy);
                dict.Add("AAE036", ZnCommon.ZnClass.ZnGeneral.GetDateTimeToString(DateTime.Now, 14));
                dict.Add("AKC008", ZnCommon.ZnClass.ZnGeneral.GetValueString(drGrid["CF_YS"]));
                dict.Add("AKC025", ZnCommon.ZnClass.ZnGeneral.GetValueString(drGrid["CF_KS"]));
                dict.Add("AKC140", upDict["AKC140"]);
                dict.Add("AKC600", "");
                dict.Add("AKC141", upDict["AKC140"]);
                dict.Add("AKC701", "");

                dict.Add("AKC030", "");
                dict.Add("AKE020", "");
                dict.Add("AKC032", ZnCommon.ZnClass.ZnGeneral.GetValueString(drGrid["CF_DZ"]));
                dict.Add("AKC033", ZnCommon.ZnClass.ZnGeneral.GetValueString(drGrid["CF_ZY"]));
                dict.Add("AKC034", ZnCommon.ZnClass.ZnGeneral.GetValueString(drGrid["CF_DH"]));
                dict.Add("AKC031", ZnCommon.ZnClass.ZnGeneral.GetValueString(drGrid["CF_CFH"]));

                dict.Add("AMC026", upDict["AMC026"]);
                dict.Add("AMC100", upDict["AMC100"]);
                dict.Add("AMC001", "");
                dict.Add("AMC013", "");
                dict.Add("AMC008", "");

                dict.Add("AKC120", upDict["AKC120"]);
                dict.Add("BKF040", ksbm);
                dict.Add("BKF050", ysbm);
                dict.Add("AMC020", "");
                dict.Add("AKC069", upDict["AKC069"]);  // 0-无  1-抗菌药物  2-特殊药物
                // Embeds the diagnosis rows as one preformatted string, built with the same AKC190
                // and prescription date as this record.
                dict.Add("KC33XML", GetKc33(mz, upDict["AKC190"], akc192, zdxx));
            }
            return dict;
        }
        /// <summary>
        /// Always returns a table with the 29 columns below, even when empty. Only mz "m" adds
        /// rows. A dtCfq row produces at most one output row and is skipped when either the GZ_YBXM
        /// or the YP_YPXXB lookup finds nothing.
        /// </summary>
        public static DataTable GetKc22(string mz, string AKC190, DataRow drGrid, DataTable dtCfq)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("AKC190", typeof(string));
            dt.Columns.Add("AKC220", typeof(string));
            dt.Columns.Add("AKC221", typeof(string));
            dt.Columns.Add("AKC515", typeof(string));
            dt.Columns.Add("AKC516", typeof(string));
            dt.Columns.Add("AKC222", typeof(string));
            dt.Columns.Add("AKC223", typeof(string));
            dt.Columns.Add("AKC224", typeof(string));
            dt.Columns.Add("AKC225", typeof(string));
            dt.Columns.Add("AKC226", typeof(string));
            dt.Columns.Add("AKC227", typeof(string));
            dt.Columns.Add("AKA070", typeof(string));
            dt.Columns.Add("AKA071", typeof(string));
            dt.Columns.Add("AKC602", typeof(string));
            dt.Columns.Add("AKA072", typeof(string));
            dt.Columns.Add("AKA073", typeof(string));
            dt.Columns.Add("AKC603", typeof(string));
            dt.Columns.Add("AKC604", typeof(string));
            dt.Columns.Add("AKC378", typeof(string));
            dt.Columns.Add("AKA075", typeof(string));
            dt.Columns.Add("BKA970", typeof(string));
            dt.Columns.Add("BKF050", typeof(string));
            dt.Columns.Add("AKC008", typeof(string));
            dt.Columns.Add("BKF040", typeof(string));
            dt.Columns.Add("AKC025", typeof(string));
            dt.Columns.Add("BKA076", typeof(string));
            dt.Columns.Add("AKA067", typeof(string));
            dt.Columns.Add("CKAA08", typeof(string));     // 医院最小包装比
            dt.Columns.Add("CKAA09", typeof(string));     // 医院转化系数

            if (mz.ToLower().Trim() == "m")
            {
                #region 门诊
                foreach (DataRow dr in dtCfq.Rows)
                {
                    DataRow drRow = dt.NewRow();

                    // Single quotes in YPMC are doubled so that a name containing an apostrophe
                    // stays inside the SQL literal. The match is on YKA002.
                    DataTable dtGZ_YBXM = _runsqlcommon.GetDataTableSql(string.Format("SELECT * FROM GZ_YBXM WHERE YKA002='{0}'", Convert.ToString(dr["YPMC"]).Replace("'", "''")), "GZ_YBXM");
                    // On a miss a message is shown and the new drRow is dropped without being
                    // added, so the output can have fewer rows than dtCfq.
                    if (dtGZ_YBXM.Rows.Count == 0)
                    {
                        ZnCommon.ZnClass.ZnGeneral.JbMess("在医保三目表中没有找到医保编码：" + dr["YPMC"]?.ToString());
                        continue;
                    }
                    // When several GZ_YBXM rows share the name, only the first returned row is
                    // used.
                    DataRow drGZ_YBXM = dtGZ_YBXM.Rows[0];

                    drRow["AKC190"] = AKC190;
                    drRow["AKC220"] = ZnCommon.ZnClass.ZnGeneral.GetValueString(drGrid["CF_CFH"]);
                    drRow["AKC221"] = ZnCommon.ZnClass.ZnGeneral.GetDateTimeToString(ZnCommon.ZnClass.ZnGeneral.GetValueDateTime(drGrid["CF_CFRQ"]), 14);
                    drRow["AKC515"] = dr["XMBM"];                     //第三方系统项目编码
                    drRow["AKC516"] = dr["XY_YM"];
                    drRow["AKC222"] = dr["YPMC"];
                    drRow["AKC223"] = drGZ_YBXM["YKA003"];
                    string aka001 = drGZ_YBXM["YKA001"].ToString();//医保中心层面的类型
                    // The check for "药品" comes first. So "1", or any text containing 药品, maps to
                    // "1". "2", or text containing 诊疗, maps to "2". Everything else, including
                    // empty, maps to "3".
                    if (aka001 == "1" || aka001.IndexOf("药品") != -1)
                    {
                        aka001 = "1";
                    }
                    else if (aka001 == "2" || aka001.IndexOf("诊疗") != -1)
                    {
                        aka001 = "2";
                    }
                    else
                    {
                        aka001 = "3";
                    }
                    drRow["AKC224"] = aka001;
                    drRow["AKC225"] = dr["XY_SJ"];
                    drRow["AKC226"] = dr["XY_ZJL"];                           //总数量
                    drRow["AKC227"] = ZnCommon.ZnClass.ZnGeneral.GetDecimalRound2(dr["XY_SE"]);
                    drRow["AKA070"] = dr["XY_JX"];
                    drRow["AKA071"] = dr["XY_DJL"];
                    drRow["AKC602"] = dr["XY_DW"];
                    drRow["AKA072"] = dr["ZY_CS"];
                    drRow["AKA073"] = dr["XY_YH"];
                    drRow["AKC603"] = dr["XY_TS"];
                    drRow["AKC604"] = dr["XY_GG"];
                    // Joins the prescription number and the row ID with no separator. For example,
                    // CF_CFH "A01" and ID "7" give "A017".
                    drRow["AKC378"] = ZnCommon.ZnClass.ZnGeneral.GetValueString(drGrid["CF_CFH"]) + dr["ID"]?.ToString();
                    drRow["AKA075"] = 0;
                    drRow["BKA970"] = "";
                    // Recomputed for every row even though it depends only on drGrid, so every row
                    // gets the same department and doctor codes.
                    string ksbm = Ipublic.Iclass.MyPublic.GetKsbm(ZnCommon.ZnClass.ZnGeneral.GetValueString(drGrid["CF_KS"]));
                    string ysbm = Ipublic.Iclass.MyPublic.GetYsbm(ZnCommon.ZnClass.ZnGeneral.GetValueString(drGrid["CF_KS"]), ZnCommon.ZnClass.ZnGeneral.GetValueString(drGrid["CF_YS"]))[0];
                    drRow["BKF050"] = ysbm;
                    drRow["AKC008"] = drGrid["CF_YS"];
                    drRow["BKF040"] = ksbm;
                    drRow["AKC025"] = drGrid["CF_KS"];
                    // This second lookup runs after most fields are set. On a miss the partly
                    // filled row is discarded like the first case.
                    DataTable dtYPXXB = _runsqlcommon.GetDataTableSql(string.Format("SELECT * FROM YP_YPXXB WHERE YP_XMBM='{0}'", Convert.ToString(dr["XMBM"]).Replace("'", "''")), "YP_YPXXB");
                    if (dtYPXXB.Rows.Count == 0)
                    {
                        ZnCommon.ZnClass.ZnGeneral.JbMess("在HIS收费项目表中没有找到项目编码：" + dr["XMBM"]?.ToString());
                        continue;
                    }
                    DataRow drYPXXB = dtYPXXB.Rows[0];
                    drRow["BKA076"] = dr["XY_DW"];
                    //医院最小包装单位
                    drRow["AKA067"] = drYPXXB["YP_DWX"];
                    drRow["CKAA08"] = drYPXXB["YP_DWZ"];
                    decimal decCKAA09 = ZnCommon.ZnClass.ZnGeneral.GetDecimalRound2(ZnCommon.ZnClass.ZnGeneral.GetValueDecimal(drYPXXB["YP_XSZX"]));
                    // A converted factor of 0, such as from an empty YP_XSZX, is replaced by 1, so
                    // CKAA09 is never 0.
                    drRow["CKAA09"] = decCKAA09 == 0 ? 1 : decCKAA09;

                    dt.Rows.Add(drRow);
                }
                #endregion
            }
            return dt;
        }
        /// <summary>
        /// Each zdxx entry is "code|name". Entries with a blank code or an empty name are skipped.
        /// BKE150 counts only the kept entries, so ["J00|a", "|b", "K29|c"] yields rows 1 and 2. If
        /// mz is not "m" the result is an empty string.
        /// </summary>
        public static string GetKc33(string mz, string AKC190, string cfrq14, string[] zdxx)
        {
            string KC33XML = string.Empty;
            if (mz.ToLower().Trim() == "m")
            {
                int i = 1;
                foreach (string s in zdxx)
                {
                    string[] ss = s.Split('|');//编码及名称
                    if (string.IsNullOrEmpty(ss[0].Trim()) || string.IsNullOrEmpty(ss[1]))
                        continue;
                    KC33XML += string.Format("<KC33ROW><AKC190>{0}</AKC190><BKE150>{1}</BKE150><AKC221>{2}</AKC221><AKA120>{3}</AKA120><AKA121>{4}</AKA121><AAE013></AAE013></KC33ROW>",
                        AKC190, i, cfrq14, ss[0], ss[1]);

                    i++;
                }
            }

            return KC33XML;
        }
        /// <summary>
        /// Defaults are written first and then overwritten by dictNew. Override keys are
        /// upper-cased and trimmed, and values are trimmed, so " akc190 " replaces AKC190.
        /// </summary>
        private static Dictionary<string, string> GetInputMain(string msgno, Dictionary<string, string> dictNew, out string msgid)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            dict.Add("AAE140", "0");//险种类型
            dict.Add("AAC001", "0");//个人编号
            dict.Add("AKB020", _akb020);//医疗机构代码
            dict.Add("AKC190", "");//住院流水号
            dict.Add("AKC020", "");//医师代码
            dict.Add("AKA130", "");//医疗类别

            dict.Add("MSGNO", msgno);
            // The ID is the region code, then the current time, then the institution code, then a
            // random number from 1000 to 9998. Because it is set before the overrides, a MSGID key
            // in dictNew changes the sent header but not the returned msgid.
            msgid = _Xzqh + System.DateTime.Now.ToString("yyyyMMddHHmmss") + _akb020 + new Random().Next(1000, 9999).ToString();
            dict.Add("MSGID", msgid);
            dict.Add("GRANTID", _grantid);
            dict.Add("ORGMSGNO", "");
            dict.Add("ORGMSGID", "");
            dict.Add("OPERID", _czyid);
            dict.Add("OPERNAME", _czyxm);
            dict.Add("BATNO", "");
            // The clock is read again here, so OPTTIME can differ from the timestamp inside MSGID
            // when a second boundary passes between the two reads.
            dict.Add("OPTTIME", System.DateTime.Now.ToString("yyyyMMddHHmmss"));

            if (dictNew != null)
            {
                foreach (KeyValuePair<string, string> s in dictNew)
                {
                    dict[s.Key.ToUpper().Trim()] = s.Value.Trim();
                }
            }
            return dict;
        }
        /// <summary>
        /// Produces HOSDATA &gt; REQUESTDATA, holding the header fields, then INPUT with its fields
        /// and INROW rows, then KC21XML, then KC22XML with its KC22ROW rows. The container elements
        /// are created even when their data is null or empty.
        /// </summary>
        private static string GetInputXml(Dictionary<string, string> dictMain, Dictionary<string, string> dictKc21, DataTable dtKc22, Dictionary<string, string> dictInput, DataTable dtInRow)
        {
            var xmldoc = _xmlClass.CreateXmlDocument("UTF-8", "HOSDATA");
            var node = _xmlClass.NewXmlNode(ref xmldoc, "REQUESTDATA");
            _xmlClass.NewXmlNode(ref node, dictMain);
            var node1 = _xmlClass.NewXmlNode(ref node, "INPUT");
            if (dictInput != null)
                _xmlClass.NewXmlNode(ref node1, dictInput);

            if (dtInRow != null && dtInRow.Rows.Count > 0)
                _xmlClass.NewXmlNode(ref node1, dtInRow, "INROW");


            var node2 = _xmlClass.NewXmlNode(ref node, "KC21XML");
            if (dictKc21 != null)
                _xmlClass.NewXmlNode(ref node2, dictKc21);
            var node3 = _xmlClass.NewXmlNode(ref node, "KC22XML");
            if (dtKc22 != null)
                _xmlClass.NewXmlNode(ref node3, dtKc22, "KC22ROW");

            // Serializes the whole owning document. If there is no owner document, it returns an
            // empty string.
            return xmldoc.OwnerDocument?.OuterXml ?? "";
        }
    }
}
