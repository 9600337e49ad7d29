using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace NETbackup
{
    public partial class Form1 : Form
    {
        public string sIPaddr, sNUMcam, sBaseCam, sDestinationPath, sCreateLogFile;
        public string sTlcMask, sDataInizio, sOraInizio, sDataFine, sOraFine;

        public DelegateListBoxAddString m_DelegateListBoxAddString;
        public DelegateIsItemChecked m_DelegateIsItemChecked;
        public DelegateEnableLAbel2 m_DelegateEnableLAbel2;
        public DelegateGetStartTime m_DelegateGetStartTime;
        public DelegateGetEndTime m_DelegateGetEndTime;
        public DelegateGetFilelistCount m_DelegateGetFilelistCount;
        public DelegateFilelistCopy m_DelegateFilelistCopy;
        public DelegateIncrementProgBar m_DelegateIncrementProgBar;
        public DelegateThreadFinished m_DelegateThreadFinished;
        public DelegateGetTextBox1 m_DelegateGetTextBox1;
        public DelegateGetTextBox3 m_DelegateGetTextBox3;
        public DelegateGetCheckStateCheckBox1 m_DelegateGetCheckStateCheckBox1;
        public DelegateSetLabel5 m_DelegateSetLabel5;

        // cartelle di registrazione del DVR: sRemoteDirs[i] = "/nome/"
        public int[] iNumRemoteDirs = new int[0];
        public string[] sRemoteDirs = new string[0];

        private string sParam4, sParam6;
        private List<RemoteFilesList> remoteFiles = new List<RemoteFilesList>();
        private ManualResetEvent m_EventStop, m_EventStopped;
        private Thread m_WorkerThread;

        public Form1(string param4, string param6)
        {
            sParam4 = param4;
            sParam6 = param6;
            InitializeComponent();

            m_DelegateListBoxAddString = delegate(string s)
            {
                listBox1.Items.Add(s);
                if (sCreateLogFile == "1")
                    File.AppendAllText("NETbackup.log", s + Environment.NewLine);
            };
            m_DelegateIsItemChecked = delegate(int index) { return index < checkedListBox1.Items.Count && checkedListBox1.GetItemChecked(index); };
            m_DelegateEnableLAbel2 = delegate(int value) { label2.Enabled = value == 1; };
            m_DelegateGetStartTime = delegate { return dateTimePicker1.Value; };
            m_DelegateGetEndTime = delegate { return dateTimePicker2.Value; };
            m_DelegateGetFilelistCount = new DelegateGetFilelistCount(GetFilelistCount);
            m_DelegateFilelistCopy = delegate(int index, int iRemoteDirIndex, RemoteFilesList[] rfl) { remoteFiles.CopyTo(0, rfl, 0, Math.Min(rfl.Length, remoteFiles.Count)); };
            m_DelegateIncrementProgBar = delegate(int value) { progressBar1.Value = Math.Min(value, progressBar1.Maximum); };
            m_DelegateThreadFinished = new DelegateThreadFinished(ThreadFinished);
            m_DelegateGetTextBox1 = delegate { return textBox1.Text; };
            m_DelegateGetTextBox3 = delegate { return textBox3.Text; };
            m_DelegateGetCheckStateCheckBox1 = delegate { return checkBox1.CheckState; };
            m_DelegateSetLabel5 = delegate(string s) { label5.Text = s; };
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            int iNumCam, iBaseCam;
            int.TryParse(sNUMcam, out iNumCam);
            int.TryParse(sBaseCam, out iBaseCam);
            textBox3.Text = sIPaddr;
            textBox1.Text = sDestinationPath;
            for (int i = 0; i < iNumCam; i++)
            {
                checkedListBox1.Items.Add("Cam " + (iBaseCam + i), i < sTlcMask.Length && sTlcMask[i] == '1');
            }
            if (sDataInizio != "")
            {
                dateTimePicker1.Value = DateTime.ParseExact(sDataInizio + " " + sOraInizio, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                dateTimePicker2.Value = DateTime.ParseExact(sDataFine + " " + sOraFine, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }
        }

        public int GetMaxRemoteDirs()
        {
            return sRemoteDirs.Length;
        }

        // legge dalla root FTP del DVR le cartelle di registrazione
        private void ReadRemoteDirs()
        {
            List<string> dirs = new List<string>();
            foreach (string[] entry in ListFtp("ftp://" + textBox3.Text + "/"))
            {
                if (entry[0].StartsWith("d"))
                    dirs.Add("/" + entry[8] + "/");
            }
            sRemoteDirs = dirs.ToArray();
            iNumRemoteDirs = new int[sRemoteDirs.Length];
            for (int i = 0; i < iNumRemoteDirs.Length; i++)
                iNumRemoteDirs[i] = 1;
        }

        private static List<string[]> ListFtp(string url)
        {
            List<string[]> entries = new List<string[]>();
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
            request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
            using (StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] fields = line.Split(new char[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length == 9)
                        entries.Add(fields);
                }
            }
            return entries;
        }

        private int GetFilelistCount(int index, int iRemoteDirIndex)
        {
            remoteFiles.Clear();
            try
            {
                int iCamFolder = index + (checkBox1.Checked ? 1 : 0);
                foreach (string[] entry in ListFtp("ftp://" + textBox3.Text + sRemoteDirs[iRemoteDirIndex] + iCamFolder + "/"))
                {
                    if (entry[0].StartsWith("-"))
                    {
                        RemoteFilesList rfl = new RemoteFilesList();
                        rfl.SetName(entry[8]);
                        long dim;
                        long.TryParse(entry[4], out dim);
                        rfl.SetDim(dim);
                        remoteFiles.Add(rfl);
                    }
                }
            }
            catch (WebException ex) when ((ex.Response as FtpWebResponse)?.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
            {
                // cartella della telecamera non presente sul DVR
            }
            return remoteFiles.Count;
        }

        public static string Download(string url, string destinationFolder)
        {
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                using (Stream ftpStream = request.GetResponse().GetResponseStream())
                using (FileStream file = File.Create(destinationFolder + Path.GetFileName(new Uri(url).LocalPath)))
                {
                    ftpStream.CopyTo(file);
                }
                return "Download complete.";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private void ThreadFinished()
        {
            button1.Enabled = true;
            button2.Enabled = false;
        }

        // Start
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                ReadRemoteDirs();
            }
            catch (Exception ex)
            {
                m_DelegateListBoxAddString(ex.Message);
                return;
            }
            button1.Enabled = false;
            button2.Enabled = true;
            m_EventStop = new ManualResetEvent(false);
            m_EventStopped = new ManualResetEvent(false);
            m_WorkerThread = new Thread(new ThreadStart(new Mp4CopyProcess(m_EventStop, m_EventStopped, this).Run));
            m_WorkerThread.Start();
        }

        // Stop
        private void button2_Click(object sender, EventArgs e)
        {
            SmallThread.Stop(m_WorkerThread, m_EventStop, m_EventStopped);
            ThreadFinished();
        }

        // Esci
        private void label2_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
