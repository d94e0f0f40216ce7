/*
 * Sends each message to NLog at Info level. When asked, it also posts an HTML-formatted copy to a
 * Telegram chat. The chat is chosen by the current device's group, read from the shared
 * MainViewModel instance. The bot client and chat ids come from app settings.
 */
using System;
using System.Configuration;
using System.Net;
using System.Threading.Tasks;
using NLog;
using Telegram.Bot;
using Telegram.Bot.Types.Enums;
using static RalveRel.ViewModel.MainViewModel;

namespace RalveRel.Handlers
{
    public static class LogHandler
    {
        private static readonly Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Built once, when the class is first used, from the TelegramToken and TelegramApiUrl app
        /// settings.
        /// </summary>
        private static readonly TelegramBotClient bot = new TelegramBotClient(new TelegramBotClientOptions(ConfigurationManager.AppSettings["TelegramToken"], ConfigurationManager.AppSettings["TelegramApiUrl"]));

        public static void Log(string content, bool telegram = false)
        {
            logger.Info(content);

            // Telegram delivery needs Instance.Device to be set. The NLog line above is written
            // either way.
            if (telegram)
            {
                var groupId = string.Empty;
                // ADMIN and VELVALIN share the admin chat, and six visa-related groups share the
                // visa chat. Any other group leaves groupId empty.
                switch (Instance.Device.Group)
                {
                    case Enums.GROUP_TYPES.ADMIN:
                    case Enums.GROUP_TYPES.VELVALIN:
                        groupId = ConfigurationManager.AppSettings["TelegramAdminChatId"];
                        break;
                    case Enums.GROUP_TYPES.FOTOMATIK:
                        groupId = ConfigurationManager.AppSettings["TelegramFotomatikChatId"];
                        break;
                    case Enums.GROUP_TYPES.TRVISA:
                    case Enums.GROUP_TYPES.IRAK:
                    case Enums.GROUP_TYPES.TURKMENISTAN:
                    case Enums.GROUP_TYPES.MOBESE:
                    case Enums.GROUP_TYPES.KUVETY:
                    case Enums.GROUP_TYPES.CEZAYIR:
                        groupId = ConfigurationManager.AppSettings["TelegramVisaChatId"];
                        break;
                }

                // The text is parsed as HTML, so the device name and content are escaped, and the
                // time uses the current culture's default format.
                string telegramContent =
                    "<strong><strong> &#x1F4A5 INFORMATION &#x1F4A5 </strong></strong>\n" +
                    "<strong>CIHAZ : " + WebUtility.HtmlEncode(Instance.Device.DeviceName) + " </strong >\n" +
                    "<strong>MESAJ: " + WebUtility.HtmlEncode(content) + " </strong >\n" +
                    "<strong>TARIH : " + DateTime.Now.ToString() + " </strong >\n\n";

                // The send runs on the thread pool and is not awaited. Log returns before
                // delivery, and errors from the send never reach the caller.
                Task.Run(async () =>
                {
                    await bot.SendMessage(
                         chatId: groupId,
                         text: telegramContent,
                         parseMode: ParseMode.Html
                     );
                });
            }
        }
    }
}
