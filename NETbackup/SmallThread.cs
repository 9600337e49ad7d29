/*
 * Declares delegate signatures for adding list text, reading checkboxes and text boxes, getting
 * times, copying file lists, and updating progress and labels. It also defines SmallThread.Stop,
 * which signals a worker thread to stop and waits for it without blocking the UI thread's message
 * loop.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace NETbackup
{
    #region definizione delegati

    public delegate void DelegateListBoxAddString(String s);
    public delegate bool DelegateIsItemChecked(int index);
    public delegate void DelegateEnableLAbel2(int value);
    public delegate DateTime DelegateGetEndTime();
    public delegate DateTime DelegateGetStartTime();
    public delegate int DelegateGetFilelistCount(int index, int iRemoteDirIndex);
    public delegate void DelegateFilelistCopy(int index, int iRemoteDirIndex, RemoteFilesList[] rfl);
    public delegate void DelegateIncrementProgBar(int value);
    public delegate void DelegateThreadFinished();
    public delegate string DelegateGetTextBox1();
    public delegate string DelegateGetTextBox2();
    public delegate string DelegateGetTextBox3();
    public delegate CheckState DelegateGetCheckStateCheckBox1();
    public delegate void DelegateSetLabel5(string s);

    #endregion

    public static class SmallThread
    {
        // Stop: il thread chiama il form con Invoke, quindi si attende processando i messaggi
        public static void Stop(Thread worker, ManualResetEvent eventStop, ManualResetEvent eventStopped)
        {
            // A null or already finished worker returns at once, and neither event is touched.
            if (worker != null && worker.IsAlive)
            {
                eventStop.Set();
                // Waits in 100 ms slices, pumping messages between them. This lets the worker's
                // pending Invoke calls complete instead of deadlocking. The loop ends when the
                // worker exits or signals eventStopped, whichever comes first.
                while (worker.IsAlive && !eventStopped.WaitOne(100, true))
                    Application.DoEvents();
            }
        }
    }
}
