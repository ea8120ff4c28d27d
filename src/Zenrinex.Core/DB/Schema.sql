-- GHR 表(本项目的 SQL 与数据库函数用到的列)
CREATE TABLE Ghrs_User (UserId BIGINT PRIMARY KEY, UserName NVARCHAR(50), UserEname NVARCHAR(50), UserStaffID INT);
CREATE TABLE Ghrs_LangKey (LangKey NVARCHAR(100), LangValue NVARCHAR(max), Value01 NVARCHAR(max), Value02 NVARCHAR(max), Value03 NVARCHAR(max), Value04 NVARCHAR(max), Value05 NVARCHAR(max), Value06 NVARCHAR(max), Value07 NVARCHAR(max), Value08 NVARCHAR(max), Value09 NVARCHAR(max), Value10 NVARCHAR(max), IsEnable INT);
CREATE TABLE Ghrs_Parameter (ParameterNo NVARCHAR(50), ParameterValue NVARCHAR(500));
CREATE TABLE Ghro_Company (CompanySpecCode NVARCHAR(50), IsEnable INT);
CREATE TABLE Ghrs_ParaMaster (ParaMasterId INT IDENTITY(1,1) PRIMARY KEY, ParaMasterNo NVARCHAR(50), ParaTypeNo NVARCHAR(50));
CREATE TABLE Ghrs_ParaDetail (ParaDetailId INT IDENTITY(1,1) PRIMARY KEY, ParaMasterId INT, ParaTypeNo NVARCHAR(50), ParaMasterNo NVARCHAR(50), ParaDetailNo NVARCHAR(50), ParaDetailName NVARCHAR(100), mkey NVARCHAR(100), SortNo INT, IsEnable INT);
CREATE TABLE Ghrs_DataBelong (DataBelongId INT PRIMARY KEY, DataBelongName NVARCHAR(100));
CREATE TABLE Ghro_Dept (DeptID INT PRIMARY KEY, ParentDeptID INT, DeptAssID INT, DeptManagerID INT, IsEnable INT);
CREATE TABLE Ghra_Staff (StaffID INT PRIMARY KEY, DeptID INT, TitleID INT, GradeID INT, ZoneID INT, DataBelongID INT, PeriodMasterID INT, StaffType1 INT);
CREATE TABLE Ghrs_DataRole (DataRoleID INT PRIMARY KEY, DataRoleNo NVARCHAR(50), DataRoleType INT, DeptType INT, AllDataBelong INT, AllGrade INT, AllTitle INT, AllZone INT, AllPeriodMaster INT, ALLDL_IDL INT, IsEnable INT);
CREATE TABLE Ghrs_UserDataRole (UserID BIGINT, DataRoleID INT, IsEnable INT);
CREATE TABLE Ghrs_DataRoleDetail (DataRoleID INT, DataTypeID INT, DataID INT, IncludeSub INT, IsEnable INT);
CREATE TABLE Ghrs_Menu (MenuNo NVARCHAR(100), MenuName NVARCHAR(100), MKey NVARCHAR(100), IUDProcedure NVARCHAR(100), IsEnable INT);
CREATE TABLE Ghrs_PageSettingEdit (pageNo NVARCHAR(100), field NVARCHAR(100), mkey NVARCHAR(100), label NVARCHAR(100), icon NVARCHAR(100), required NVARCHAR(10), editable NVARCHAR(10), rowNum NVARCHAR(10), colNum NVARCHAR(10), dataType NVARCHAR(20), elementType NVARCHAR(50), multipleSelect NVARCHAR(10), dataSource NVARCHAR(500), APIDataSourceType NVARCHAR(50), APIDataSourceID INT, defaultHidden NVARCHAR(10), isPrimaryKey NVARCHAR(10), isSingleColumn NVARCHAR(10), IsEnable INT);
CREATE TABLE Ghrs_PageSettingQuery (PageNo NVARCHAR(100), field NVARCHAR(100), label NVARCHAR(100), defaultHidden NVARCHAR(10), SortNo INT, IsEnable INT);
CREATE TABLE Ghrm_MessageText (MessageTextID INT IDENTITY(1,1) PRIMARY KEY, GroupType NVARCHAR(50), Title NVARCHAR(200), Content NVARCHAR(max), WEBUrl NVARCHAR(500), Tag NVARCHAR(50), JumpType NVARCHAR(50), SortNo INT, IsDefault INT, IsEnable INT);
CREATE TABLE Ghrm_MessageUser (MessageUserID INT IDENTITY(1,1) PRIMARY KEY, MessageTextID INT, ReadStatus INT, SenderStaffID INT, ReceiveStaffID INT, SortNo INT, IsDefault INT, IsEnable INT);
