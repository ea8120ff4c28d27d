/*
 * Covers DemoService's lookups against the rows in Data: parameter labels and lists, data-belong
 * names, language texts, and company, user, staff and department lookups. It also covers code
 * sequences, duplicate checks, condition SQL, paging SQL and the client IP. Several tests read a
 * value, change the table with raw SQL, then read again, which shows which lookups answer from a
 * cache.
 */
using Microsoft.AspNetCore.Http;
using Xunit;
using Zenrinex.Core.Services.BASE;

namespace Zenrinex.Core.Tests
{
    public class LookupTests
    {
        private const string Data = @"
INSERT INTO Ghrs_User VALUES (1, '张三', 'Zhang San', 10);
INSERT INTO Ghro_Company VALUES ('ZRX', 1);
INSERT INTO Ghrs_ParaMaster (ParaMasterNo, ParaTypeNo) VALUES ('Sex', 'GhrStaff'), ('Other', 'Elsewhere');
INSERT INTO Ghrs_ParaDetail (ParaMasterId, ParaTypeNo, ParaMasterNo, ParaDetailNo, ParaDetailName, mkey, SortNo, IsEnable) VALUES
 (1, 'GhrStaff', 'Sex', 'M', '男', 'GHR_Sex_M', 1, 1), (1, 'GhrStaff', 'Sex', 'F', '女', NULL, 2, 1), (1, 'GhrStaff', 'Sex', 'X', '停用', NULL, 3, 0),
 (2, 'Elsewhere', 'Other', 'M', '其他', NULL, 1, 1);
INSERT INTO Ghrs_LangKey (LangKey, LangValue, Value01, Value02, IsEnable) VALUES ('GHR_Sex_M', 'Male', '男性', NULL, 1), ('GHR_Hello', 'Hello {0} {1} {2}', NULL, NULL, 1);
INSERT INTO Ghrs_DataBelong VALUES (100, '总部'), (200, '分部');
INSERT INTO Ghro_Dept (DeptID, ParentDeptID) VALUES (1, NULL), (2, 1), (3, 2), (4, NULL), (5, 3);";

        [Fact]
        public async Task ParaLabels_TranslateThroughTheCache()
        {
            var service = TestDb.Create(Data);
            // A code with no detail row comes back as the code itself (Z), and an empty code gives
            // null.
            Assert.Equal(("男", "女", "Z", null), (await service.GetParaLabel("Sex", "M"), await service.GetParaLabel("Sex", "F"), await service.GetParaLabel("Sex", "Z"), await service.GetParaLabel("Sex", "")));
            // The int overload looks a detail up by id; 2 is the second inserted row, F/女.
            Assert.Equal(("女", null), (await service.GetParaLabel(2), await service.GetParaLabel((int?)null)));
            // The disabled X row is left out, and the rest follow SortNo.
            Assert.Equal(new[] { "M", "F" }, (await service.GetParaList("Sex")).Select(x => x.ParaDetailNo));
            // Other has a detail row, but its type is Elsewhere, and its list is expected to be
            // empty.
            Assert.Empty(await service.GetParaList("Other"));
            // Each item of the JSON array is translated. M has the mkey GHR_Sex_M, whose Value01
            // 男性 replaces 男, and the disabled X is dropped. Output follows SortNo, so M comes
            // before F although F is listed first.
            Assert.Equal("男性,女", await service.GetParaLabelListString("GhrStaff", "Sex", "[\"F\",\"M\",\"X\"]"));

            // Every label is renamed in the database, yet the reads below still return the first
            // values, so labels and lists are expected to come from a cache.
            await service.Db.Ado.ExecuteCommandAsync("UPDATE Ghrs_ParaDetail SET ParaDetailName = '改'");
            Assert.Equal(("男", "女"), (await service.GetParaLabel("Sex", "M"), await service.GetParaLabel(2)));
            Assert.Equal("男", (await service.GetParaList("Sex"))[0].ParaDetailName);
        }

        [Fact]
        public async Task DataBelongName_WithAndWithoutCache()
        {
            var cached = TestDb.Create(Data);
            // A missing id gives "", and a null id gives null.
            Assert.Equal(("总部", "", null), (await cached.GetDataBelongName(100), await cached.GetDataBelongName(300), await cached.GetDataBelongName(null)));
            await cached.Db.Ado.ExecuteCommandAsync("UPDATE Ghrs_DataBelong SET DataBelongName = '新'");
            Assert.Equal("总部", await cached.GetDataBelongName(100));

            // With null as the second constructor argument, this service reads current values: 新
            // after the rename, and null rather than "" for the missing id 300.
            var uncached = new DemoService(cached.BaseDal, null);
            Assert.Equal(("新", null), (await uncached.GetDataBelongName(100), await uncached.GetDataBelongName(300)));
        }

        [Fact]
        public async Task QueryLangValue_FallsBackAndFormats()
        {
            var service = TestDb.Create(Data);
            // Language 1 reads Value01 and language 2 reads LangValue; a key not in Ghrs_LangKey
            // gives the default text.
            Assert.Equal(("男性", "Male", "默认"), (await service.QueryLangValue("GHR_Sex_M", 1, "默认"), await service.QueryLangValue("GHR_Sex_M", 2, "默认"), await service.QueryLangValue("GHR_None", 1, "默认")));
            Assert.Equal("男性", await service.QueryLangValue("GHR_Sex_M", "默认"));
            // When the key is missing, the arguments fill the placeholders of the default text.
            Assert.Equal("缺 1", await service.QueryLangValue("GHR_None", "缺 {0}", 1));
            Assert.Equal("a-b", await service.QueryLangValue("GHR_None", "{0}-{1}", "a", "b"));
            // GHR_Hello has no Value01, so its LangValue is the format and is filled with a, b, c.
            Assert.Equal("Hello a b c", await service.QueryLangValue("GHR_Hello", "", "a", "b", "c"));
        }

        [Fact]
        public async Task CompanyStaffUserAndDepts()
        {
            var service = TestDb.Create(Data);
            Assert.Equal(("ZRX", 10), (await service.QueryCompanyCode(), service.GetStaffId()));
            Assert.Equal("张三", (await service.GetUser()).UserName);
            // Returns dept 2 and its descendants: 3 has parent 2 and 5 has parent 3, while 1 and 4
            // are left out.
            Assert.Equal(new int?[] { 2, 3, 5 }, (await service.GetDeptList(new(), 2)).Select(x => x.DeptID));
            Assert.Equal(5, (await service.GetDeptList(new())).Count);

            // No user 9 exists, so both the staff id and the user come back null.
            var stranger = TestDb.Create(Data, userId: 9);
            Assert.Equal((null, null), (stranger.GetStaffId(), await stranger.GetUser()));
        }

        [Fact]
        public async Task GenerateContinuousSequence_NextNumber()
        {
            var service = TestDb.Create();
            // On an empty table the sequence starts at 1, padded with zeros to seven characters
            // including the prefix.
            Assert.Equal("P000001", await service.GenerateContinuousSequence("Demo", "Code", "P"));
            Assert.Equal("0000001", await service.GenerateContinuousSequence("Demo", "Code", null, 7, 7));
            await service.Add(new List<Demo> { new() { Code = "P000041" }, new() { Code = "P000009" }, new() { Code = "Q000077" }, new() { Code = "P99", Name = "0000012" } });
            // The next P code is the largest P number plus one: P000041 gives P000042. P000009 is
            // lower and Q000077 has another prefix. P99 is expected to be ignored; it would
            // otherwise give P000100.
            Assert.Equal("P000042", await service.GenerateContinuousSequence("Demo", "Code", "P"));
            // With an empty prefix the Name column is searched, and 0000012 gives 0000013.
            Assert.Equal("0000013", await service.GenerateContinuousSequence("Demo", "Name", ""));
            // The length arguments 3 and 2 make the call throw with this message.
            var error = await Assert.ThrowsAsync<Exception>(() => service.GenerateContinuousSequence("Demo", "Code", "P", 3, 2));
            Assert.Equal("自动生成字串长度已经超过设定长度!", error.Message);
        }

        [Fact]
        public async Task CheckOnly_RejectsARepeatedCodeAmongEnabledRows()
        {
            var service = TestDb.Create();
            var id = await service.Add(new Demo { Code = "A1" });
            await service.Add(new Demo { Code = "B2", IsEnable = 0 });
            // An enabled A1 exists, so checking another A1 throws. B2 exists only disabled, so it
            // passes.
            var error = Assert.Throws<Exception>(() => DemoService.CheckOnly(new Demo { Code = "A1" }));
            Assert.Equal("编码【A1】已经存在！", error.Message);
            DemoService.CheckOnly(new Demo { Code = "B2" });
            // Passing A1's own id lets the record match itself; any other id, such as id + 1,
            // still throws.
            DemoService.CheckOnly(new Demo { Code = "A1" }, id);
            Assert.Throws<Exception>(() => DemoService.CheckOnly(new Demo { Code = "A1" }, id + 1));
        }

        [Fact]
        public void DealConditions_EveryOperator()
        {
            var service = TestDb.Create();
            // Builds the JSON condition for one operator and appends it to "1=1" for the Name
            // field.
            string Deal(string op, string value) => service.DealConditions("1=1", "Name", $"{{\"operationKey\":\"{op}\",\"columnValue\":{value}}}");
            // The single quote inside the value is doubled in the SQL text.
            Assert.Equal("1=1 AND Name LIKE '%a''b%'", Deal("Include", "\"a'b\""));
            Assert.Equal("1=1 AND Name NOT LIKE '%a%'", Deal("NotInclude", "\"a\""));
            Assert.Equal("1=1 AND Name IS NULL", Deal("IsNull", "null"));
            Assert.Equal("1=1 AND Name IS NOT NULL", Deal("NotNull", "null"));
            Assert.Equal("1=1 AND Name ='a'", Deal("Equal", "\"a\""));
            // An Equal with a null value adds nothing, and so does the unknown operator below.
            Assert.Equal("1=1", Deal("Equal", "null"));
            Assert.Equal("1=1 AND Name !='a'", Deal("NotEqual", "\"a\""));
            // Numbers are quoted like strings in the comparison.
            Assert.Equal("1=1 AND Name >='1'", Deal("GreaterOrEqual", "1"));
            Assert.Equal("1=1 AND Name >'1'", Deal("Greater", "1"));
            Assert.Equal("1=1 AND Name <='1'", Deal("LessOrEqual", "1"));
            Assert.Equal("1=1 AND Name <'1'", Deal("Less", "1"));
            Assert.Equal("1=1 AND Name IN ('a','b')", Deal("EqualAny", "[\"a\",\"b\"]"));
            // NotEqualAny also lets NULL rows through.
            Assert.Equal("1=1 AND (Name NOT IN ('a') OR Name IS NULL)", Deal("NotEqualAny", "[\"a\"]"));
            // Range turns two dates into an inclusive span, from the start of the first day to
            // 23:59:59 of the second.
            Assert.Equal("1=1 AND (Name>='2026-01-01 00:00:00' AND Name<='2026-01-31 23:59:59')", Deal("Range", "[\"2026-01-01\",\"2026-01-31\"]"));
            Assert.Equal("1=1", Deal("Unknown", "\"a\""));
            Assert.Equal("1=1 AND A.Name ='a'", service.DealConditions1("1=1", "Name", "{\"operationKey\":\"Equal\",\"columnValue\":\"a\"}"));
        }

        [Fact]
        public void GetQueryStringAndUserIp()
        {
            var service = TestDb.Create();
            // Without paging, the inner query gets " WHERE 1=1 " and is ordered by ROW_ID. Page 2
            // with size 10 keeps NUM 11 to 20, ordered by Code.
            Assert.Equal("SELECT * FROM (SELECT *, ROW_NUMBER() OVER (ORDER BY ROW_ID) NUM FROM (SELECT * FROM (SELECT 1 ROW_ID FROM T WHERE 1=1 ) A ) B ) C",
                service.GetQueryString("SELECT 1 ROW_ID FROM T"));
            Assert.Equal("SELECT * FROM (SELECT *, ROW_NUMBER() OVER (ORDER BY Code) NUM FROM (SELECT * FROM (SELECT * FROM T ) A ) B ) C WHERE NUM <= 20 AND NUM >10",
                service.GetQueryString("SELECT * FROM T", 2, 10, "Code"));

            var context = new DefaultHttpContext();
            context.Connection.RemoteIpAddress = System.Net.IPAddress.Parse("::ffff:10.0.0.1");
            // An IPv4 address mapped into IPv6 comes back as plain IPv4. X-Real-IP then overrides
            // the connection address, and X-Forwarded-For overrides both.
            Assert.Equal("10.0.0.1", DemoService.GetUserIp(context));
            context.Request.Headers["X-Real-IP"] = "10.0.0.2";
            Assert.Equal("10.0.0.2", DemoService.GetUserIp(context));
            context.Request.Headers["X-Forwarded-For"] = "10.0.0.3";
            Assert.Equal("10.0.0.3", DemoService.GetUserIp(context));
        }
    }
}
