// Stand-in for the kiosk's hardware library (Manager), Arduino light controller: a device, so it
// only records the channel/value pairs it is sent.
using System;
using System.Collections.Generic;

namespace Manager.ArduinoHandlers
{
    public class ArduinoResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    public static class ArduinoHandler
    {
        /// <summary>
        /// Every pair sent, oldest first.
        /// </summary>
        public static List<Tuple<int, int>> Sent { get; } = new List<Tuple<int, int>>();

        public static ArduinoResult Search() => new ArduinoResult { Success = true, Message = "Arduino stand-in found" };

        public static ArduinoResult LoadHex() => new ArduinoResult { Success = true, Message = "Hex loaded" };

        public static ArduinoResult Send(List<Tuple<int, int>> values)
        {
            lock (Sent)
                Sent.AddRange(values);
            return new ArduinoResult { Success = true, Message = "Sent" };
        }
    }
}
