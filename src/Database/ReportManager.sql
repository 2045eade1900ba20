-- 报表所读的表、视图和存储过程 (SQL Server)
CREATE TABLE System_Department (
    DepartmentID int NOT NULL PRIMARY KEY,
    DepartmentName nvarchar(100),
    FatherDepartmentID int,
    Layer int,
    FixedPersons int,
    AncestorID nvarchar(500),   -- 上级部门编号，形如 |1|2|
    AncestorName nvarchar(500),
    OrderStr nvarchar(100),
    OrderID int,
    Status int,
    SalaryDepartmentID int
)
CREATE TABLE System_Users (
    UserID bigint NOT NULL PRIMARY KEY,
    UserName nvarchar(50),
    Account nvarchar(50),
    DepartmentID int,
    Business int,
    Post int,
    PostType int,
    PostTitle nvarchar(50),
    WorkType int,
    SalaryLevel int,
    IsDifficulty int,
    WorkDate datetime,
    Children datetime,
    FixedPers int,
    ResidenceType int,
    Sex int,
    PrivadeCash decimal(18,2),
    PublicCatsh decimal(18,2),
    BankCode nvarchar(50),
    SalaryAccountSet int,
    CertificateName nvarchar(50),
    OrderID int
)
CREATE TABLE System_ParamValue (
    ParamValueID int NOT NULL PRIMARY KEY,
    ParamTypeID int,
    FatherParamTypeID int,
    ParamValue int,
    ParamValueName nvarchar(100),
    OrderID int
)
CREATE TABLE System_UserDepartmentRight (
    UserID bigint NOT NULL,
    DepartmentID int NOT NULL
)
CREATE TABLE HR_ChangeDetail (
    ID bigint NOT NULL PRIMARY KEY,
    UserId bigint,
    TypeId int,                 -- 1 新进 2 3 调动 4 离职 5 复职
    EngageNo nvarchar(50),
    ForceDate datetime,
    NowDep int,
    NewDep int,
    NowDepDate datetime,
    NewDepDate datetime,
    NowPost int,
    NewPost int,
    NowBusiness int,
    NewBusiness int,
    NowSalaryLevel int,
    NewSalaryLevel int,
    IsCancleWorkNo int,
    UserStatus int,
    Summary nvarchar(500),
    SalaryEndDate datetime,
    OperatorDate datetime
)
CREATE TABLE HR_WorkCheckType (
    ID int NOT NULL PRIMARY KEY,
    WorkCheckName nvarchar(50)
)
CREATE TABLE HR_SalarySet (
    SalaryID int NOT NULL PRIMARY KEY,
    SalaryName nvarchar(50),
    OrderID int
)
CREATE TABLE HR_Salary (
    ID bigint NOT NULL PRIMARY KEY,
    UserID bigint,
    DepartmentID int,
    SYear int,
    SMonth int,
    SalaryID int,
    PersonMoney decimal(18,2)
)
CREATE TABLE HR_SalaryPayRelation (
    SYear int,
    SMonth int,
    UserID bigint,
    PayType int,
    IsPay int
)
CREATE TABLE hr_insurance (
    ID bigint NOT NULL PRIMARY KEY,
    UserID bigint,
    InsuranceType int,
    InsuranceInfo int,
    LinkID bigint,
    EndDate datetime,
    OutDate datetime,
    ChargeDate datetime,
    Money decimal(18,2),
    Remark nvarchar(500),
    RegisterTime datetime
)
CREATE TABLE hr_certificate (
    ID bigint NOT NULL PRIMARY KEY,
    UserID bigint,
    CertificateType nvarchar(10),
    CertificateName nvarchar(50),
    CertificateLevel int,
    CertificateNo nvarchar(50),
    TransferDate datetime,
    ValidDate datetime,
    ByDep nvarchar(100),
    ReimburseAmount decimal(18,2),
    Remark nvarchar(500)
)
-- BPM 流程库的表
CREATE TABLE BPM_请假单 (
    TaskID bigint NOT NULL PRIMARY KEY,
    [请假人Account] nvarchar(500),  -- 逗号分隔的账号
    [请假人UserID] nvarchar(50),
    所在部门ID nvarchar(50),
    请休假类别ID int,
    请休假类别 nvarchar(50),
    异常考勤类型ID nvarchar(50),
    开始日期 nvarchar(50),
    结束日期 nvarchar(50),
    请假天数 nvarchar(50),
    请休假原因 nvarchar(500),
    ReasonKind nvarchar(10)
)
CREATE TABLE BPM_请假单_明细 (
    TaskID bigint NOT NULL,
    开始日期 nvarchar(50),
    结束日期 nvarchar(50),
    请假天数 nvarchar(50)
)
CREATE TABLE BPMInstTasks (
    TaskID bigint NOT NULL PRIMARY KEY,
    State nvarchar(20),
    OwnerAccount nvarchar(50),
    CreateAt datetime,
    FinishAt datetime
)
-- 周会福利、奖励记录
CREATE TABLE HR_UserWelfareGoodIdea (
    ID bigint NOT NULL PRIMARY KEY,
    UserID bigint,
    MeetingDate datetime,
    ItemType nvarchar(20),      -- 福利 / 奖励
    Content nvarchar(500),
    Money decimal(18,2)
)
-- 个人减分记录
CREATE TABLE HR_UserReduceAssess (
    ID bigint NOT NULL PRIMARY KEY,
    UserID bigint,
    AssessDate datetime,
    Score decimal(18,2),
    Reason nvarchar(500)
)
CREATE TABLE BPMInstProcSteps (
    StepID bigint NOT NULL PRIMARY KEY,
    TaskID bigint,
    NodeName nvarchar(50),
    HandlerAccount nvarchar(50)
)
GO
-- 部门及其所属的一级部门
CREATE VIEW HR_Department_View AS
SELECT d.DepartmentID, t.DepartmentID DDepartmentID
FROM System_Department d
INNER JOIN System_Department t ON t.Layer = 1
    AND d.AncestorID + CONVERT(varchar(20), d.DepartmentID) + '|' LIKE '%|' + CONVERT(varchar(20), t.DepartmentID) + '|%'
GO
-- 请假的人员数量统计：各部门各假别的请假人数、天数 (不含异常考勤)
CREATE PROCEDURE HumanResource_Report_UserQingjiaSum
    @BeginDate varchar(20) = NULL,
    @EndDate varchar(20) = NULL
AS
SELECT d.AncestorName DepartmentName, a.请休假类别 QingjiaType, COUNT(DISTINCT a.[请假人UserID]) UserCount, SUM(CONVERT(FLOAT, a.请假天数)) Days
FROM BPM_请假单 a
INNER JOIN BPMInstTasks b ON a.TaskID = b.TaskID AND b.State IN ('Running', 'Approved')
INNER JOIN System_Department d ON a.所在部门ID = d.DepartmentID
WHERE ISNULL(a.异常考勤类型ID, '') = ''
    AND (@BeginDate IS NULL OR a.开始日期 >= @BeginDate)
    AND (@EndDate IS NULL OR a.开始日期 <= @EndDate)
GROUP BY d.AncestorName, d.OrderStr, a.请休假类别
ORDER BY d.OrderStr, a.请休假类别
GO
-- 周会福利，奖励记录
CREATE PROCEDURE HumanResource_Report_UserWelfareGoodIdea
    @BeginDate datetime = NULL,
    @EndDate datetime = NULL
AS
SELECT u.UserName, d.AncestorName DepartmentName, CONVERT(varchar(10), w.MeetingDate, 120) MeetingDate, w.ItemType, w.Content, w.Money
FROM HR_UserWelfareGoodIdea w
INNER JOIN System_Users u ON w.UserID = u.UserID
LEFT JOIN System_Department d ON u.DepartmentID = d.DepartmentID
WHERE (@BeginDate IS NULL OR w.MeetingDate >= @BeginDate)
    AND (@EndDate IS NULL OR w.MeetingDate <= @EndDate)
ORDER BY w.MeetingDate, d.OrderStr, w.ID
GO
-- 个人减分记录 (@opUserID 有权限的部门)
CREATE PROCEDURE HumanResource_Report_UserReduceAssess
    @BeginDate datetime = NULL,
    @EndDate datetime = NULL,
    @opUserID bigint
AS
SELECT u.UserName, d.AncestorName DepartmentName, CONVERT(varchar(10), r.AssessDate, 120) AssessDate, r.Score, r.Reason
FROM HR_UserReduceAssess r
INNER JOIN System_Users u ON r.UserID = u.UserID
LEFT JOIN System_Department d ON u.DepartmentID = d.DepartmentID
WHERE EXISTS (SELECT 1 FROM System_UserDepartmentRight DR WHERE DR.UserID = @opUserID AND DR.DepartmentID = u.DepartmentID)
    AND (@BeginDate IS NULL OR r.AssessDate >= @BeginDate)
    AND (@EndDate IS NULL OR r.AssessDate <= @EndDate)
ORDER BY r.AssessDate, r.ID
GO
-- 一年中每月的工资总额和人数 (@UserID 有权限的部门)
CREATE PROCEDURE Salary_SalaryMonthCount
    @Year int,
    @UserID bigint
AS
SELECT A.SMonth, COUNT(DISTINCT A.UserID) UserCount, SUM(A.PersonMoney) TotalMoney
FROM HR_Salary A
WHERE A.SYear = @Year
    AND EXISTS (SELECT 1 FROM System_UserDepartmentRight DR WHERE DR.UserID = @UserID AND DR.DepartmentID = A.DepartmentID)
GROUP BY A.SMonth
ORDER BY A.SMonth
GO
-- 一年中每月各用工类型的工资总额和人数
CREATE PROCEDURE Salary_SalaryMonthCountByType
    @Year int,
    @UserID bigint
AS
SELECT A.SMonth, B.WorkType, E.ParamValueName TypeName, COUNT(DISTINCT A.UserID) UserCount, SUM(A.PersonMoney) TotalMoney
FROM HR_Salary A
LEFT JOIN System_Users B ON A.UserID = B.UserID
LEFT JOIN System_ParamValue E ON B.WorkType = E.ParamValue AND E.ParamTypeID = 28
WHERE A.SYear = @Year
    AND EXISTS (SELECT 1 FROM System_UserDepartmentRight DR WHERE DR.UserID = @UserID AND DR.DepartmentID = A.DepartmentID)
GROUP BY A.SMonth, B.WorkType, E.ParamValueName
ORDER BY A.SMonth, B.WorkType
GO
-- 一年中每月各业态的工资总额和人数
CREATE PROCEDURE HR_Salary_Report_MonthBusiness
    @Year int,
    @UserID bigint
AS
SELECT A.SMonth, B.Business, P.ParamValueName BusinessName, COUNT(DISTINCT A.UserID) UserCount, SUM(A.PersonMoney) TotalMoney
FROM HR_Salary A
LEFT JOIN System_Users B ON A.UserID = B.UserID
LEFT JOIN System_ParamValue P ON B.Business = P.ParamValue AND P.ParamTypeID = 10400501
WHERE A.SYear = @Year
    AND EXISTS (SELECT 1 FROM System_UserDepartmentRight DR WHERE DR.UserID = @UserID AND DR.DepartmentID = A.DepartmentID)
GROUP BY A.SMonth, B.Business, P.ParamValueName
ORDER BY A.SMonth, B.Business
GO
-- 工资部门工资人数统计：某月各工资部门、各业态的人数和工资总额
CREATE PROCEDURE HR_Salary_Report_DepartmentBusiness
    @Year int,
    @Month int,
    @UserID bigint
AS
SELECT ISNULL(S.DepartmentName, '未设置') SalaryDepartmentName, P.ParamValueName BusinessName, COUNT(DISTINCT A.UserID) UserCount, SUM(A.PersonMoney) TotalMoney
FROM HR_Salary A
LEFT JOIN System_Users B ON A.UserID = B.UserID
LEFT JOIN System_Department C ON A.DepartmentID = C.DepartmentID
LEFT JOIN System_Department S ON C.SalaryDepartmentID = S.DepartmentID
LEFT JOIN System_ParamValue P ON B.Business = P.ParamValue AND P.ParamTypeID = 10400501
WHERE A.SYear = @Year AND A.SMonth = @Month
    AND EXISTS (SELECT 1 FROM System_UserDepartmentRight DR WHERE DR.UserID = @UserID AND DR.DepartmentID = A.DepartmentID)
GROUP BY S.DepartmentName, P.ParamValueName
ORDER BY SalaryDepartmentName, BusinessName
GO
-- 工资统计表：某月各部门各工资项，及各工资项的合计
CREATE PROCEDURE Salary_UserDeptSalarySum
    @Year int,
    @Month int,
    @UserID bigint
AS
SELECT C.DepartmentID, C.DepartmentName, F.SalaryID, F.SalaryName, COUNT(DISTINCT A.UserID) UserCount, SUM(A.PersonMoney) TotalMoney
FROM HR_Salary A
LEFT JOIN System_Department C ON A.DepartmentID = C.DepartmentID
LEFT JOIN HR_SalarySet F ON A.SalaryID = F.SalaryID
WHERE A.SYear = @Year AND A.SMonth = @Month
    AND EXISTS (SELECT 1 FROM System_UserDepartmentRight DR WHERE DR.UserID = @UserID AND DR.DepartmentID = A.DepartmentID)
GROUP BY C.DepartmentID, C.DepartmentName, C.OrderStr, F.SalaryID, F.SalaryName, F.OrderID
ORDER BY C.OrderStr, F.OrderID

SELECT F.SalaryID, F.SalaryName, COUNT(DISTINCT A.UserID) UserCount, SUM(A.PersonMoney) TotalMoney
FROM HR_Salary A
LEFT JOIN HR_SalarySet F ON A.SalaryID = F.SalaryID
WHERE A.SYear = @Year AND A.SMonth = @Month
    AND EXISTS (SELECT 1 FROM System_UserDepartmentRight DR WHERE DR.UserID = @UserID AND DR.DepartmentID = A.DepartmentID)
GROUP BY F.SalaryID, F.SalaryName, F.OrderID
ORDER BY F.OrderID
GO
