using System;
using System.Threading;
using System.Windows.Forms;
using NETbackup;

namespace NVRbackup
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// nNumCanali and iBaseCameraPath must be set before the form loads. Left at 0, the channel
        /// list is empty and nothing is copied.
        /// </summary>
        public int nNumCanali, iBaseCameraPath, bDornevikDVR;
        public string sMp4 = ".mp4";

        public DelegateEnableLAbel2 m_DelegateEnableLAbel2;
        public DelegateGetStartTime m_DelegateGetStartTime;
        public DelegateGetEndTime m_DelegateGetEndTime;
        public DelegateIsItemChecked m_DelegateIsItemChecked;
        public DelegateGetTextBox1 m_DelegateGetTextBox1;
        public DelegateGetTextBox2 m_DelegateGetTextBox2;
        public DelegateSetLabel5 m_DelegateSetLabel5;
        public DelegateIncrementProgBar m_DelegateIncrementProgBar;
        public DelegateListBoxAddString m_DelegateListBoxAddString;
        public DelegateThreadFinished m_DelegateThreadFinished;

        private ManualResetEvent m_EventStop, m_EventStopped;
        private Thread m_WorkerThread;

        public Form1()
        {
            InitializeComponent();

            // Only 1 enables the label; any other value disables it.
            m_DelegateEnableLAbel2 = delegate(int value) { label2.Enabled = value == 1; };
            m_DelegateGetStartTime = delegate { return dateTimePicker1.Value; };
            m_DelegateGetEndTime = delegate { return dateTimePicker2.Value; };
            m_DelegateIsItemChecked = delegate(int index) { return checkedListBox1.GetItemChecked(index); };
            m_DelegateGetTextBox1 = delegate { return textBox1.Text; };
            m_DelegateGetTextBox2 = delegate { return textBox2.Text; };
            m_DelegateSetLabel5 = delegate(string s) { label5.Text = s; };
            // The clamp keeps a file count above Maximum from throwing on the UI thread.
            m_DelegateIncrementProgBar = delegate(int value) { progressBar1.Value = Math.Min(value, progressBar1.Maximum); };
            m_DelegateListBoxAddString = delegate(string s) { listBox1.Items.Add(s); };
            m_DelegateThreadFinished = new DelegateThreadFinished(ThreadFinished);
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            for (int i = 0; i < nNumCanali; i++)
            {
                checkedListBox1.Items.Add("Cam " + (iBaseCameraPath + i));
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
            button1.Enabled = false;
            button2.Enabled = true;
            // New events for each run, so the set state from an earlier stop cannot abort the new
            // one.
            m_EventStop = new ManualResetEvent(false);
            m_EventStopped = new ManualResetEvent(false);
            m_WorkerThread = new Thread(new ThreadStart(new AVICopyProcess(m_EventStop, m_EventStopped, this).Run));
            m_WorkerThread.Start();
        }

        // Stop
        private void button2_Click(object sender, EventArgs e)
        {
            SmallThread.Stop(m_WorkerThread, m_EventStop, m_EventStopped);
            // Needed because the worker's stop path returns without calling ThreadFinished.
            ThreadFinished();
        }

        // Esci
        private void label2_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
