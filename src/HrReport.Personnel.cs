/*
 * Builds SQL Server queries for HR reports and runs each one through DataSource.Query into a
 * DataTable: a department subtree, monthly headcount sums, staff movement lists from
 * hr_changedetail, insurance rows from hr_insurance, and certificate rows. Each public method
 * first writes a base SELECT, then appends optional filters, usually binding a matching parameter
 * in a ParameterList, and finally appends an ORDER BY. It returns either the table or, for the
 * count methods, the single aggregate value as a string. MonthParameters and OneParameter build
 * the parameter lists that several methods share. Condition strings from callers and the session's
 * ManageDepartmentsID value are pasted into the SQL text as they are, so they must already be
 * valid SQL fragments that start with a connector such as " and".
 */
namespace ReportManagerLib
{
    using System;
    using System.Data;
    using COSystemLib;
    using COSystemLib.Base;
    using COSystemLib.Ado;
    using System.Web;

    public partial class HrReport : COSystemLib.BusinessBase
    {

        /// <summary>
        /// Returns the given department together with every descendant, deepest layer first. The
        /// batch seeds #temp with the department itself, then walks the layers from its own layer+1
        /// up to the highest layer in system_department. On each pass it adds the rows whose father
        /// is already in #temp. For example, a department on layer 2 with a max layer of 4 gets its
        /// layer-3 children on the first pass and their layer-4 children on the second. A child
        /// whose layer value is not exactly one more than its parent's is never picked up.
        /// </summary>
        public DataTable getChild(string departmentId)
        {
            // The variables are declared up front so the batch is valid whether or not @parentId
            // is bound. When departmentId is null or "0", @departmentid stays NULL, so the seed
            // SELECT matches nothing and the NULL @layer makes the loop condition false. The
            // caller then gets an empty table that still has the five columns.
            string sql = "declare @departmentid varchar(10),@layer int,@max_layer int\n";
            ParameterList pl = new ParameterList();
            if (departmentId != null && !departmentId.Equals("0"))
            {
                pl.addParameter("@parentId", SqlDbType.VarChar, 0, departmentId);
                // No newline comes before the next SELECT, but T-SQL needs no separator between
                // these statements.
                sql += " set @departmentid=@parentId";
            }
            sql += " select @layer = layer+1 from system_department where departmentid=@departmentid \n"
                + " select @max_layer = max(layer) from system_department \n"
                + " select departmentid ,fatherdepartmentid,fixedpersons,departmentName,layer into  #temp \n"
                + " from system_department where departmentid=@departmentid \n"
                + " while (@layer<= @max_layer) begin \n"
                + " insert into #temp select departmentid ,fatherdepartmentid,fixedpersons,departmentName,layer from system_department \n"
                + " where fatherdepartmentid in ( select departmentid from #temp  )and layer=@layer \n"
                + " select @layer=@layer+1 end \n"
                + " select * from #temp order by layer desc \n"
                + " drop table #temp \n";
            // The single result set is the final SELECT from #temp; the table is dropped inside
            // the same batch, so repeated calls start clean.
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            return dt;
        }

        /// <summary>
        /// Sums fixedPers over users who are already counted before the first day of the given
        /// month. Those are users with Isdifficulty 1 or 2 whose workDate is earlier than that day,
        /// or users with Isdifficulty 3 whose workDate is earlier and whose children value is on or
        /// after it. ISNULL turns an empty match into 0. A null departmentId means no department
        /// filter.
        /// </summary>
        public string preMonthUsers(string departmentId, string year, string month)
        {
            string sql = "SELECT preMonthUsers=ISNULL(sum(fixedPers),0)  FROM System_users \n"
                + " WHERE 1=1 and ((Isdifficulty in (1,2) and workDate<@firstDay ) \n"
                + " or ( isdifficulty =3 and children>=@firstDay and workdate<@firstDay)) \n";
            ParameterList pl = new ParameterList();
            // The day is built as unpadded text, for example month "3" gives "<year>-3-1". It is
            // passed as VarChar and left to SQL Server's implicit conversion when compared with
            // the date columns.
            pl.addParameter("@firstDay", SqlDbType.VarChar, 0, year + "-" + month + "-1");
            if (departmentId != null)
            {
                pl.addParameter("@departmentId", SqlDbType.BigInt, 0, departmentId);
                sql += "  AND departmentId = @departmentId\n";
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            // An aggregate with no GROUP BY always returns exactly one row, so Rows[0] is always
            // present.
            return dt.Rows[0]["preMonthUsers"].ToString();
        }

        /// <summary>
        /// Sums the fixedPers of users whose change rows have typeid 1, 3 or 5, take effect in the
        /// given year and month, and have NewDep equal to the department. A user with several
        /// matching change rows is summed once per row. A change row with no matching user adds
        /// NULL, which SUM ignores.
        /// </summary>
        public string countInPers(string departmentId, string year, string month)
        {
            string sql = "SELECT countInPers=ISNULL(sum(b.fixedPers),0) from hr_changedetail a \n"
                + " left join system_users b on a.userid=b.userid \n"
                + " where 1=1 \n"
                + " and (a.typeid in (1,3,5) and datepart(yy,a.ForceDate)=@year and datepart(mm,a.ForceDate)=@month and a.NewDep=@departmentId) \n";
            DataTable dt = new DataTable();
            DataSource.Query(sql, MonthParameters(departmentId, year, month), dt);
            return dt.Rows[0]["countInPers"].ToString();
        }

        /// <summary>
        /// Same shape as countInPers, but it matches typeid 4 or 3 against NowDep. The two OR
        /// branches each repeat the full date and department test, so the result is the same as
        /// typeid in (3,4) with those tests applied once.
        /// </summary>
        public string countOutPers(string departmentId, string year, string month)
        {
            string sql = "SELECT countOutPers=ISNULL(sum(b.fixedPers),0) from hr_changedetail a \n"
                + " left join system_users b on a.userid=b.userid \n"
                + " where 1=1 \n"
                + " and (a.typeid =4 and datepart(yy,a.ForceDate)=@year and datepart(mm,a.ForceDate)=@month and a.NowDep=@departmentId) \n"
                + " or (a.typeid=3 and datepart(yy,a.ForceDate)=@year and datepart(mm,a.ForceDate)=@month and a.NowDep=@departmentId) \n";
            DataTable dt = new DataTable();
            DataSource.Query(sql, MonthParameters(departmentId, year, month), dt);
            return dt.Rows[0]["countOutPers"].ToString();
        }

        // 部门、年、月的参数
        private static ParameterList MonthParameters(string departmentId, string year, string month)
        {
            // All three values are bound as BigInt, so year and month must be numeric strings such
            // as "3". They are compared with DATEPART results, which is why no date string is
            // built here.
            ParameterList pl = new ParameterList();
            pl.addParameter("@departmentId", SqlDbType.BigInt, 0, departmentId);
            pl.addParameter("@year", SqlDbType.BigInt, 0, year);
            pl.addParameter("@month", SqlDbType.BigInt, 0, month);
            return pl;
        }

        /// <summary>
        /// Returns the in and out movement rows for the report as one UNION ALL inside the derived
        /// table DtUserInfo. InOutSign 1 rows are typeid 1, 3 or 5, listed under NewDep. InOutSign
        /// 2 rows are typeid 3 with a non-null NewDep, or typeid 4, listed under NowDep. So one
        /// typeid-3 change appears twice: as an in row for its new department and as an out row for
        /// its old one. RowNum restarts per department within each half, not across the union.
        /// </summary>
        public DataTable getUserInOut(string Condition, string OutContion)
        {
            // The dv and dvE joins map each department to its DDepartmentID and that department's
            // name and order. The dvE.Status=1 test in WHERE drops every row whose mapped
            // department has no matching dvE row, so those LEFT JOINs filter like inner joins.
            string sql = "select * from (select 1 as InOutSign,dv.dDepartmentID,dvE.AncestorName dAncestorName,dvE.OrderStr dOrderStr, ROW_NUMBER() OVER( PARTITION BY e.departmentId order by e.OrderID,  c.orderId,b.workdate) RowNum, A.NewDep as departmentId,e.AncestorName, b.userName,c.ParamValueName as postName,ff.ParamValueName as BusinessName,gg.ParamValueName as SalaryLevelName,\n"
                + " c.orderId, h.ParamValueName As WorkTypeName,a.typeid, \n"
                + " case when a.typeid=1 then '新进' when a.typeid=3 then '调入' when a.typeid=5 then '复职' end as type, \n"
                + " convert(varchar(10),a.ForceDate,102) as responseDate ,b.workdate ,e.OrderStr deptOrder \n"
                + " from hr_changedetail a \n"
                + " left join system_users b on a.userid = b.userid \n"
                + " left join System_Users U on a.UserID = U.UserID \n"
                + " left join system_paramvalue c on a.newPost = c.paramValue and c.paramtypeid=30 \n"
                + " left join system_paramvalue gg on a.NewSalaryLevel = gg.paramvalue and gg.paramtypeid = '27' \n"
                + " left join system_paramvalue ff on a.NewBusiness = ff.paramvalue and ff.paramtypeid = '10400501' \n"
                + " left join system_paramvalue h on b.WorkType = h.paramvalue and h.paramtypeid = '28' \n"
                + " left join system_department e on a.newDep = e.departmentId \n"
                + " left join HR_Department_View dv on a.NewDep = dv.DepartmentID \n"
                + " left join system_department dvE on dv.DDepartmentID = dvE.DepartmentID \n"
                + " where (a.typeid in (1,3,5) ) and dvE.Status=1 \n";
            // Condition is placed after the in half's WHERE and before its NewDep test, so it
            // filters only the in rows and must start with " and". It is text only; the query runs
            // with no parameters, so any values must be literals inside it.
            if (Condition != null)
            {
                sql += Condition;
            }
            sql += "  And A.NewDep is not null \n";
            sql += " Union All \n";
            // Both halves must keep the same number, order and types of columns for UNION ALL.
            // Only the source columns differ: nowDep, nowPost, NowSalaryLevel and NowBusiness
            // here, against their new counterparts above.
            sql += " select 2 as InOutSign,dv.dDepartmentID,dvE.AncestorName dAncestorName,dvE.OrderStr dOrderStr,ROW_NUMBER() OVER(PARTITION BY e.departmentId order by e.OrderID,c.orderId,b.workdate) RowNum, A.nowDep as departmentId,e.AncestorName,b.userName,c.ParamValueName as postName,ff.ParamValueName as BusinessName,gg.ParamValueName as SalaryLevelName,\n"
                + " c.orderId,  h.ParamValueName As WorkTypeName,a.typeid, \n"
                + " case when a.typeid=3 then '调出' when a.typeid=4 then d.paramValueName end as type, \n"
                + " case when a.typeid=3 then convert(varchar(10),a.ForceDate,102) \n"
                + " when a.typeId=4 then convert(varchar(10),a.ForceDate,102) end as responseDate ,b.workdate ,e.OrderStr deptOrder \n"
                + " from hr_changedetail a \n"
                + " left join system_users b on a.userid = b.userid \n"
                + " left join System_Users U on a.UserID = U.UserID \n"
                + " left join system_paramvalue c on a.nowPost = c.paramValue and c.paramtypeid=30 \n"
                + " left join system_paramvalue gg on a.NowSalaryLevel = gg.paramvalue and gg.paramtypeid = '27' \n"
                + " left join system_paramvalue ff on a.NowBusiness = ff.paramvalue and ff.paramtypeid = '10400501' \n"
                + " left join system_paramvalue d on a.typeId = 4 and a.isCancleWorkNo = d.paramValue and d.paramtypeid='22' \n"
                + " left join system_paramvalue h on b.WorkType = h.paramvalue and h.paramtypeid = '28' \n"
                + " left join system_department e on a.nowDep = e.departmentId \n"
                + " left join HR_Department_View dv on a.nowDep = dv.DepartmentID \n"
                + " left join system_department dvE on dv.DDepartmentID = dvE.DepartmentID \n"
                + " where 1=1  and dvE.Status=1 \n";
            // OutContion filters only the out half and sits before the typeid test that closes the
            // derived table, so it must also start with " and".
            if (OutContion != null)
            {
                sql += OutContion;
            }
            sql += " and ( (a.typeid =3 And A.NewDep is Not Null ) or (a.typeid =4 ) ) ) DtUserInfo   \n";
            // The sort is by the mapped department's order string, then the department's own
            // order. Within a department, in rows (InOutSign 1) come before out rows, and then
            // rows follow post order and work date.
            sql += " order by dOrderStr,DtUserInfo.deptOrder,DtUserInfo.InOutSign,DtUserInfo.orderId, DtUserInfo.workdate \n";

            DataTable dtUserInOut = new DataTable();
            DataSource.Query(sql, null, dtUserInOut);
            return dtUserInOut;

        }

        public DataTable getUserIn(string departmentId, string Condition)
        {
            string sql = " select b.userName,c.ParamValueName as postName,ff.ParamValueName as BusinessName,gg.ParamValueName as SalaryLevelName,\n"
                + " c.orderId, h.ParamValueName As WorkTypeName,\n"
                + " case when a.typeid=1 then '新进' when a.typeid=3 then '调入' when a.typeid=5 then '复职' end as type, \n"
                + " convert(varchar(10),a.ForceDate,102) as responseDate from hr_changedetail a \n"
                + " left join system_users b on a.userid = b.userid \n"
                + " left join System_Users U on a.UserID = U.UserID \n"
                + " left join system_paramvalue c on a.newPost = c.paramValue and c.paramtypeid=30 \n"
                + " left join system_paramvalue gg on a.NewSalaryLevel = gg.paramvalue and gg.paramtypeid = '27' \n"
                + " left join system_paramvalue ff on a.NewBusiness = ff.paramvalue and ff.paramtypeid = '10400501' \n"
                + " left join system_paramvalue h on b.WorkType = h.paramvalue and h.paramtypeid = '28' \n"
                + " left join system_department e on a.newDep = e.departmentId \n"
                + " where (a.typeid in (1,3,5) ) And ( A.NewDep=@departmentId) \n";
            // Condition is appended after the department test and before ORDER BY, so it must
            // start with a connector such as " and".
            if (Condition != null)
            {
                sql += Condition;
            }
            sql += " order by c.orderId,b.workdate \n";

            DataTable dtUserInOut = new DataTable();
            DataSource.Query(sql, OneParameter("@departmentId", SqlDbType.BigInt, departmentId), dtUserInOut);
            return dtUserInOut;
        }

        public DataTable getUserOut(string departmentId, string Condition)
        {
            string sql = " select b.userName,c.ParamValueName as postName,ff.ParamValueName as BusinessName,gg.ParamValueName as SalaryLevelName,\n"
                + " c.orderId,  h.ParamValueName As WorkTypeName,\n"
                + " case when a.typeid=3 then '调出' when a.typeid=4 then d.paramValueName end as type, \n"
                + " case when a.typeid=3 then convert(varchar(10),a.ForceDate,102) \n"
                + " when a.typeId=4 then convert(varchar(10),a.ForceDate,102) end as responseDate from hr_changedetail a \n"
                + " left join system_users b on a.userid = b.userid \n"
                + " left join System_Users U on a.UserID = U.UserID \n"
                + " left join system_paramvalue c on a.nowPost = c.paramValue and c.paramtypeid=30 \n"
                + " left join system_paramvalue gg on a.NowSalaryLevel = gg.paramvalue and gg.paramtypeid = '27' \n"
                + " left join system_paramvalue ff on a.NowBusiness = ff.paramvalue and ff.paramtypeid = '10400501' \n"
                + " left join system_paramvalue d on a.typeId = 4 and a.isCancleWorkNo = d.paramValue and d.paramtypeid='22' \n"
                + " left join system_paramvalue h on b.WorkType = h.paramvalue and h.paramtypeid = '28' \n"
                + " left join system_department e on a.nowDep = e.departmentId \n"
                + " where 1=1 \n"
                + "and (e.departmentId = @departmentId) \n"
                + " and ( (a.typeid =3 And A.NewDep is Not Null ) or (a.typeid =4 ) )\n";
            if (Condition != null)
            {
                sql += Condition;
            }
            sql += " order by c.orderId,b.workdate \n";
            DataTable dtUserInOut = new DataTable();
            DataSource.Query(sql, OneParameter("@departmentId", SqlDbType.BigInt, departmentId), dtUserInOut);
            return dtUserInOut;
        }
        //获取调进
        public DataTable get15(string Id)
        {
            // No typeid filter is applied, so every change row is returned with the name of its
            // new department and post. When Id is null there is no WHERE clause and the whole
            // table comes back ordered by operatorDate.
            string sql = " select a.*,b.departmentName,c.paramValueName as postName \n"
                + " from hr_changeDetail a \n"
                + " left join system_department b on a.newDep = b.departmentId  \n"
                + " left join system_paramValue c on c.paramTypeId =30 and a.newPost = c.paramValue \n";
            if (Id != null)
            {
                sql += "  where A.Id = @Id\n";
            }
            sql += " ORDER BY A.operatorDate ";
            DataTable table = new DataTable();
            // OneParameter returns an empty list for a null Id, which matches the SQL leaving out
            // @Id in that case.
            DataSource.Query(sql, OneParameter("@Id", SqlDbType.BigInt, Id), table);
            return table;
        }

        /// <summary>
        /// Returns typeid 4 change rows, optionally one by Id, with the names of the current
        /// department and post. The fireType label is looked up through newPost under its own
        /// parameter type.
        /// </summary>
        public DataTable get4(string Id)
        {
            string sql = " select a.*,b.departmentName,c.paramValueName as postName,d.paramValueName as fireType \n"
                + " from hr_changeDetail a \n"
                + " left join system_department b on a.nowDep = b.departmentId  \n"
                + " left join system_paramValue c on c.paramTypeId =30 and a.nowPost = c.paramValue \n"
                + " left join system_paramValue d on d.paramTypeid =22 and a.newPost = d.paramValue \n"
                + " where A.typeId = 4 \n";
            if (Id != null)
            {
                sql += "  and A.Id = @Id\n";
            }
            sql += " ORDER BY A.operatorDate ";
            DataTable table = new DataTable();
            DataSource.Query(sql, OneParameter("@Id", SqlDbType.BigInt, Id), table);
            return table;
        }

        /// <summary>
        /// Returns typeid 3 change rows with names for both the current and the new department and
        /// post, each resolved by its own join. These are ordered by ForceDate rather than
        /// operatorDate.
        /// </summary>
        public DataTable get3(string Id)
        {
            string sql = " select a.*,b.departmentName as nowDepName,c.paramValueName as nowPostName, \n"
                + " d.departmentName as newDepName,e.paramValueName as newPostName \n"
                + " from hr_changeDetail a \n"
                + " left join system_department b on a.nowDep = b.departmentId  \n"
                + " left join system_paramValue c on c.paramTypeId =30 and a.nowPost = c.paramValue \n"
                + " left join system_department d on a.newDep = d.departmentId \n"
                + " left join system_paramValue e on e.paramTypeId =30 and a.newPost = e.paramValue \n"
                + " where A.typeId = 3 \n";
            if (Id != null)
            {
                sql += "  and A.Id = @Id\n";
            }
            sql += " ORDER BY A.ForceDate ";
            DataTable table = new DataTable();
            DataSource.Query(sql, OneParameter("@Id", SqlDbType.BigInt, Id), table);
            return table;
        }

        // 只有一个参数的列表 (值为 null 时为空列表)
        private static ParameterList OneParameter(string name, SqlDbType type, string value)
        {
            ParameterList pl = new ParameterList();
            // Leaving the list empty for null lets callers drop an optional placeholder from the
            // SQL. Callers whose SQL always uses the name must therefore pass a non-null value.
            if (value != null)
            {
                pl.addParameter(name, type, 0, value);
            }
            return pl;
        }

        //离职人员个人过渡款查询
        public DataTable getPrivadeCash(string departmentId, string post, string BeginDate, string EndDate, string ResidenceType, string UserName,string UserID)
        {
            // Self-joins hr_insurance. Each A row of insuranceType 1 is paired, only when
            // A.InsuranceInfo is 1, with the same user's insuranceType-1 B rows whose
            // InsuranceInfo is not 1. The output BeginDate is A's EndDate and EndDate is B's, NULL
            // when there is no B. A user with several B rows yields one output row per pair.
            // Remark is taken from B when a B matched, otherwise from A.
            string sql = "Select A.UserId,convert(varchar(10),A.EndDate,120) as BeginDate,convert(varchar(10),B.enddate,120) as EndDate,y.UserName,z.DepartmentName,w.paramValueName as ResidenceType,y.PostTitle,y.PrivadeCash, \n"
+ " Case when  B.ID Is Null then A.Remark when B.ID Is Not Null Then B.Remark End As Remark \n"
+ " from hr_insurance A Left Join hr_insurance B on A.UserID=B.UserID And A.InsuranceInfo=1 and B.insuranceType=1 And B.InsuranceInfo Not In (1) \n"
+ " left join system_users y on A.userId=y.userId \n"
+ " left join system_department z on y.departmentId = z.departmentId \n"
+ " left join system_paramValue w on y.residenceType= w.paramValue and w.paramTypeId='10400504' \n"
+ " Where A.insuranceType='1' \n";
            ParameterList pl = new ParameterList();
            // BeginDate and EndDate bound an inclusive range on A.EndDate. Null or "" skips either
            // bound. The values are VarChar, so SQL Server converts them for the comparison.
            if (BeginDate != null && !BeginDate.Equals(""))
            {
                pl.addParameter("@BeginDate", SqlDbType.VarChar, 0, BeginDate);
                sql += " and  A.EndDate>=@BeginDate \n";
            }
            if (EndDate != null && !EndDate.Equals(""))
            {
                pl.addParameter("@EndDate", SqlDbType.VarChar, 0, EndDate);
                sql += " and (A.EndDate<=@EndDate) \n";
            }
            // departmentId and post must be non-null because Equals is called on them directly.
            // "0" means no filter.
            if (!departmentId.Equals("0"))
            {
                pl.addParameter("@departmentId", SqlDbType.BigInt, 0, departmentId);
                sql += " and y.departmentId =@departmentId \n";
            }
            if (!post.Equals("0"))
            {
                pl.addParameter("@post", SqlDbType.BigInt, 0, post);
                sql += " and y.post =@post \n";
            }
            // Null, "" and "0" all leave ResidenceType unfiltered.
            if (ResidenceType != null && !ResidenceType.Equals(""))
            {
                if (!ResidenceType.Equals("0"))
                {
                    pl.addParameter("@ResidenceType", SqlDbType.BigInt, 0, ResidenceType);
                    sql += " and y.ResidenceType =@ResidenceType \n";
                }
            }
            if (UserName != null && !UserName.Equals(""))
            {
                // The name is matched as a substring: the wildcards are added in SQL around the
                // bound value.
                pl.addParameter("@UserName", SqlDbType.NVarChar, 0, UserName);
                sql += " and y.UserName like ('%'+@UserName+'%') \n";
            }
            // The ManageDepartmentsID session value is trimmed and placed inside IN(...) as it
            // stands, so it must be a comma-separated id list. This requires HttpContext.Current,
            // meaning the method only runs inside a web request.
            sql += (HttpContext.Current.Session["ManageDepartmentsID"] != null && HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length > 0) ? " And y.DepartmentID IN(" + HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim() + ") \n" : string.Empty;
            sql += "  ORDER BY z.OrderStr ,A.RegisterTime ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);

            return dt;
        }
        //查询保险信息
        public DataTable getInsuranceInfo(string Condition)
        {
            // Unlike getPrivadeCash, B is the row that A.LinkID points to, with the same insurance
            // type. Remark prefixes B's InsuranceInfo label X to B's remark. D brings in the
            // type-4 change rows whose Summary contains the bracketed marker text; a user with
            // several such rows repeats each A row. The verbatim string ends with a newline, so
            // the appended text starts on its own line.
            string sql =
                @"Select A.UserId,convert(varchar(10),A.EndDate,120) as BeginDate,convert(varchar(10),A.OutDate,120) as EndDate,convert(varchar(10),A.ChargeDate,120) as ChargeDate,A.Money, 
y.UserName,z.AncestorName DepartmentName,w.paramValueName as ResidenceType,y.PostTitle,y.PrivadeCash,y.publicCatsh, 
t.paramValueName As insuranceTypeName, Case when  B.ID Is Null then A.Remark when B.ID Is Not Null Then X.paramValueName+B.Remark End As Remark 
 ,s.ParamValueName as SexName,convert(varchar(10),y.Workdate,120) as Workdate,convert(varchar(10),D.SalaryEndDate,120) AS SalaryEndDate 
from hr_insurance A 
Left Join hr_insurance B on A.UserID=B.UserID And A.LinkID=B.ID And A.insuranceType=B.insuranceType  
left join system_users y on A.userId=y.userId 
left join system_department z on y.departmentId = z.departmentId 
left join system_paramValue w on y.residenceType= w.paramValue and w.paramTypeId='10400504' 
left join system_paramValue X on B.InsuranceInfo= X.paramValue and X.paramTypeId='10405008' 
left join system_paramValue t on A.insuranceType= t.paramValue and t.paramTypeId='10400503' 
left join system_paramValue s on y.Sex= s.paramValue and s.paramTypeId='6' 
LEFT JOIN (SELECT * FROM dbo.HR_ChangeDetail WHERE CHARINDEX('[申请离职]',Summary) >0 AND TypeId=4) D ON D.UserId=y.UserID 
Where 1=1  And A.InsuranceInfo=1  
";
            // Condition goes straight after "A.InsuranceInfo=1", so it must start with " and" and
            // carry its values as literals, since the query runs without parameters.
            if (!string.IsNullOrEmpty(Condition))
            {
                sql += Condition;
            }
            if (System.Web.HttpContext.Current.Session["ManageDepartmentsID"] != null && System.Web.HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length > 0)
            {
                // The emptiness check trims the session value, but the value is appended
                // untrimmed; surrounding spaces are harmless inside IN(...).
                sql += " And y.departmentId IN(" + System.Web.HttpContext.Current.Session["ManageDepartmentsID"].ToString() + ")";
            }

            sql += " ORDER BY z.OrderStr ,A.EndDate";

            DataTable dt2 = new DataTable();
            DataSource.Query(sql, null, dt2);
            return dt2;
        }
        public DataTable getInsuranceInfo(string Condition, string EndDate)
        {
            // Extends the one-argument form with the work type name F and a derived table E. E
            // holds each user's change row with the highest ID among those with ForceDate on or
            // before @EndDate, kept only if its TypeId is not 4. For example, a user with change
            // IDs 10 (typeid 1) and 12 (typeid 4) gets MAX 12, which is then dropped, so E is NULL
            // for that user. E is LEFT JOINed, so it filters nothing unless Condition tests E's
            // columns.
            string sql =
                @"Select A.UserId,convert(varchar(10),A.EndDate,120) as BeginDate,convert(varchar(10),A.OutDate,120) as EndDate,convert(varchar(10),A.ChargeDate,120) as ChargeDate,A.Money, 
y.UserName,z.AncestorName DepartmentName,w.paramValueName as ResidenceType,y.PostTitle,y.PrivadeCash,y.publicCatsh, 
t.paramValueName As insuranceTypeName,F.ParamValueName WorkTypeName, Case when  B.ID Is Null then A.Remark when B.ID Is Not Null Then X.paramValueName+B.Remark End As Remark 
 ,s.ParamValueName as SexName,convert(varchar(10),y.Workdate,120) as Workdate,convert(varchar(10),D.SalaryEndDate,120) AS SalaryEndDate 
from hr_insurance A 
Left Join hr_insurance B on A.UserID=B.UserID And A.LinkID=B.ID And A.insuranceType=B.insuranceType  
left join system_users y on A.userId=y.userId 
left join system_department z on y.departmentId = z.departmentId 
left join system_paramValue w on y.residenceType= w.paramValue and w.paramTypeId='10400504' 
left join system_paramValue X on B.InsuranceInfo= X.paramValue and X.paramTypeId='10405008' 
left join system_paramValue t on A.insuranceType= t.paramValue and t.paramTypeId='10400503' 
left join system_paramValue s on y.Sex= s.paramValue and s.paramTypeId='6' 
LEFT JOIN System_ParamValue F on y.WorkType = F.ParamValue AND F.ParamTypeID=28 
LEFT JOIN (SELECT * FROM dbo.HR_ChangeDetail WHERE CHARINDEX('[申请离职]',Summary) >0 AND TypeId=4) D ON D.UserId=y.UserID 
Left JOIN ( 
    SELECT HC.* FROM HR_ChangeDetail HC WITH(NOLOCK) 
    INNER JOIN ( 
       SELECT MAX(ID) ID FROM HR_ChangeDetail WITH(NOLOCK) 
       WHERE ForceDate <=@EndDate 
       GROUP BY UserId 
    )T ON HC.ID=T.ID 
    WHERE HC.TypeId <> 4 
) E ON A.UserID=E.UserId 
Where 1=1  And A.InsuranceInfo=1  
";
            if (!string.IsNullOrEmpty(Condition))
            {
                sql += Condition;
            }
            if (System.Web.HttpContext.Current.Session["ManageDepartmentsID"] != null && System.Web.HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length > 0)
            {
                sql += " And y.departmentId IN(" + System.Web.HttpContext.Current.Session["ManageDepartmentsID"].ToString() + ")";
            }

            sql += " ORDER BY z.OrderStr ,A.EndDate";

            DataTable dt2 = new DataTable();
            // EndDate must be non-null, because @EndDate is always in the SQL while OneParameter
            // binds nothing for null.
            DataSource.Query(sql, OneParameter("@EndDate", SqlDbType.VarChar, EndDate), dt2);
            return dt2;
        }
        //查询物业查询
        public DataTable getPublicCash(string departmentId, string post, string business, string BeginDate, string EndDate, string UserName, string State, string isDifficulty, string UserID)
        {
            // Self-joins hr_insurance on insuranceType 2. Each A row with InsuranceInfo 1 is
            // paired with the same user's B rows whose EndDate is later and whose InsuranceInfo is
            // not 1. BeginDate and EndDate come from A's and B's EndDate, and Remark falls back to
            // A's when no B matched.
            string sql = "Select A.UserId,a.Money,convert(varchar(10),A.EndDate,120) as BeginDate,convert(varchar(10),B.enddate,120) as EndDate,y.UserName,z.AncestorName DepartmentName,y.PostTitle,y.PublicCatsh, \n"
                + " Case when  B.ID Is Null then A.Remark when B.ID Is Not Null Then B.Remark End As Remark \n"
                + " from hr_insurance A Left Join hr_insurance B on A.UserID=B.UserID And A.InsuranceInfo=1 and B.insuranceType=2 And A.EndDate<B.EndDate And  B.InsuranceInfo Not In (1) \n"
                + " left join system_users y on A.userId=y.userId \n"
                + " left join system_department z on y.departmentId = z.departmentId \n"
                + " Where A.insuranceType='2' And A.insuranceInfo in (1) \n";
            ParameterList pl = new ParameterList();
            if (BeginDate != null && !BeginDate.Equals(""))
            {
                pl.addParameter("@BeginDate", SqlDbType.VarChar, 0, BeginDate);
                sql += " and  A.EndDate>=@BeginDate \n";
            }
            if (EndDate != null && !EndDate.Equals(""))
            {
                pl.addParameter("@EndDate", SqlDbType.VarChar, 0, EndDate);
                sql += " and (A.EndDate<=@EndDate) \n";
            }
            // departmentId must be non-null; "0" and "" skip the filter. A comma after the first
            // character selects the list form, with single quotes stripped first. Otherwise one id
            // is matched anywhere in the department's ancestor path. For instance, if AncestorID
            // is "|1|5|" and DepartmentID is 9, the built string "|1|5|9|" matches an id of 1, 5
            // or 9, so descendants are included.
            if (!departmentId.Equals("0") && !departmentId.Equals(""))
            {
                if (departmentId.IndexOf(",") > 0)
                {
                    // Salary.InList receives the parameter list and a name prefix, and its result
                    // becomes the body of the IN list.
                    sql += " and z.DepartmentID IN (" + Salary.InList(pl, "@departmentId", departmentId.Replace("'", "")) + " )  \n";
                }
                else
                {
                    pl.addParameter("@departmentId", SqlDbType.VarChar, 0, departmentId.Replace("'", ""));
                    sql += " and z.AncestorID+Convert(varchar(20),z.DepartmentID)+'|' Like '%|'+@departmentId+'|%' \n";
                }
            }
            // post must be non-null, because Equals runs before the null test; "0" and "" skip the
            // filter.
            if ((!post.Equals("0") && !post.Equals("")) && post != null)
            {
                sql += " and y.post in (" + Salary.InList(pl, "@post", post) + " )\n";
            }
            if (UserName != null && !UserName.Equals(""))
            {
                pl.addParameter("@UserName", SqlDbType.NVarChar, 0, UserName);
                sql += " and y.UserName like ('%'+@UserName+'%') \n";
            }
            // business is skipped when null, "" or "0", and otherwise goes through Salary.InList
            // like post.
            if (business != null && !business.Equals(""))
            {
                if (!business.Equals("0"))
                {
                    sql += " and y.business in (" + Salary.InList(pl, "@business", business) + " )\n";
                }
            }
            if (isDifficulty != null && !isDifficulty.Equals(""))
            {
                sql += " and y.IsDifficulty In (" + Salary.InList(pl, "@isDifficulty", isDifficulty) + ") \n";
            }
            // State "0" keeps only A rows that have a later matched B row, and "1" keeps only
            // those without one. "0,1", any other value or null adds no filter.
            if (State != null)
            {
                switch (State)
                {
                    case "0": sql += " and B.ID Is Not Null \n"; break;
                    case "1": sql += " and B.ID Is Null \n"; break;
                    case "0,1": break;
                }
            }
            // The ManageDepartmentsID session value is appended without trimming, unlike
            // getPrivadeCash, and it must be a comma-separated id list.
            sql += (HttpContext.Current.Session["ManageDepartmentsID"] != null && HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length > 0) ? " And y.departmentId IN(" + HttpContext.Current.Session["ManageDepartmentsID"].ToString() + ")" : string.Empty;
            sql += " ORDER BY z.OrderStr,A.RegisterTime  \n";
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);

            return dt;
        }

        /// <summary>
        /// Paged form of the getPublicCash query. The select list, FROM/JOIN text, ORDER BY text
        /// and caller condition are handed separately to DataSource.Query_Page. The INNER JOIN to
        /// System_UserDepartmentRight keeps only rows in departments that have a right row for
        /// SystemUsers.UserID, whose value is written into the SQL text. nFiledOrder is passed
        /// through as 1.
        /// </summary>
        public DataTable Query(string Condition, int PageSize, int PageIndex)
        {

            string sqlTable = @" A.UserId,a.Money,convert(varchar(10),A.EndDate,120) as BeginDate,convert(varchar(10),B.enddate,120) as EndDate, 
 y.UserName,z.AncestorName DepartmentName,y.PostTitle,y.PublicCatsh, 
 Case when  B.ID Is Null then A.Remark when B.ID Is Not Null Then B.Remark End As Remark 
";
            string sqlTableLink = @" hr_insurance A WITH(NOLOCK) Left Join hr_insurance B WITH(NOLOCK) 
  on A.UserID=B.UserID And A.InsuranceInfo=1 and B.insuranceType=2 And A.EndDate<B.EndDate And  B.InsuranceInfo Not In (1) 
 left join system_users y WITH(NOLOCK) on A.userId=y.userId 
 left join system_department z WITH(NOLOCK) on y.departmentId = z.departmentId 
 INNER JOIN System_UserDepartmentRight DR WITH(NOLOCK) ON Y.DepartmentID=DR.DepartmentID AND  DR.UserID=" + SystemUsers.UserID + @" 
";

            string sqlOrder = " z.OrderStr,A.RegisterTime";
            int nFiledOrder = 1;

            DataTable dt2 = new DataTable();
            DataSource.Query_Page(sqlTableLink, sqlTable, sqlOrder, Condition, PageSize, PageIndex, nFiledOrder, out dt2);
            return dt2;
        }
        /// <summary>
        /// 在职证书查询
        /// </summary>
        /// <param name="departmentId">部门编号</param>
        /// <param name="post">岗位</param>
        /// <param name="business">业态</param>
        /// <param name="begindate">证书有效日期-开始时间</param>
        /// <param name="enddate">证书有效日期-结束时间</param>
        /// <param name="certificateName">证书名称</param>
        /// <returns>DataTable</returns>
        public DataTable getCertificate(string departmentId, string post, string business, string begindate, string enddate, string certificateName)
        {
            // Rows whose user has isDifficulty 3 are excluded. Rows with no matching user drop out
            // too, because NULL NOT IN (3) is not true.
            string sql = " select a.UserId,convert(varchar(10),a.transferDate,120) as TransferDate,	\n"
                + " convert(varchar(10),a.validDate,120) as ValidDate,a.CertificateName,P.ParamValueName As CertificateTypeName, \n"
                + " a.CertificateNo,a.ByDep,a.Remark,b.UserName,c.DepartmentName \n"
                + " from hr_certificate a \n"
                + " left join system_users b on a.userId=b.userId \n"
                + " left join system_paramvalue p on a.CertificateType=p.ParamValueID And P.ParamTypeID=10405010 \n"
                + " left join system_department c on b.departmentId=c.departmentId  where b.isDifficulty not in (3)  \n";
            ParameterList pl = new ParameterList();
            // departmentId and post must be non-null, because Equals is called on them; "0" means
            // no filter. business may be null, which skips its filter just as "0" does.
            if (!departmentId.Equals("0"))
            {
                pl.addParameter("@departmentId", SqlDbType.BigInt, 0, departmentId);
                sql += " and b.departmentId =@departmentId \n";
            }
            if (!post.Equals("0"))
            {
                pl.addParameter("@post", SqlDbType.BigInt, 0, post);
                sql += " and b.post =@post \n";
            }
            if (business != null && !business.Equals("0"))

            {
                pl.addParameter("@business", SqlDbType.BigInt, 0, business);
                sql += " and b.business =@business \n";
            }
            // Only an empty string skips a date bound; any other value, null included, adds it.
            // DATEDIFF in days makes both bounds inclusive whatever the time of day. For example,
            // a ValidDate later on the same day as begindate gives 0 and is kept.
            if (begindate != "")
            {
                pl.addParameter("@begindate", SqlDbType.VarChar, 0, begindate);
                sql += " and DATEDIFF (Day , @begindate,a.ValidDate ) >=0 \n";
            }
            if (enddate != "")
            {
                pl.addParameter("@enddate", SqlDbType.VarChar, 0, enddate);
                sql += " and  DATEDIFF (Day , @enddate,a.ValidDate )<=0 \n";
            }
            // The certificate name is matched as a substring, with the wildcards added in SQL
            // around the bound value.
            if (certificateName != "")
            {
                pl.addParameter("@certificateName", SqlDbType.NVarChar, 0, certificateName);
                sql += " and a.certificateName like ( '%'+@certificateName+'%') \n";
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);

            return dt;
        }


        /// <summary>
        /// 证书报表
        /// </summary>
        public DataTable getCertificate(string Condition)
        {
            // Report form with no parameters. P2 resolves the certificate level through
            // ParamValue, and sp resolves the certificate name within its certificate type. The
            // same isDifficulty 3 exclusion applies.
            string sql = " select a.UserId,convert(varchar(10),a.transferDate,120) as TransferDate,P2.ParamValueName CertificateLevelName,\t\n"
+ " convert(varchar(10),a.validDate,120) as ValidDate,sp.ParamValueName as CertificateName,P.ParamValueName As CertificateTypeName,P1.ParamValueName As WorkTypeName, \n"
+ " a.CertificateNo,a.ByDep,a.Remark,b.UserName,c.AncestorName DepartmentName \n"
+ " from hr_certificate a \n"
+ " left join system_users b on a.userId=b.userId \n"
+ " left join system_paramvalue p on a.CertificateType=p.ParamValueID And P.ParamTypeID=10405010 \n"
+ " left join system_paramvalue p1 on b.workType=p1.ParamValueID And P1.ParamTypeID=28 \n"
+ " left join system_paramvalue p2 on a.CertificateLevel=p2.ParamValue And P2.ParamTypeID=10400538 \n"
+ " left join system_department c on b.departmentId=c.departmentId  left join System_ParamValue sp on A.CertificateName = sp.ParamValueID and sp.ParamTypeId='10400537' and sp.fatherParamTypeID=A.CertificateType \n"
+ " where b.isDifficulty not in (3)  \n";
            // Condition is appended after the isDifficulty test, so it must start with " and" and
            // use literal values.
            if (Condition != null)
            {
                sql += Condition;
            }
            sql += " Order By C.OrderStr,A.UserID,A.CertificateType,A.TransferDate ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);

            return dt;
        }


        /// <summary>
        /// 证书报表
        /// </summary>
        public DataTable getCertificate(string Condition, string EndDate)
        {
            // Like the one-argument report, but it also returns reimburseAmount and the user's
            // CertificateName as EmployeeID. E is INNER JOINed here, so only users whose latest
            // change on or before @EndDate (highest ID) is not typeid 4 are returned. The sp join
            // converts the numeric ids to varchar(10) to compare them with the text columns on A.
            string sql = " select a.UserId,a.reimburseAmount,convert(varchar(10),a.transferDate,120) as TransferDate,P2.ParamValueName CertificateLevelName,\t\n"
+ " convert(varchar(10),a.validDate,120) as ValidDate,sp.ParamValueName as CertificateName,P.ParamValueName As CertificateTypeName,P1.ParamValueName As WorkTypeName, \n"
+ " a.CertificateNo,a.ByDep,a.Remark,b.UserName,B.CertificateName as EmployeeID,c.AncestorName DepartmentName \n"
+ " from hr_certificate a WITH(NOLOCK) \n"
+ " left join system_users b WITH(NOLOCK) on a.userId=b.userId \n"
+ " left join system_paramvalue p WITH(NOLOCK) on a.CertificateType=p.ParamValueID And P.ParamTypeID=10405010 \n"
+ " left join system_paramvalue p1 WITH(NOLOCK) on b.workType=p1.ParamValue And P1.ParamTypeID=28 \n"
+ " left join system_paramvalue p2 WITH(NOLOCK) on a.CertificateLevel=p2.ParamValueID And P2.ParamTypeID=10400538 \n"
+ " left join system_department c WITH(NOLOCK) on b.departmentId=c.departmentId  left join System_ParamValue sp WITH(NOLOCK) on A.CertificateName = convert(varchar(10),sp.ParamValueID) and sp.ParamTypeId='10400537' and convert(varchar(10),sp.fatherParamTypeID)=A.CertificateType \n"
+ " Inner JOIN ( \n"
+ "     SELECT HC.* FROM HR_ChangeDetail HC WITH(NOLOCK) \n"
+ "     INNER JOIN ( \n"
+ "        SELECT MAX(ID) ID FROM HR_ChangeDetail WITH(NOLOCK) \n"
+ "        WHERE ForceDate <=@EndDate " + @"
       GROUP BY UserId 
    )T ON HC.ID=T.ID 
    WHERE HC.TypeId <> 4 
) E ON A.UserID=E.UserId 
where 1=1 
";
           if (Condition != null)
           {
               sql += Condition;
           }
           sql += " Order By C.OrderStr,A.UserID,A.CertificateType,A.TransferDate ";
           DataTable dt = new DataTable();
           // EndDate must be non-null, because @EndDate is always used inside E while OneParameter
           // binds nothing for null.
           DataSource.Query(sql, OneParameter("@EndDate", SqlDbType.VarChar, EndDate), dt);

           return dt;
        }


    }
}
