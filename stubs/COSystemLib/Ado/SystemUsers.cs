// COSystemLib 的替代品 (stand-in for the maker's library, which is not available here).
using System;
using System.Configuration;
using System.Web;

namespace COSystemLib.Ado
{
    /// <summary>
    /// 当前登录用户
    /// </summary>
    public class SystemUsers
    {
        public static long UserID
        {
            get { return Convert.ToInt64(HttpContext.Current.Session["UserID"]); }
        }

        // 1: 先按用户自己的排序号排
        public static int OrderByType
        {
            get { return Convert.ToInt32(ConfigurationManager.AppSettings["OrderByType"]); }
        }
    }
}
