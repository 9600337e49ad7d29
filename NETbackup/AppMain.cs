/*
 * Runs the program as a single instance. Main maps a positional argument list onto twelve setting
 * strings. Then, only when the named mutex was newly created, it sets up visual styles and the
 * skin library, builds Form1, hands it the settings and runs it until it closes. RemoteFilesList
 * holds one remote file's name and size, plus a timestamp that SetName reads from the first eight
 * hex digits of the name, taken as seconds since 1970.
 */
using System;
using System.Net.Security;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;

namespace NETbackup
{
    /// <summary>
    /// Plain holder for one remote file entry. Its timestamp is derived from the name rather than
    /// set directly.
    /// </summary>
    public class RemoteFilesList
    {
        private string name = "";
        /// <summary>
        /// Stays at default(DateTime) unless a name with a parsable hex prefix has been set. A
        /// later name that fails to parse leaves the previous value in place.
        /// </summary>
        private DateTime filetime;
        private long dim;

        public void SetName(string s)
        {
            this.name = s;
            long ctime;
            // Only the first eight characters are read, as hex with no "0x" prefix. For example,
            // "00000E10_a.dat" gives 3600 seconds, one hour past the epoch, before conversion to
            // local time. Names shorter than eight characters, or with a non-hex character in that
            // prefix, store the name but leave filetime unchanged.
            if (s.Length >= 8 && long.TryParse( s.Substring(0, 8),NumberStyles.AllowHexSpecifier, null, out ctime))
                this.filetime = CTimeToDate(ctime);
        }
        public string GetName()
        {
            return this.name;
        }


        public void SetDim(long d)
        {
            this.dim = d;
        }
        public long GetDim()
        {
            return this.dim;
        }
      
        public DateTime GetFiletime()
        {
            return this.filetime;
        }
        static DateTime CTimeToDate(long CTime)
        {
            // One second is 10,000,000 ticks. Eight hex digits give at most FFFFFFFF, about 4.29e9
            // seconds, which stays well inside long and DateTime range after scaling.
            TimeSpan tsTimeAfter1Jan70 = TimeSpan.FromTicks(CTime * 10000000);
            DateTime dtDateLocalTime = new DateTime(1970, 1, 1).Add(tsTimeAfter1Jan70);
            // The epoch value is built without a time zone and converted here from UTC to the
            // machine's local time.
            return TimeZone.CurrentTimeZone.ToLocalTime(dtDateLocalTime);
        }
    }



    //inizializza  parametri form e fa partire applicazione
    static class Program
    {
        /// <summary>
        /// Each read constructs a new named mutex that requests initial ownership. The value is
        /// true only when no other process already holds that name. Main reads it exactly once.
        /// </summary>
        static bool PrimoAvvio
        {
            get
            {
                bool created;
                appMutex = new Mutex(true, "NETbackup.exe", out created);
                return created;
            }
        }
        /// <summary>
        /// Holding the mutex in a static field keeps it referenced while Application.Run executes,
        /// so the name stays owned for the life of the form.
        /// </summary>
        private static Mutex appMutex;  

        [STAThread]
        static void Main(String[] args)
        {
            String s_IPaddr;
            String s_NUMcam;
            String s_Param4;
            String s_BaseCam;
            String s_DestinationPath;
            String s_Param6;
            String s_CreateLog;
            String s_TlcMask;
            String s_DataInizio;
            String s_OraInizio;
            String s_DataFine;
            String s_OraFine;


            // Arguments are positional. The order is IP address, camera count, base camera,
            // Param4, destination path, Param6, log flag, TlcMask, start date, start time, end
            // date, end time. Any slot not supplied becomes "", except camera count, which
            // defaults to "64", and base camera, which defaults to "0".
            if (args.Length == 1)   //se passo solo l'indirizzo
            {
                s_IPaddr = args[0];
                s_NUMcam = "64";
                s_BaseCam = "0";
                s_Param4 = "";
                s_DestinationPath = "";
                s_Param6 = "";
                s_CreateLog = "";
                s_TlcMask = "";
                s_DataInizio = "";
                s_OraInizio = "";
                s_DataFine = "";
                s_OraFine = "";
            }
            else if (args.Length == 2)   
            {            
                s_IPaddr = args[0];
                s_NUMcam = args[1];
                s_BaseCam = "0";
                s_Param4 = "";
                s_DestinationPath = "";
                s_Param6 = "";
                s_CreateLog = "";
                s_TlcMask = "";
                s_DataInizio = "";
                s_OraInizio = "";
                s_DataFine = "";
                s_OraFine = "";
            }
            else if (args.Length == 3)  
            {            
                s_IPaddr = args[0];
                s_NUMcam = args[1];
                s_BaseCam = args[2];
                s_Param4 = "";
                s_DestinationPath = "";
                s_Param6 = "";
                s_CreateLog = "";
                s_TlcMask = "";
                s_DataInizio = "";
                s_OraInizio = "";
                s_DataFine = "";
                s_OraFine = "";
            }
            else if (args.Length == 4)
            {
                s_IPaddr = args[0];
                s_NUMcam = args[1];
                s_BaseCam = args[2];
                s_Param4 = args[3];
                s_DestinationPath = "";
                s_Param6 = "";
                s_CreateLog = "";
                s_TlcMask = "";
                s_DataInizio = "";
                s_OraInizio = "";
                s_DataFine = "";
                s_OraFine = "";
            }
            else if (args.Length == 5)   // passata anche destpath
            {
                s_IPaddr = args[0];
                s_NUMcam = args[1];
                s_BaseCam = args[2];
                s_Param4 = args[3];
                s_DestinationPath = args[4];
                s_Param6 = "";
                s_CreateLog = "";
                s_TlcMask = "";
                s_DataInizio = "";
                s_OraInizio = "";
                s_DataFine = "";
                s_OraFine = "";
            }
            else if (args.Length == 6)
            {
                s_IPaddr = args[0];
                s_NUMcam = args[1];
                s_BaseCam = args[2];
                s_Param4 = args[3];
                s_DestinationPath = args[4];
                s_Param6 = args[5];
                s_CreateLog = "";
                s_TlcMask = "";
                s_DataInizio = "";
                s_OraInizio = "";
                s_DataFine = "";
                s_OraFine = "";
            }

            else if (args.Length == 7)   // passata anche CreateEvent-log
            {
                s_IPaddr = args[0];
                s_NUMcam = args[1];
                s_BaseCam = args[2];
                s_Param4 = args[3];
                s_DestinationPath = args[4];
                s_Param6 = args[5];
                s_CreateLog = args[6];
                s_TlcMask = "";
                s_DataInizio = "";
                s_OraInizio = "";
                s_DataFine = "";
                s_OraFine = "";
            }
            else if (args.Length == 12) // se passo anche TlcMask e orario
            {
                s_IPaddr = args[0];
                s_NUMcam = args[1];
                s_BaseCam = args[2];
                s_Param4 = args[3];
                s_DestinationPath = args[4];
                s_Param6 = args[5];
                s_CreateLog = args[6];
                s_TlcMask = args[7];
                s_DataInizio = args[8];
                s_OraInizio = args[9];
                s_DataFine = args[10];
                s_OraFine = args[11];
            }
            else
            {
                // Covers zero arguments, 8 to 11, and more than 12. Every setting is blanked and a
                // message is printed, but execution still continues into form startup.
                s_IPaddr = "";
                s_NUMcam = "";
                s_BaseCam = "";
                s_Param4 = "";
                s_DestinationPath = "";
                s_Param6 = "";
                s_CreateLog = "";
                s_TlcMask = "";
                s_DataInizio = "";
                s_OraInizio = "";
                s_DataFine = "";
                s_OraFine = "";

                Console.WriteLine("invalid parameters number : " + args.Length);
            }

            if (PrimoAvvio)
            {
                // These two calls must come before any window is created.
                // SetCompatibleTextRenderingDefault throws if a window already exists.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
            // The skin library is initialised, licensed, given its decoration mode, loaded from
            // the skin file and applied before Form1 is constructed, so the form is created with
            // the skin active.
            DMSoft.SkinCrafter.Init(); // initialize the library before using it
            DMSoft.SkinCrafter skincrafter;
            skincrafter = new DMSoft.SkinCrafter();  // create a new instance of the object
            string licensee;
            string company;
            string email;
            string serialkey;

            licensee = "Example Licensee";
            company = "Example Company";
            email = "licensee@example.com";
            serialkey = "YOUR_SERIAL_KEY";

            skincrafter.InitLicenKeys(licensee, company, email, serialkey);
            skincrafter.InitDecoration(true);  // decorate all the forms
            skincrafter.LoadSkinFromFile("Jalvirel.skf"); // load a skin
            skincrafter.ApplySkin(); // apply the loaded skin

            // Param4 and Param6 go through the constructor. The remaining settings are assigned as
            // fields afterwards, before Application.Run shows the form.
            Form1 f1 = new Form1(s_Param4, s_Param6);

            f1.sIPaddr = s_IPaddr;
            f1.sNUMcam = s_NUMcam;
            f1.sBaseCam = s_BaseCam;
            f1.sDestinationPath = s_DestinationPath;
            f1.sCreateLogFile = s_CreateLog;
            f1.sTlcMask = s_TlcMask;
            f1.sDataInizio = s_DataInizio;
            f1.sOraInizio = s_OraInizio;
            f1.sDataFine = s_DataFine;
            f1.sOraFine = s_OraFine;


                // Blocks until the main form closes. The skin teardown that follows runs in
                // reverse order of setup.
                Application.Run(f1);
                skincrafter.DeInitDecoration();
                DMSoft.SkinCrafter.Terminate();  // terminate the library usage

            
            
            }
            else
            {
                // A second instance only shows this message, and its arguments are discarded.
                MessageBox.Show("Too many Instances of NETbackup (only one is permitted)");
            }
        }
    }
}
