using System;
using System.Windows.Forms;

namespace NVRbackup
{
    // NVRbackup.exe [canali [baseCam]]
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Form1 f1 = new Form1();
            // Defaults to 64 channels; a non-numeric argument throws before the form opens.
            f1.nNumCanali = args.Length > 0 ? int.Parse(args[0]) : 64;
            // Both fields take the second argument, 0 by default.
            f1.iBaseCameraPath = f1.bDornevikDVR = args.Length > 1 ? int.Parse(args[1]) : 0;
            Application.Run(f1);
        }
    }
}
