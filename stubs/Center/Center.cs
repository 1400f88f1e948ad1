// Stand-in for the Shijiazhuang medical-insurance center (a server) with its card reader and UKey, reached through hisinterface.dll; not the real center.
//
// Settlement rule (1108), the only one this stand-in knows:
//   an item is covered when its AKC222 is a valid (AAE100=1) catalogue item of its kind AKC224;
//   covered AKC263 = sum of covered AKC227; fund AKC260 = round(covered * 0.5, 2); remaining = total AKC264 - fund;
//   personal account AKC255 = min(balance, remaining); cash AKC261 = remaining - account; self-pay AKC253 = total - covered.
// Settings: HISCENTER_CARD = card number (AKC020) in the reader, empty = no card;
//           HISCENTER_DATA = folder of the center's state center.xml (default: center-data beside HisCenter.dll).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Xml;

namespace HisCenter
{
    public static class Center
    {
        public const int PageSize = 2;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int CenterFn(IntPtr input, IntPtr output);

        [DllImport("hisinterface.dll", EntryPoint = "hisinterface_attach", CallingConvention = CallingConvention.Cdecl)]
        private static extern void hisinterface_attach(CenterFn fn);

        private static readonly CenterFn Handler = Handle;
        private static readonly object Gate = new object();
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly string[] Runtime =
        {
            "BATCH:BATNO,STATUS,AAE036",
            "MAPPING:AKC224,AKC515,AKC516,HISAKA066,AKC225,HISAKA070,HISAKA077,HISCKAA00,AKA060,AKA061,AKA090,AKA091,AKA100,AKA102,AAE014,AAE015,AAE016,BAE001,AAE030,AAE031,AAE100",
            "FEE:AKC190,AAC001,AAE072,UPMSGID,MSGID,AKC515,AKC516,AKC222,AKC223,AKC224,AKC225,AKC226,AKC227",
            "SETTLEMENT:MSGID,REFMSGID,AKC190,AAC001,AKC264,AKC255,AKC260,AKC261,AKC253,AKC263,AKC252,AKC087,AAE040,STATUS,CXMSGID,CXREFMSGID,CXAAE040,CZMSGID",
            "COUNTER:NAME,VALUE"
        };

        private static DataSet data;
        private static XmlElement req;
        private static string serial, now;

        private static string Home => AppDomain.CurrentDomain.BaseDirectory;

        private static string StateFile
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("HISCENTER_DATA");
                return Path.Combine(string.IsNullOrEmpty(dir) ? Path.Combine(Home, "center-data") : dir, "center.xml");
            }
        }

        /// <summary>Loads the center's state (or its seeds) and plugs the center into hisinterface.dll.</summary>
        public static void Attach()
        {
            lock (Gate)
            {
                Load();
            }
            hisinterface_attach(Handler);
        }

        /// <summary>Answers one request; its RETURNNUM tells success (1) from refusal (2).</summary>
        public static string Answer(string requestXml)
        {
            lock (Gate)
            {
                if (data == null)
                {
                    Load();
                }
                try
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(requestXml ?? "");
                    req = doc.SelectSingleNode("/HOSDATA/REQUESTDATA") as XmlElement ?? throw new Exception("请求报文缺少HOSDATA/REQUESTDATA");
                    now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv);
                    serial = "ZX" + DateTime.Now.ToString("yyyyMMdd", Inv) + Next("SERIAL").ToString("D6", Inv);
                    var o = new StringBuilder();
                    Run(M("MSGNO"), o);
                    Save();
                    data.AcceptChanges();
                    return "<HOSDATA><RESPONSEDATA><RETURNNUM>1</RETURNNUM><REFMSGID>" + serial + "</REFMSGID><OUTPUT>" + o + "</OUTPUT></RESPONSEDATA></HOSDATA>";
                }
                catch (Exception ex)
                {
                    data.RejectChanges();
                    return Error(ex.Message);
                }
            }
        }

        private static void Run(string msgno, StringBuilder o)
        {
            DataRow p, s;
            string kind;
            switch (msgno)
            {
                case "1501":
                    string batno = "PC" + DateTime.Now.ToString("yyyyMMdd", Inv) + Next("BATCH").ToString("D6", Inv);
                    T("BATCH").Rows.Add(batno, "open", now);
                    Put(o, "BATNO", batno);
                    break;
                case "1503":
                    DataRow b = Rows("BATCH").FirstOrDefault(r => V(r, "BATNO") == M("BATNO"));
                    Check(b != null, "批次号不存在：" + M("BATNO"));
                    Check(V(b, "STATUS") == "open", "批次号已关闭：" + M("BATNO"));
                    b["STATUS"] = "closed";
                    Put(o, "BATNO", M("BATNO"));
                    break;
                case "1800":
                    Put(o, "AAE036", now);
                    break;
                case "2132":
                case "2110":
                case "2131":
                    // 社保卡启用 sets the card state, 修改密码 records the time, 激活UKey marks the UKey active.
                    p = Card();
                    string col = msgno == "2132" ? "KZT" : msgno == "2110" ? "MMSJ" : "UKEY";
                    p[col] = msgno == "2110" ? now : "1";
                    Put(o, p, "AKC020," + col);
                    break;
                case "2130":
                    p = Card();
                    Check(I("CKAA13") == "0" || I("CKAA13") == "1", "门诊定点标志CKAA13须为0或1：" + I("CKAA13"));
                    p["CKAA13"] = I("CKAA13");
                    Put(o, p, "AKC020,CKAA13");
                    break;
                case "1401":
                    p = Card();
                    Put(o, p, "AAC001,AAC002,AAC003,AAC004,AAC006,AKC020,AKC021,AAB004");
                    Put(o, "AKC087,BKA130", Money(Dec(V(p, "AKC087"))), I("BKA130"));
                    Put(o, p, "CKAA13,KZT");
                    break;
                case "1910":
                    p = Person(I("AAC001"));
                    foreach (DataRow r in Rows("APPROVALS").Where(r => V(r, "AAC001") == V(p, "AAC001") && V(r, "AKA130") == I("AKA130")))
                    {
                        OutRow(o, r, "BAE073,AKA130,BKC462,AKA121,AAE030,AAE031,AKB020");
                    }
                    break;
                case "1630":
                    foreach (DataRow r in Rows("DEPTS"))
                    {
                        OutRow(o, r, Cols("DEPTS"));
                    }
                    break;
                case "1631":
                    Paged(o, Rows("DOCTORS"), Cols("DOCTORS"));
                    break;
                case "1632":
                    kind = I("AKC224");
                    Kind(kind);
                    Paged(o, Rows("CAT" + kind), Cols("CAT" + kind));
                    break;
                case "1633":
                    Map(I("AKC224"));
                    break;
                case "1634":
                    kind = I("AKC224");
                    Paged(o, Rows("MAPPING").Where(r => V(r, "AKC224") == kind), string.Join(",", Kind(kind)) + ",AKC515,AKC516,AAE014,AAE015,AAE016,BAE001,AAE030,AAE031,AAE100");
                    break;
                case "1635":
                    Paged(o, Rows("DISEASES").Where(r => V(r, "AKA123") == I("AKA123")), Cols("DISEASES"));
                    break;
                case "1637":
                    string from = Day(I("AAE030")), to = Day(I("AAE031"));
                    Paged(o, Rows("DISEASES").Where(r => string.CompareOrdinal(Day(V(r, "AAE030")), from) >= 0
                        && (to == "" || string.CompareOrdinal(Day(V(r, "AAE030")), to) <= 0)), Cols("DISEASES"));
                    break;
                case "1107":
                    Upload(o);
                    break;
                case "1108":
                    Settle(o);
                    break;
                case "1202":
                    s = Rows("SETTLEMENT").FirstOrDefault(r => V(r, "MSGID") == I("AKC281") && V(r, "AKC190") == I("AKC190") && V(r, "STATUS") == "settled");
                    Check(s != null, "没有该结算记录");
                    Set(s, "STATUS,CXMSGID,CXREFMSGID,CXAAE040", "cancelled", M("MSGID"), serial, now);
                    p = Pay(s, -1);
                    Put(o, "AAE040,AKC087,AKC190", now, V(p, "AKC087"), V(s, "AKC190"));
                    break;
                case "1301":
                    Reverse(o);
                    break;
                case "1121":
                    foreach (XmlNode x in req.SelectNodes("INPUT/INROW"))
                    {
                        // A settlement (not reversed) by its MSGID, or a cancellation by its MSGID.
                        string id = F(x, "MSGID");
                        s = Rows("SETTLEMENT").FirstOrDefault(r => id != "" && (V(r, "MSGID") == id && V(r, "STATUS") != "reversed" || V(r, "CXMSGID") == id));
                        if (s == null)
                        {
                            continue;
                        }
                        string cx = V(s, "CXMSGID") == id ? "CX" : "";
                        o.Append("<OUTROW>");
                        Put(o, "MSGID,CKAA08,AKC264,AAE040", id, V(s, cx + "REFMSGID"), Money((cx == "" ? 1 : -1) * Dec(V(s, "AKC264"))), V(s, cx + "AAE040"));
                        o.Append("</OUTROW>");
                    }
                    break;
                default:
                    throw new Exception("未知的交易号：" + msgno);
            }
        }

        private static void Map(string kind)
        {
            string[] kf = Kind(kind);
            XmlNodeList rows = req.SelectNodes("INPUT/INROW");
            Check(rows.Count > 0, "没有目录对照明细");
            foreach (XmlNode x in rows)
            {
                string op = F(x, "OPERTYPE"), his = F(x, "AKC515"), code = F(x, kf[0]);
                Check(op == "0" || op == "1" || op == "2", "操作类型OPERTYPE须为0、1或2：" + op);
                Check(his != "", "缺少医院项目编码AKC515");
                DataRow m = Rows("MAPPING").FirstOrDefault(r => V(r, "AKC224") == kind && V(r, "AKC515") == his);
                Check(op != "0" || m == null, "医院项目" + his + "已对照，不能新增");
                Check(op == "0" || m != null, "医院项目" + his + "没有对照");
                if (op == "2")
                {
                    m.Delete();
                    continue;
                }
                DataRow item = Rows("CAT" + kind).FirstOrDefault(r => V(r, kf[0]) == code);
                Check(item != null, "医保编码" + code + "不在" + (kind == "1" ? "药品" : kind == "2" ? "诊疗" : "服务") + "目录中");
                if (m == null)
                {
                    T("MAPPING").Rows.Add(m = T("MAPPING").NewRow());
                }
                foreach (string c in "AKC515,AKC516,HISAKA066,AKC225,HISAKA070,HISAKA077,HISCKAA00".Split(','))
                {
                    m[c] = F(x, c);
                }
                Set(m, "AKC224," + kf[0] + "," + kf[1] + ",AAE014,AAE015,AAE016,BAE001,AAE030,AAE031,AAE100",
                    kind, code, V(item, kf[1]), "中心", now, "1", "审核通过", V(item, "AAE030"), V(item, "AAE031"), "1");
            }
        }

        private static void Upload(StringBuilder o)
        {
            DataRow p = Person(IM("AAC001"));
            string akc190 = Visit();
            XmlNodeList fees = req.SelectNodes("KC22XML/KC22ROW");
            Check(fees.Count > 0, "没有费用明细");
            foreach (DataRow r in Unsettled(akc190))
            {
                r.Delete();
            }
            decimal sum = 0;
            foreach (XmlNode x in fees)
            {
                decimal amount = Dec(F(x, "AKC227"));
                sum += amount;
                DataRow f = T("FEE").NewRow();
                Set(f, "AKC190,AAC001,AAE072,UPMSGID,MSGID,AKC227", akc190, V(p, "AAC001"), I("AAE072"), M("MSGID"), "", Money(amount));
                foreach (string c in "AKC515,AKC516,AKC222,AKC223,AKC224,AKC225,AKC226".Split(','))
                {
                    f[c] = F(x, c);
                }
                T("FEE").Rows.Add(f);
            }
            Put(o, "AAE040,AKC190,AKC264,ROWCOUNT", now, akc190, Money(sum), fees.Count.ToString(Inv));
        }

        private static void Settle(StringBuilder o)
        {
            string akc190 = Visit(), msgid = M("MSGID");
            Check(msgid != "" && !Rows("SETTLEMENT").Any(r => V(r, "MSGID") == msgid), "结算交易MSGID为空或重复：" + msgid);
            List<DataRow> fees = Unsettled(akc190);
            Check(fees.Count > 0, "没有上传的费用明细");
            DataRow p = Person(V(fees[0], "AAC001"));
            decimal total = 0, covered = 0, balance = Dec(V(p, "AKC087"));
            foreach (DataRow f in fees)
            {
                decimal amount = Dec(V(f, "AKC227"));
                string kind = V(f, "AKC224");
                total += amount;
                if ((kind == "1" || kind == "2" || kind == "3")
                    && Rows("CAT" + kind).Any(r => V(r, Kind(kind)[0]) == V(f, "AKC222") && V(r, "AAE100") == "1"))
                {
                    covered += amount;
                }
                f["MSGID"] = msgid;
            }
            decimal fund = Math.Round(covered * 0.5m, 2, MidpointRounding.AwayFromZero);
            decimal account = Math.Max(0, Math.Min(balance, total - fund));
            p["AKC087"] = Money(balance - account);
            DataRow s = T("SETTLEMENT").NewRow();
            Set(s, "MSGID,REFMSGID,AKC190,AAC001,AAE040,STATUS", msgid, serial, akc190, V(p, "AAC001"), now, "settled");
            Set(s, "AKC264,AKC255,AKC260,AKC261,AKC253,AKC263,AKC252,AKC087", Money(total), Money(account), Money(fund),
                Money(total - fund - account), Money(total - covered), Money(covered), Money(balance), V(p, "AKC087"));
            T("SETTLEMENT").Rows.Add(s);
            Put(o, s, "AKC264,AKC255,AKC260,AKC261,AKC252,AKC087,AKC253,AKC263");
            Put(o, "AKC706,AKC707,AKC708", "0.00", "0.00", "0.00");
            Put(o, s, "AAE040,AKC190");
        }

        private static void Reverse(StringBuilder o)
        {
            string no = M("ORGMSGNO"), id = M("ORGMSGID") != "" ? M("ORGMSGID") : I("AKC275");
            DataRow s = Rows("SETTLEMENT").FirstOrDefault(r => id != ""
                && (no == "1108" && V(r, "MSGID") == id && V(r, "STATUS") == "settled"
                    || no == "1202" && V(r, "CXMSGID") == id && V(r, "STATUS") == "cancelled"));
            Check(s != null, "没有可冲正的交易：" + no + " " + id);
            s["CZMSGID"] = M("MSGID");
            DataRow p;
            if (no == "1108")
            {
                s["STATUS"] = "reversed";
                p = Pay(s, -1);
                // The reversed settlement's fees count as uploaded again, unless newer ones were uploaded since.
                bool free = Unsettled(V(s, "AKC190")).Count == 0;
                foreach (DataRow f in Rows("FEE").Where(r => free && V(r, "MSGID") == id))
                {
                    f["MSGID"] = "";
                }
            }
            else
            {
                Check(!Rows("SETTLEMENT").Any(r => V(r, "AKC190") == V(s, "AKC190") && V(r, "STATUS") == "settled"), "该处方已重新结算，不能冲正撤销交易：" + id);
                Set(s, "STATUS,CXMSGID,CXREFMSGID,CXAAE040", "settled", "", "", "");
                p = Pay(s, 1);
            }
            Put(o, "ORGMSGID,AKC087", id, V(p, "AKC087"));
        }

        // Charges (sign 1) or refunds (sign -1) the settlement's account payment to its person.
        private static DataRow Pay(DataRow s, int sign)
        {
            DataRow p = Person(V(s, "AAC001"));
            decimal balance = Dec(V(p, "AKC087")) - sign * Dec(V(s, "AKC255"));
            Check(balance >= 0, "个人账户余额不足");
            p["AKC087"] = Money(balance);
            return p;
        }

        private static DataRow Card()
        {
            string card = (Environment.GetEnvironmentVariable("HISCENTER_CARD") ?? "").Trim();
            Check(card != "", "读卡器中没有社保卡");
            return Rows("PERSONS").FirstOrDefault(r => V(r, "AKC020") == card) ?? throw new Exception("卡号" + card + "不是本中心参保人员");
        }

        private static DataRow Person(string aac001) =>
            Rows("PERSONS").FirstOrDefault(r => aac001 != "" && V(r, "AAC001") == aac001) ?? throw new Exception("个人编号" + aac001 + "不是本中心参保人员");

        private static string Visit()
        {
            string akc190 = IM("AKC190");
            Check(akc190 != "", "缺少就诊流水号AKC190");
            Check(!Rows("SETTLEMENT").Any(r => V(r, "AKC190") == akc190 && V(r, "STATUS") == "settled"), "该处方已结算");
            return akc190;
        }

        private static List<DataRow> Unsettled(string akc190) => Rows("FEE").Where(r => V(r, "AKC190") == akc190 && V(r, "MSGID") == "").ToList();

        private static string[] Kind(string kind)
        {
            int k = "123".IndexOf(kind.Length == 1 ? kind[0] : '?');
            Check(k >= 0, "目录类别AKC224须为1、2或3：" + kind);
            return new[] { "AKA060,AKA061", "AKA090,AKA091", "AKA100,AKA102" }[k].Split(',');
        }

        private static void Paged(StringBuilder o, IEnumerable<DataRow> rows, string fields)
        {
            List<DataRow> all = rows.ToList();
            if (!int.TryParse(I("CURRENTPAGE"), out int page) || page < 1)
            {
                page = 1;
            }
            foreach (DataRow r in all.Skip((page - 1) * PageSize).Take(PageSize))
            {
                OutRow(o, r, fields);
            }
            o.Append("<PAGE><CURRENTPAGE>").Append(page).Append("</CURRENTPAGE><TOTALPAGE>")
                .Append((all.Count + PageSize - 1) / PageSize).Append("</TOTALPAGE></PAGE>");
        }

        private static void OutRow(StringBuilder o, DataRow r, string fields)
        {
            o.Append("<OUTROW>");
            Put(o, r, fields);
            o.Append("</OUTROW>");
        }

        private static void Put(StringBuilder o, DataRow r, string fields)
        {
            Put(o, fields, fields.Split(',').Select(f => V(r, f)).ToArray());
        }

        private static void Put(StringBuilder o, string names, params string[] values)
        {
            string[] ns = names.Split(',');
            for (int i = 0; i < ns.Length; i++)
            {
                o.Append('<').Append(ns[i]).Append('>').Append(SecurityElement.Escape(values[i] ?? "")).Append("</").Append(ns[i]).Append('>');
            }
        }

        private static void Set(DataRow r, string columns, params string[] values)
        {
            string[] cs = columns.Split(',');
            for (int i = 0; i < cs.Length; i++)
            {
                r[cs[i]] = values[i];
            }
        }

        private static void Check(bool ok, string message)
        {
            if (!ok)
            {
                throw new Exception(message);
            }
        }

        private static string Error(string message) =>
            "<HOSDATA><RESPONSEDATA><RETURNNUM>2</RETURNNUM><ERRORMSG>" + SecurityElement.Escape(message ?? "") + "</ERRORMSG></RESPONSEDATA></HOSDATA>";

        private static string M(string name) => F(req, name);

        private static string I(string name) => F(req["INPUT"], name);

        private static string IM(string name) => I(name) != "" ? I(name) : M(name);

        private static string F(XmlNode node, string name) => (node?[name]?.InnerText ?? "").Trim();

        private static string V(DataRow r, string column) => r.Table.Columns.Contains(column) ? (r[column] as string ?? "").Trim() : "";

        private static DataTable T(string name) => data.Tables[name] ?? throw new Exception("医保中心缺少数据表" + name);

        private static IEnumerable<DataRow> Rows(string table) => T(table).Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted);

        private static string Cols(string table) => string.Join(",", T(table).Columns.Cast<DataColumn>().Select(c => c.ColumnName));

        private static decimal Dec(string s) =>
            decimal.TryParse(s, NumberStyles.Number, Inv, out decimal d) ? d : s == "" ? 0 : throw new Exception("金额不正确：" + s);

        private static string Money(decimal d) => d.ToString("0.00", Inv);

        // A date as yyyyMMdd (from yyyy-MM-dd, yyyyMMdd, or either with a time after it); "" when empty.
        private static string Day(string s)
        {
            string digits = new string(s.Where(char.IsDigit).ToArray());
            Check(s == "" || digits.Length >= 8, "日期格式不正确：" + s);
            return s == "" ? "" : digits.Substring(0, 8);
        }

        private static int Next(string name)
        {
            DataRow r = Rows("COUNTER").FirstOrDefault(x => V(x, "NAME") == name) ?? T("COUNTER").Rows.Add(name, "0");
            int n = int.Parse(V(r, "VALUE"), Inv) + 1;
            r["VALUE"] = n.ToString(Inv);
            return n;
        }

        // State: center.xml if it exists, else the seed tables (center-seed/*.tsv, "#" lines skipped, then a header line);
        // the runtime tables are added when missing.
        private static void Load()
        {
            var ds = new DataSet("CENTER");
            if (File.Exists(StateFile))
            {
                ds.ReadXml(StateFile, XmlReadMode.ReadSchema);
            }
            else
            {
                foreach (string path in Directory.GetFiles(Path.Combine(Home, "center-seed"), "*.tsv").OrderBy(x => x, StringComparer.Ordinal))
                {
                    string[] lines = File.ReadAllLines(path, Encoding.UTF8).Where(l => l.Trim() != "" && !l.StartsWith("#")).ToArray();
                    DataTable t = NewTable(Path.GetFileNameWithoutExtension(path).ToUpperInvariant(), lines[0].Split('\t'));
                    foreach (string[] cells in lines.Skip(1).Select(l => l.Split('\t')))
                    {
                        t.Rows.Add(t.Columns.Cast<DataColumn>().Select(c => (object)(c.Ordinal < cells.Length ? cells[c.Ordinal].Trim() : "")).ToArray());
                    }
                    ds.Tables.Add(t);
                }
            }
            foreach (string[] def in Runtime.Select(d => d.Split(':')).Where(d => !ds.Tables.Contains(d[0])))
            {
                ds.Tables.Add(NewTable(def[0], def[1].Split(',')));
            }
            ds.AcceptChanges();
            data = ds;
        }

        private static DataTable NewTable(string name, string[] columns)
        {
            var t = new DataTable(name);
            foreach (string c in columns)
            {
                t.Columns.Add(c.Trim(), typeof(string));
            }
            return t;
        }

        private static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
            data.WriteXml(StateFile, XmlWriteMode.WriteSchema);
        }

        private static int Handle(IntPtr input, IntPtr output)
        {
            int ret = 1;
            string answer;
            try
            {
                // ANSI is UTF-8 under Mono on Linux, as for the plug-in's own DllImport.
                answer = Answer(Marshal.PtrToStringAnsi(input));
            }
            catch (Exception ex)
            {
                ret = 2;
                answer = Error(ex.Message);
            }
            if (output != IntPtr.Zero)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                Marshal.Copy(bytes, 0, output, bytes.Length);
                Marshal.WriteByte(output, bytes.Length, 0);
            }
            return ret;
        }
    }
}
