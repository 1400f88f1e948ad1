// Stand-in for the maker's ZnCommon framework (ZnGeneral helpers, ZnPublicClass); not the real library.
using System;
using System.Globalization;
using System.Windows.Forms;

namespace ZnCommon.ZnClass
{
    public static class ZnPublicClass
    {
        /// <summary>当前操作员，由宿主程序设置</summary>
        public static string StrCzy { get; set; } = string.Empty;
    }

    public static class ZnGeneral
    {
        public static string GetValueString(object value)
        {
            return value == null || value == DBNull.Value ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static decimal GetValueDecimal(object value)
        {
            decimal.TryParse(GetValueString(value).Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal result);
            return result;
        }

        public static int GetValueInt(object value)
        {
            return (int)GetValueDecimal(value);
        }

        public static DateTime GetValueDateTime(object value)
        {
            if (value is DateTime dt)
            {
                return dt;
            }
            DateTime.TryParse(GetValueString(value), CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
            return dt;
        }

        public static decimal GetDecimalRound2(object value)
        {
            return Math.Round(GetValueDecimal(value), 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>14: yyyyMMddHHmmss，19: yyyy-MM-dd HH:mm:ss</summary>
        public static string GetDateTimeToString(DateTime value, int length)
        {
            return value.ToString(length == 14 ? "yyyyMMddHHmmss" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>提示信息；ZN_UNATTENDED=1（无人值守）时只写到标准输出，不弹出对话框</summary>
        public static void JbMess(string text)
        {
            Console.WriteLine("JbMess: " + text);
            if (Environment.GetEnvironmentVariable("ZN_UNATTENDED") != "1")
            {
                MessageBox.Show(text, "提示");
            }
        }
    }
}
