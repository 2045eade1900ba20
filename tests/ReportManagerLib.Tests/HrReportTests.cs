/*
 * Tests HrReport's queries against rows that each test inserts on top of the seed from ReportTest.
 * The queries cover staff change lists, out-of-office and attendance-exception forms with their
 * approval state, leave sums, welfare and assessment records, monthly head counts, in and out
 * lists, and insurance and certificate lists. Each test calls Run to add its rows, calls one or
 * more report methods, and compares columns read through Col, so NULL shows as "" and decimals as
 * "1.5". Many expectations turn on session user 1 having no right to department 4, so user 13
 * drops out. The insurance tests limit departments through Session["ManageDepartmentsID"] instead.
 * Paged calls expect only the rows of the requested page, plus a TotalCount of all rows.
 */
using System.Linq;
using System.Collections;
using System.Data;
using Xunit;

namespace ReportManagerLib.Tests
{
    public class HrReportTests : ReportTest
    {
        // 外出单 100 (张三、李四、王五)、101 (张三，审批中)；102 是病假，103 已驳回
        private const string OutForms = @"insert into BPM_请假单(TaskID,[请假人Account],请休假类别ID,请休假类别,开始日期,结束日期,请假天数,请休假原因) values
(100,'zhangsan,lisi,wangwu',1,'外出','2024-03-04','2024-03-05','1.5','客户回访'),(101,'zhangsan',1,'外出','2024-03-10','2024-03-11','2','送文件'),
(102,'lisi',2,'病假','2024-03-01','2024-03-01','1','感冒'),(103,'lisi',1,'外出','2024-03-20','2024-03-20','1','作废')
insert into BPMInstTasks(TaskID,State,OwnerAccount,CreateAt,FinishAt) values
(100,'Approved','zhangsan','2024-3-1 9:30','2024-3-2'),(101,'Running','zhangsan','2024-3-9',NULL),(102,'Approved','lisi','2024-2-28','2024-2-28'),(103,'Rejected','lisi','2024-3-19','2024-3-19')
insert into BPMInstProcSteps(StepID,TaskID,NodeName,HandlerAccount) values (1,100,'结束','admin')";

        private readonly HrReport report = new HrReport();

        [Fact]
        public void EngageNoChangeListsTransfersIntoOrOutOfTheUsersDepartments()
        {
            // Change 6 moves user 13 from department 4 to department 4, and user 1 has no right to
            // either, so it must not appear. Changes 2 (2 to 3) and 3 (4 to 3) touch department 3
            // and do appear. Changes 1 and 4 have no EngageNo and are not expected either.
            Run(Changes + "\ninsert into HR_ChangeDetail(ID,UserId,TypeId,EngageNo,ForceDate,NowDep,NewDep) values (6,13,3,'E03','2024-3-8',4,4)");
            DataTable dt = report.getEngageNoChange(null);
            Assert.Equal(new[] { "E01", "E02" }, Col(dt, "EngageNo"));
            Assert.Equal(new[] { "张三", "王五" }, Col(dt, "UserName"));
            // ForceDate was inserted as text like '2024-3-5' and is expected back as yyyy-MM-dd.
            Assert.Equal(new[] { "2024-03-05", "2024-04-01" }, Col(dt, "ForceDate"));
            // User 11 still belongs to department 2, so this full name must be the one of
            // department 3, the NewDep of change 2.
            Assert.Equal("总部-物业部-保安队", dt.Rows[0]["DepartmentName"]);
        }

        [Fact]
        public void OutRecordGivesOneRowPerPersonOfTheForm()
        {
            // Form 100 names three accounts in one comma list, but only zhangsan and lisi are
            // expected because wangwu is in department 4. Form 101 counts even though its task is
            // still Running. Form 102 is type 2 sick leave and form 103 was Rejected, which leaves
            // 3 rows.
            Run(OutForms);
            DataTable dt = report.getOutRecord(null);
            Assert.Equal(3, dt.Rows.Count);
            // The order of the two rows split from form 100 is not fixed, so both sides are sorted
            // before they are compared.
            Assert.Equal(new[] { "李四", "张三" }.OrderBy(x => x), Col(dt, "OutName").Take(2).OrderBy(x => x));
            Assert.Equal(new[] { "2024-03-04～2024-03-05", "2024-03-04～2024-03-05", "2024-03-10～2024-03-11" }, Col(dt, "OutDate"));
            // Approved gives 已通过 and Running gives 审批中, following the State of each form's
            // BPMInstTasks row.
            Assert.Equal(new[] { "已通过", "已通过", "审批中" }, Col(dt, "StateName"));
            Assert.Equal(new[] { "1.5", "1.5", "2" }, Col(dt, "OutDays"));
            // Form 100's checker is the admin handler of its 结束 step, shown by user name. Form 101
            // has no step row and a NULL FinishAt, so both its checker and its FinishDate are
            // empty.
            Assert.Equal(new[] { "管理员", "管理员", "" }, Col(dt, "CheckUserName"));
            Assert.Equal(new[] { "2024-03-02", "2024-03-02", "" }, Col(dt, "FinishDate"));

            // With two rows a page, page 2 spans row numbers (2-1)*2+1 = 3 to 2*2 = 4, so only the
            // third row (form 101) comes back. TotalCount still counts all 3.
            DataTable page = report.getOutRecord(null, 2, 2);
            Assert.Equal(new[] { "张三" }, Col(page, "OutName"));
            Assert.Equal(new[] { "2024-03-10～2024-03-11" }, Col(page, "OutDate"));
            Assert.Equal(new[] { "3" }, Col(page, "TotalCount"));

            // The condition is a SQL fragment on alias a. Only form 101 starts on or after
            // 2024-03-05, since form 100 starts on 03-04.
            Assert.Equal(new[] { "张三" }, Col(report.getOutRecord(" and a.开始日期>='2024-03-05'"), "OutName"));
        }

        [Fact]
        public void OutRecordSumAddsASubtotalPerSalaryDepartment()
        {
            Run(OutForms);
            // User 11 in department 2 has 1.5 days from form 100 plus 2 from the still-running
            // form 101, making 3.5. User 12 in department 3 has 1.5. The 小计 row adds these to 5
            // days and 2 people.
            DataTable dt = report.getOutRecordSum(null);
            Assert.Equal(new[] { "总部-物业部", "总部-物业部-保安队", "小计" }, Col(dt, "DepartmentName"));
            Assert.Equal(new[] { "3.5", "1.5", "5" }, Col(dt, "OutDays"));
            Assert.Equal(new[] { "1", "1", "2" }, Col(dt, "OutUsers"));
            // Departments 2 and 3 both have SalaryDepartmentID 2, so every row, the subtotal
            // included, falls under 物业部.
            Assert.Equal(new[] { "物业部", "物业部", "物业部" }, Col(dt, "SalaryDepartmentName"));
        }

        [Fact]
        public void UnusualRecordTakesTheDetailDatesWhenTheFormHasNone()
        {
            // Form 201 has empty dates and days, so its single detail row supplies 2024-03-06 and
            // 1 day. Form 202 belongs to department 4 and form 203 has no 异常考勤类型ID, so neither is
            // expected.
            Run(@"insert into BPM_请假单(TaskID,[请假人UserID],所在部门ID,请休假类别ID,请休假类别,异常考勤类型ID,开始日期,结束日期,请假天数,请休假原因,ReasonKind) values
(200,'11','2',3,'出勤','4','2024-03-04','2024-03-04','0.5','堵车','1'),(201,'12','3',3,'出勤','4','','','','忘打卡','2'),
(202,'13','4',3,'出勤','4','2024-03-05','2024-03-05','1','x','1'),(203,'11','2',3,'出勤',NULL,'2024-03-07','2024-03-07','1','y','1')
insert into BPM_请假单_明细(TaskID,开始日期,结束日期,请假天数) values (201,'2024-03-06','2024-03-06','1')
insert into BPMInstTasks(TaskID,State,OwnerAccount,CreateAt) values (200,'Approved','zhangsan','2024-3-4'),(201,'Approved','lisi','2024-3-6'),(202,'Approved','wangwu','2024-3-5'),(203,'Approved','zhangsan','2024-3-7')");
            DataTable dt = report.getUnusualRecord(null);
            Assert.Equal(new[] { "李四", "张三" }, Col(dt, "UnusualUserName"));
            Assert.Equal(new[] { "2024-03-06", "2024-03-04" }, Col(dt, "ChangeBeginDate"));
            Assert.Equal(new[] { "1", "0.5" }, Col(dt, "Days"));
            // Type id '4' on both forms maps to 迟到 in HR_WorkCheckType. ReasonKind 2 gives 忘记打卡
            // and ReasonKind 1 gives 个人原因.
            Assert.Equal(new[] { "迟到", "迟到" }, Col(dt, "UnusualType"));
            Assert.Equal(new[] { "忘记打卡", "个人原因" }, Col(dt, "ReasonKindName"));

            // The only row returned is the second of two, which fits page size 1 and page 2: row
            // numbers (2-1)*1+1 to 2*1, that is 2 to 2.
            DataTable page = report.getUnusualRecord(null, 1, 2);
            Assert.Equal(new[] { "张三" }, Col(page, "UnusualUserName"));
            Assert.Equal(new[] { "2" }, Col(page, "TotalCount"));
        }

        [Fact]
        public void ChildDepartmentsDeepestLayerFirst()
        {
            // Department 1 and everything below it, deepest layer first: 保安队 at layer 3, then 物业部
            // and 财务部 at layer 2 in either order, then 总部.
            DataTable dt = report.getChild("1");
            Assert.Equal(new[] { "3", "2", "2", "1" }, Col(dt, "layer"));
            Assert.Equal(new[] { "4", "2" }.OrderBy(x => x), Col(dt, "departmentid").Skip(1).Take(2).OrderBy(x => x));
            Assert.Equal(new[] { "保安队", "3" }, new[] { Col(dt, "departmentName")[0], Col(dt, "fixedpersons")[0] });
            // From department 2 the result is 保安队 (3) and then 物业部 itself (2), again deepest
            // first.
            Assert.Equal(new[] { "3", "2" }, Col(report.getChild("2"), "departmentid"));
            // 0 appears only as the FatherDepartmentID of 总部 and is not a department itself, so
            // the result is empty.
            Assert.Empty(Col(report.getChild("0"), "departmentid"));
        }

        [Fact]
        public void QingjiaSumCountsPeopleOnLeavePerDepartment()
        {
            Run(@"insert into BPM_请假单(TaskID,[请假人UserID],所在部门ID,请休假类别ID,请休假类别,异常考勤类型ID,开始日期,请假天数) values
(300,'11','2',2,'病假',NULL,'2024-03-04','1'),(301,'12','3',2,'病假',NULL,'2024-03-05','2'),(302,'11','2',2,'病假','','2024-03-10','0.5'),
(303,'11','2',2,'病假',NULL,'2024-04-01','1'),(304,'12','3',3,'出勤','4','2024-03-06','1')
insert into BPMInstTasks(TaskID,State) values (300,'Approved'),(301,'Running'),(302,'Approved'),(303,'Approved'),(304,'Approved')");
            // March takes forms 300 and 302 for user 11, giving 1 + 0.5 = 1.5 in 物业部. It also
            // takes form 301 for user 12, giving 2 in 保安队, even though 301 is Running. Form 303
            // falls in April. Form 304 carries 异常考勤类型ID '4' and is left out, while form 302, whose
            // value is an empty string, counts like the NULL rows.
            DataTable dt = report.UserQingjiaSum(new Hashtable { { "BeginDate", "2024-3-1" }, { "EndDate", "2024-3-31" } });
            Assert.Equal(new[] { "总部-物业部", "总部-物业部-保安队" }, Col(dt, "DepartmentName"));
            Assert.Equal(new[] { "1", "1" }, Col(dt, "UserCount"));
            Assert.Equal(new[] { "1.5", "2" }, Col(dt, "Days"));
        }

        [Fact]
        public void WelfareAndRewardRecordsOfTheMonth()
        {
            Run(@"insert into HR_UserWelfareGoodIdea(ID,UserID,MeetingDate,ItemType,Content,Money) values
(1,11,'2024-3-4','福利','生日蛋糕',100),(2,13,'2024-3-11','奖励','合理化建议',500),(3,12,'2024-4-1','福利','月饼',50)");
            // Only records 1 and 2 fall in March. Record 2 belongs to user 13 in department 4 and
            // is still expected, so this list is not limited to user 1's departments.
            DataTable dt = report.UserWelfareGoodIdea(new Hashtable { { "BeginDate", "2024-3-1" }, { "EndDate", "2024-3-31" } });
            Assert.Equal(new[] { "张三", "王五" }, Col(dt, "UserName"));
            Assert.Equal(new[] { "2024-03-04", "2024-03-11" }, Col(dt, "MeetingDate"));
            Assert.Equal(new[] { "福利", "奖励" }, Col(dt, "ItemType"));
        }

        [Fact]
        public void ReduceAssessKeepsToTheOperatorsDepartments()
        {
            Run(@"insert into HR_UserReduceAssess(ID,UserID,AssessDate,Score,Reason) values
(1,11,'2024-3-4',2,'迟到'),(2,13,'2024-3-5',1,'早退'),(3,12,'2024-3-6',3,'旷工')");
            // With no filter, only record 2 is left out, because it belongs to user 13 in
            // department 4.
            DataTable dt = report.UserReduceAssess(new Hashtable());
            Assert.Equal(new[] { "张三", "李四" }, Col(dt, "UserName"));
            Assert.Equal(new[] { "迟到", "旷工" }, Col(dt, "Reason"));
            // From 2024-3-5 on, record 2 (dated that day) is excluded by department, so only
            // record 3 remains.
            Assert.Equal(new[] { "2024-03-06" }, Col(report.UserReduceAssess(new Hashtable { { "BeginDate", "2024-3-5" } }), "AssessDate"));
            // User 2 has no System_UserDepartmentRight rows, so the result is empty. The next
            // test's constructor sets UserID back to 1.
            Session["UserID"] = 2;
            Assert.Empty(Col(report.UserReduceAssess(new Hashtable()), "UserName"));
        }

        [Fact]
        public void MonthHeadCountsCompareDatesAsDates()
        {
            Run(Changes + @"
insert into System_Users(UserID,UserName,DepartmentID,IsDifficulty,WorkDate,Children,FixedPers) values
(15,'钱七',2,3,'2019-1-1','2024-3-15',1),(16,'孙八',2,3,'2019-1-1','2024-2-20',1)");
            // 张三，以及 3 月 15 日才离开的钱七；赵六 3 月 10 日才来
            Assert.Equal("2", report.preMonthUsers("2", "2024", "3"));
            // Into department 3 in March come change 1 (3-2) and change 2 (3-5); change 3 is dated
            // 4-1. Out of department 2 go change 2 (3-5) and change 4 (3-20). Without leading
            // zeros, '2024-3-20' sorts before '2024-3-5' as text, so these counts only hold if the
            // values are compared as dates.
            Assert.Equal("2", report.countInPers("3", "2024", "3"));
            Assert.Equal("2", report.countOutPers("2", "2024", "3"));
            // No change falls in May, and the count still comes back as the text "0" rather than
            // empty.
            Assert.Equal("0", report.countInPers("3", "2024", "5"));
        }

        [Fact]
        public void UserInOutListsOutsThenInsByDepartmentOrder()
        {
            Run(Changes);
            // Both conditions cut off change 3 (4-1). The outs are change 2 leaving department 2
            // and the resignation in change 4. The ins are change 2 entering department 3 and the
            // entry in change 1, with department 2 rows before department 3.
            DataTable dt = report.getUserInOut(" and a.ForceDate<'2024-4-1'", " and a.ForceDate<'2024-4-1'");
            Assert.Equal(new[] { "调出", "辞职", "调入", "新进" }, Col(dt, "type"));
            Assert.Equal(new[] { "张三", "赵六", "张三", "李四" }, Col(dt, "userName"));
            Assert.Equal(new[] { "2", "2", "3", "3" }, Col(dt, "departmentId"));
            // In the call that follows, the second argument limits the outs to dates before 3-10,
            // which drops the resignation. The missing first condition lets change 3, user 13
            // entering department 3 in April, back into the list.
            Assert.Equal(new[] { "总部", "总部", "总部", "总部" }, Col(dt, "dAncestorName"));
            // 只给调出的条件
            Assert.Equal(new[] { "张三", "王五", "张三", "李四" }, Col(report.getUserInOut(null, " and a.ForceDate<'2024-3-10'"), "userName"));
        }

        [Fact]
        public void UserInAndUserOutOfOneDepartment()
        {
            Run(Changes);
            // Department 3 receives user 13 (4-1), user 11 (3-5) and user 12 (3-2), newest first,
            // with dates written as yyyy.MM.dd. User 13 came from department 4 and is listed all
            // the same.
            DataTable dtIn = report.getUserIn("3", null);
            Assert.Equal(new[] { "王五", "张三", "李四" }, Col(dtIn, "userName"));
            Assert.Equal(new[] { "调入", "调入", "新进" }, Col(dtIn, "type"));
            Assert.Equal(new[] { "2024.04.01", "2024.03.05", "2024.03.02" }, Col(dtIn, "responseDate"));
            // Out of department 2 go the transfer of user 11 on 3-5 and the resignation of user 14
            // on 3-20.
            DataTable dtOut = report.getUserOut("2", null);
            Assert.Equal(new[] { "调出", "辞职" }, Col(dtOut, "type"));
            Assert.Equal(new[] { "2024.03.05", "2024.03.20" }, Col(dtOut, "responseDate"));
        }

        [Fact]
        public void ChangeRecordsAllDismissalsAndTransfers()
        {
            Run(Changes);
            // IDs 1, 2, 4, 3 follow their ForceDates 3-2, 3-5, 3-20 and 4-1.
            Assert.Equal(new[] { "1", "2", "4", "3" }, Col(report.get15(null), "ID"));
            Assert.Equal(new[] { "保安队" }, Col(report.get15("2"), "departmentName"));
            // Only change 4 is expected here: the resignation with TypeId 4 and IsCancleWorkNo 1.
            Assert.Equal(new[] { "4" }, Col(report.get4(null), "ID"));
            // The two transfers, changes 2 and 3, show their NowDep names 物业部 (2) and 财务部 (4) and
            // their shared NewDep name 保安队 (3).
            DataTable dt = report.get3(null);
            Assert.Equal(new[] { "物业部", "财务部" }, Col(dt, "nowDepName"));
            Assert.Equal(new[] { "保安队", "保安队" }, Col(dt, "newDepName"));
            Assert.Empty(Col(report.get3("1"), "ID"));
        }

        /// <summary>
        /// Record 1 points to record 2 through LinkID. It is the only record with a LinkID or an
        /// OutDate.
        /// </summary>
        private const string Insurance = @"insert into hr_insurance(ID,UserID,InsuranceType,InsuranceInfo,LinkID,EndDate,OutDate,Remark,RegisterTime) values
(1,11,1,1,2,'2024-01-31','2024-02-01','过渡款','2024-1-1'),(2,11,1,2,NULL,'2024-06-30',NULL,'已停','2024-1-2'),(3,13,1,1,NULL,'2024-02-29',NULL,'过渡款','2024-1-3'),
(4,12,2,1,NULL,'2024-01-31',NULL,'物业费','2024-1-4'),(5,12,2,2,NULL,'2024-05-31',NULL,'已交','2024-1-5'),(6,11,2,1,NULL,'2024-02-29',NULL,'物业费','2024-1-6')
insert into System_ParamValue(ParamValueID,ParamTypeID,ParamValue,ParamValueName) values (10,10405008,2,'停保'),(11,10400503,1,'过渡款'),(12,10400503,2,'物业')";

        [Fact]
        public void PrivadeCashKeepsToTheManagedDepartments()
        {
            Run(Insurance);
            // Without Session["ManageDepartmentsID"], all three type 1 records come back,
            // including user 13's in department 4.
            Assert.Equal(new[] { "张三", "张三", "王五" }, Col(report.getPrivadeCash("0", "0", "", "", "", "", ""), "UserName"));
            // Limited to departments 2 and 3, only user 11's records 1 and 2 remain.
            Session["ManageDepartmentsID"] = "2,3";
            DataTable dt = report.getPrivadeCash("0", "0", "", "", "", "", "");
            // Each row's BeginDate is its own EndDate, and its EndDate is the linked record's
            // EndDate. Record 1 thus shows 2024-01-31 to 2024-06-30 with 已停 from record 2. Record
            // 2 has no link, so its EndDate is empty.
            Assert.Equal(new[] { "2024-01-31", "2024-06-30" }, Col(dt, "BeginDate"));
            Assert.Equal(new[] { "2024-06-30", "" }, Col(dt, "EndDate"));
            Assert.Equal(new[] { "已停", "已停" }, Col(dt, "Remark"));
            // A start of 2024-3-1 drops record 1, whose BeginDate of 2024-01-31 is earlier.
            Assert.Equal(new[] { "2024-06-30" }, Col(report.getPrivadeCash("0", "0", "2024-3-1", "", "", "", ""), "BeginDate"));
            // The update doubles the quote inside the SQL text, while the filter receives the
            // plain name with one quote and must still match both rows.
            Run("update System_Users set UserName='O''Neil' where UserID=11");
            Assert.Equal(new[] { "O'Neil", "O'Neil" }, Col(report.getPrivadeCash("0", "0", "", "", "", "O'Neil", ""), "UserName"));
        }

        [Fact]
        public void InsuranceInfoJoinsTheLinkedRecord()
        {
            Run(Insurance);
            Session["ManageDepartmentsID"] = "2,3";
            // For departments 2 and 3 the test expects three rows: two for user 11 and one for
            // user 12.
            Assert.Equal(new[] { "张三", "张三", "李四" }, Col(report.getInsuranceInfo(null), "UserName"));
            // Of user 11's type 1 records only record 1 is expected. Its Remark joins 停保 with 已停
            // from linked record 2, whose InsuranceInfo of 2 equals the 停保 row's ParamValue. Its
            // EndDate is record 1's OutDate, 2024-02-01.
            DataTable dt = report.getInsuranceInfo(" and A.insuranceType=1");
            Assert.Equal(new[] { "停保已停" }, Col(dt, "Remark"));
            Assert.Equal(new[] { "过渡款" }, Col(dt, "insuranceTypeName"));
            Assert.Equal(new[] { "2024-02-01" }, Col(dt, "EndDate"));
            // User 11 has WorkType 1, which is the ParamValue of the 正式工 row.
            Assert.Equal(new[] { "正式工" }, Col(report.getInsuranceInfo(" and A.insuranceType=1", "2024-12-31"), "WorkTypeName"));
        }

        [Fact]
        public void PublicCashAndItsPages()
        {
            Run(Insurance);
            Session["ManageDepartmentsID"] = "2,3";
            // The type 2 records give one row per user. User 11's row comes from record 6 and has
            // no EndDate. User 12's row shows 2024-05-31 and 已交, the EndDate and Remark of record
            // 5.
            DataTable dt = report.getPublicCash("0", "0", "", "", "", "", null, "", "");
            Assert.Equal(new[] { "张三", "李四" }, Col(dt, "UserName"));
            Assert.Equal(new[] { "", "2024-05-31" }, Col(dt, "EndDate"));
            Assert.Equal(new[] { "物业费", "已交" }, Col(dt, "Remark"));
            // With "1" as the seventh argument, only user 11's row remains.
            Assert.Equal(new[] { "张三" }, Col(report.getPublicCash("0", "0", "", "", "", "", "1", "", ""), "UserName"));
            // A first argument of "3" keeps department 3, which holds only user 12.
            Assert.Equal(new[] { "李四" }, Col(report.getPublicCash("3", "0", "", "", "", "", null, "", ""), "UserName"));

            // Records 4 and 6 match. At one row a page, page 2 holds the second of them (user 12),
            // and TotalCount is 2.
            DataTable page = report.Query(" and A.insuranceType=2 and A.InsuranceInfo=1", 1, 2);
            Assert.Equal(new[] { "李四" }, Col(page, "UserName"));
            Assert.Equal(new[] { "2" }, Col(page, "TotalCount"));
            Run("update System_Users set UserName='O''Neil' where UserID=12");
            Assert.Equal(new[] { "O'Neil" }, Col(report.getPublicCash("0", "0", "", "", "", "O'Neil", null, "", ""), "UserName"));
        }

        [Fact]
        public void CertificatesByValidDateAndByCondition()
        {
            Run(Changes + @"
insert into HR_ChangeDetail(ID,UserId,TypeId,ForceDate) values (5,12,4,'2024-6-1')
insert into hr_certificate(ID,UserID,CertificateType,CertificateName,CertificateNo,TransferDate,ValidDate) values
(1,11,'20','21','C1','2023-1-1','2024-06-30'),(2,12,'20','21','C2','2023-1-1','2025-06-30'),(3,13,'20','21','C3','2022-1-1','2023-12-31')
insert into System_ParamValue(ParamValueID,ParamTypeID,FatherParamTypeID,ParamValue,ParamValueName) values (20,10405010,NULL,20,'上岗证'),(21,10400537,20,21,'保安员证')");
            // Only C1 has a ValidDate inside 2024: C2 runs to 2025 and C3 ended in 2023.
            DataTable dt = report.getCertificate("0", "0", null, "2024-1-1", "2024-12-31", "");
            Assert.Equal(new[] { "C1" }, Col(dt, "CertificateNo"));
            Assert.Equal(new[] { "2024-06-30" }, Col(dt, "ValidDate"));
            Run("update hr_certificate set CertificateName='St John''s' where ID=2");
            // With empty dates and a name fragment containing a quote, C2 is still found, even
            // though change 5 records its user as having resigned.
            Assert.Equal(new[] { "C2" }, Col(report.getCertificate("0", "0", null, "", "", "John's"), "CertificateNo"));

            dt = report.getCertificate(" and a.UserID=11");
            // CertificateName '21' and CertificateType '20' come back as the ParamValueName of
            // rows 21 and 20.
            Assert.Equal(new[] { "保安员证" }, Col(dt, "CertificateName"));
            Assert.Equal(new[] { "上岗证" }, Col(dt, "CertificateTypeName"));
            // 到 EndDate 为止最后一次变动是离职的 (李四) 不在其中
            Assert.Equal(new[] { "C1", "C3" }, Col(report.getCertificate(null, "2024-12-31"), "CertificateNo"));
        }
    }
}
