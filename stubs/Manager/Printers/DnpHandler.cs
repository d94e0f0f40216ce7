// Stand-in for the kiosk's hardware library (Manager), DNP printer: a device. Check reports
// the paper count it keeps; Print copies the file to
// <temp>/RalveRel-printed/<printer> and lowers the count.
namespace Manager.DnpHandlers
{
    public class DnpResult
    {
        public bool Success { get; set; }
        public int Count { get; set; }
        public string Message { get; set; }
    }

    public static class DnpHandler
    {
        private static readonly StandInPrinter printer = new StandInPrinter("DNP", 400);

        public static DnpResult Check() => new DnpResult { Success = true, Count = printer.Paper, Message = "Ready" };

        public static DnpResult Print(string path, int copies, bool crop)
        {
            var (success, message) = printer.Print(path, copies, crop);
            return new DnpResult { Success = success, Count = printer.Paper, Message = message };
        }
    }
}
