-- SiteBuilder database schema (SQLite stand-in for the SQL Server database).
--
-- Run on an empty database: sqlite3 site.db < schema.sql
-- Type names are SQL Server's (SQLite accepts them; the stand-in provider reports
-- them to the export's catalogue query, which maps them to Access types):
--   int, nvarchar(n) (n <= 255), ntext (long texts), datetime, decimal(18,2).
-- "XxxID INTEGER PRIMARY KEY" is SQLite's rowid alias, i.e. an int identity.
--
-- Multi-language content: Common.GetLeftByLang joins
--   tbl_X LEFT JOIN tbl_X_cn ON tbl_X.XID = tbl_X_cn.XID_1   (or tbl_X_en)
-- and the code selects "*" and filters on unqualified column names, so each
-- column lives in exactly ONE table of such a pair: keys, SiteID, flags,
-- numbers, dates, urls and pictures in tbl_X; texts in tbl_X_cn / tbl_X_en,
-- which carry XID_1 and SiteID_1 (Common.UpOrInsert_cn/_en, SiteManager.DeleteSite
-- and the export find them by those names).
--
-- Int flags/numbers that the code reads with Convert.ToInt32 without a null
-- check are NOT NULL DEFAULT 0.

------------------------------------------------------------------------------
-- Sites
------------------------------------------------------------------------------
CREATE TABLE tbl_Site (
    SiteID INTEGER PRIMARY KEY,
    DomainName nvarchar(255),
    DomainName2 nvarchar(255),
    Status int NOT NULL DEFAULT 0,
    CrTime datetime,
    ExTime datetime,
    fIDProd int NOT NULL DEFAULT 0,
    SN nvarchar(255),
    fSNProd nvarchar(255),
    OriDN nvarchar(255),
    SNCrTime datetime,
    Skin nvarchar(50),
    WapSkin nvarchar(50),
    Logo nvarchar(255),
    Banner nvarchar(255),
    BannerLink nvarchar(255),
    EnableShop int NOT NULL DEFAULT 0,
    EnableEnglish int NOT NULL DEFAULT 0,
    UseCustomTop int NOT NULL DEFAULT 0,
    UseCustomFoot int NOT NULL DEFAULT 0,
    WebCallID int NOT NULL DEFAULT 0,
    WebCallColor nvarchar(50),
    SmtpServer nvarchar(100),
    SmtpUser nvarchar(100),
    SmtpPass nvarchar(100),
    SmtpMail nvarchar(100),
    SmsUserID nvarchar(50),
    SmsPassword nvarchar(50),
    DemoSite int NOT NULL DEFAULT 0,
    ICP nvarchar(100)
);

CREATE TABLE tbl_Site_cn (
    SiteID_1 int NOT NULL DEFAULT 0,
    SiteName nvarchar(100),
    Company nvarchar(100),
    Address nvarchar(255),
    Tel nvarchar(50),
    Fax nvarchar(50),
    PostCode nvarchar(20),
    Linkman nvarchar(50),
    Keyword nvarchar(255),
    CustomProdNa nvarchar(50),
    CustomArtNa nvarchar(50),
    CustomDownNa nvarchar(50),
    CustomIntroNa nvarchar(50)
);

CREATE TABLE tbl_Site_en (
    SiteID_1 int NOT NULL DEFAULT 0,
    SiteName nvarchar(100),
    Company nvarchar(100),
    Address nvarchar(255),
    Tel nvarchar(50),
    Fax nvarchar(50),
    PostCode nvarchar(20),
    Linkman nvarchar(50),
    Keyword nvarchar(255),
    CustomProdNa nvarchar(50),
    CustomArtNa nvarchar(50),
    CustomDownNa nvarchar(50),
    CustomIntroNa nvarchar(50)
);

CREATE TABLE tbl_SiteAdmin (
    AdminID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    UserName nvarchar(50),
    Password nvarchar(100),
    RealName nvarchar(50),
    Perms nvarchar(255),
    Status int NOT NULL DEFAULT 0,
    LastLogin datetime,
    CrTime datetime
);

-- site members (front-end users, Session["WebUserID"])
CREATE TABLE tbl_SiteUser (
    UserID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    UserName nvarchar(50),
    Password nvarchar(100),
    RealName nvarchar(50),
    Email nvarchar(100),
    Tel nvarchar(50),
    Mobile nvarchar(50),
    Address nvarchar(255),
    PostCode nvarchar(20),
    Status int NOT NULL DEFAULT 0,
    CrTime datetime,
    LastLogin datetime
);

-- system skin catalogue (not site data; Mark = RC2("<name>_<paid 0/1>"))
CREATE TABLE tbl_Skin (
    SkinID nvarchar(50) PRIMARY KEY,
    SkinName nvarchar(100),
    Mark nvarchar(255)
);

CREATE TABLE tbl_PageConfig (
    ConfigID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    PageName nvarchar(100),
    Title nvarchar(255),
    MetaKeyword nvarchar(255),
    MetaDescription nvarchar(255),
    Content ntext,
    UpTime datetime
);

CREATE TABLE tbl_Counter (
    CounterID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    Other ntext
);

------------------------------------------------------------------------------
-- Modules (ModuleAbstract.Save inserts every ModuleInfo key but ModuleID and
-- Param_*; the Param_* values are in Params as GetParamsXml writes them)
------------------------------------------------------------------------------
CREATE TABLE tbl_Modules (
    ModuleID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    ModuleType nvarchar(50),
    Title nvarchar(100),
    Title_en nvarchar(100),
    Border int NOT NULL DEFAULT 0,
    ShowTitle int NOT NULL DEFAULT 0,
    ShowOrder int NOT NULL DEFAULT 0,
    Publish int NOT NULL DEFAULT 0,
    Location nvarchar(50),
    ShowUrl nvarchar(100),
    Params ntext
);

------------------------------------------------------------------------------
-- Menu (Type = SiteBuilder.Core.Constants.PageType)
------------------------------------------------------------------------------
CREATE TABLE tbl_Menu (
    MenuID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    ParentID int NOT NULL DEFAULT 0,
    Type int NOT NULL DEFAULT 0,
    ContentID int DEFAULT 0,
    Url nvarchar(255),
    Target nvarchar(20),
    IsShow int NOT NULL DEFAULT 0,
    ShowOrder int NOT NULL DEFAULT 0
);

CREATE TABLE tbl_Menu_cn (
    MenuID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Name nvarchar(100)
);

CREATE TABLE tbl_Menu_en (
    MenuID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Name nvarchar(100)
);

------------------------------------------------------------------------------
-- Single pages (PageType = Constants.PageType: 6 intro, 8 culture, 9 histology,
-- 10 growth, 13 jobs, 50 custom top, 51 custom foot, 99 custom ...)
------------------------------------------------------------------------------
CREATE TABLE tbl_SinglePage (
    PageID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    PageType int NOT NULL DEFAULT 0,
    ShowOrder int NOT NULL DEFAULT 0,
    CrTime datetime,
    UpTime datetime
);

CREATE TABLE tbl_SinglePage_cn (
    PageID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Title nvarchar(255),
    Content ntext
);

CREATE TABLE tbl_SinglePage_en (
    PageID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Title nvarchar(255),
    Content ntext
);

------------------------------------------------------------------------------
-- Products
------------------------------------------------------------------------------
CREATE TABLE tbl_ProductClass (
    ClassID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    ParentID int NOT NULL DEFAULT 0,
    ShowOrder int NOT NULL DEFAULT 0,
    Pic nvarchar(255)
);

CREATE TABLE tbl_ProductClass_cn (
    ClassID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Name nvarchar(100),
    Intro nvarchar(255)
);

CREATE TABLE tbl_ProductClass_en (
    ClassID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Name nvarchar(100),
    Intro nvarchar(255)
);

CREATE TABLE tbl_Product (
    ProductID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    ClassID int NOT NULL DEFAULT 0,
    Model nvarchar(100),
    Price decimal(18,2) DEFAULT 0,
    MarketPrice decimal(18,2) DEFAULT 0,
    Pic nvarchar(255),
    Status int NOT NULL DEFAULT 0,
    IsCommend int NOT NULL DEFAULT 0,
    ShowOrder int NOT NULL DEFAULT 0,
    Hits int NOT NULL DEFAULT 0,
    CrTime datetime,
    UpTime datetime
);

CREATE TABLE tbl_Product_cn (
    ProductID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Name nvarchar(100),
    Color nvarchar(100),
    Unit nvarchar(20),
    Descriptor nvarchar(255),
    Content ntext
);

CREATE TABLE tbl_Product_en (
    ProductID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Name nvarchar(100),
    Color nvarchar(100),
    Unit nvarchar(20),
    Descriptor nvarchar(255),
    Content ntext
);

------------------------------------------------------------------------------
-- News (articles)
------------------------------------------------------------------------------
CREATE TABLE tbl_ArticleClass (
    ClassID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    ParentID int NOT NULL DEFAULT 0,
    ShowOrder int NOT NULL DEFAULT 0
);

CREATE TABLE tbl_ArticleClass_cn (
    ClassID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Name nvarchar(100)
);

CREATE TABLE tbl_ArticleClass_en (
    ClassID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Name nvarchar(100)
);

CREATE TABLE tbl_Article (
    ArticleID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    ClassID int NOT NULL DEFAULT 0,
    Pic nvarchar(255),
    Status int NOT NULL DEFAULT 0,
    IsTop int NOT NULL DEFAULT 0,
    Hits int NOT NULL DEFAULT 0,
    CrTime datetime,
    UpTime datetime
);

CREATE TABLE tbl_Article_cn (
    ArticleID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Title nvarchar(255),
    Author nvarchar(50),
    Source nvarchar(100),
    Descriptor nvarchar(255),
    Content ntext
);

CREATE TABLE tbl_Article_en (
    ArticleID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Title nvarchar(255),
    Author nvarchar(50),
    Source nvarchar(100),
    Descriptor nvarchar(255),
    Content ntext
);

------------------------------------------------------------------------------
-- Downloads
------------------------------------------------------------------------------
CREATE TABLE tbl_DownClass (
    ClassID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    ParentID int NOT NULL DEFAULT 0,
    ShowOrder int NOT NULL DEFAULT 0
);

CREATE TABLE tbl_DownClass_cn (
    ClassID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Name nvarchar(100)
);

CREATE TABLE tbl_DownClass_en (
    ClassID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Name nvarchar(100)
);

CREATE TABLE tbl_Down (
    DownID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    ClassID int NOT NULL DEFAULT 0,
    Url nvarchar(255),
    FileSize nvarchar(50),
    Pic nvarchar(255),
    Status int NOT NULL DEFAULT 0,
    Hits int NOT NULL DEFAULT 0,
    CrTime datetime,
    UpTime datetime
);

CREATE TABLE tbl_Down_cn (
    DownID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Title nvarchar(255),
    Descriptor nvarchar(255),
    Content ntext
);

CREATE TABLE tbl_Down_en (
    DownID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Title nvarchar(255),
    Descriptor nvarchar(255),
    Content ntext
);

------------------------------------------------------------------------------
-- Certificates (CertType 11 qualification, 12 honour certificate)
------------------------------------------------------------------------------
CREATE TABLE tbl_Cert (
    CertID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    CertType int NOT NULL DEFAULT 0,
    Pic nvarchar(255),
    ShowOrder int NOT NULL DEFAULT 0,
    CrTime datetime
);

CREATE TABLE tbl_Cert_cn (
    CertID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Name nvarchar(100),
    Intro ntext
);

CREATE TABLE tbl_Cert_en (
    CertID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Name nvarchar(100),
    Intro ntext
);

------------------------------------------------------------------------------
-- Friend links (no language table: SiteDataAdapter.GetFriendLink)
------------------------------------------------------------------------------
CREATE TABLE tbl_Links (
    LinkID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    Type int NOT NULL DEFAULT 0,
    Name nvarchar(100),
    Url nvarchar(255),
    Logo nvarchar(255),
    ShowOrder int NOT NULL DEFAULT 0
);

------------------------------------------------------------------------------
-- Guest book, orders, online IM, metier
------------------------------------------------------------------------------
CREATE TABLE tbl_Message (
    MessageID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    UserName nvarchar(50),
    Email nvarchar(100),
    Tel nvarchar(50),
    Title nvarchar(255),
    Content ntext,
    Reply ntext,
    Status int NOT NULL DEFAULT 0,
    IP nvarchar(50),
    CrTime datetime,
    ReplyTime datetime
);

CREATE TABLE tbl_Order (
    OrderID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    OrderNo nvarchar(50),
    UserID int NOT NULL DEFAULT 0,
    RealName nvarchar(50),
    Email nvarchar(100),
    Tel nvarchar(50),
    Address nvarchar(255),
    PostCode nvarchar(20),
    Goods ntext,
    TotalMoney decimal(18,2) DEFAULT 0,
    Remark ntext,
    Status int NOT NULL DEFAULT 0,
    CrTime datetime
);

CREATE TABLE tbl_OnlineIM (
    IMID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    IsShow int NOT NULL DEFAULT 0,
    Position nvarchar(20),
    Style nvarchar(50),
    PosTop int NOT NULL DEFAULT 0,
    CrTime datetime
);

CREATE TABLE tbl_OnlineIM_Item (
    ItemID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    IMType int NOT NULL DEFAULT 0,
    Account nvarchar(100),
    Status int NOT NULL DEFAULT 0,
    ShowOrder int NOT NULL DEFAULT 0
);

CREATE TABLE tbl_OnlineIM_Item_cn (
    ItemID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Name nvarchar(100)
);

CREATE TABLE tbl_OnlineIM_Item_en (
    ItemID_1 int NOT NULL DEFAULT 0,
    SiteID_1 int NOT NULL DEFAULT 0,
    Name nvarchar(100)
);

CREATE TABLE tbl_Metier (
    MetierID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    ParentID int NOT NULL DEFAULT 0,
    Name nvarchar(100),
    ShowOrder int NOT NULL DEFAULT 0
);

------------------------------------------------------------------------------
-- Visit statistics
------------------------------------------------------------------------------
CREATE TABLE Count_Visitor (
    CountID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    IP nvarchar(50),
    Referer nvarchar(255),
    PageUrl nvarchar(255),
    Browser nvarchar(100),
    OS nvarchar(100),
    Area nvarchar(100),
    VisitTime datetime
);

CREATE TABLE Count_Year (
    CountID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    YearNum int NOT NULL DEFAULT 0,
    Hits int NOT NULL DEFAULT 0
);

CREATE TABLE Count_Month (
    CountID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    YearNum int NOT NULL DEFAULT 0,
    MonthNum int NOT NULL DEFAULT 0,
    Hits int NOT NULL DEFAULT 0
);

CREATE TABLE Count_Site (
    CountID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    RefererSite nvarchar(255),
    Hits int NOT NULL DEFAULT 0
);

CREATE TABLE Count_Local (
    CountID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    Area nvarchar(100),
    Hits int NOT NULL DEFAULT 0
);

CREATE TABLE Count_Browser (
    CountID INTEGER PRIMARY KEY,
    SiteID int NOT NULL DEFAULT 0,
    Browser nvarchar(100),
    Hits int NOT NULL DEFAULT 0
);

------------------------------------------------------------------------------
-- Indexes (the export copies them via sp_helpindex; names are globally unique)
------------------------------------------------------------------------------
CREATE INDEX IX_tbl_SiteAdmin_SiteID ON tbl_SiteAdmin(SiteID);
CREATE INDEX IX_tbl_Modules_SiteID ON tbl_Modules(SiteID);
CREATE INDEX IX_tbl_Menu_SiteID ON tbl_Menu(SiteID);
CREATE INDEX IX_tbl_SinglePage_SiteID ON tbl_SinglePage(SiteID);
CREATE INDEX IX_tbl_Product_SiteID ON tbl_Product(SiteID);
CREATE INDEX IX_tbl_Article_SiteID ON tbl_Article(SiteID);
CREATE INDEX IX_tbl_Down_SiteID ON tbl_Down(SiteID);
CREATE INDEX IX_tbl_Message_SiteID ON tbl_Message(SiteID);
CREATE INDEX IX_Count_Visitor_SiteID ON Count_Visitor(SiteID);
CREATE INDEX IX_tbl_Product_cn_ProductID_1 ON tbl_Product_cn(ProductID_1);
CREATE INDEX IX_tbl_Product_en_ProductID_1 ON tbl_Product_en(ProductID_1);
CREATE INDEX IX_tbl_Article_cn_ArticleID_1 ON tbl_Article_cn(ArticleID_1);
CREATE INDEX IX_tbl_Article_en_ArticleID_1 ON tbl_Article_en(ArticleID_1);

------------------------------------------------------------------------------
-- System skin catalogue (not site data: AutowebDemo.config has no tbl_Skin rows)
------------------------------------------------------------------------------
INSERT INTO tbl_Skin (SkinID, SkinName, Mark) VALUES ('default', 'default', 'U7fdyuotXu0iZlgqS+JICQ==');
INSERT INTO tbl_Skin (SkinID, SkinName, Mark) VALUES ('C001', 'Skin C001', 'LjdHlA/QqaE=');
INSERT INTO tbl_Skin (SkinID, SkinName, Mark) VALUES ('C002', 'Skin C002', 'KAfHxQvIJFw=');
INSERT INTO tbl_Skin (SkinID, SkinName, Mark) VALUES ('C003', 'Skin C003', '52VSfhczK1o=');
INSERT INTO tbl_Skin (SkinID, SkinName, Mark) VALUES ('C004', 'Skin C004', 'Ls4sSYyoEqM=');
INSERT INTO tbl_Skin (SkinID, SkinName, Mark) VALUES ('C005', 'Skin C005', 'euIlQ9FbZKc=');
INSERT INTO tbl_Skin (SkinID, SkinName, Mark) VALUES ('C006', 'Skin C006', 'VDuSuOL5xkE=');
INSERT INTO tbl_Skin (SkinID, SkinName, Mark) VALUES ('C007', 'Skin C007', 'aVlrR+Qa0y4=');
INSERT INTO tbl_Skin (SkinID, SkinName, Mark) VALUES ('C008', 'Skin C008', 'zSd25eKENC8=');
INSERT INTO tbl_Skin (SkinID, SkinName, Mark) VALUES ('C009', 'Skin C009', 'dol7V95k/JU=');
INSERT INTO tbl_Skin (SkinID, SkinName, Mark) VALUES ('C010', 'Skin C010', 'wPzVq0fXSCw=');
