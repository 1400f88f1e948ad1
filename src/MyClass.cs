/*
 * Static helpers share one SQL runner and a cached key-to-name table. The table is built on first
 * read and kept until it is replaced or emptied. A modal dialog returns the DataRow left in its
 * _dr field. Codes are turned into their AAA103 text by reading GZ_YBDMB.
 */
using System;
using System.Collections;
using System.Data;

namespace ZenbeRio.MyClass
{
    public class MyClass
    {
        /// <summary>
        /// The one runner is shared by every GetDmValue call.
        /// </summary>
        private static readonly ZnDatabaseConnection.RunSqlCommon _runsqlcommon = new ZnDatabaseConnection.RunSqlCommon();

        /// <summary>
        /// This field stays null until the first get of _hsGZ_YBMAIN or a set.
        /// </summary>
        private static Hashtable hsGZ_YBMAIN;
        public static Hashtable _hsGZ_YBMAIN
        {
            get
            {
                // Setting null or an empty Hashtable makes the next get rebuild the built-in
                // mapping.
                if (hsGZ_YBMAIN == null || hsGZ_YBMAIN.Count == 0)
                {
                    hsGZ_YBMAIN = GetHsGZ_YBMAIN();
                }
                return hsGZ_YBMAIN;
            }
            set
            {
                hsGZ_YBMAIN = value;
            }
        }
        /// <summary>
        /// Each call returns a new table, so callers that change it do not alter later builds. A
        /// repeated key here would make the initializer throw at run time.
        /// </summary>
        private static Hashtable GetHsGZ_YBMAIN()
        {
            return new Hashtable()
                {
                    {"mz","mz"},
                    {"zy_zyh","AKC190"},
                    {"prm_aac001","AAC001"},
                    {"prm_akc190","MSGID"},
                    {"prm_yka103","REFMSGID"},//接口交易流水号
                    {"prm_aka130","AKA130"},//门诊
                    {"prm_hisbh","AKC778"},
                    {"prm_ykd519","AKC020"},
                    {"prm_ykb065","AMC026"},
                    {"prm_yab003","CF_XM"},
                    {"prm_aac003","AKC779"},    //性别名称
                    {"prm_aac004","CF_XB"},     //性别代码
                    {"prm_aac002","AAC002"},
                    {"prm_aab001","CFH"},
                    {"prm_aae011","CF_SFY"},
                    {"prm_aae036","CF_CFRQ"},
                    {"prm_yka055","AKC264"},
                    {"prm_yka056","AKC255"},
                    {"prm_yka057","AKC260"},
                    {"prm_yka111","AKC261"},
                    {"prm_yka058","AKC252"},
                    {"prm_yka248","AKC087"},//单病种编码
                    {"prm_yka062","AKC706"},//级别
                    {"prm_yke030","AKC707"},
                    {"prm_akc087","AKC708"},//病种编码
                    {"prm_001","AKC785"},//单病种结算明细id
                    {"prm_ykc280","AKC193"},
                    {"prm_ykc281","AKC140"},
                    {"prm_yae366","AAE040"},//业务定点医疗机构 
                    {"js","js"},
                    {"prm_yka110","CKAA08"},//医保包装比
                    {"prm_ykb037","DZSJ"},//缴款时间

                    { "aka026" ,"AAA204"}
                };
        }

        public static DataRow GetCbryxx()
        {
            MyFrm.Frm1_1参保人员信息查询 frm = new MyFrm.Frm1_1参保人员信息查询();
            // ShowDialog blocks until the form closes, so _dr holds whatever the form set before
            // closing.
            frm.ShowDialog();
            DataRow dr = frm._dr;
            // _dr is read before Dispose, and the DataRow stays usable afterwards.
            frm.Dispose();
            return dr;
        }

        public static string GetDmValue(string lb, object dm)
        {
            string dmm = ZnCommon.ZnClass.ZnGeneral.GetValueString(dm).Trim();
            // Doubling quotes keeps an apostrophe from ending the SQL literal, and a null lb
            // matches an empty AAA100.
            DataTable dt = _runsqlcommon.GetDataTableSql(string.Format("SELECT * FROM GZ_YBDMB WHERE AAA100='{0}' AND AAA102='{1}'", (lb ?? string.Empty).Replace("'", "''"), dmm.Replace("'", "''")), "GZ_YBDMB");
            // Only the first matching row is used. With no match, dm " 01 " returns "01".
            if (dt.Rows.Count > 0)
            {
                return ZnCommon.ZnClass.ZnGeneral.GetValueString(dt.Rows[0]["AAA103"]);
            }
            else
                return dmm;
        }
    }
}
