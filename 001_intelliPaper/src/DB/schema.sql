-- The tables that Dao reads and writes, for SQL Server. Columns that Dao reads but never writes
-- have defaults.
create table knowledgepoint (
    id int identity(1,1) primary key,
    body nvarchar(max),
    importance float,
    difficulty float,
    isopenxmlenabled bit,
    createdate datetime default getdate(),
    isenabled bit default 1,
    usefrequency int default 0
);

create table questionbody (
    id int identity(1,1) primary key,
    questiontype nvarchar(50),
    importance float,
    body nvarchar(max),
    isopenxmlenabled bit,
    difficulty float,
    summary nvarchar(max),
    createdate datetime default getdate(),
    lastusedate datetime default getdate(),
    usefrequency int default 0,
    isenabled bit default 1
);

create table answer (
    id int identity(1,1) primary key,
    body nvarchar(max),
    trueorfalse bit,
    questionid int
);

create table question_knowledgepoint (
    questionid int,
    knowledgepointid int
);

create table historymessage (
    errorrate int,
    belongsto nvarchar(50),
    belongstoid int,
    recorddate datetime
);

create table paper (
    id int identity(1,1) primary key,
    testdate datetime,
    introduction nvarchar(max),
    difficulty float,
    isenabled bit default 1,
    lastmodifydate datetime default getdate()
);

create table paper_question (
    paperid int,
    questionid int
);
