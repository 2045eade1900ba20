// COSystemLib 的替代品 (stand-in for the maker's library, which is not available here).
using System.Configuration;

namespace COSystemLib.BPMWorkFlow
{
    public class BPMDBSetting
    {
        // BPM 流程数据库名
        public static string DBName
        {
            get { return ConfigurationManager.AppSettings["BPMDBName"]; }
        }
    }
}
