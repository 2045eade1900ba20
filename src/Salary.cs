/*
 * Builds SQL Server queries over salary rows in HR_Salary, joined with users, departments,
 * parameter values, salary items and pay relations, and returns the results as a DataTable or
 * DataSet for reporting. Three private or internal helpers feed the query methods: SqlEscape
 * prepares values that are written into quoted SQL text, InList turns a comma list into numbered
 * BigInt parameters, and PeriodParameters binds a begin and end year and month. The period reports
 * compare SYear*100+SMonth against the same formula on those parameters. The Hashtable-based
 * methods convert the table to parameters, add the current user's ID and run a stored procedure.
 * Each method builds its own ParameterList, and the class itself holds no fields.
 */
using System;
using COSystemLib;
using System.Data;
using COSystemLib.Base;
using COSystemLib.Ado;
using System.Collections;

namespace ReportManagerLib
{
	public class Salary : BusinessBase
	{
		/// <summary>
		/// Hands the salary table name to the base constructor.
		/// </summary>
		public Salary():base("HR_Salary")
		{
		}

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// O'Neil becomes O''Neil. A null input comes back as null.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        // 逗号分隔的列表，每项一个参数，返回 "@name0,@name1,..."
        internal static string InList(ParameterList pl, string name, string list)
        {
            // For list "3, '7'" with name "@x", the items are "3" and " '7'". Trimming spaces and
            // quotes gives 3 and 7, which are bound as @x0 and @x1, and the method returns
            // "@x0,@x1". An empty list still yields one empty-valued parameter, and a null list
            // throws NullReferenceException. The name prefix must be unused in pl, or the
            // generated names repeat.
            string[] items = list.Split(',');
            string names = "";
            for (int i = 0; i < items.Length; i++)
            {
                pl.addParameter(name + i, SqlDbType.BigInt, 0, items[i].Trim(' ', '\''));
                names += (i == 0 ? "" : ",") + name + i;
            }
            return names;
        }

        // 起止年月的参数
        private static ParameterList PeriodParameters(string beginYear, string beginMonth, string endYear, string endMonth)
        {
            // Bound as BigInt so the SQL can compute year*100+month and compare periods with
            // BETWEEN. Month 12 of year 10 gives 1012, which sorts below month 1 of year 11
            // (1101), so the range is correct across year ends.
            ParameterList pl = new ParameterList();
            pl.addParameter("@beginYear", SqlDbType.BigInt, 0, beginYear);
            pl.addParameter("@beginMonth", SqlDbType.BigInt, 0, beginMonth);
            pl.addParameter("@endYear", SqlDbType.BigInt, 0, endYear);
            pl.addParameter("@endMonth", SqlDbType.BigInt, 0, endMonth);
            return pl;
        }

        //根据父部门获取所有子部分
        public DataTable getChild(string departmentId)
        {
            // The escaped id is written into the SQL text, so Query receives no parameters. Ids
            // longer than ten characters are cut by the varchar(10) declaration.
            departmentId = SqlEscape(departmentId);
            string sql = "declare @departmentid varchar(10),@layer int,@max_layer int\n";
            // For null or "0", @departmentid stays NULL. Then no row matches, @layer stays NULL,
            // the loop never runs, and an empty table comes back.
            if (departmentId!=null&&!departmentId.Equals("0")){
                sql += " set @departmentid='"+departmentId+"'";
            }
            // The loop walks down one layer at a time. It starts with the department's own row,
            // then adds rows at each deeper layer whose father is already in #temp, up to the
            // deepest layer. The result therefore includes the starting department and all its
            // descendants, provided each child's layer is its parent's plus one.
            sql += " select @layer = layer+1 from system_department where departmentid=@departmentid \n"
                + " select @max_layer = max(layer) from system_department \n"
                + " select departmentid ,fatherdepartmentid into  #temp \n"
                + " from system_department where departmentid=@departmentid \n"
                + " while (@layer<= @max_layer) begin \n"
                + " insert into #temp select departmentid ,fatherdepartmentid from system_department \n"
                + " where fatherdepartmentid in ( select departmentid from #temp  )and layer=@layer \n"
                + " select @layer=@layer+1 end \n"
                + " select * from #temp \n"
                + " drop table #temp \n";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null,dt);
            return dt;
        }

		/// <summary>
		/// Returns one month's salary rows for the session user's permitted departments. Each row
		/// carries the user's name, bank code, post, derived pay type and isPay flag, and a
		/// difficulty status. Each non-empty filter argument narrows the result, and condition is
		/// appended last as a raw SQL fragment.
		/// </summary>
		public DataTable batch(string departmentId,string UserID, string worktype, string postType, string isDifficulty, string payType, string isPay, string year, string month, string condition)
		{
            // These values are later written straight into SQL text, so their quotes are doubled
            // first. UserID, isDifficulty, payType and isPay are only ever bound as parameters.
            departmentId = SqlEscape(departmentId);
            worktype = SqlEscape(worktype);
            postType = SqlEscape(postType);
            year = SqlEscape(year);
            month = SqlEscape(month);
            ParameterList pl = new ParameterList();
            
            #region 获取调离调出记录
            // The first day of the requested month plus one month gives an exclusive cutoff. Only
            // change records dated before the first of the following month count. AddMonths rolls
            // month 12 over to month 1 of the next year.
            DateTime dt = PublicFunction.CStrToDate( year + "-" + month + "-1");
            dt = dt.AddMonths(1);
            string destmonth = dt.Month.ToString();
            string destyear = dt.Year.ToString();

            // #temp holds change records of typeid 2, 4 and 5. Their status is fixed at 2, fixed
            // at 3, or taken from userstatus, respectively. Subquery g gives each user the status
            // of their latest record, unions in users whose own isdifficulty is 0, and defaults
            // everyone else to 1. paytype is 2 when the bank code is null or empty, otherwise the
            // pay relation's value, or 1 if there is none. departmentName is the user's own
            // department at layer 1, otherwise its parent's name.
            string sql = 
                " select * into #temp from ( \n" +
                " select userid,newdepdate as dealdate,2 as type,2 as status from hr_changedetail where typeid=2 and newdepdate<'" + destyear + "-"+destmonth+"-1' union \n" +
                " select userid,nowdepdate as dealdate,4 as type,3 as status from hr_changedetail where typeid=4 and nowdepdate<'" + destyear + "-" + destmonth + "-1' union \n" +
                " select userid,newdepdate as dealdate,5 as type,userstatus as status from hr_changedetail where typeid=5 and newdepdate<'" + destyear + "-" + destmonth + "-1' ) z \n" +
                " SELECT A.*,B.UserName,b.bankcode,case when c.layer=1 then C.DepartmentName else t.departmentName end as departmentName, \n" +
                " D.paramValueName as PostName,d.orderId, case when (b.bankcode is null or b.bankcode='') then 2 else isNull(f.paytype,1) end as paytype,isNull(f.IsPay,1) as isPay,B.salaryaccountset FROM  HR_Salary A \n" +
                " Left Join System_Users B on A.UserId = B.UserId \n" +
                " Left Join System_department C on B.departmentId =C.departmentId \n" +
                " left join system_department t on c.fatherdepartmentid=t.departmentId \n" +
                " Left Join System_ParamValue d on B.Post =d.ParamValue and d.ParamTypeId=30 \n" +
                " left join system_paramvalue spv1 on B.Business = spv1.paramvalue and spv1.paramtypeid = '10400501' \n" +
                " left join system_paramvalue spv2 on B.SalaryLevel = spv2.paramvalue and spv2.paramtypeid = '27' \n" +
                " left join HR_SalarySet e on a.salaryid=e.salaryid \n" +
                " left join HR_SalaryPayRelation f on a.syear=f.syear and a.smonth = f.smonth and a.userid=f.userid \n" +

                "  left join ( \n" +
                "  select q.userid,isnull(w.isdifficulty,1) as isdifficulty  from system_users q left join ( \n" +
                "  select k.userid,u.status as isdifficulty from (select j.userid,max(j.dealdate) as dealdate from (select h.* from #temp h) j group by j.userid) k \n" +
                "  left join (select l.* from #temp l  ) u on k.userid=u.userid and k.dealdate =u.dealdate \n" +
                "  union select userid,isdifficulty from system_users where isdifficulty=0 ) w on q.userid=w.userid \n" +
                "  ) g on a.userid=g.userid \n" +
                "";
            #endregion

            // This filter reads System_Users.isdifficulty, not the derived g.isDifficulty used by
            // the isDifficulty argument.
            sql += " where 1=1 and b.isdifficulty in (1,2,3) \n" ;
            // Reads the user ID from the web session, so the method needs a current HttpContext
            // with Session["UserID"] set, or it throws NullReferenceException.
            sql += " And  Exists(Select 1 From System_UserDepartmentRight DR with(nolock) Where DR.UserID="+System.Web.HttpContext.Current.Session["UserID"].ToString()+" And DR.DepartmentID=A.DepartmentID ) \n";

			if (departmentId!=null&&!departmentId.Equals("0")&&!departmentId.Equals(""))
            {
                // Built once and used in both predicates below, so the parameters are added only
                // once.
                string departmentIds = InList(pl, "@departmentId", departmentId);
                // A comma at position 0 is not treated as a list. A single id matches through the
                // ancestor path: with ancestor path "|1|5|", department 9 gives "|1|5|9|", which
                // matches ids 1, 5 and 9 but not 50. That covers the department and its
                // descendants.
                if (departmentId.IndexOf(",") > 0)
                {
                    sql += " And A.departmentId IN(" + departmentIds + ") \n";
                }
                else
                {
                    sql += " And Exists( Select 1 From System_Department D1 Where D1.AncestorID+Convert(varchar(20),D1.DepartmentID)+'|' like '%|"+departmentId+"|%' \n" +
                            "  And D1.DepartmentID=A.DepartmentID\t) \n";
                }

                // Also requires the user's current department (C, from System_Users) to be one of
                // the ids or a direct child of one. The predicates above test the department
                // stored on the salary row (A).
                sql += " And (C.departmentId IN(" + departmentIds + ")";
                sql += " Or C.fatherDepartmentId IN(" + departmentIds + ")) ";
               
		}
            // A comma list becomes an IN over @UserID0, @UserID1 and so on. A single id is bound
            // as @UserID.
            if (UserID != null && !UserID.Equals("0")&&!UserID.Equals(""))
            {
                if (UserID.IndexOf(",") > 0)
                {
                    sql += " And A.UserID IN(" + InList(pl, "@UserID", UserID) + ") \n";
                }
                else
                {
                    pl.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
                    sql += " And A.UserID =@UserID \n";
                }
            }
			if(worktype!=null&&!worktype.Equals("0")&&!worktype.Equals(""))
			{
				sql += " And B.worktype = '"+worktype+"'";
			}
			if(postType!=null&&!postType.Equals("0")&&!postType.Equals(""))
			{
				sql += " And B.postType = '"+postType+"'";
			}
			// Unlike the filters above, "0" is not skipped here, so "0" filters to users whose
			// derived status is 0, and only null or empty means no filter.
			if(isDifficulty != null && !isDifficulty.Equals(""))
			{
                sql += " And g.isDifficulty in ( " + InList(pl, "@isDifficulty", isDifficulty) + " )";
			}
            // Here "0" means no filter. Rows without a pay relation compare as paytype 1.
            if (payType != null && !payType.Equals("0") && !payType.Equals(""))
            {
                pl.addParameter("@payType", SqlDbType.BigInt, 0, payType);
                sql += " AND isNull(f.payType,1) = @payType\n";
            }
            // As with isDifficulty, "0" is a real filter value. A missing pay relation counts as
            // isPay 1.
            if (isPay != null && !isPay.Equals(""))
            {
                sql += " AND isNull(f.isPay,1) in(  " + InList(pl, "@isPay", isPay) + " ) \n";
            }
			if(year!=null&&!year.Equals("0")&&!year.Equals(""))
			{
				sql += " And A.SYear = '"+year+"'";
			}
			if(month!=null&&!month.Equals("0")&&!month.Equals(""))
			{
				sql += " And A.SMonth = '"+month+"'";
			}
			// Appended as written after the other predicates, so a non-empty fragment must begin
			// with a connective such as And.
			if(condition!=null)
			{
				sql += condition+"\n";
			}
			
            // When OrderByType is 1, the user's OrderID sorts before department and post order.
            // Otherwise it comes after them.
            sql += COSystemLib.Ado.SystemUsers.OrderByType == 1 ? "  ORDER BY A.SYear,A.SMonth,B.OrderID,C.OrderStr,d.orderId,spv1.orderid,spv2.orderid,B.workDate, A.UserID " :
                "\t ORDER BY A.SYear,A.SMonth,C.OrderStr,d.orderId,spv1.orderid,spv2.orderid,B.OrderID,B.workDate, A.UserID ";
            // Dropping #temp at the end of the batch means a later select into #temp on the same
            // session does not find the table already there.
            sql +=	" drop table #temp \n";
			DataTable dts = new DataTable();
			DataSource.Query(sql,pl,dts);
			return dts;
		}

		/// <summary>
		/// Returns salary item definitions from HR_SalarySet, ordered by OrderID. A non-null
		/// condition is appended raw after WHERE 1=1, so it must begin with a connective.
		/// </summary>
		public DataTable findSalary(string condition)
		{
			string sql = "SELECT * from HR_SalarySet WITH(NOLOCK) " +
				" WHERE 1=1 \n";
			if(condition!=null)
			{
				sql += condition+"\n";
			}
			sql +=	" ORDER BY OrderID ";
			DataTable dts = new DataTable();
			DataSource.Query(sql,null,dts);
			return dts;
		}

        public DataTable SalaryMonthCount(Hashtable ht)
        {
            DataTable dt = new DataTable();
            try
            {
                // Each entry in ht becomes a procedure parameter, and the current user's ID is
                // added as @UserID.
                ParameterList pl = PublicFunction.Hashtable2Pl(ht);
                pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                DataSource.RunProc("[Salary_SalaryMonthCount]", pl,dt);
                pl.clareParameters();
                return dt;
            }
            catch
            {
                return dt;
            }
        }

        /// <summary>
        /// Follows the same pattern as SalaryMonthCount but runs Salary_SalaryMonthCountByType.
        /// </summary>
        public DataTable SalaryMonthCountByType(Hashtable ht)
        {
            DataTable dt = new DataTable();
            try
            {
                ParameterList pl = PublicFunction.Hashtable2Pl(ht);
                pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                DataSource.RunProc("[Salary_SalaryMonthCountByType]", pl, dt);
                pl.clareParameters();
                return dt;
            }
            catch
            {
                return dt;
            }
        }

        /// <summary>
        /// Follows the same pattern as SalaryMonthCount but runs HR_Salary_Report_MonthBusiness.
        /// </summary>
        public DataTable YearBusiness(Hashtable ht)
        {
            DataTable dt = new DataTable();
            try
            {
                ParameterList pl = PublicFunction.Hashtable2Pl(ht);
                pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                DataSource.RunProc("[HR_Salary_Report_MonthBusiness]", pl, dt);
                pl.clareParameters();
                return dt;
            }
            catch
            {
                return dt;
            }
        }

		/// <summary>
		/// Sums PersonMoney for each department, work type and salary item over the period.
		/// userCount is the number of distinct users per department and work type with any salary
		/// row in the period, because the inner query groups by user before counting. Users without
		/// a work type are excluded. condition filters only the outer sums, so userCount ignores
		/// it. condition must not be null, or Equals throws.
		/// </summary>
		public DataTable calDetail(string beginYear,string beginMonth,string endYear,string endMonth,string condition)
		{
			ParameterList pl = PeriodParameters(beginYear, beginMonth, endYear, endMonth);
			string sql = " select sum(A.PersonMoney) as totalMoney,D.userCount, \n" +
				" C.departmentId,C.departmentName,C.OrderStr,C.layer,B.WorkType,E.ParamValueName as TypeName,A.SalaryId,F.OrderId from HR_Salary A WITH(NOLOCK)  \n" +
				" left join System_users B WITH(NOLOCK)  on A.userid =B.userid \n" +
				" left join System_ParamValue E WITH(NOLOCK)  on B.workType = E.ParamValue and E.ParamTypeId =28 \n" +
				" left join System_department C WITH(NOLOCK)  on B.departmentid=C.departmentid \n" +
				" left join HR_SalarySet F WITH(NOLOCK)  on F.SalaryId =A.SalaryId \n" +
				" left join ( \n" +
                  " select count(*) as userCount,g.departmentid,g.worktype from \n" +
				  " (select x.userid,y.worktype,y.departmentid from Hr_salary x,system_users y \n" +
				 " where x.userid=y.userid and x.SYear*100+x.SMonth between @beginYear*100+@beginMonth and @endYear*100+@endMonth \n" + 
				" and y.worktype is not null \n" +
				" group by x.userid,y.worktype,y.departmentid ) g \n" +
                 " group by g.departmentid,g.worktype \n" +
				 " ) D on D.DepartmentId = C.departmentid and B.workType = D.workType \n" +
				" Where A.SYear*100+A.SMonth between @beginYear*100+@beginMonth and @endYear*100+@endMonth \n" +
				" and B.worktype is not null \n";
			if(!condition.Equals(""))
			{
				sql+=condition+"\n";
			}
			sql+=" group by D.userCount,C.departmentId,C.departmentName,C.OrderStr,C.layer,B.WorkType,E.ParamValueName,A.SalaryId,F.OrderId \n" +
				" order by C.OrderStr,B.workType,F.OrderId \n";
			DataTable dt = new DataTable();
			DataSource.Query(sql,pl,dt);
			return dt;
		}

		/// <summary>
		/// Same totals as calDetail but without the department split. userCount is the number of
		/// distinct users per work type across all departments in the period.
		/// </summary>
		public DataTable calTotal(string beginYear,string beginMonth,string endYear,string endMonth,string condition)
		{
			ParameterList pl = PeriodParameters(beginYear, beginMonth, endYear, endMonth);
			string sql = " select sum(A.PersonMoney) as totalMoney,D.userCount, \n" +
				" B.WorkType,E.ParamValueName as TypeName,A.SalaryId,F.OrderId from HR_Salary A WITH(NOLOCK)  \n" +
				" left join System_users B WITH(NOLOCK)  on A.userid =B.userid \n" +
				" left join System_ParamValue E WITH(NOLOCK)  on B.workType = E.ParamValue and E.ParamTypeId =28 \n" +
				" left join HR_SalarySet F WITH(NOLOCK)  on F.SalaryId =A.SalaryId \n" +
				" left join ( \n" +
				" select count(*) as userCount,g.worktype from \n" +
				" (select x.userid,y.worktype from Hr_salary x,system_users y \n" +
				" where x.userid=y.userid and x.SYear*100+x.SMonth between @beginYear*100+@beginMonth and @endYear*100+@endMonth \n" + 
				" and y.worktype is not null \n" +
				" group by x.userid,y.worktype) g \n" +
				" group by g.worktype \n" +
				" ) D on B.workType = D.workType \n" +
				" Where A.SYear*100+A.SMonth between @beginYear*100+@beginMonth and @endYear*100+@endMonth \n" +
				" and B.worktype is not null \n";
			if(!condition.Equals(""))
			{
				sql+=condition+"\n";
			}
			sql+=" group by D.userCount,B.WorkType,E.ParamValueName,A.SalaryId,F.OrderId \n" +
				" order by B.workType,F.OrderId \n";
			DataTable dt = new DataTable();
			DataSource.Query(sql,pl,dt);
			return dt;
		}

		public DataTable calTempToal(string departmentId,string beginYear,string beginMonth,string endYear,string endMonth,string condition)
		{
			ParameterList pl = PeriodParameters(beginYear, beginMonth, endYear, endMonth);
			string departmentIds = InList(pl, "@departmentId", departmentId);
			string sql = " select sum(A.PersonMoney) as totalMoney,D.userCount, \n" +
				" B.WorkType,E.ParamValueName as TypeName,A.SalaryId,F.OrderId from HR_Salary A WITH(NOLOCK)  \n" +
				" left join System_users B WITH(NOLOCK)  on A.userid =B.userid \n" +
				" left join System_ParamValue E on B.workType = E.ParamValue and E.ParamTypeId =28 \n" +
                " left join system_department S on B.departmentid = S.departmentid \n" +
				" left join HR_SalarySet F WITH(NOLOCK)  on F.SalaryId =A.SalaryId \n" +
				" left join ( \n" +
				" select count(*) as userCount,g.worktype from \n" +
				" (select x.userid,y.worktype from Hr_salary x,system_users y \n" +
				" where x.userid=y.userid and x.SYear*100+x.SMonth between @beginYear*100+@beginMonth and @endYear*100+@endMonth \n" + 
				" and y.departmentid in ("+departmentIds+") \n" +
				" and y.worktype is not null \n" +
				" group by x.userid,y.worktype) g \n" +
				" group by g.worktype \n" +
				" ) D on B.workType = D.workType \n" +
				" Where A.SYear*100+A.SMonth between @beginYear*100+@beginMonth and @endYear*100+@endMonth \n" + 
				" and s.departmentid  in ("+departmentIds+") \n" +
				" and B.worktype is not null \n";
			if(!condition.Equals(""))
			{
				sql+=condition+"\n";
			}
			sql+=" group by D.userCount,B.WorkType,E.ParamValueName,A.SalaryId,F.OrderId \n" +
				" order by B.workType,F.OrderId \n";
			DataTable dt = new DataTable();
			DataSource.Query(sql,pl,dt);
			return dt;
		}

		public DataTable getByPayType(string depId,string beginYear,string beginMonth,string endYear,string endMonth,string salarys)
		{
            ParameterList pl = PeriodParameters(beginYear, beginMonth, endYear, endMonth);
            // count(*) counts salary rows, not users, so one user paid in three months of the
            // range adds 3. paytype is derived the same way as in batch.
            string sql = " select sum(x.personmoney) as ToTalMoney,count(*) as userCount,x.paytype,x.salaryId,x.orderId from ( \n" +
                    " select a.userid,d.departmentid,d.fatherdepartmentid,d.departmentName,a.personmoney,g.salaryId, case when (b.bankcode is null or b.bankcode='') then 2 else isNull(f.paytype,1) end as paytype,g.orderId \n" +
                    " from HR_Salary A WITH(NOLOCK)  \n" +
					" left join system_users b WITH(NOLOCK)  on a.userid =b.userid \n" +
                    " left join system_department d WITH(NOLOCK)  on b.departmentid = d.departmentid \n" +
					" left join HR_SalaryPayRelation f WITH(NOLOCK)  on a.syear=f.syear and a.smonth = f.smonth and a.userid=f.userid \n" +
					" left join hr_salaryset g WITH(NOLOCK)  on a.salaryid=g.salaryId \n" +
					" Where b.isdifficulty in (1,2,3) and A.SYear*100+A.SMonth between @beginYear*100+@beginMonth and @endYear*100+@endMonth \n" +
                    " and d.departmentId = @depId \n";
            // The parameter can be added after the SQL text is built because it is bound only when
            // Query runs.
            pl.addParameter("@depId", SqlDbType.BigInt, 0, depId);
			// An empty salarys string means every salary item. A comma list restricts the items
			// through @salaryId0, @salaryId1 and so on. A null value throws.
			if(!salarys.Equals(""))
			{
				sql += " and g.salaryid in ("+InList(pl, "@salaryId", salarys)+") \n";
			}
            sql += " ) x \n" +
                   " group by x.paytype,x.salaryId,x.fatherdepartmentid,x.departmentName,x.orderId \n" +
                   " order by x.paytype,x.orderId \n";
			DataTable dt = new DataTable();
			DataSource.Query(sql,pl,dt);
			return dt;
		}

        //一级部门的子部门
        public DataTable getByPayTypeTempToal(string departmentId, string beginYear, string beginMonth, string endYear, string endMonth, string salarys)
        {
            // Sums over every listed department but groups only by pay type and salary item, so
            // the departments merge into one total per pair. departmentName is selected inside but
            // not grouped or returned.
            ParameterList pl = PeriodParameters(beginYear, beginMonth, endYear, endMonth);
            string sql = " select sum(x.personmoney) as ToTalMoney,count(*) as userCount,x.paytype,x.salaryId,x.orderId from ( \n" +
                    " select a.userid,d.departmentid,d.fatherdepartmentid,a.personmoney,g.salaryId, case when (b.bankcode is null or b.bankcode='') then 2 else isNull(f.paytype,1) end as paytype,e.departmentName ,g.orderId \n" +
                    " from HR_Salary A WITH(NOLOCK)  \n" +
					" left join system_users b WITH(NOLOCK)  on a.userid =b.userid \n" +
                    " left join system_department d WITH(NOLOCK)  on b.departmentid = d.departmentid \n" +
                    " left join system_department e WITH(NOLOCK)  on d.fatherdepartmentid = e.departmentid \n" +
					" left join HR_SalaryPayRelation f WITH(NOLOCK)  on a.syear=f.syear and a.smonth = f.smonth and a.userid=f.userid \n" +
					" left join hr_salaryset g WITH(NOLOCK)  on a.salaryid=g.salaryId \n" +
					" Where b.isdifficulty in (1,2,3) and A.SYear*100+A.SMonth between @beginYear*100+@beginMonth and @endYear*100+@endMonth \n" +
                    " and d.departmentid in (" + InList(pl, "@departmentId", departmentId) + ") \n";
            if (!salarys.Equals(""))
			{
				sql += " and g.salaryid in ("+InList(pl, "@salaryId", salarys)+") \n";
			}
			sql += " ) x \n" +
				" group by x.paytype,x.salaryId,x.orderId \n" +
				" order by x.paytype,x.orderId \n";
			DataTable dt = new DataTable();
			DataSource.Query(sql,pl,dt);
			return dt;

		}

		/// <summary>
		/// Same pay-type totals over every department in the period, with no department filter. It
		/// keeps only the isdifficulty 1 to 3 user filter and the optional salary item list.
		/// </summary>
		public DataTable getByPayTypeToal(string beginYear,string beginMonth,string endYear,string endMonth,string salarys)
		{
			ParameterList pl = PeriodParameters(beginYear, beginMonth, endYear, endMonth);
			string sql = " select sum(personmoney) as ToTalMoney ,count(*) as userCount,paytype,salaryId,orderId  \n" +
				" from(select a.personmoney, case when (b.bankcode is null or b.bankcode='') then 2 else isNull(f.paytype,1) end as paytype,g.salaryId,g.orderId from HR_Salary A WITH(NOLOCK)  \n" +
				" left join system_users b WITH(NOLOCK)  on a.userid =b.userid \n" +
				" left join HR_SalaryPayRelation f WITH(NOLOCK)  on a.syear=f.syear and a.smonth = f.smonth and a.userid=f.userid \n" +
				" left join hr_salaryset g WITH(NOLOCK)  on a.salaryid=g.salaryId \n" +
				" Where b.isdifficulty in (1,2,3) and A.SYear*100+A.SMonth between @beginYear*100+@beginMonth and @endYear*100+@endMonth \n";
			if(!salarys.Equals(""))
			{
				sql += " and g.salaryid in ("+InList(pl, "@salaryId", salarys)+") \n";
			}
			sql+=") temp \n";
			sql += " group by paytype,salaryid,orderId \n" +
				" order by paytype,orderId \n";
			DataTable dt = new DataTable();
			DataSource.Query(sql,pl,dt);
			return dt;
		}

        //工资部门工资人数统计
        public DataTable DepartmentBusinessCount(Hashtable ht)
        {
            // Follows the same pattern as SalaryMonthCount but runs
            // HR_Salary_Report_DepartmentBusiness.
            DataTable dt = new DataTable();
            try
            {
                ParameterList pl = PublicFunction.Hashtable2Pl(ht);
                pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                DataSource.RunProc("HR_Salary_Report_DepartmentBusiness", pl, dt);
                pl.clareParameters();
                return dt;
            }
            catch
            {
                return dt;
            }
        }

        //工资统计表
        public DataSet UserSalaryDeptSum(Hashtable ht)
        {
            // Fills a DataSet instead of a DataTable from Salary_UserDeptSalarySum. On any
            // exception it returns the set as it stands.
            DataSet ds = new DataSet();
            try
            {
                ParameterList pl = PublicFunction.Hashtable2Pl(ht);
                pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                DataSource.RunProc("[Salary_UserDeptSalarySum]", pl, ds);
                pl.clareParameters();
                return ds;
            }
            catch
            {
                return ds;
            }
        }
	}
}
