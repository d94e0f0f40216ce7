// Stand-in for the kiosk's hardware library (Manager), shared by the DNP and Kodak printer
// stand-ins: a printer that keeps a paper count and writes each printed file to a folder.
using System;
using System.IO;

namespace Manager
{
    internal class StandInPrinter
    {
        private readonly string _name;

        public StandInPrinter(string name, int paper)
        {
            _name = name;
            Paper = paper;
            OutputFolder = Path.Combine(Path.GetTempPath(), "RalveRel-printed", name);
        }

        public int Paper { get; set; }

        public string OutputFolder { get; }

        public (bool success, string message) Print(string path, int copies, bool crop)
        {
            if (!File.Exists(path))
                return (false, $"{_name}: file not found: {path}");
            if (Paper < copies)
                return (false, $"{_name}: out of paper");
            Directory.CreateDirectory(OutputFolder);
            for (int i = 1; i <= copies; i++)
            {
                string name = $"{DateTime.Now:yyyyMMdd_HHmmssfff}_{i}{(crop ? "_crop" : "")}{Path.GetExtension(path)}";
                File.Copy(path, Path.Combine(OutputFolder, name), true);
            }
            Paper -= copies;
            return (true, $"{_name}: printed {copies}");
        }
    }
}
