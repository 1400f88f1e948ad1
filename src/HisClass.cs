/*
 * Wraps a set of numbered medical-insurance transactions sent through Irun, building request
 * dictionaries and DataTables and reading the replies with the shared XML helper under one output
 * path. Most transactions follow the same order: GetDictMain calls Run1501 to get a batch number,
 * the transaction is sent with that number in its header, and Run1503 is sent with the same number
 * once the call succeeds. Paged catalogue queries go through DownPageData, which fetches every
 * page and merges the rows. Results come back as DataRows, DataTables or message boxes, and some
 * are written to local tables through the shared RunSqlCommon instance.
 */
using Ipublic.Iclass;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ZnCommon.ZnClass;
using ZnDatabaseConnection;
using ZnDatabaseConnection.ZnProgressBar;
using ZnybInterface.MainFrm;
using static ZenbeRio.MyClass.InterfacClass;

namespace ZenbeRio.MyClass
{
    /// <summary>
    /// Holds only static state and, apart from Run1633, only static methods, so every transaction
    /// shares the same SQL helper, XML helper and response path.
    /// </summary>
    public class HisClass
    {
        /// <summary>
        /// One shared instance handles every local table read and write in this class (GZ_YBXM,
        /// GZ_YBMAIN and the rows passed into Run1121).
        /// </summary>
        private static readonly RunSqlCommon _runsqlcommon = new RunSqlCommon();
        /// <summary>
        /// Every reply is parsed through this instance: QueryXmlNode for single values, GetXmlToDr
        /// for one row, and GetXmlToDt for repeated rows.
        /// </summary>
        private static readonly Ipublic.Iclass.XmlClass _xmlClass = new XmlClass();
        /// <summary>
        /// Prefix under which every reply value is read. A node name or "OUTROW"/"PAGE" is appended
        /// to it, or it is used alone when the whole output level is read as one row. It is static
        /// and not readonly, so changing it affects every later call.
        /// </summary>
        private static string _runPath = "/HOSDATA/RESPONSEDATA/OUTPUT/";

        /// <summary>
        /// Builds the common header for a transaction and hands back the batch number, which the
        /// caller must later pass to Run1503. Every caller in this class passes null for drGrid, so
        /// only BATNO is present. Run1107_1108 and Run1202 depend on this when they Add AAC001,
        /// AKC190, AKC020 and AKA130 themselves, because Dictionary.Add throws on a key that
        /// already exists.
        /// </summary>
        private static Dictionary<string, string> GetDictMain(DataRow drGrid, out string batno)
        {
            // A new 1501 transaction runs on every header build, so each transaction gets its own
            // batch number. If 1501 fails, batno is an empty string and is still placed in the
            // header.
            batno = Run1501();

            Dictionary<string, string> dict = new Dictionary<string, string> { { "BATNO", batno } };

            // With a grid row, four patient keys come from its XX_SFZ, ZY_ZYH, jzkh and prm_aka130
            // columns. The row must have all four, or the DataRow indexer throws.
            if (drGrid != null)
            {
                dict.Add("AAC001", drGrid["XX_SFZ"].ToString());
                dict.Add("AKC190", drGrid["ZY_ZYH"].ToString());
                dict.Add("AKC020", drGrid["jzkh"].ToString());
                dict.Add("AKA130", drGrid["prm_aka130"].ToString());
            }

            return dict;
        }

        //交易交易流水号 1501
        public static string Run1501()
        {
            string batno = string.Empty;
            // 1501 is sent with no header dictionary and the request id and message id are
            // discarded. Only the output XML is kept.
            if (Irun("1501", null, out _, out var outputXml, out _))
            {
                // The value is trimmed before it is returned, so it goes into BATNO headers
                // without surrounding whitespace.
                batno = _xmlClass.QueryXmlNode(outputXml, _runPath + "BATNO").Trim();
            }
            return batno;
        }

        //交易流水号 1503
        public static void Run1503(string batno)
        {
            // 1503 is sent with only BATNO. Its result is ignored, so a failed 1503 is not
            // reported to callers.
            Dictionary<string, string> dict = new Dictionary<string, string>
            {
                { "BATNO", batno }
            };
            Irun("1503", dict, out _, out _, out _);
        }

        //1800接口:获取中心端时间
        public static string Run1800()
        {
            string aae036 = string.Empty;
            Dictionary<string, string> dictMain;
            dictMain = GetDictMain(null, out string batno);
            // On failure the method returns an empty string and no 1503 is sent for the batch
            // number taken in GetDictMain.
            if (Irun("1800", dictMain, out _, out string outputXml, out _))
            {
                // Unlike Run1501, the AAE036 value is returned untrimmed.
                aae036 = _xmlClass.QueryXmlNode(outputXml, _runPath + "AAE036");
                Run1503(batno);
            }
            return aae036;
        }

        //2130	设置门诊定点
        public static bool Run2130(string lx)
        {
            Dictionary<string, string> dictMain;
            dictMain = GetDictMain(null, out string batno);
            // The caller's lx value goes into the transaction input as CKAA13. The header carries
            // only BATNO.
            Dictionary<string, string> dictInput = new Dictionary<string, string> { { "CKAA13", lx } };
            // True is returned only after the transaction succeeds. In that case 1503 is sent and
            // a success message is shown first. On failure the method returns false quietly.
            if (Irun("2130", dictMain, dictInput, out _, out _, out _))
            {
                Run1503(batno);
                ZnGeneral.JbMess("设置门诊定点成功!");
                return true;
            }
            return false;
        }

        //医保修改密码
        public static void Run2110()
        {
            // Sends only the header. On success it closes the batch and shows a confirmation. On
            // failure it does nothing more.
            if (Irun("2110", GetDictMain(null, out string batno), out _, out _, out _))
            {
                Run1503(batno);
                ZnGeneral.JbMess("密码更改成功!");
            }
        }
        //社保卡启用 2132
        public static void Run2132()
        {
            // Same pattern as Run2110 with message 2132: send the header only, then send 1503 and
            // show a message on success.
            if (Irun("2132", GetDictMain(null, out string batno), out _, out _, out _))
            {
                Run1503(batno);
                ZnGeneral.JbMess("社保卡启用成功!");
            }

        }

        //激活UKey 2131
        public static void Run2131()
        {
            // Same pattern with message 2131. Nothing is returned, so callers cannot tell success
            // from failure.
            if (Irun("2131", GetDictMain(null, out string batno), out _, out _, out _))
            {
                Run1503(batno);
                ZnGeneral.JbMess("激活UKey成功!");
            }
        }

        //获参保人员信息查询 1401
        public static DataRow Run1401(string BKA130)
        {
            DataRow drRun = null;
            Dictionary<string, string> dictMain;
            dictMain = GetDictMain(null, out string batno);
            Dictionary<string, string> dictInput = new Dictionary<string, string> { { "BKA130", BKA130 } };
            // On success the whole output level under _runPath is turned into one DataRow. On
            // failure null is returned and no 1503 is sent.
            if (Irun("1401", dictMain, dictInput, out _, out string outputxml, out _))
            {
                drRun = _xmlClass.GetXmlToDr(outputxml, _runPath);
                Run1503(batno);
            }
            return drRun;
        }

        //1910	门诊慢特病基本信息查询 
        public static DataRow Run1910(string BKA130)
        {
            DataRow drRun = null;
            // The person lookup runs first because its AAC001 value is needed in the 1910 input.
            // If 1401 fails, nothing else is sent and null is returned.
            DataRow drYbUser = Run1401(BKA130);
            if (drYbUser != null)
            {
                Dictionary<string, string> dictMain;
                // A second batch number is taken here, separate from the one used and closed
                // inside Run1401.
                dictMain = GetDictMain(null, out string batno);
                Dictionary<string, string> dictInput = new Dictionary<string, string> {
                    {"AAC001", drYbUser["AAC001"].ToString()},
                    {"AKA130", BKA130 }
                };

                if (Irun("1910", dictMain, dictInput, out _, out string outputxml, out _))
                {
                    // 1503 is sent right after parsing, before any dialog is shown, so the batch
                    // is closed even if the user cancels.
                    DataTable dtOut = _xmlClass.GetXmlToDt(outputxml, _runPath + "OUTROW");
                    Run1503(batno);

                    // A null table from GetXmlToDt is treated as "no approval records" and a
                    // message is shown. Null is returned.
                    if (dtOut == null)
                    {
                        ZnGeneral.JbMess("当前无慢(特)病审批信息!");
                    }
                    else
                    {
                        // Maps reply column names to the captions FrmShowGrid displays, so only
                        // these seven columns are labelled in the grid.
                        Dictionary<string, string> dictFields = new Dictionary<string, string>
                    {
                       { "BAE073", "审批编号" },
                       { "AKA130", "医疗类别" },
                       { "BKC462", "病种代码" },
                       { "AKA121", "病种名称" },
                       { "AAE030", "开始日期" },
                       { "AAE031", "终止日期" },
                       { "AKB020", "定点机构" }
                    };

                        FrmShowGrid fMes = new FrmShowGrid("慢(特)病审批信息", dtOut, dictFields);

                        // The selected row is returned only when the dialog closes with OK. Any
                        // other result leaves drRun null. The form is disposed either way.
                        if (fMes.ShowDialog() == DialogResult.OK)
                        {
                            drRun = fMes._drRun;
                        }
                        fMes.Dispose();
                    }
                }
            }
            return drRun;
        }

        //1630	医药机构查询
        public static void Run1630(out DataTable dtRun, out Dictionary<string, string> dictFields)
        {
            // dtRun stays null if the transaction fails, while dictFields is always filled, so
            // callers must check dtRun before binding it with these captions.
            dtRun = null;
            dictFields = new Dictionary<string, string>
            {
                { "AKF001", "科室编码" },
                { "AKF003", "科室代码" },
                { "AKF002", "科室名称" },
                { "AKB020", "医疗机构编号" },
                { "BKF075", "科室分类" },
                { "AKF015", "床位数" },
                { "AKF008", "职工数量" },
                { "BKF005", "负责人" },
                { "BKF006", "联系电话" },
                { "BKF061", "业务范围" },
                { "AAE013", "备注" }
            };

            Dictionary<string, string> dict = GetDictMain(null, out string batno);

            // A single unpaged request. Only the rows in the first reply are returned, unlike the
            // catalogue queries that go through DownPageData.
            if (Irun("1630", dict, out _, out string outputxml, out _))
            {
                dtRun = _xmlClass.GetXmlToDt(outputxml, _runPath + "OUTROW");

                Run1503(batno);
            }
        }

        //1631	医师信息查询
        public static void Run1631(out DataTable dtRun, out Dictionary<string, string> dictFields)
        {
            // Caption map for the doctor list. Keys are reply column names and values are display
            // headings.
            dictFields = new Dictionary<string, string>
            {
                { "BKF050", "中心医师编码" },
                { "BKF051", "定点医师编码" },
                { "AKC273", "医师姓名" },
                { "AAC002", "证件号码" },
                { "AAC004", "性别" },
                { "AAC006", "出生日期" },
                { "AAC011", "学历" },
                { "BKC113", "学位" },
                { "AAC005", "民族" },
                { "AAB301", "行政区划" },
                { "BKF063", "医师类别" },
                { "BKC114", "所学专业" },
                { "BKF066", "执业范围" },
                { "AAF009", "卫生技术人员专业技术职务" },
                { "BKF573", "资格证书编码" },
                { "BKF574", "注册证书编号" },
                { "BKC115", "发证日期" },
                { "BKF065", "执业类别" },
                { "BKF569", "执业地点" },
                { "AAE005", "手机" },
                { "AKB020", "医疗机构编码" },
                { "AKF001", "科室编码" },
                { "AAC020", "行政职务" },
                { "AAE013", "备注" }
            };

            // Fetched through DownPageData with no extra input, so every page is merged. The
            // result is null if the first page request fails.
            dtRun = DownPageData("1631", null);
        }

        /// <summary>
        /// 1632	药品诊疗项目查询
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="strLb">1药品 2诊疗 3服务</param>
        public static void Run1632(ref DataTable dt, string strLb = "")
        {
            // The caller's table is reused: its rows are cleared but its columns are kept. It must
            // already contain every target column written below (YKA001, YKD110, YKA002 and so
            // on), or the DataRow indexer throws.
            dt.Rows.Clear();
            Dictionary<string, string> dictLX = new Dictionary<string, string>
            { { "1", "药品" }, { "2", "诊疗" }, { "3", "服务" } };

            // One paged 1632 download runs per category code. AKC224 carries the code, and the
            // start and end dates are sent empty.
            foreach (KeyValuePair<string, string> item in dictLX)
            {
                Dictionary<string, string> dictINew = new Dictionary<string, string>
                    {
                        { "AKC224",item.Key },
                        { "AAE030", "" },
                        { "AAE031", "" }
                    };
                DataTable dtOut = DownPageData("1632", dictINew);

                if (dtOut != null && dtOut.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtOut.Rows)
                    {
                        // Only rows whose trimmed AAE100 equals "1" are copied. Others are
                        // skipped.
                        if (ZnGeneral.GetValueString(dr["AAE100"]).Trim() == "1")
                        {
                            DataRow dr2 = dt.NewRow();
                            // The category label, not its code, goes into YKA001. For example,
                            // rows fetched with code "2" get the second label.
                            dr2["YKA001"] = item.Value;
                            dr2["YKD110"] = ZnGeneral.GetValueString(dr["AKA063"]).Trim();
                            dr2["YKA389"] = ZnGeneral.GetValueString(dr["AKA066"]).Trim();
                            dr2["YAE036"] = ZnGeneral.GetValueString(dr["AAE035"]).Trim();
                            dr2["YKA096_TJ"] = ZnGeneral.GetValueString(dr["AAE030"]).Trim();
                            dr2["YKA459_TJ"] = ZnGeneral.GetValueString(dr["AAE031"]).Trim();
                            dr2["YKA459_LX"] = ZnGeneral.GetValueString(dr["AAE100"]).Trim();
                            dr2["YKA233"] = ZnGeneral.GetValueString(dr["CKAA10"]).Trim();
                            dr2["YKA096"] = ZnGeneral.GetValueString(dr["AKA069"]).Trim();
                            dr2["YKA096_JM"] = ZnGeneral.GetValueString(dr["AKA069_JM"]).Trim();
                            dr2["YKA096_LX"] = ZnGeneral.GetValueString(dr["CKAA01"]).Trim();
                            // Code and name columns differ by category: drugs read AKA060/AKA061,
                            // code 2 reads AKA090/AKA091, and code 3 reads AKA100/AKA102. The
                            // source row must contain the columns its branch reads.
                            if (item.Key == "1")
                            {
                                dr2["YKA002"] = ZnGeneral.GetValueString(dr["AKA060"]).Trim();
                                dr2["YKA003"] = ZnGeneral.GetValueString(dr["AKA061"]).Trim();
                                dr2["YKA284"] = ZnGeneral.GetValueString(dr["AKA062"]).Trim();
                                dr2["YKA459_JM"] = ZnGeneral.GetValueString(dr["AKA065"]).Trim();

                                dr2["AKA070"] = ZnGeneral.GetValueString(dr["AKA070"]).Trim();
                                dr2["AKA074"] = ZnGeneral.GetValueString(dr["AKA077"]).Trim();
                                dr2["YKA606"] = ZnGeneral.GetValueString(dr["AKA079"]).Trim();
                                dr2["YKA401"] = ZnGeneral.GetValueString(dr["AKA081"]).Trim();
                                dr2["YKA601"] = ZnGeneral.GetValueString(dr["CKAA00"]).Trim();
                                dr2["YKA459"] = ZnGeneral.GetValueString(dr["CKAA02"]).Trim();
                                dr2["YKA603"] = ZnGeneral.GetValueString(dr["AKA068"]).Trim();
                                dr2["AAE013"] = ZnGeneral.GetValueString(dr["AAE013"]).Trim();
                            }
                            else
                            {
                                dr2["YKA007"] = ZnGeneral.GetValueString(dr["AKA068I"]).Trim();
                                // For code 3, YKA295 keeps this CKAA07 value. For code 2 it is
                                // overwritten below with AKA076, so the last assignment wins.
                                dr2["YKA295"] = ZnGeneral.GetValueString(dr["CKAA07"]).Trim();
                                dr2["YAA027"] = ZnGeneral.GetValueString(dr["BKA643"]).Trim();
                                if (item.Key == "2")
                                {
                                    dr2["YKA002"] = ZnGeneral.GetValueString(dr["AKA090"]).Trim();
                                    dr2["YKA003"] = ZnGeneral.GetValueString(dr["AKA091"]).Trim();
                                    dr2["YKA459_JM"] = ZnGeneral.GetValueString(dr["AKA065"]).Trim();
                                    dr2["YKA295"] = ZnGeneral.GetValueString(dr["AKA076"]).Trim();
                                    dr2["YKA601"] = ZnGeneral.GetValueString(dr["CKAA00"]).Trim();
                                    dr2["AAE013"] = ZnGeneral.GetValueString(dr["AAE013"]).Trim();
                                }
                                else if (item.Key == "3")
                                {
                                    dr2["YKA002"] = ZnGeneral.GetValueString(dr["AKA100"]).Trim();
                                    dr2["YKA003"] = ZnGeneral.GetValueString(dr["AKA102"]).Trim();
                                    dr2["YKA604"] = ZnGeneral.GetValueString(dr["AKA104"]).Trim();
                                }
                            }
                            dt.Rows.Add(dr2);
                        }
                    }
                }
            }
        }

        //1634	医药目录对照查询
        public static void Run1634(out DataTable dtRun, out Dictionary<string, string> dictFields)
        {
            // The caption map also defines the result schema: a 类别 column followed by one string
            // column per key, in the map's order.
            dictFields = new Dictionary<string, string>
            {
                { "AKA060", "医保编码" },
                { "AKA061", "医保名称" },
                { "AKC515", "HIS编码" },
                { "AKC516", "HIS名称" },
                { "AAE014", "审核人" },
                { "AAE015", "审核时间" },
                { "AAE016", "审核标志" },
                { "BAE001", "审核说明" },
                { "AAE030", "开始时间" },
                { "AAE031", "结束时间" },
                { "AAE100", "是否有效" }
            };

            dtRun = new DataTable();
            dtRun.Columns.Add("类别", typeof(string));
            foreach (KeyValuePair<string, string> item in dictFields)
            {
                dtRun.Columns.Add(item.Key, typeof(string));
            }
            Dictionary<string, string> dictLX = new Dictionary<string, string>
                { { "1", "药品" }, { "2", "诊疗" }, { "3", "服务" }};
            // Runs one paged 1634 download for each of the three category codes, and tags every
            // row with the category label. Unlike Run1632, no AAE100 filter is applied, so every
            // returned row is kept.
            foreach (KeyValuePair<string, string> item in dictLX)
            {
                Dictionary<string, string> dictINew = new Dictionary<string, string>
                    {
                        { "AKC224",item.Key },
                        { "AAE030", "" },
                        { "AAE031", "" }
                    };
                DataTable dtOut = DownPageData("1634", dictINew);

                if (dtOut != null && dtOut.Rows.Count > 0)
                {
                    foreach (DataRow drIn in dtOut.Rows)
                    {
                        DataRow drNew = dtRun.NewRow();
                        drNew["类别"] = item.Value;
                        // The three branches write the category-specific code and name into the
                        // shared AKA060/AKA061 columns, so rows from all three categories line up
                        // in one grid.
                        if (item.Key == "1")
                        {
                            drNew["AKA060"] = ZnGeneral.GetValueString(drIn["AKA060"]).Trim();
                            drNew["AKA061"] = ZnGeneral.GetValueString(drIn["AKA061"]).Trim();
                        }
                        else if (item.Key == "2")
                        {
                            drNew["AKA060"] = ZnGeneral.GetValueString(drIn["AKA090"]).Trim();
                            drNew["AKA061"] = ZnGeneral.GetValueString(drIn["AKA091"]).Trim();
                        }
                        if (item.Key == "3")
                        {
                            drNew["AKA060"] = ZnGeneral.GetValueString(drIn["AKA100"]).Trim();
                            drNew["AKA061"] = ZnGeneral.GetValueString(drIn["AKA102"]).Trim();
                        }
                        // These columns are read by the same name in every category, so each
                        // downloaded page must contain them.
                        drNew["AKC515"] = ZnGeneral.GetValueString(drIn["AKC515"]).Trim();
                        drNew["AKC516"] = ZnGeneral.GetValueString(drIn["AKC516"]).Trim();
                        drNew["AAE014"] = ZnGeneral.GetValueString(drIn["AAE014"]).Trim();
                        drNew["AAE015"] = ZnGeneral.GetValueString(drIn["AAE015"]).Trim();
                        drNew["AAE016"] = ZnGeneral.GetValueString(drIn["AAE016"]).Trim();
                        drNew["BAE001"] = ZnGeneral.GetValueString(drIn["BAE001"]).Trim();
                        drNew["AAE030"] = ZnGeneral.GetValueString(drIn["AAE030"]).Trim();
                        drNew["AAE031"] = ZnGeneral.GetValueString(drIn["AAE031"]).Trim();
                        drNew["AAE100"] = ZnGeneral.GetValueString(drIn["AAE100"]).Trim();
                        dtRun.Rows.Add(drNew);
                    }
                }
            }
        }

        //1635	医保病种查询
        public static void Run1635(ref DataTable dt, string strLb = "")
        {
            // Clears and refills the caller's table. The table must already have AAE013, YKE120,
            // YKE121 and YKA260 columns.
            dt.Rows.Clear();
            Dictionary<string, string> dictLX = new Dictionary<string, string>
            {
                { "0", "普通病种" },
                { "1", "特殊病种" },
                { "2", "慢性病种" },
                { "3", "生育病种" }
            };

            // Four paged downloads are run, one per AKA123 value from "0" to "3". Only rows with
            // AAE100 equal to "1" are kept.
            foreach (KeyValuePair<string, string> item in dictLX)
            {
                Dictionary<string, string> dictINew = new Dictionary<string, string>
                    {
                        { "AKA123",item.Key }
                    };
                DataTable dtOut = DownPageData("1635", dictINew);

                if (dtOut != null && dtOut.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtOut.Rows)
                    {
                        if (ZnGeneral.GetValueString(dr["AAE100"]).Trim() == "1")
                        {
                            DataRow dr2 = dt.NewRow();
                            // AAE013 receives the category label for the AKA123 value the row was
                            // fetched with.
                            dr2["AAE013"] = item.Value;
                            dr2["YKE120"] = ZnGeneral.GetValueString(dr["AKA120"]).Trim();
                            dr2["YKE121"] = ZnGeneral.GetValueString(dr["AKA121"]).Trim();
                            dr2["YKA260"] = ZnGeneral.GetValueString(dr["AKA066"]).Trim();
                            dt.Rows.Add(dr2);
                        }
                    }
                }
            }
        }

        //1637 病种名录管理查询
        public static DataTable Run1637(string rq1, string rq2)
        {
            // The two dates are passed through unchanged as AAE030 and AAE031. CKA130 and CKAA08
            // are sent empty.
            Dictionary<string, string> dictINew = new Dictionary<string, string>
                    {
                        { "AAE030",rq1 },
                        { "AAE031", rq2 },
                        {"CKA130" ,""},
                        {"CKAA08" ,""}
                    };
            // Returns whatever DownPageData returns, which is null when the first page request
            // fails.
            DataTable dtOut = DownPageData("1637", dictINew);

            return dtOut;
        }

        /// <summary>
        /// Downloads every page of a paged transaction and merges them into the first page's table.
        /// All pages share one header and one batch number, and 1503 is sent once at the end, only
        /// if the first page succeeded.
        /// </summary>
        private static DataTable DownPageData(string msgno, Dictionary<string, string> dictINew)
        {
            DataTable dt = null;
            Dictionary<string, string> dictMain;
            dictMain = GetDictMain(null, out string batno);

            // Page 1 is always requested first. Caller entries are copied with the indexer, not
            // with Add, so a caller-supplied CURRENTPAGE would replace this default instead of
            // throwing.
            Dictionary<string, string> dictI = new Dictionary<string, string>
                    {
                        { "CURRENTPAGE","1"}
                    };
            if (dictINew != null)
            {
                foreach (KeyValuePair<string, string> item in dictINew)
                {
                    dictI[item.Key] = item.Value;
                }
            }
            if (Irun(msgno, dictMain, dictI,
                out _, out string outputXml, out _))
            {
                dt = _xmlClass.GetXmlToDt(outputXml, _runPath + "OUTROW");

                // The PAGE node must exist and contain TOTALPAGE. Its value decides how many extra
                // requests follow.
                DataRow drPAGE = _xmlClass.GetXmlToDr(outputXml, _runPath + "PAGE");

                int totalpage = ZnGeneral.GetValueInt(drPAGE["TOTALPAGE"]);

                // When TOTALPAGE is 1 or less, the loop is skipped and the bar jumps straight to
                // 100.
                MyProgressBar bar = new MyProgressBar();
                for (int currentpage = 2; currentpage <= totalpage; currentpage++)
                {
                    // The same input dictionary is reused with only CURRENTPAGE changed. For
                    // example, with TOTALPAGE 3, pages 2 and 3 are requested after page 1.
                    dictI["CURRENTPAGE"] = currentpage.ToString();
                    if (Irun(msgno, dictMain, dictI,
                    out _, out outputXml, out _))
                    {
                        DataTable dt2 = _xmlClass.GetXmlToDt(outputXml, _runPath + "OUTROW");

                        foreach (DataRow dr in dt2.Rows)
                        {
                            DataRow newdr = dt.NewRow();

                            // Copying goes by the first page's columns, so every later page must
                            // have all of them. Extra columns on later pages are dropped.
                            foreach (DataColumn strColName in dt.Columns)
                            {
                                newdr[strColName.ColumnName] = dr[strColName.ColumnName];
                            }
                            dt.Rows.Add(newdr);
                        }
                    }
                    // A failed page is skipped without stopping the loop, and the bar still
                    // advances. With TOTALPAGE 4, the bar reads 50, 75 and 100 after pages 2, 3
                    // and 4.
                    bar.PtValue((int)(currentpage / (decimal)totalpage * 100));
                }
                bar.PtValue(100);
                Run1503(batno);
            }

            return dt;
        }

        /// <summary>
        /// 1633 医药目录维护
        /// </summary>
        /// <param name="addEditDel">操作类型 0新增 1修改 2删除</param>
        /// <param name="lb">类别 药品 诊疗 服务</param>
        /// <param name="ybbm">医保编码</param>
        /// <param name="ybmc">医保名称</param>
        /// <param name="hisbm">HIS编码</param>
        /// <param name="hismc">HIS名称</param>
        /// <param name="hisjx">HIS剂型</param>
        /// <param name="hisgg">HIS规格</param>
        /// <param name="hisjg">HIS价格</param>
        /// <returns></returns>
        public bool Run1633(string addEditDel, string lb,
            string ybbm, string ybmc,
            string hisbm, string hismc,
            string hisjx, string hisgg,
            string hisjg)
        {
            // An empty insurance code returns true without sending anything, so callers treat it
            // as success.
            if (string.IsNullOrEmpty(ybbm))
            {
                return true;
            }
            Dictionary<string, string> dictLX = new Dictionary<string, string>
            { { "药品", "1" }, { "诊疗", "2" }, { "服务", "3" } };

            // For operation "2", the name and category are taken from the local GZ_YBXM row whose
            // YKA002 matches ybbm. Quotes are doubled for the SQL literal. If no row matches, true
            // is returned without a request.
            if (addEditDel == "2")
            {
                DataTable dt = _runsqlcommon.GetDataTableSql(string.Format("SELECT * FROM GZ_YBXM WHERE YKA002='{0}'", ybbm.Replace("'", "''")), "GZ_YBXM");
                if (dt.Rows.Count > 0)
                {
                    ybmc = ZnGeneral.GetValueString(dt.Rows[0]["YKA003"]).Trim();
                    lb = ZnGeneral.GetValueString(dt.Rows[0]["YKA001"]).Trim();
                }
                else
                {
                    return true;
                }
            }

            Dictionary<string, string> dictMain;
            dictMain = GetDictMain(null, out string batno);

            // lb must be exactly one of the three labels in dictLX, or the indexer throws
            // KeyNotFoundException. For "诊疗", AKC224 becomes "2".
            Dictionary<string, string> dictInput = new Dictionary<string,string>
            { { "AKC224", dictLX[lb] } };

            //医药机构结算清单 明细
            DataTable dtOut = new DataTable();
            // These five columns are common to every category. The branches below add the
            // category's own code and name columns, then create the single row.
            dtOut.Columns.Add("OPERTYPE", typeof(string));
            dtOut.Columns.Add("AKC515", typeof(string));
            dtOut.Columns.Add("AKC516", typeof(string));
            dtOut.Columns.Add("HISAKA066", typeof(string));
            dtOut.Columns.Add("AKC225", typeof(string));

            DataRow drNew = null;
            // For the drug category, the HIS dosage form and specification are also sent, and
            // HISCKAA00 is sent empty.
            if (lb == "药品")
            {
                dtOut.Columns.Add("AKA060", typeof(string));
                dtOut.Columns.Add("AKA061", typeof(string));
                dtOut.Columns.Add("HISAKA070", typeof(string));
                dtOut.Columns.Add("HISAKA077", typeof(string));
                dtOut.Columns.Add("HISCKAA00", typeof(string));
                drNew = dtOut.NewRow();

                drNew["AKA060"] = ybbm;
                drNew["AKA061"] = ybmc;
                drNew["HISAKA070"] = hisjx;
                drNew["HISAKA077"] = hisgg;
                drNew["HISCKAA00"] = "";
            }
            else if (lb == "诊疗")
            {
                dtOut.Columns.Add("AKA090", typeof(string));
                dtOut.Columns.Add("AKA091", typeof(string));
                drNew = dtOut.NewRow();

                drNew["AKA090"] = ybbm;
                drNew["AKA091"] = ybmc;
            }
            else if (lb == "服务")
            {
                dtOut.Columns.Add("AKA100", typeof(string));
                dtOut.Columns.Add("AKA102", typeof(string));
                drNew = dtOut.NewRow();

                drNew["AKA100"] = ybbm;
                drNew["AKA102"] = ybmc;
            }

            // The operation code from the caller goes in the OPERTYPE column, together with the
            // HIS code, name and price. HISAKA066 is always sent empty.
            drNew["OPERTYPE"] = addEditDel;
            drNew["AKC515"] = hisbm;
            drNew["AKC516"] = hismc;
            drNew["HISAKA066"] = "";
            drNew["AKC225"] = hisjg;
            dtOut.Rows.Add(drNew);

            // The one-row table is passed as the table argument of the wide Irun overload, with
            // dictInput before it. The result is returned as is, after 1503 is sent on success.
            bool result = Irun("1633", dictMain, null, null, dictInput, dtOut,
                out _, out _, out _);
            if (result)
            {
                Run1503(batno);
            }
            return result;
        }

        //冲正交易  1301
        public static bool Run1301(DataRowView drv)
        {
            Dictionary<string, string> dictMain;
            dictMain = GetDictMain(null, out string batno);
            // The header names the transaction being reversed: MSGNO and AKC275 come from the
            // selected row, which must contain both columns.
            dictMain.Add("ORGMSGNO", ZnGeneral.GetValueString(drv["MSGNO"]).Trim());
            dictMain.Add("ORGMSGID", ZnGeneral.GetValueString(drv["AKC275"]).Trim());

            Dictionary<string, string> dictInput = new Dictionary<string, string> {
                { "AKC275", ZnGeneral.GetValueString(drv["AKC275"]).Trim() }
            };
            if (Irun("1301", dictMain, dictInput, out _, out _, out _))
            {  
                Run1503(batno);
                ZnGeneral.JbMess("冲正交易成功!");
                return true;
            }
            return false;
        }

        //1107  费用明细上传
        //1108  费用提交
        public static DataRow Run1107_1108(string jyh, DataRow drCfmx, DataTable dtCfq, Dictionary<string, string> dictPara,
            string[] zdxx, out decimal bxje, out string bz, out string msgid)
        {
            // Default outputs: the amount stays 0 and the summary string stays empty unless a 1108
            // call returns a request id.
            bxje = 0;
            bz = string.Empty;
            DataRow drOut = null;
                              
            Dictionary<string, string> dictMain;
            dictMain = GetDictMain(null, out string batno);

            // These Add calls depend on GetDictMain having been called with null, so the keys are
            // not yet present. dictPara must contain every key read here and in the success
            // branch.
            dictMain.Add("AAC001", dictPara["AAC001"]);
            dictMain.Add("AKC190", dictPara["AKC190"]);
            dictMain.Add("AKC020", dictPara["AKC020"]);
            dictMain.Add("AKA130", dictPara["AKA130"]);

            Dictionary<string, string> dictInput = new Dictionary<string, string>();
            dictInput.Add("AKC190", dictPara["AKC190"]);
            dictInput.Add("AAE072", drCfmx["CF_CFH"].ToString());
            dictInput.Add("AAC001", dictPara["AAC001"]);
            // AKC264 is the sum of xy_se over all rows of dtCfq, rounded by GetDecimalRound2. For
            // example, 12.345 and 7.5 sum to 19.845, which is rounded to two places.
            dictInput.Add("AKC264", ZnGeneral.GetDecimalRound2(dtCfq.Compute("sum(xy_se)", "")).ToString());

            Dictionary<string, string> dictKc21 = GetKc21("m", drCfmx, dictPara, zdxx);

            DataTable dtKc22 = GetKc22("m", dictPara["AKC190"], drCfmx, dtCfq);

            // Both 1107 and 1108 go through this call. jyh selects the message, the GetKc21
            // dictionary and GetKc22 table fill the two middle arguments, and the request id and
            // message id come back out.
            if (Irun(jyh, dictMain, dictKc21, dtKc22, dictInput, null,
                out string jylsh, out string outputXml, out msgid))
            {
                //医保登记信息获取（xml转换成datarow）  
                drOut = _xmlClass.GetXmlToDr(outputXml, _runPath);

                // Settlement values are read only for 1108 when a non-empty request id comes back.
                // A 1107 call leaves bxje and bz at their defaults.
                if (!string.IsNullOrEmpty(jylsh) 
                    && jyh == "1108")
                {
                    //医保提交时获取费用情况回写
                    bxje = ZnGeneral.GetValueDecimal(drOut["AKC264"])
                        - ZnGeneral.GetValueDecimal(drOut["AKC261"]);

                    // Each entry is "index:key:label" and only the key part is used. The order
                    // fixes each value's position in the pipe-delimited bz string.
                    string[] strXml = new string[]{
                        "0:AKC264:医疗费总额",
                        "1:AKC255:本次帐户支付金额",
                        "2:AKC260:本次统筹支付金额",
                        "3:AKC261:本次现金支付金额",
                        "4:AKC706:大病救助基金支付",
                        "5:AKC707:公务员补助支付",
                        "6:AKC708:其他基金支出",
                        "7:AKC263:符合基本医疗保险费用数值",
                        "8:AKC089:本年符合基本医疗累计",
                        "9:AKC088:本年统筹支出累计",
                        "10:AKC121:本年大病支出累计",
                        "11:AKC256:本次起付标准自付",
                        "12:CKA050:本次起付标准",
                        "13:AKC090:本年住院次数",
                        "14:AKC268:进入统筹费用",
                        "15:AKC278:本次进入公务员费用",
                        "16:AKC279:本次进入大病部分",
                        "17:AKC718:进入其他基金费用",
                        "18:ZKC036:超过大病补充封顶线部分",
                        "19:AKC262:本次个人帐户应支付金额",
                        "20:AKC252:卡结算前余额",
                        "21:AKC087:卡结算后余额",
                        "22:AKC253:自费费用",
                        "23:AKC254:乙类自付",
                        "24:AKC380:乙类药自付",
                        "25:ZKC032:特检自付",
                        "26:ZKC034:特治自付",
                        "27:AKC740:统筹分段自付（第1段）",
                        "28:AKC741:统筹分段自付（第2段）",
                        "29:AKC742:统筹分段自付（第3段）",
                        "30:AKC743:统筹分段自付（第4段）",
                        "31:AKC744:统筹分段自付（第5段）",
                        "32:AKC745:统筹分段自付（第6段）",
                        "33:AKC746:统筹支出（第1段）",
                        "34:AKC747:统筹支出（第2段）",
                        "35:AKC748:统筹支出（第3段）",
                        "36:AKC749:统筹支出（第4段）",
                        "37:AKC750:统筹支出（第5段）",
                        "38:AKC751:统筹支出（第6段）",
                        "39:AKC752:公务员自付",
                        "40:AKC753:其他基金自付",
                        "41:AKC258:超过封顶线个人自付",
                        "42:BKA067:甲类药总费用",
                        "43:BKA068:乙类药总费用",
                        "44:BKA069:丙类药总费用",
                        "45:AKC368:普通检查费用",
                        "46:AKC369:特殊检查费用",
                        "47:AKC370:自费检查费用",
                        "48:AKC374:普通治疗费用",
                        "49:AKC375:特殊治疗费用",
                        "50:AKC376:自费治疗费用",
                        "51:AKC754:总的个人自付金额",
                        "52:AKC755:预留字段",
                        "53:AKC756:预留字段",
                        "54:AKC757:预留字段",
                        "55:AKC758:预留字段",
                        "56:AAE040:结算日期",
                        "57:AKC759:基本账户",
                        "58:AKC760:4%补充账户",
                        "59:AKC761:10%补充账户",
                        "60:AKC762:10%补助账户",
                        "61:AKC763:补充账户",
                        "62:AKC764:补助账户",
                        "63:AKC765:其他账户",
                        "64:AKC766:基本统筹",
                        "65:AKC767:4%补充统筹",
                        "66:AKC768:10%补充统筹",
                        "67:AKC769:10%补助统筹",
                        "68:AKC770:补充统筹",
                        "69:AKC771:补助统筹",
                        "70:AKC772:其他统筹",
                        "71:AKC773:定点医疗机构支付",
                        "72:AKC774:一次性材料费用",
                        "73:AKC775:诊疗项目费用",
                        "74:AKC776:药品费用",
                        "75:AKC777:服务设施费用",
                        "76:AKC778:类型（发票）",
                        "77:AKC779:医保类型（发票）",
                        "78:AKC780:医保统筹支付（发票）",
                        "79:AKC781:起付标准累计（发票）",
                        "80:AKC782:统筹累计支付（发票）",
                        "81:AKC783:免收（发票）",
                        "82:AKC784:是否七方面人（发票）",
                        "83:AKC785:医院垫支（发票）",
                        "84:AKC786:大病起付标准自付（发票）",
                        "85:AKC787:大病起付标准累计（发票）",
                        "86:AKC788:结算状态（发票）",
                        "87:AKC789:门诊超限额自付（发票）",
                        "88:AKC790:大病自付（发票）",
                        "89:AKC791:其他自付（发票）",
                        "90:AKC792:票据类型（发票）",
                        "91:AKC793:补助统筹累计（发票）",
                        "92:AKE182:基金分项",
                        "93:AKB021:定点机构名称（发票）"
                    };
                    // A "|" is appended after every entry, even when the reply lacks that column,
                    // so field positions stay fixed. Values have "|" and "'" removed so they
                    // cannot shift fields. For example, AKC264 of 100 with AKC255 missing starts
                    // "100||".
                    for (int iRow = 0; iRow < strXml.Length; iRow++)
                    {
                        string[] sa3 = strXml[iRow].Split(':');
                        string valueKey = sa3[1].Trim();
                        if (drOut.Table.Columns.Contains(valueKey))
                        {
                            bz += drOut[valueKey].ToString().Trim().Replace("|", "").Replace("'", "");
                        }
                        bz += "|";
                    }
                }

                // Collects the values stored with the local settlement record. These come from
                // dictPara, the prescription row, the reply and the two ids returned by Irun.
                // Unlike 1108's summary, this step runs for both 1107 and 1108.
                Hashtable hwhOut = new Hashtable
                {
                    {"mz","m"},
                    {"AKC190",dictPara["AKC190"]},
                    {"CFH",drCfmx["CF_CFH"].ToString()},
                    {"AAC001",dictPara["AAC001"]},
                    {"AKA130",dictPara["AKA130"]},
                    {"AMC026",dictPara["AMC026"]},
                    {"AKC193",dictPara["AKC193"]},
                    {"AKC140",dictPara["AKC140"]},
                    {"CF_XM", drCfmx["CF_XM"]},
                    {"CF_XB", drCfmx["CF_XB"]},
                    {"CF_SFY", drCfmx["CF_SFY"]},
                    {"CF_CFRQ", drCfmx["CF_CFRQ"]},
                    {"MSGID",msgid},
                    {"AKC020",dictPara["AKC020"]},
                    {"AAC002",dictPara["AAC002"]},
                    {"REFMSGID",jylsh },
                    {"AAE040", drOut["AAE040"] }
                };

                DataRow drNew = null;

                // Passes the reply row and the collected values to UpGzYbmain with the "m" type
                // and the visit number. This happens before 1503 closes the batch.
                Ipublic.Iclass.UpLocaData.UpGzYbmain(
                        "m",
                        dictPara["AKC190"],
                        MyClass._hsGZ_YBMAIN,
                        hwhOut,
                        drOut,
                        ref drNew
                        );

                Run1503(batno);
            }
            return drOut;
        }

        //1202	  撤销登记(门诊特)
        public static DataRow Run1202(string djlsh)
        {
            // Reads the GZ_YBMAIN row whose ZY_ZYH equals djlsh, with quotes doubled. Rows[0]
            // throws if no row matches. A null djlsh formats as an empty string.
            DataRow drZYH = _runsqlcommon.GetDataTableSql(string.Format("SELECT * FROM GZ_YBMAIN WHERE ZY_ZYH='{0}'", djlsh?.Replace("'", "''")), "GZ_YBMAIN").Rows[0];

            DataRow drOut = null;

            Dictionary<string, string> dictMain;
            dictMain = GetDictMain(null, out string batno);

            dictMain.Add("AAC001", ZnGeneral.GetValueString(drZYH["prm_aac002"]));
            dictMain.Add("AKC190", djlsh);
            dictMain.Add("AKC020", ZnGeneral.GetValueString(drZYH["prm_ykd519"]));
            dictMain.Add("AKA130", ZnGeneral.GetValueString(drZYH["prm_aka130"]));

            Dictionary<string, string> dictInput = new Dictionary<string, string>();
            dictInput.Add("AKC190", djlsh);
            // The input reuses stored values: prm_aab001 becomes AAE072 and the stored prm_akc190
            // becomes AKC281, which identifies the earlier registration.
            dictInput.Add("AAE072", ZnGeneral.GetValueString(drZYH["prm_aab001"]));
            dictInput.Add("AKC281", ZnGeneral.GetValueString(drZYH["prm_akc190"]));

            if (Irun("1202", dictMain, null, null, dictInput, null,
                out string jylsh, out string outputXml, out string msgid))
            {
                drOut = _xmlClass.GetXmlToDr(outputXml, _runPath);
                //更新HIS数据                   
                drZYH["prm_akc190"] = msgid;
                //预留字段103回写医保交易号
                drZYH["prm_yka103"] = jylsh;
                drZYH["prm_aae011"] = ZnPublicClass.StrCzy;
                drZYH["prm_aae036"] = ZnGeneral.GetDateTimeToString(DateTime.Now, 19);
                drZYH["prm_yae366"] = drOut["AAE040"];//结算日期    
                // The order matters here: the balance stored in prm_yka248 is copied to prm_yka058
                // before prm_yka248 is overwritten with the reply's AKC087.
                drZYH["prm_yka058"] = drZYH["prm_yka248"];     //记录医保卡支付前余额
                drZYH["prm_yka248"] = drOut["AKC087"]; //医保卡支付后余额            
                // Each stored amount is negated, so 150.00 becomes -150.00. The row then carries
                // the reversed figures when it is handed to RunDataAdd.
                drZYH["prm_yka055"] = -1 * ZnGeneral.GetValueDecimal(drZYH["prm_yka055"]);  //医疗总费用|药品费用总额|
                drZYH["prm_yka056"] = -1 * ZnGeneral.GetValueDecimal(drZYH["prm_yka056"]); //原院自负费用|
                drZYH["prm_yka057"] = -1 * ZnGeneral.GetValueDecimal(drZYH["prm_yka057"]); //医保统筹基金支付|
                drZYH["prm_yka111"] = -1 * ZnGeneral.GetValueDecimal(drZYH["prm_yka111"]); //本年度基金统筹支付
                drZYH["prm_yka062"] = -1 * ZnGeneral.GetValueDecimal(drZYH["prm_yka062"]); //个人账户合计支付额|
                drZYH["prm_yke030"] = -1 * ZnGeneral.GetValueDecimal(drZYH["prm_yke030"]);//本年度走定点个人支付累计
                drZYH["prm_akc087"] = -1 * ZnGeneral.GetValueDecimal(drZYH["prm_akc087"]);//本年度个人账户累计
                drZYH["prm_001"] = -1 * ZnGeneral.GetValueDecimal(drZYH["prm_001"]);//垫资金额

                _runsqlcommon.RunDataAdd(drZYH);

                Run1503(batno);
            }
            return drOut;
        }
        /// <summary>
        /// 一般应用 1121	对账
        /// </summary>
        public static void Run1121(DataTable dtGzYbmains)
        {
            // An empty table returns before any batch number is requested, so nothing is sent, not
            // even 1501 or 1503.
            if (dtGzYbmains.Rows.Count == 0)
            {
                return;
            }
            // The timestamp is taken once, so every row matched in every batch gets the same
            // PRM_YKB037 value.
            string aae036 = ZnGeneral.GetDateTimeToString(DateTime.Now, 19);
            DataTable dt = new DataTable();
            dt.Columns.Add("MSGID", typeof(string));
            dt.Columns.Add("REFMSGID", typeof(string));
            dt.Columns.Add("AKC264", typeof(decimal));
            dt.Columns.Add("AKC255", typeof(decimal));
            dt.Columns.Add("AKC260", typeof(decimal));
            dt.Columns.Add("AKC261", typeof(decimal));
            dt.Columns.Add("AKC706", typeof(decimal));
            dt.Columns.Add("AKC707", typeof(decimal));
            dt.Columns.Add("AKC708", typeof(decimal));

            Dictionary<string, string> dictMain;
            dictMain = GetDictMain(null, out string batno);

            // Rows are sent in batches of 100 by rounding up. For example, 250 rows make 3 batches
            // of 100, 100 and 50.
            int batches = (int)Math.Ceiling(dtGzYbmains.Rows.Count / (decimal)100);
            for (int i = 0; i < batches; i++)
            {
                // The batch table is reused, and clearing it keeps the schema. Every batch shares
                // the single header and batch number created above.
                dt.Rows.Clear();
                for (int j = 0; j < 100; j++)
                {
                    int n = i * 100 + j;
                    if (n < dtGzYbmains.Rows.Count)
                    {
                        DataRow drNewR = dt.NewRow();
                        drNewR["MSGID"] = ZnGeneral.GetValueString(dtGzYbmains.Rows[n]["PRM_AKC190"]);
                        drNewR["REFMSGID"] = ZnGeneral.GetValueString(dtGzYbmains.Rows[n]["PRM_YKA103"]);
                        drNewR["AKC264"] = ZnGeneral.GetValueDecimal(dtGzYbmains.Rows[n]["PRM_YKA055"]);
                        drNewR["AKC255"] = ZnGeneral.GetValueDecimal(dtGzYbmains.Rows[n]["PRM_YKA056"]);
                        drNewR["AKC260"] = ZnGeneral.GetValueDecimal(dtGzYbmains.Rows[n]["PRM_YKA057"]);
                        drNewR["AKC261"] = ZnGeneral.GetValueDecimal(dtGzYbmains.Rows[n]["PRM_YKA111"]);
                        drNewR["AKC706"] = ZnGeneral.GetValueDecimal(dtGzYbmains.Rows[n]["PRM_YKA062"]);
                        drNewR["AKC707"] = ZnGeneral.GetValueDecimal(dtGzYbmains.Rows[n]["PRM_YKE030"]);
                        drNewR["AKC708"] = ZnGeneral.GetValueDecimal(dtGzYbmains.Rows[n]["PRM_AKC087"]);

                        dt.Rows.Add(drNewR);
                    }
                }
                // Each batch is sent in the table argument. A failed batch is skipped and the loop
                // moves on to the next batch.
                if (Irun("1121", dictMain, null, null, null, dt,
                    out _, out string outputXml, out _))
                {
                    DataTable dt2 = _xmlClass.GetXmlToDt(outputXml, _runPath + "OUTROW");
                    foreach (DataRow dr2 in dt2.Rows)
                    {
                        // Reply rows are matched back to the input by MSGID against PRM_AKC190.
                        // Only the first matching row is updated and saved with RunDataEdit.
                        DataRow[] drs = dtGzYbmains.Select(string.Format("PRM_AKC190='{0}'", dr2["MSGID"]));
                        if (drs.Length > 0)
                        {
                            drs[0]["PRM_YKA110"] = dr2["CKAA08"];//消费业务流水号
                            drs[0]["AKA026"] = dr2["CKAA08"];//消费业务流水号
                            drs[0]["PRM_YKB037"] = aae036;//对账日期
                            _runsqlcommon.RunDataEdit(drs[0]);
                        }
                    }
                    // The completion message is shown once per successful batch, so 3 batches can
                    // show it up to three times.
                    ZnGeneral.JbMess("对账完成!");
                }
            }
            // The batch is closed once after all batches, whether or not any of them succeeded.
            Run1503(batno);
        }
    }

}
