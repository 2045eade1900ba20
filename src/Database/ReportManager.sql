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
