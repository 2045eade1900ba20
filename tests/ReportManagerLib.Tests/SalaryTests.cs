/*
 * Tests Salary's payroll reports against a small March 2024 payroll inserted on top of the
 * ReportTest seed, sometimes with an extra April row. Each test runs these inserts, calls one
 * report and compares columns through Col. Several reports limit themselves to user 1's
 * departments and so leave out user 13's 3000 in department 4, but calTotal, calDetail and
 * getByPayTypeToal include it. The expected pay types are 3 for user 11, from its
 * HR_SalaryPayRelation row; 1 for user 13, whose bank code is 6333; and 2 for user 12, whose bank
 * code is empty.
 */
using System.Collections;
using System.Linq;
using System.Data;
using Xunit;

namespace ReportManagerLib.Tests
{
    public class SalaryTests : ReportTest
    {
        // 2024 年 3 月：张三(物业部) 基本工资 5000、加班费 300，李四(保安队) 4000，王五(财务部，临时工) 3000；张三 2023 年 12 月 4800
        private const string Salaries = @"insert into HR_SalarySet(SalaryID,SalaryName,OrderID) values (1,'基本工资',2),(2,'加班费',1),(3,'奖金',3)
insert into HR_Salary(ID,UserID,DepartmentID,SYear,SMonth,SalaryID,PersonMoney) values
(1,11,2,2024,3,1,5000),(2,11,2,2024,3,2,300),(3,12,3,2024,3,1,4000),(4,13,4,2024,3,1,3000),(5,11,2,2023,12,1,4800)
insert into HR_SalaryPayRelation(SYear,SMonth,UserID,PayType,IsPay) values (2024,3,11,3,1)";

        private readonly Salary salary = new Salary();

        [Fact]
        public void ChildDepartmentIds()
        {
            // Unlike HrReport.getChild, which returns 3 then 2 for the same department, the parent
            // comes first here.
            Assert.Equal(new[] { "2", "3" }, Col(salary.getChild("2"), "departmentid"));
        }

        [Fact]
        public void BatchListsTheMonthForTheUsersDepartments()
        {
            Run(Salaries);
            // User 11 has two March items and gets pay type 3 from HR_SalaryPayRelation. User 12
            // has no relation row and an empty BankCode, which gives 2. User 13's department 4 is
            // excluded. departmentName is the parent's name: 总部 above department 2 and 物业部 above
            // department 3.
            DataTable dt = salary.batch("0", "", "0", "0", "", "0", "", "2024", "3", null);
            Assert.Equal(new[] { "张三", "张三", "李四" }, Col(dt, "UserName"));
            Assert.Equal(new[] { "3", "3", "2" }, Col(dt, "paytype"));
            Assert.Equal(new[] { "保安员", "保安员", "保安员" }, Col(dt, "PostName"));
            Assert.Equal(new[] { "总部", "总部", "物业部" }, Col(dt, "departmentName"));
            // With "3" as the sixth argument, only user 11's rows, the pay type 3 ones, remain.
            Assert.Equal(new[] { "张三", "张三" }, Col(salary.batch("0", "", "0", "0", "", "3", "", "2024", "3", null), "UserName"));
            // 部门、人员的列表
            Assert.Equal(new[] { "张三", "张三", "李四" }, Col(salary.batch("2,3", "11,12", "0", "0", "1", "0", "1", "2024", "3", null), "UserName"));
        }

        // 张三 4 月另有 5100；王五的财务部不归用户 1 管
        private const string April = "\ninsert into HR_Salary(ID,UserID,DepartmentID,SYear,SMonth,SalaryID,PersonMoney) values (6,11,2,2024,4,1,5100)";

        [Fact]
        public void SalaryMonthCountKeepsToTheUsersDepartments()
        {
            Run(Salaries + April);
            // In March, user 11's 5000 + 300 and user 12's 4000 make 9300 for 2 people, with user
            // 13's 3000 excluded by department. April holds only user 11's 5100. The 2023 row
            // falls outside the year.
            DataTable dt = salary.SalaryMonthCount(new Hashtable { { "Year", "2024" } });
            Assert.Equal(new[] { "3", "4" }, Col(dt, "SMonth"));
            Assert.Equal(new[] { "2", "1" }, Col(dt, "UserCount"));
            Assert.Equal(new[] { "9300", "5100" }, Col(dt, "TotalMoney"));
        }

        [Fact]
        public void SalaryMonthCountByWorkType()
        {
            Run(Salaries + April);
            DataTable dt = salary.SalaryMonthCountByType(new Hashtable { { "Year", "2024" } });
            // Users 11 and 12 both have WorkType 1, the 正式工 value, so each month gives a single
            // type row.
            Assert.Equal(new[] { "正式工", "正式工" }, Col(dt, "TypeName"));
            Assert.Equal(new[] { "9300", "5100" }, Col(dt, "TotalMoney"));
        }

        [Fact]
        public void YearBusinessByMonth()
        {
            Run(Salaries + April);
            DataTable dt = salary.YearBusiness(new Hashtable { { "Year", "2024" } });
            // Both users have Business 1, the 住宅 value, and the counts are again 2 in March and 1
            // in April.
            Assert.Equal(new[] { "住宅", "住宅" }, Col(dt, "BusinessName"));
            Assert.Equal(new[] { "2", "1" }, Col(dt, "UserCount"));
        }

        [Fact]
        public void DepartmentBusinessCountPerSalaryDepartment()
        {
            Run(Salaries);
            // Departments 2 and 3 share SalaryDepartmentID 2 (物业部), so both users fall into one
            // row of 9300. Department 4 has no salary department and is outside user 1's rights.
            DataTable dt = salary.DepartmentBusinessCount(new Hashtable { { "Year", "2024" }, { "Month", "3" } });
            Assert.Equal(new[] { "物业部" }, Col(dt, "SalaryDepartmentName"));
            Assert.Equal(new[] { "2" }, Col(dt, "UserCount"));
            Assert.Equal(new[] { "9300" }, Col(dt, "TotalMoney"));
        }

        [Fact]
        public void UserSalaryDeptSumGivesDepartmentsThenTotals()
        {
            Run(Salaries);
            DataSet ds = salary.UserSalaryDeptSum(new Hashtable { { "Year", "2024" }, { "Month", "3" } });
            // Tables[0] has one row per department and item, with 加班费 ahead of 基本工资 as their
            // OrderID 1 and 2 give. Tables[1] totals each item: 300 from one user, and 5000 + 4000
            // = 9000 from two.
            Assert.Equal(new[] { "物业部", "物业部", "保安队" }, Col(ds.Tables[0], "DepartmentName"));
            Assert.Equal(new[] { "300", "5000", "4000" }, Col(ds.Tables[0], "TotalMoney"));
            Assert.Equal(new[] { "加班费", "基本工资" }, Col(ds.Tables[1], "SalaryName"));
            Assert.Equal(new[] { "300", "9000" }, Col(ds.Tables[1], "TotalMoney"));
            Assert.Equal(new[] { "1", "2" }, Col(ds.Tables[1], "UserCount"));
        }

        [Fact]
        public void FindSalaryOrdersTheItems()
        {
            Run(Salaries);
            // SalaryID 2 (加班费) comes first because its OrderID is 1, while 基本工资 has OrderID 2.
            Assert.Equal(new[] { "加班费", "基本工资" }, Col(salary.findSalary(" and SalaryID in (1,2)"), "SalaryName"));
        }

        [Fact]
        public void SalaryByWorkTypeInTotalByDepartmentAndForSomeDepartments()
        {
            Run(Salaries);
            // These totals by item and work type include user 13's 3000 from department 4.
            // userCount is 2 on the 300 row even though only user 11 has that item, which matches
            // the two 正式工 users, 11 and 12.
            DataTable dt = salary.calTotal("2024", "1", "2024", "12", "");
            Assert.Equal(new[] { "300", "9000", "3000" }, Col(dt, "totalMoney"));
            Assert.Equal(new[] { "2", "1", "1" }, Col(dt, "SalaryId"));
            Assert.Equal(new[] { "2", "2", "1" }, Col(dt, "userCount"));
            Assert.Equal(new[] { "正式工", "正式工", "临时工" }, Col(dt, "TypeName"));

            // One row per department and item, with 财务部 included: user 11's 300 and 5000 in 物业部,
            // user 12's 4000 and user 13's 3000, one person each.
            dt = salary.calDetail("2024", "1", "2024", "12", "");
            Assert.Equal(new[] { "物业部", "物业部", "保安队", "财务部" }, Col(dt, "departmentName"));
            Assert.Equal(new[] { "300", "5000", "4000", "3000" }, Col(dt, "totalMoney"));
            Assert.Equal(new[] { "1", "1", "1", "1" }, Col(dt, "userCount"));

            // Limited to departments 2 and 3, user 13's 3000 drops out and userCount is again 2 on
            // both rows.
            dt = salary.calTempToal("2,3", "2024", "1", "2024", "12", "");
            Assert.Equal(new[] { "300", "9000" }, Col(dt, "totalMoney"));
            // The cross-year period checked next, 2023-11 to 2024-02, must include December 2023's
            // 4800 and nothing from March 2024. A test on the month alone, between 11 and 2, would
            // match no month at all.
            Assert.Equal(new[] { "2", "2" }, Col(dt, "userCount"));
            // 跨年的期间
            Assert.Equal(new[] { "4800" }, Col(salary.calTotal("2023", "11", "2024", "2", ""), "totalMoney"));
        }

        [Fact]
        public void SalaryByPayTypeTakesPayType2ForAnEmptyOrNullBankCode()
        {
            Run(Salaries);
            // For department 2 only user 11 remains, with pay type 3 and one row per item: 300 and
            // 5000.
            DataTable dt = salary.getByPayType("2", "2024", "1", "2024", "12", "");
            Assert.Equal(new[] { "3", "3" }, Col(dt, "paytype"));
            Assert.Equal(new[] { "300", "5000" }, Col(dt, "ToTalMoney"));

            dt = salary.getByPayTypeTempToal("2,3", "2024", "1", "2024", "12", "");
            // Adding department 3 brings in user 12's 4000 under pay type 2, which follows from
            // the empty BankCode.
            Assert.Equal(new[] { "2", "3", "3" }, Col(dt, "paytype"));
            Assert.Equal(new[] { "4000", "300", "5000" }, Col(dt, "ToTalMoney"));

            // With the last argument "1", each total is the SalaryID 1 amount and includes user 13
            // from department 4. That gives 3000 under pay type 1, 4000 under 2 and 5000 under 3,
            // and leaves out item 2's 300.
            dt = salary.getByPayTypeToal("2024", "1", "2024", "12", "1");
            Assert.Equal(new[] { "1", "2", "3" }, Col(dt, "paytype"));
            Assert.Equal(new[] { "3000", "4000", "5000" }, Col(dt, "ToTalMoney"));
            Assert.Equal(new[] { "1", "1", "1" }, Col(dt, "userCount"));
            // 没有银行卡号 (NULL) 的王五
            Run("update System_Users set BankCode=NULL where UserID=13");
            // Once BankCode is NULL, user 13 moves to pay type 2, so no pay type 1 row is left.
            Assert.Equal(new[] { "2", "3" }, Col(salary.getByPayTypeToal("2024", "1", "2024", "12", "1"), "paytype"));
        }
    }
}
