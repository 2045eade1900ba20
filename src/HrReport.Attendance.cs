/*
 * Builds HR attendance reports as T-SQL text and runs each through DataSource.Query into a fresh
 * DataTable; three other reports call stored procedures instead. Every inline query limits rows to
 * departments listed in System_UserDepartmentRight for SystemUsers.UserID. The caller's Condition
 * is appended verbatim after the fixed WHERE clause, ahead of the ORDER BY, grouping or paging
 * tail, so it must begin with a connective such as ' and ' and may use only aliases that query
 * defines. The out-record queries first expand each form's comma-separated applicant accounts with
 * a recursive CTE. Paged overloads take a 1-based PageIndex and return a TotalCount column.
 */
using System;
using System.Collections;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using COSystemLib;
using COSystemLib.Ado;
using COSystemLib.Base;
using COSystemLib.BPMWorkFlow;

namespace ReportManagerLib
{
    public partial class HrReport : BusinessBase
    {
        /// <summary>
        /// 调职人员统计
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable getEngageNoChange(String Condition)
        {
            string condition;
            DataTable dTable;

            // Department and business columns prefer the new values (c2, d2) and fall back to the
            // current ones (c1, d1) when the new lookup finds no row. A row is kept when the user
            // has rights on either the current or the new department, because the two EXISTS
            // checks are ORed inside one bracket.
            condition = @" select a.EngageNo,b.UserName,convert(varchar(10),a.ForceDate,120) ForceDate, 	
 CASE WHEN c2.AncestorName IS NOT NULL THEN c2.AncestorName ELSE c1.AncestorName END DepartmentName, 
 CASE WHEN d2.ParamValueName IS NOT NULL THEN d2.ParamValueName ELSE d1.ParamValueName END BusinessName 
 from HR_ChangeDetail a WITH(NOLOCK) 
 left join System_Users b WITH(NOLOCK) on a.UserId = b.UserID 
 left join System_Department c1 WITH(NOLOCK) on a.NowDep = c1.DepartmentID 
 left join System_Department c2 WITH(NOLOCK) on a.NewDep = c2.DepartmentID 
 Left Join System_ParamValue d1 WITH(NOLOCK) on a.NowBusiness =d1.ParamValue and d1.ParamTypeId=10400501 
 Left Join System_ParamValue d2 WITH(NOLOCK) on a.NewBusiness =d2.ParamValue and d2.ParamTypeId=10400501 
 where a.EngageNo is not null and (EXISTS(select 1 from System_UserDepartmentRight DR WITH(NOLOCK) WHERE DR.UserID='";
            // The user ID is embedded in the SQL as a quoted literal, and the same value feeds
            // both EXISTS clauses.
            condition += SystemUsers.UserID.ToString();
            condition += @"' and c1.DepartmentID=DR.DepartmentID) 
 or EXISTS(select 1 from System_UserDepartmentRight DR WITH(NOLOCK) WHERE DR.UserID='";
            condition += SystemUsers.UserID.ToString();
            condition += @"' and c2.DepartmentID=DR.DepartmentID) ) 
";
            // Condition lands after the closing bracket of the rights test and may use aliases a,
            // b, c1, c2, d1 and d2. A null Condition adds nothing.
            if (Condition != null)
            {
                condition += Condition;
            }
            condition += " Order By a.EngageNo,a.ForceDate ";

            dTable = new DataTable();

            DataSource.Query(condition, null, dTable);

            return dTable;
        }

        /// <summary>
        /// 外出记录查询
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable getOutRecord(String Condition)
        {
            // A recursive CTE peels one account per step off the applicant list of each '外出' form.
            // Appending a comma gives charindex an end even for a single name. Example: 'a,b,c'
            // yields Account 'a' with Split 'b,c,', then 'b' with 'c,', then 'c' with ''. At that
            // point split>'' fails and recursion stops.
            string cq = @";with Table_Account as 
 (select a.TaskID,Account=cast(left(a.[请假人Account],charindex(',',a.[请假人Account]+',')-1) as nvarchar(500)), 
      Split=cast(stuff(a.[请假人Account]+',',1,charindex(',',a.[请假人Account]+','),'') as nvarchar(500)) 
       from " + BPMDBSetting.DBName + @"..BPM_请假单 a  WITH(NOLOCK)
       inner join HR_WorkCheckType w WITH(NOLOCK) on w.ID=a.请休假类别ID and w.WorkCheckName='外出'  
   union all 
   select TaskID,Account=cast(left(Split,charindex(',',Split)-1) as nvarchar(500)), 
       Split= cast(stuff(Split,1,charindex(',',Split),'') as nvarchar(500)) 
 from Table_Account where split>'' 
   ) 
";
            string condition;
            DataTable dTable;

            // Each form yields one row per listed account. The inner join on BPMInstTasks keeps
            // only Running and Approved tasks, so StateName is always one of the two CASE labels.
            // CheckUserName comes from the handler of the step named '结束' and stays null while no
            // such step row exists.
            condition = cq + @" select d.AncestorName DepartmentName,u3.UserName OutName,a.开始日期 + '～' +a.结束日期 OutDate,CONVERT(FLOAT,a.请假天数) OutDays, 
 a.请休假类别 OutType,p1.ParamValueName BusinessName,convert(varchar(10),b.FinishAt,20) FinishDate,a.请休假原因 OutReason, 
 case when b.State='Running' then '审批中' when b.State='Approved' then '已通过' end StateName,u1.UserName CreateUserName,b.CreateAt CreateDate, 
 u2.UserName CheckUserName,b.FinishAt  
 from Table_Account t WITH(NOLOCK) 
 inner join " + BPMDBSetting.DBName + @"..BPM_请假单 a WITH(NOLOCK) ON t.TaskID=a.TaskID 
 inner join " + BPMDBSetting.DBName + @"..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID and b.State in ('Running','Approved')  
 LEFT JOIN BPMDB..BPMInstProcSteps c WITH(NOLOCK) ON a.TaskID=c.TaskID AND c.NodeName='结束' 
 left join System_Users u1 WITH(NOLOCK) on b.OwnerAccount=u1.Account 
 LEFT JOIN System_Users u2 WITH(NOLOCK) ON u2.Account=c.HandlerAccount  
 left join System_Users u3 WITH(NOLOCK) on u3.Account=t.Account 
 left join System_Department d WITH(NOLOCK) on u3.DepartmentID=d.DepartmentID  
 left join System_ParamValue p1 WITH(NOLOCK) on u3.Business=p1.ParamValue and p1.ParamTypeID=10400501 
 Inner join System_UserDepartmentRight DR WITH(NOLOCK) on DR.UserID='" + SystemUsers.UserID.ToString() + @"' and D.DepartmentID=DR.DepartmentID 
 where 1=1 
";
            // A row survives only if the account's own department, reached through u3 and d, is in
            // the user's rights. Accounts that match no System_Users row therefore drop out before
            // Condition applies.
            if (Condition != null)
            {
                condition += Condition;
            }
            condition += " Order By a.开始日期,a.结束日期 ";

            dTable = new DataTable();

            DataSource.Query(condition, null, dTable);

            return dTable;
        }

        /// <summary>
        /// 外出记录查询
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable getOutRecord(String Condition, int PageSize, int PageIndex)
        {
            // This is the same account-splitting CTE as in the unpaged getOutRecord.
            string cq = @";with Table_Account as 
 (select a.TaskID,Account=cast(left(a.[请假人Account],charindex(',',a.[请假人Account]+',')-1) as nvarchar(500)), 
      Split=cast(stuff(a.[请假人Account]+',',1,charindex(',',a.[请假人Account]+','),'') as nvarchar(500)) 
       from " + BPMDBSetting.DBName + @"..BPM_请假单 a  WITH(NOLOCK) 
       inner join HR_WorkCheckType w WITH(NOLOCK) on w.ID=a.请休假类别ID and w.WorkCheckName='外出'
   union all 
   select TaskID,Account=cast(left(Split,charindex(',',Split)-1) as nvarchar(500)), 
       Split= cast(stuff(Split,1,charindex(',',Split),'') as nvarchar(500)) 
 from Table_Account where split>'' 
   ) 
";
            string condition;
            // ROW_NUMBER uses the unpaged sort order. COUNT(1) OVER() is computed over all
            // matching rows before the outer RowNum filter, so every returned row carries the full
            // match count.
            condition = cq + @"Select * from( select ROW_NUMBER() OVER(Order By a.开始日期,a.结束日期) RowNum, d.AncestorName DepartmentName,u3.UserName OutName,a.开始日期 + '～' +a.结束日期 OutDate,CONVERT(FLOAT,a.请假天数) OutDays, 
 a.请休假类别 OutType,p1.ParamValueName BusinessName,convert(varchar(10),b.FinishAt,20) FinishDate,a.请休假原因 OutReason, 
 case when b.State='Running' then '审批中' when b.State='Approved' then '已通过' end StateName,u1.UserName CreateUserName,b.CreateAt CreateDate, 
 u2.UserName CheckUserName,b.FinishAt,COUNT(1) OVER() AS TotalCount 
 from Table_Account t WITH(NOLOCK) 
 inner join " + BPMDBSetting.DBName + @"..BPM_请假单 a WITH(NOLOCK) ON t.TaskID=a.TaskID 
 inner join " + BPMDBSetting.DBName + @"..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID and b.State in ('Running','Approved')  
 LEFT JOIN BPMDB..BPMInstProcSteps c WITH(NOLOCK) ON a.TaskID=c.TaskID AND c.NodeName='结束' 
 left join System_Users u1 WITH(NOLOCK) on b.OwnerAccount=u1.Account 
 LEFT JOIN System_Users u2 WITH(NOLOCK) ON u2.Account=c.HandlerAccount  
 left join System_Users u3 WITH(NOLOCK) on u3.Account=t.Account 
 left join System_Department d WITH(NOLOCK) on u3.DepartmentID=d.DepartmentID  
 left join System_ParamValue p1 WITH(NOLOCK) on u3.Business=p1.ParamValue and p1.ParamTypeID=10400501 
 Inner join System_UserDepartmentRight DR WITH(NOLOCK) on DR.UserID='" + SystemUsers.UserID.ToString() + @"' and D.DepartmentID=DR.DepartmentID 
 where 1=1 
";
            // Condition goes inside derived table M, so it filters rows before they are numbered.
            if (Condition != null)
            {
                condition += Condition;
            }
            // PageIndex 3 with PageSize 20 keeps RowNum 41 to 60. PageIndex 0 with PageSize 20
            // asks for -19 to 0, which returns no rows because numbering starts at 1.
            condition += @" )M 
Where RowNum BETWEEN " + ((PageIndex - 1) * PageSize + 1) + " AND " + PageIndex * PageSize;
            DataTable dTable;
            dTable = new DataTable();

            DataSource.Query(condition, null, dTable);

            return dTable;
        }

        /// <summary>
        /// 外出统计
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable getOutRecordSum(String Condition)
        {
            string cq = @";with Table_Account as 
 (select a.TaskID,Account=cast(left(a.[请假人Account],charindex(',',a.[请假人Account]+',')-1) as nvarchar(500)), 
      Split=cast(stuff(a.[请假人Account]+',',1,charindex(',',a.[请假人Account]+','),'') as nvarchar(500))  
       from " + BPMDBSetting.DBName + @"..BPM_请假单 a  WITH(NOLOCK)
       inner join HR_WorkCheckType w WITH(NOLOCK) on w.ID=a.请休假类别ID and w.WorkCheckName='外出'  
   union all 
   select TaskID,Account=cast(left(Split,charindex(',',Split)-1) as nvarchar(500)), 
       Split= cast(stuff(Split,1,charindex(',',Split),'') as nvarchar(500)) 
 from Table_Account where split>'' 
   ) 
";
            // This opens a derived table that wraps both halves of the UNION, so a single ORDER BY
            // can sort them together.
            cq += "Select * from (";

            string condition;
            DataTable dTable;

            // The first half returns one row per ancestor department and salary department,
            // summing days and counting distinct users. Days are summed per split account row, so
            // a 2-day form listing three people adds 6. A missing or empty salary department name
            // shows as '未设置'.
            condition = cq + @" select d.AncestorName DepartmentName,Sum(CONVERT(FLOAT,a.请假天数)) OutDays, 
 CASE WHEN ISNULL(e.DepartmentName,'')='' THEN '未设置' ELSE e.DepartmentName END SalaryDepartmentName,COUNT(DISTINCT u3.UserID) OutUsers  
 from Table_Account t 
 inner join " + BPMDBSetting.DBName + @"..BPM_请假单 a WITH(NOLOCK) ON t.TaskID=a.TaskID 
 inner join " + BPMDBSetting.DBName + @"..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID and b.State in ('Running','Approved')  
 left join System_Users u3 WITH(NOLOCK) on u3.Account=t.Account 
 left join System_Department d WITH(NOLOCK) on u3.DepartmentID=d.DepartmentID  
 LEFT JOIN dbo.System_Department e WITH(NOLOCK) ON d.SalaryDepartmentID=e.DepartmentID 
 Inner join System_UserDepartmentRight DR WITH(NOLOCK) on DR.UserID='" + SystemUsers.UserID.ToString() + @"' and D.DepartmentID=DR.DepartmentID 
 where 1=1 
";
            if (Condition != null)
            {
                // Condition is appended to both halves, so detail rows and '小计' rows use the same
                // filter.
                condition += Condition;
            }
            condition += " Group by d.AncestorName,e.DepartmentName ";
            // UNION, not UNION ALL, drops rows that are identical in all four columns.
            condition += "  UNION \n";
            // The second half produces the '小计' rows, grouped only by salary department, so each
            // salary department gets one total across all its ancestor departments. A user who
            // appears under several of those departments is counted once here.
            condition += @" select '小计' DepartmentName,Sum(CONVERT(FLOAT,a.请假天数)) OutDays, 
 CASE WHEN ISNULL(e.DepartmentName,'')='' THEN '未设置' ELSE e.DepartmentName END SalaryDepartmentName,COUNT(DISTINCT u3.UserID) OutUsers  
 from Table_Account t inner join " + BPMDBSetting.DBName + @"..BPM_请假单 a WITH(NOLOCK) ON t.TaskID=a.TaskID 
 inner join " + BPMDBSetting.DBName + @"..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID and b.State in ('Running','Approved')  
 left join System_Users u3 WITH(NOLOCK) on u3.Account=t.Account 
 left join System_Department d WITH(NOLOCK) on u3.DepartmentID=d.DepartmentID  
 LEFT JOIN dbo.System_Department e WITH(NOLOCK) ON d.SalaryDepartmentID=e.DepartmentID 
 Inner join System_UserDepartmentRight DR WITH(NOLOCK) on DR.UserID='" + SystemUsers.UserID.ToString() + @"' and D.DepartmentID=DR.DepartmentID 
 where 1=1 
";
            if (Condition != null)
            {
                condition += Condition;
            }
            condition += " Group By CASE WHEN ISNULL(e.DepartmentName,'')='' THEN '未设置' ELSE e.DepartmentName END ";
            // Rows sort by salary department, then place each '小计' row after that department's
            // detail rows, then sort by department name.
            condition += " ) A  Order by SalaryDepartmentName,case when DepartmentName='小计' then 1 else 0 end, DepartmentName";

            dTable = new DataTable();

            DataSource.Query(condition, null, dTable);

            return dTable;
        }

        /// <summary>
        /// 异常考勤明细
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable getUnusualRecord(String Condition)
        {
            string condition;
            DataTable dTable;

            // Dates and days come from the form header when its start date parses as a date,
            // otherwise from detail row e. A form with several detail rows yields one row per
            // detail either way. The inner joins keep only forms whose leave type is in the listed
            // set and whose abnormal type is '迟到', '早退' or '旷工'. ReasonKind codes '1' to '5' map
            // to labels; any other value maps to ''.
            condition = @" select d.AncestorName DepartmentName,u3.UserName UnusualUserName,
 case when ISDATE(a.开始日期)=1 then a.开始日期 else e.开始日期 end ChangeBeginDate,
 case when ISDATE(a.结束日期)=1 then a.结束日期 else e.结束日期 end ChangeEndDate, 
 case when ISDATE(a.开始日期)=1 then CONVERT(FLOAT,a.请假天数) else CONVERT(FLOAT,e.请假天数) end  Days, 
 a.请休假类别 ChangeType,p1.ParamValueName BusinessName,convert(varchar(10),b.FinishAt,20) FinishDate,a.请休假原因 Reason, 
 case when b.State='Running' then '审批中' when b.State='Approved' then '已通过' end StateName,u1.UserName CreateUserName,b.CreateAt CreateDate, 
 u2.UserName CheckUserName,b.FinishAt,w1.WorkCheckName UnusualType,a.ReasonKind,  
CASE a.ReasonKind WHEN '1' THEN '个人原因' WHEN '2' THEN '忘记打卡' WHEN '3' THEN '考勤机异常' 
 WHEN '4' THEN '外出办事' WHEN '5' THEN '其他原因' ELSE '' END AS ReasonKindName  
 from " + BPMDBSetting.DBName + @"..BPM_请假单 a WITH(NOLOCK) 
 left join " + BPMDBSetting.DBName + @"..BPM_请假单_明细 e with(nolock) on a.TaskID=e.TaskID
 inner join " + BPMDBSetting.DBName + @"..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID   
 LEFT JOIN BPMDB..BPMInstProcSteps c WITH(NOLOCK) ON a.TaskID=c.TaskID AND c.NodeName='结束' 
 left join System_Users u1 WITH(NOLOCK) on b.OwnerAccount=u1.Account 
 LEFT JOIN System_Users u2 WITH(NOLOCK) ON u2.Account=c.HandlerAccount  
 left join System_Users u3 WITH(NOLOCK) on isnull(a.[请假人UserID],'')= convert(varchar(10),u3.UserID) 
 left join System_Department d WITH(NOLOCK) on isnull(a.所在部门ID,'')=d.DepartmentID  
 left join System_ParamValue p1 WITH(NOLOCK) on u3.Business=p1.ParamValue and p1.ParamTypeID=10400501 
 inner join HR_WorkCheckType w WITH(NOLOCK) on w.ID=a.请休假类别ID and w.WorkCheckName in ('出勤','病假','事假','调休','出差','培训','保安8工时出勤','保安12工时出勤','保安12工时加班计薪') 
 inner join HR_WorkCheckType w1 WITH(NOLOCK) on w1.ID=a.异常考勤类型ID and w1.WorkCheckName in ( '迟到','早退','旷工') 
 Inner join System_UserDepartmentRight DR WITH(NOLOCK) on DR.UserID='" + SystemUsers.UserID.ToString() + @"' and D.DepartmentID=DR.DepartmentID 
 where 1=1 and b.State in ('Running','Approved') and isnull(a.异常考勤类型ID,'')<>'' 
";
            // The user is matched by comparing the form's text user ID with UserID converted to
            // varchar(10). Rights are checked against the department stored on the form (所在部门ID),
            // not the user's current department.
            if (Condition != null)
            {
                condition += Condition;
            }
            condition += " Order By a.开始日期,a.结束日期 ";

            dTable = new DataTable();

            DataSource.Query(condition, null, dTable);

            return dTable;
        }

        /// <summary>
        /// 异常考勤明细(分页)
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable getUnusualRecord(String Condition, int PageSize, int PageIndex)
        {
            string condition;
            // This is a two-statement batch. The first statement fills table variable @qingjia
            // with the TaskIDs on the requested page plus the total match count. The second
            // returns full columns for just those tasks. Numbering runs over joined rows, so a
            // form with three detail rows takes three RowNum slots and TotalCount counts rows, not
            // forms.
            condition = @"declare @qingjia table(
 TaskID	bigint,
 TotalCount int
 )
insert into @qingjia(TaskID,TotalCount)
 Select TaskID,TotalCount from( select ROW_NUMBER() OVER(Order By a.开始日期,a.结束日期) RowNum, A.TaskID,COUNT(1) OVER() AS TotalCount 
 from " + BPMDBSetting.DBName + @"..BPM_请假单 a WITH(NOLOCK) 
 left join " + BPMDBSetting.DBName + @"..BPM_请假单_明细 e with(nolock) on a.TaskID=e.TaskID
 inner join " + BPMDBSetting.DBName + @"..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID   
 left join System_Users u3 WITH(NOLOCK) on isnull(a.[请假人UserID],'')= convert(varchar(10),u3.UserID)  
 left join System_Department d WITH(NOLOCK) on isnull(a.所在部门ID,'')=d.DepartmentID  
 inner join HR_WorkCheckType w WITH(NOLOCK) on w.ID=a.请休假类别ID and w.WorkCheckName in ('出勤','病假','事假','调休','出差','培训','保安8工时出勤','保安12工时出勤','保安12工时加班计薪') 
 inner join HR_WorkCheckType w1 WITH(NOLOCK) on w1.ID=a.异常考勤类型ID and w1.WorkCheckName in ( '迟到','早退','旷工') 
 Inner join System_UserDepartmentRight DR WITH(NOLOCK) on DR.UserID='" + SystemUsers.UserID.ToString() + @"' and D.DepartmentID=DR.DepartmentID 
 where 1=1 and b.State in ('Running','Approved') and isnull(a.异常考勤类型ID,'')<>'' 
";
            if (Condition != null)
            {
                // Condition reaches only the first statement, whose aliases are a, e, b, u3, d, w,
                // w1 and DR. Aliases c, u1, u2 and p1 are not joined there.
                condition += Condition;
            }
            // The range is 1-based as in the paged getOutRecord: PageIndex 2 with PageSize 10
            // keeps RowNum 11 to 20.
            condition += @" )M 
Where RowNum BETWEEN " + ((PageIndex - 1) * PageSize + 1) + " AND " + PageIndex * PageSize;
            // The second statement has no rights join and no Condition of its own; the inner join
            // on Q limits it to the chosen tasks. The select distinct collapses TaskIDs that
            // repeat in @qingjia. Because e is joined again, each chosen form again returns one
            // row per detail row.
            condition += @" select d.AncestorName DepartmentName,u3.UserName UnusualUserName, 
 case when ISDATE(a.开始日期)=1 then a.开始日期 else e.开始日期 end ChangeBeginDate, 
 case when ISDATE(a.结束日期)=1 then a.结束日期 else e.结束日期 end ChangeEndDate, 
 case when ISDATE(a.开始日期)=1 then CONVERT(FLOAT,a.请假天数) else CONVERT(FLOAT,e.请假天数) end  Days, 
 a.请休假类别 ChangeType,p1.ParamValueName BusinessName,convert(varchar(10),b.FinishAt,20) FinishDate,a.请休假原因 Reason, 
 case when b.State='Running' then '审批中' when b.State='Approved' then '已通过' end StateName,u1.UserName CreateUserName,b.CreateAt CreateDate, 
 u2.UserName CheckUserName,b.FinishAt,w1.WorkCheckName UnusualType,a.ReasonKind,  
CASE a.ReasonKind WHEN '1' THEN '个人原因' WHEN '2' THEN '忘记打卡' WHEN '3' THEN '考勤机异常' 
 WHEN '4' THEN '外出办事' WHEN '5' THEN '其他原因' ELSE '' END AS ReasonKindName,Q.TotalCount  
 from " + BPMDBSetting.DBName + @"..BPM_请假单 a WITH(NOLOCK) 
 left join " + BPMDBSetting.DBName + @"..BPM_请假单_明细 e with(nolock) on a.TaskID=e.TaskID
 inner join " + BPMDBSetting.DBName + @"..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID   
 LEFT JOIN BPMDB..BPMInstProcSteps c WITH(NOLOCK) ON a.TaskID=c.TaskID AND c.NodeName='结束' 
 left join System_Users u1 WITH(NOLOCK) on b.OwnerAccount=u1.Account 
 LEFT JOIN System_Users u2 WITH(NOLOCK) ON u2.Account=c.HandlerAccount  
 left join System_Users u3 WITH(NOLOCK) on isnull(a.[请假人UserID],'')= convert(varchar(10),u3.UserID) 
 left join System_Department d WITH(NOLOCK) on isnull(a.所在部门ID,'')=d.DepartmentID  
 left join System_ParamValue p1 WITH(NOLOCK) on u3.Business=p1.ParamValue and p1.ParamTypeID=10400501
 inner join HR_WorkCheckType w WITH(NOLOCK) on w.ID=a.请休假类别ID and w.WorkCheckName in ('出勤','病假','事假','调休','出差','培训','保安8工时出勤','保安12工时出勤','保安12工时加班计薪') 
 inner join HR_WorkCheckType w1 WITH(NOLOCK) on w1.ID=a.异常考勤类型ID and w1.WorkCheckName in ( '迟到','早退','旷工') 
 inner join (select distinct TaskID,TotalCount from @qingjia) Q on A.TaskID=Q.TaskID
";
            condition += " Order By a.开始日期,a.结束日期 ";
            DataTable dTable;
            dTable = new DataTable();

            DataSource.Query(condition, null, dTable);

            return dTable;
        }

        /// <summary>
        /// 请假的人员数量统计
        /// </summary>
        /// <returns></returns>
        public DataTable UserQingjiaSum(Hashtable ht)
        {
            DataTable dTable = new DataTable();
            try
            {
                // Hashtable2Pl turns the hashtable into procedure parameters. Any exception from
                // the conversion or the procedure is caught, and whatever dTable holds at that
                // point is returned, so a failure comes back as a table that may be empty.
                ParameterList pl = PublicFunction.Hashtable2Pl(ht);
                DataSource.RunProc("HumanResource_Report_UserQingjiaSum", pl, dTable);
                // clareParameters runs only when RunProc returns normally.
                pl.clareParameters();
                return dTable;
            }
            catch
            {
                return dTable;
            }
        }
        /// <summary>
        /// 周会福利，奖励记录
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public DataTable UserWelfareGoodIdea(Hashtable ht)
        {
            DataTable dTable = new DataTable();
            try
            {
                // This follows the same pattern as UserQingjiaSum: converted parameters, and
                // exceptions are swallowed so the table filled so far is returned.
                ParameterList pl = PublicFunction.Hashtable2Pl(ht);
                DataSource.RunProc("HumanResource_Report_UserWelfareGoodIdea", pl, dTable);
                pl.clareParameters();
                return dTable;
            }
            catch
            {
                return dTable;
            }
        }

        /// <summary>
        /// 个人减分记录
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public DataTable UserReduceAssess(Hashtable ht)
        {
            ParameterList pl = PublicFunction.Hashtable2Pl(ht);
            // Unlike the two procedure calls above, this one adds the current user as @opUserID
            // (BigInt) after the caller's parameters. It has no try/catch, so conversion or
            // procedure errors reach the caller.
            pl.addParameter("@opUserID", SqlDbType.BigInt, 0, SystemUsers.UserID);

            DataTable dTable = new DataTable();
            DataSource.RunProc("HumanResource_Report_UserReduceAssess", pl, dTable);
            return dTable;
        }
    }
}
