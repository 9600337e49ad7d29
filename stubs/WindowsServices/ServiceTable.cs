// Stand-in for the Windows service manager behind ServiceController and WMI's
// Win32_Service: each service's status and start mode, kept as "name status mode"
// lines in services.txt in the working directory.
using System.Collections.Generic;
using System.IO;

namespace System.ServiceProcess {

    static class ServiceTable {
        const string FileName = "services.txt";

        public static string[] Read(string name) {
            foreach (string line in Lines()) {
                string[] fields = line.Split(' ');
                if (fields[0] == name)
                    return fields;
            }
            return new string[] { name, ServiceControllerStatus.Stopped.ToString(), "Manual" };
        }
        public static void Write(string name, string status, string startMode) {
            List<string> lines = new List<string>();
            foreach (string line in Lines())
                if (line.Split(' ')[0] != name)
                    lines.Add(line);
            lines.Add(name + " " + status + " " + startMode);
            File.WriteAllLines(FileName, lines);
        }
        static string[] Lines() {
            return File.Exists(FileName) ? File.ReadAllLines(FileName) : new string[0];
        }
    }
}
