/*
 * Gives every report test a fake ASP.NET request with an in-process session for user 1. It also
 * gives them a database that is wiped and refilled with the same departments, users, rights and
 * parameter values. xUnit creates a new test class instance for each test, so this constructor
 * runs before every test. Any change a test makes to Session or to the listed tables therefore
 * lasts only until the next test. Parallel runs are turned off for the assembly because every test
 * deletes and refills the same tables and replaces HttpContext.Current.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using COSystemLib.Ado;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReportManagerLib.Tests
{
    /// <summary>
    /// 网站一方：用户 1 的 Session；每个测试从同一组部门、用户、权限开始
    /// </summary>
    public abstract class ReportTest
    {
        private static readonly string[] Tables = { "System_Department", "System_Users", "System_ParamValue", "System_UserDepartmentRight",
            "HR_ChangeDetail", "HR_WorkCheckType", "HR_Salary", "HR_SalarySet", "HR_SalaryPayRelation", "hr_insurance", "hr_certificate",
            "BPM_请假单", "BPM_请假单_明细", "BPMInstTasks", "BPMInstProcSteps" };

        protected ReportTest()
        {
            // System.Web reads the application's virtual and physical paths from these AppDomain
            // entries, and no web host sets them under a test runner.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            // Without an attached session, HttpContext.Current.Session is null, and
            // SystemUsers.UserID reads Session["UserID"] from it.
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("test",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            Session["UserID"] = 1;
            // Rows of every table in Tables are deleted before the seed. A table that is not
            // listed keeps its rows from earlier tests. In the seed, department 4 and its user 13
            // are outside user 1's rights, which many expectations depend on.
            Run(string.Join("\n", Tables.Select(t => "delete from " + t)));
            // 总部(1) 下有物业部(2)、财务部(4)，物业部下有保安队(3)；用户 1 管 1、2、3
            Run(@"insert into System_Department(DepartmentID,DepartmentName,FatherDepartmentID,Layer,FixedPersons,AncestorID,AncestorName,OrderStr,OrderID,Status,SalaryDepartmentID) values
(1,'总部',0,1,5,'|','总部','01',1,1,NULL),(2,'物业部',1,2,8,'|1|','总部-物业部','0101',2,1,2),
(3,'保安队',2,3,3,'|1|2|','总部-物业部-保安队','010101',3,1,2),(4,'财务部',1,2,2,'|1|','总部-财务部','0102',4,1,NULL)
insert into System_Users(UserID,UserName,Account,DepartmentID,Business,Post,WorkType,IsDifficulty,WorkDate,FixedPers,BankCode,OrderID) values
(1,'管理员','admin',1,NULL,NULL,NULL,1,'2010-1-1',1,'6200',1),(11,'张三','zhangsan',2,1,1,1,1,'2020-1-1',1,'6222',2),
(12,'李四','lisi',3,1,1,1,1,'2021-6-1',1,'',3),(13,'王五','wangwu',4,1,NULL,2,1,'2019-1-1',1,'6333',4)
insert into System_UserDepartmentRight(UserID,DepartmentID) values (1,1),(1,2),(1,3)
insert into System_ParamValue(ParamValueID,ParamTypeID,ParamValue,ParamValueName,OrderID) values
(1,30,1,'保安员',1),(2,28,1,'正式工',1),(3,28,2,'临时工',2),(4,10400501,1,'住宅',1),(5,22,1,'辞职',1)
insert into HR_WorkCheckType(ID,WorkCheckName) values (1,'外出'),(2,'病假'),(3,'出勤'),(4,'迟到')");
        }

        protected static HttpSessionState Session
        {
            get { return HttpContext.Current.Session; }
        }

        /// <summary>
        /// The DataTable receives only the last result set and is then discarded, so statements run
        /// just for their effect. Quotes inside values must be doubled in the SQL text.
        /// </summary>
        protected static void Run(string sql)
        {
            new DataSource().Query(sql, null, new DataTable());
        }

        protected static string[] Col(DataTable dt, string column)
        {
            // Convert.ToString turns DBNull into "" and numbers into invariant text such as "1.5".
            // A DateTime would print as 03/04/2024 00:00:00, so a column expected as "2024-03-04"
            // must already be text.
            return dt.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column], CultureInfo.InvariantCulture)).ToArray();
        }

        // 人事变动：李四新进保安队，张三由物业部调保安队，王五由财务部调保安队(4 月)，赵六从物业部辞职
        protected const string Changes = @"insert into System_Users(UserID,UserName,Account,DepartmentID,IsDifficulty,WorkDate,FixedPers) values (14,'赵六','zhaoliu',2,1,'2024-3-10',1)
insert into HR_ChangeDetail(ID,UserId,TypeId,EngageNo,ForceDate,OperatorDate,NowDep,NewDep,IsCancleWorkNo) values
(1,12,1,NULL,'2024-3-2','2024-3-2',NULL,3,NULL),(2,11,3,'E01','2024-3-5','2024-3-5',2,3,NULL),
(3,13,3,'E02','2024-4-1','2024-4-1',4,3,NULL),(4,14,4,NULL,'2024-3-20','2024-3-20',2,NULL,1)";
    }
}
