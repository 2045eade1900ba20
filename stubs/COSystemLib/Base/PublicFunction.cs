// COSystemLib 的替代品 (stand-in for the maker's library, which is not available here).
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using COSystemLib.Ado;

namespace COSystemLib.Base
{
    public class PublicFunction
    {
        /// <summary>
        /// Hashtable 转为参数列表，每项一个参数
        /// </summary>
        public static ParameterList Hashtable2Pl(Hashtable ht)
        {
            ParameterList pl = new ParameterList();
            foreach (DictionaryEntry de in ht)
            {
                string name = de.Key.ToString();
                pl.addParameter(name.StartsWith("@") ? name : "@" + name, SqlDbType.NVarChar, 0, de.Value);
            }
            return pl;
        }

        public static DateTime CStrToDate(string str)
        {
            return DateTime.Parse(str, CultureInfo.InvariantCulture);
        }
    }
}
