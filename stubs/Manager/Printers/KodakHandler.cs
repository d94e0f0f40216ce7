// Stand-in for the kiosk's hardware library (Manager), KODAK printer: a device. Check reports
// the paper count it keeps; Print copies the file to
// <temp>/RalveRel-printed/<printer> and lowers the count.
namespace Manager.KodakHandlers
{
    public class KodakResult
    {
        public bool Success { get; set; }
        public int Count { get; set; }
        public string Message { get; set; }
    }

    public static class KodakHandler
    {
        private static readonly StandInPrinter printer = new StandInPrinter("KODAK", 375);

        public static KodakResult Check() => new KodakResult { Success = true, Count = printer.Paper, Message = "Ready" };

        public static KodakResult Print(string path, int copies, bool crop)
        {
            var (success, message) = printer.Print(path, copies, crop);
            return new KodakResult { Success = success, Count = printer.Paper, Message = message };
        }
    }
}
