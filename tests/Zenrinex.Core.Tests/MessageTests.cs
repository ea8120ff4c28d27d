/*
 * Sends two messages through DemoService.SendMessage and checks the rows it writes. Each receiver
 * gets one Ghrm_MessageText row and one Ghrm_MessageUser row, and each call queues one
 * PS_CreateWorkwxMsg row holding a JSON array.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Zenrinex.Core.Tests
{
    public class MessageTests
    {
        [Fact]
        public async Task SendMessage_WritesTextAndUserRows_AndQueuesTheWorkWechatMessage()
        {
            var service = TestDb.Create("INSERT INTO Ghrs_Parameter VALUES ('GHRURL', 'sume.example');");
            await service.SendMessage(new List<int> { 7, 8 }, "面试通知", "明天面试", "https://ghr/resume/1");
            await service.SendMessage(new List<int> { 9 }, "提醒", "请确认");

            var texts = await service.Db.Ado.SqlQueryAsync<(long, string, string, string, string)>("SELECT MessageTextID, Title, JumpType, WEBUrl, Tag FROM Ghrm_MessageText ORDER BY MessageTextID");
            // Passing a url gives JumpType link with that WEBUrl; leaving it out gives text and a
            // null url. Both calls are tagged Resume.
            Assert.Equal(new[] { (1L, "面试通知", "link", "https://ghr/resume/1", "Resume"), (2L, "面试通知", "link", "https://ghr/resume/1", "Resume"), (3L, "提醒", "text", null, "Resume") }, texts);
            var users = await service.Db.Ado.SqlQueryAsync<(long, long)>("SELECT MessageTextID, ReceiveStaffID FROM Ghrm_MessageUser ORDER BY MessageUserID");
            Assert.Equal(new[] { (1L, 7L), (2L, 8L), (3L, 9L) }, users);

            var queued = await service.Db.Ado.SqlQueryAsync<(string, string)>("SELECT Json, Module FROM PS_CreateWorkwxMsg");
            Assert.Equal(new[] { "Resume", "Resume" }, queued.Select(x => x.Item2));
            // Each queued row holds one message object, and a call's receivers are joined with ','
            // in toStaffIDs.
            var message = (JObject)JArray.Parse(queued[0].Item1).Single();
            Assert.Equal("面试通知", (string)message["title"]);
            Assert.Equal("text", (string)message["msgtype"]);
            // The expected text contains a backslash followed by n, not a line break.
            Assert.Equal("明天面试\\n请至【GHR人力资源系统-招聘】下查看", (string)message["description"]);
            // The url depends on the GHRURL parameter inserted above.
            Assert.Equal("Resume.example/appOauth.html?jumpPage=F_APP_message/msgGroupList", (string)message["url"]);
            Assert.Equal("7,8", (string)message["toStaffIDs"]);
            Assert.Equal("9", (string)JArray.Parse(queued[1].Item1)[0]["toStaffIDs"]);
        }
    }
}
