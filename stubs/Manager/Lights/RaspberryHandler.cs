// Stand-in for the kiosk's hardware library (Manager), Raspberry Pi light controller: a device, so
// it only records the channel/value pairs it is sent.
using System;
using System.Collections.Generic;

namespace Manager.RaspberryHandlers
{
    public class RaspberryResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    public static class RaspberryHandler
    {
        /// <summary>
        /// Every pair sent, oldest first.
        /// </summary>
        public static List<Tuple<int, int>> Sent { get; } = new List<Tuple<int, int>>();

        public static RaspberryResult Send(List<Tuple<int, int>> values)
        {
            lock (Sent)
                Sent.AddRange(values);
            return new RaspberryResult { Success = true, Message = "Sent" };
        }
    }
}
