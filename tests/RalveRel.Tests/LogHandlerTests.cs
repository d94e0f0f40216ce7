/*
 * Checks that LogHandler output reaches the daily log file and the chat alert endpoint. The file
 * checks read today's log through LogLines. The alert check polls the JSON-lines record of
 * outgoing HTTP requests until its message shows up.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using RalveRel.Enums;
using RalveRel.Handlers;
using RalveRel.Models;
using RalveRel.ViewModel;
using Xunit;

namespace RalveRel.Tests
{
    public class LogHandlerTests
    {
        /// <summary>
        /// Today's lines of the log file beside the program (NLog.config).
        /// </summary>
        private static string[] LogLines()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            // FileShare.ReadWrite lets the file be read while the logger still holds it open for
            // writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd().Split('\n');
        }

        [Fact]
        public void ALogLineReachesTheLogFile()
        {
            // The Guid makes the line unique, so lines from earlier runs on the same day can't
            // satisfy the check.
            string text = "log line " + Guid.NewGuid();

            LogHandler.Log(text);

            Assert.Contains(LogLines(), line => line.Contains("INFO " + text));
        }

        [Fact]
        public void AMarkedMethodWritesItsInitEnterAndExitLinesWithItsArguments()
        {
            string code = "73534";

            DeviceHandler.CheckBarcode(42, code);

            // Earlier runs on the same day write identical lines, so only the last three matches
            // are compared. The stage word is the text after the first ']' up to the next ':'.
            string[] lines = LogLines().Where(l => l.Contains("RalveRel.Handlers.DeviceHandler.CheckBarcode | Params: 42, 73534")).ToArray();
            Assert.Equal(new[] { "Init", "Enter", "Exit" }, lines.Skip(lines.Length - 3).Select(l => l.Split(']')[1].Trim().Split(':')[0]));
        }

        [Fact]
        public void AMarkedMethodThatThrowsWritesItsExceptionLineAndTheCallerStillGetsTheException()
        {
            Assert.Throws<NullReferenceException>(() => ImageHandler.MakeSepia(null));

            // In the exception line, the Params slot holds the exception's message instead of the
            // arguments.
            Assert.Contains(LogLines(), line => line.Contains("Exception: RalveRel.Handlers.ImageHandler.MakeSepia | Params: Object reference not set"));
        }

        [Theory]
        [InlineData(GROUP_TYPES.VELVALIN, "-1001")]
        [InlineData(GROUP_TYPES.FOTOMATIK, "-1002")]
        [InlineData(GROUP_TYPES.KUVETY, "-1003")]
        public void AnAlertReachesTheChatOfTheDevicesGroup(GROUP_TYPES group, string chat)
        {
            string text = "alert " + Guid.NewGuid();
            MainViewModel.Instance.Device = new DeviceModel { DeviceName = "Kiosk-" + group, Group = group };

            LogHandler.Log(text, true);

            JObject message = null;
            // The alert is sent in the background, so the record file is polled up to 100 times at
            // 100 ms each, about ten seconds, before the test gives up.
            for (int i = 0; i < 100 && message == null; i++)
            {
                Thread.Sleep(100);
                string records = Work.Path("http", "telegram.jsonl");
                if (File.Exists(records))
                    message = File.ReadAllLines(records).Select(JObject.Parse).FirstOrDefault(m => ((string)m["text"]).Contains(text));
            }
            Assert.NotNull(message);
            Assert.Equal(chat, (string)message["chat_id"]);
            // The value is upper-cased before comparing, so any casing of HTML passes.
            Assert.Equal("HTML", ((string)message["parse_mode"]).ToUpperInvariant());
            Assert.Contains("<strong>CIHAZ : Kiosk-" + group + " </strong >", (string)message["text"]);
            Assert.Equal("0000000000:YOUR_TELEGRAM_BOT_TOKEN", (string)message["token"]);
        }
    }
}
