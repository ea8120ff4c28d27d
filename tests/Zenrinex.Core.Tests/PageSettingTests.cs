/*
 * Reads the F_Demo page settings through QueryForm and QueryExportColumn and checks how the
 * Ghrs_PageSettingEdit rows in Page are split and typed. The FnKey row becomes a toolbar entry and
 * the other rows become columns. A label with an mkey is replaced by the language-1 text for that
 * key.
 */
using Newtonsoft.Json.Linq;
using Xunit;
using Zenrinex.Core.Model;

namespace Zenrinex.Core.Tests
{
    public class PageSettingTests
    {
        private const string Page = @"
INSERT INTO Ghrs_User VALUES (1, '张三', 'Zhang San', 10);
INSERT INTO Ghrs_Menu VALUES ('F_Demo', '示例页', 'GHR_Menu_Demo', 'PS_Demo', 1);
INSERT INTO Ghrs_LangKey (LangKey, LangValue, Value01, IsEnable) VALUES ('GHR_Menu_Demo', 'Demo', '示例', 1), ('GHR_Page_Save', 'Save', NULL, 1), ('GHR_Common_000078', 'at', '于', 1);
INSERT INTO Ghrs_PageSettingEdit (pageNo, field, mkey, label, icon, required, editable, rowNum, colNum, dataType, elementType, dataSource, defaultHidden, isSingleColumn, multipleSelect, IsEnable) VALUES
 ('F_Demo', 'save', NULL, '保存', 'save', NULL, NULL, NULL, NULL, NULL, 'FnKey', NULL, NULL, NULL, NULL, 1),
 ('F_Demo', 'Name', 'GHR_Menu_Demo', '名称', NULL, 'true', 'true', '2', '1', 'string', 'Input', NULL, 'false', '1', NULL, 1),
 ('F_Demo', 'Code', NULL, '编码', NULL, 'true', 'false', '1', '2', 'int', 'Select', 'api/para', 'false', NULL, 'true', 1),
 ('F_Demo', 'Hidden', NULL, '隐藏', NULL, 'false', NULL, '1', '1', 'string', 'Input', NULL, 'true', NULL, NULL, 1);";

        [Fact]
        public async Task QueryForm_ReturnsRecordToolbarColumnsPageAndCachedMessages()
        {
            var service = TestDb.Create(Page);
            var id = await service.Add(new Demo { Code = "A1", CreateBy = 1, CreateTime = new DateTime(2026, 3, 4, 5, 6, 7) });
            var form = (await service.QueryForm(new QueryForm { id = id, menuName = "F_Demo" })).result;
            // The text is the creator's UserName, 于 from GHR_Common_000078's Value01, the time to
            // the minute, then two spaces and 创建.
            Assert.Equal("张三 于 2026-03-04 05:06  创建", form.DT_TableDataT1.Single().CreateDataInfo);
            // Without an id, the form returns one new record with Id 0.
            Assert.Equal(0, (await service.QueryForm(new QueryForm { menuName = "F_Demo" })).result.DT_TableDataT1.Single().Id);

            var toolbar = (List<FormToolbar>)((dynamic)form.JM_PageFormActionsT1).Toolbar;
            Assert.Equal(("save", "保存", "save"), (toolbar.Single().fnKey, toolbar.Single().fnTitle, toolbar.Single().icon));
            var columns = (JArray)((dynamic)form.JM_TableColumnT1).TableColumn;
            // Columns keep insertion order rather than rowNum/colNum, and the hidden one is
            // included.
            Assert.Equal(new[] { "Name", "Code", "Hidden" }, columns.Select(x => (string)x["field"]));
            Assert.Equal("示例", (string)columns[0]["label"]);
            // The setting texts are converted to types: "true" to true, "2" to 2, "1" to 1,
            // "false" to false.
            Assert.Equal((true, 2, 1, false), ((bool)columns[1]["required"], (int)columns[0]["rowNum"], (int)columns[0]["isSingleColumn"], (bool)columns[1]["editable"]));
            // A NULL multipleSelect stays a JSON null.
            Assert.Equal((JTokenType.Null, true), (columns[0]["multipleSelect"].Type, (bool)columns[1]["multipleSelect"]));
            Assert.Equal("api/para", (string)columns[1]["dataSource"]);
            var pageForm = ((JArray)((dynamic)form.JM_PageFormT1).PageForm).Single();
            // The title comes from the menu's lang key (示例) and the api name from the menu row.
            Assert.Equal(("示例", "PS_Demo"), ((string)pageForm["pageTitle"], (string)pageForm["apiName"]));
            // GHR_Page_Save has no Value01, so the default language falls back to its LangValue,
            // Save.
            Assert.Equal("Save", form.DT_PageMutiMsg.Single(x => x.field == "GHR_Page_Save").label);

            // After every LangValue is renamed, the default language still returns Save from the
            // cache. Language 2, not read before, returns Changed.
            await service.Db.Ado.ExecuteCommandAsync("UPDATE Ghrs_LangKey SET LangValue = 'Changed'");
            Assert.Equal("Save", (await service.QueryForm(new QueryForm { menuName = "F_Demo" })).result.DT_PageMutiMsg.Single(x => x.field == "GHR_Page_Save").label);
            Assert.Equal("Changed", (await service.QueryForm(new QueryForm { menuName = "F_Demo", langId = 2 })).result.DT_PageMutiMsg.Single(x => x.field == "GHR_Page_Save").label);
        }

        [Fact]
        public async Task QueryExportColumn_ListsVisibleColumnsInRowColumnOrder()
        {
            var service = TestDb.Create(Page);
            var columns = await service.QueryExportColumn("F_Demo");
            // Only visible columns remain, sorted by rowNum then colNum, so Code at 1,2 comes
            // before Name at 2,1; Hidden and the save row are left out.
            Assert.Equal(new[] { "Code", "Name" }, columns.Select(x => x.field));
            // A true multipleSelect turns Select into Select_multiple, and required gives the
            // comment 必填.
            Assert.Equal(("编码", "Select_multiple", "必填", 1L), (columns[0].label, columns[0].elementType, columns[0].Comment, columns[0].sortNum));
            // Name's Input type stays as it is, and its commentText is empty.
            Assert.Equal(("Input", ""), (columns[1].elementType, columns[1].commentText));
        }
    }
}
