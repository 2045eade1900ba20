// 示例：做网站一方的事 (一个用户的 Session、几行数据)，再调用两个报表并打印结果
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.SessionState;
using COSystemLib.Ado;
using ReportManagerLib;

class Program
{
    /// <summary>
    /// Main builds an HTTP context with a session whose UserID is 1, seeds the database with one
    /// batch of inserts, and then calls the two reports. The context and session are set before any
    /// report is called.
    /// </summary>
    static void Main()
    {
        // 网站的根：程序目录 (设置由 Example.exe.config 给出)
        AppDomain.CurrentDomain.SetData(".appVPath", "/");
        AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
        HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
        // The container gets the id "example", a timeout of 20, and in-process, cookie-based,
        // writable state. Attaching it here makes HttpContext.Current.Session non-null, which the
        // next line needs.
        SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("example",
            new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
        HttpContext.Current.Session["UserID"] = 1;

        // The ten inserts are separated only by line breaks, with no semicolons. The one leave
        // request names two accounts in a single field, 'zhangsan,lisi'. The two March 2024 salary
        // rows, 5000 and 4200.5, fall inside the range passed to calTotal below.
        string sql = @"insert into System_Department(DepartmentID,DepartmentName,FatherDepartmentID,Layer,AncestorID,AncestorName) values(10,'物业部',0,1,'|','物业部')
insert into System_Users(UserID,UserName,Account,DepartmentID,WorkType,IsDifficulty) values(1,'张三','zhangsan',10,1,1)
insert into System_Users(UserID,UserName,Account,DepartmentID,WorkType,IsDifficulty) values(2,'李四','lisi',10,1,1)
insert into System_UserDepartmentRight(UserID,DepartmentID) values(1,10)
insert into System_ParamValue(ParamValueID,ParamTypeID,ParamValue,ParamValueName) values(1,28,1,'正式工')
insert into HR_WorkCheckType(ID,WorkCheckName) values(7,'外出')
insert into BPM_请假单(TaskID,[请假人Account],请休假类别ID,请休假类别,开始日期,结束日期,请假天数,请休假原因) values(100,'zhangsan,lisi',7,'外出','2024-03-04','2024-03-05','1.5','客户回访')
insert into BPMInstTasks(TaskID,State,OwnerAccount,CreateAt,FinishAt) values(100,'Approved','zhangsan','2024-03-01 09:30:00','2024-03-02')
insert into HR_Salary(ID,UserID,DepartmentID,SYear,SMonth,SalaryID,PersonMoney) values(1,1,10,2024,3,1,5000)
insert into HR_Salary(ID,UserID,DepartmentID,SYear,SMonth,SalaryID,PersonMoney) values(2,2,10,2024,3,1,4200.5)";
        // The parameters are null and the DataTable passed in is a new, empty one. Nothing is read
        // from the call's result.
        new DataSource().Query(sql, null, new DataTable());

        Print("外出记录 HrReport.getOutRecord", new HrReport().getOutRecord(null));
        Print("工资合计 Salary.calTotal", new Salary().calTotal("2024", "1", "2024", "12", ""));
    }

    /// <summary>
    /// Prints a header with the row count, then one line per row of name=value pairs separated by
    /// two spaces. A DBNull value prints as an empty string.
    /// </summary>
    static void Print(string title, DataTable dt)
    {
        Console.WriteLine("== " + title + ": " + dt.Rows.Count + " rows");
        foreach (DataRow row in dt.Rows)
        {
            foreach (DataColumn c in dt.Columns) Console.Write(c.ColumnName + "=" + row[c] + "  ");
            Console.WriteLine();
        }
    }
}
