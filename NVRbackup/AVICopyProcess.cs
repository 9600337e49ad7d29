/*
 * Copies MP4 recordings from a source tree into a backup folder on a worker thread, keeping only
 * the files whose hex-encoded name time falls in a chosen time window, and then copies a fixed set
 * of program files and installers next to them. Every read of form input and every progress or
 * status update goes through Form1.Invoke, so the UI controls are only touched on the form's
 * thread. A stop request is checked after each examined file. A stop sets the stopped event and
 * returns early, skipping the extra files and the finished notification.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Windows.Forms;

namespace NVRbackup
{
    public class AVICopyProcess
    {
        /// <summary>
        /// Polled without blocking during the file loop to find out whether the caller asked the
        /// copy to stop.
        /// </summary>
        private ManualResetEvent m_EventStop;
        /// <summary>
        /// Set by Run only when it exits early because of a stop request.
        /// </summary>
        private ManualResetEvent m_EventStopped;
        private Form1 m_form;

        /// <summary>
        /// Run should be started on a separate thread, because its Invoke calls block until the
        /// form's thread handles them.
        /// </summary>
        public AVICopyProcess(ManualResetEvent eventStop,ManualResetEvent eventStopped, Form1 form) 
        {
            m_EventStop = eventStop;
            m_EventStopped = eventStopped;
            m_form = form;
        }

        // Thread method
        public void Run()
        {
            int i;
            int iFileCount = 0;
            DateTime startTime;
            DateTime endTime;
            DirectoryInfo diCopyDir;
            DirectoryInfo diTgtFolder;

            // Argument 0 at the start and 1 on both exit paths brackets the run with the same
            // delegate.
            m_form.Invoke (m_form.m_DelegateEnableLAbel2,0);

            startTime = (DateTime)m_form.Invoke(m_form.m_DelegateGetStartTime);
            endTime = (DateTime)m_form.Invoke(m_form.m_DelegateGetEndTime);                        

            // Each checked channel i maps to folder number iBaseCameraPath + i, both under the
            // destination and under the source.
            for (i = 0; i < m_form.nNumCanali; i++)
            {
                if ((bool)m_form.Invoke(m_form.m_DelegateIsItemChecked, i))
                {
                    // TextBox1 text is joined with no separator, so it must already end with a
                    // backslash, unlike TextBox2, which gets one added.
                    diCopyDir = new DirectoryInfo((string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"RecStrm\" + (m_form.iBaseCameraPath + i).ToString());

                    if (!diCopyDir.Exists)
                    {
                        diCopyDir.Create();
                    }

                    m_form.Invoke(m_form.m_DelegateSetLabel5, "Creazione " + (m_form.iBaseCameraPath + i).ToString() + " Directory.");

                    diTgtFolder = new DirectoryInfo((string)m_form.Invoke(m_form.m_DelegateGetTextBox2) + @"\" + (m_form.iBaseCameraPath + i).ToString());

                    // A missing source folder gives an empty list, so that channel copies nothing
                    // and raises no error.
                    FileInfo[] allFiles = diTgtFolder.Exists ? diTgtFolder.GetFiles() : new FileInfo[0];

                    foreach (FileInfo fi in allFiles)
                    {
                        DateTime FileTime = GetFileTimeFromName(fi.Name);
                        // Positive when the file's time is before startTime, e.g. start 10:00:00
                        // and file 09:55:00 gives 300 seconds.
                        TimeSpan TimeDiff = startTime.Subtract(FileTime);

                        // A file is taken if its extension equals sMp4 exactly and either its time
                        // lies within startTime..endTime inclusive or it starts less than 512
                        // seconds before startTime; with the example above, 300 seconds qualifies,
                        // while 600 seconds does not. Names that cannot be parsed give
                        // DateTime.MinValue and never match.
                        if (fi.Extension == m_form.sMp4 && ((DateTime.Compare(FileTime, startTime) >= 0
                            && DateTime.Compare(FileTime, endTime) <= 0)  || (TimeDiff.TotalSeconds > 0 && TimeDiff.TotalSeconds < 512))) 
                        {
                            iFileCount++;
                            m_form.Invoke(m_form.m_DelegateIncrementProgBar, iFileCount);
                            m_form.Invoke(m_form.m_DelegateSetLabel5, "Copia file " + iFileCount.ToString() + " : " + fi.Name);
                            // Overwrites any file of the same name already in the destination.
                            fi.CopyTo((string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"RecStrm\" + (m_form.iBaseCameraPath + i).ToString() + @"\" + fi.Name,true );
                            m_form.Invoke(m_form.m_DelegateSetLabel5, "File " + fi.Name + " : Copia OK");
                            Thread.Sleep(100);
                        }

                        // Checked once per listed file, so a folder with no files gives no chance
                        // to stop.
                        if (m_EventStop.WaitOne(0, true))
                        {
                            // Returns without copying the extra files or calling
                            // m_DelegateThreadFinished.
                            m_EventStopped.Set();
                            m_form.Invoke (m_form.m_DelegateEnableLAbel2,1);
                            return;
                        }
                    }
                }
            }

            // Source paths below are relative to the process's current directory.
            m_form.Invoke(m_form.m_DelegateIncrementProgBar, 100);
            //From here we start copying other files...
            try
            {
                // One try covers all five libraries, so the first failure skips the rest of this
                // group, but the later groups still run.
                File.Copy(@"mfc100.dll", (string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"mfc100.dll", true);
                File.Copy(@"msvcp100.dll", (string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"msvcp100.dll", true);
                File.Copy(@"msvcr100.dll", (string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"msvcr100.dll", true);
                File.Copy(@"SkinCrafter3_vs2005.dll", (string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"SkinCrafter3_vs2005.dll", true);
                File.Copy(@"SkinCrafter3_vs2008.dll", (string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"SkinCrafter3_vs2008.dll", true);
            }
            catch (Exception e)
            {
                m_form.Invoke(m_form.m_DelegateListBoxAddString, "Error: Could copy the file: " + e.Message);
            }
            
            try
            {
                // The subfolders are created before the installers are copied into them, since
                // File.Copy does not create directories.
                DirectoryInfo diMfcDir = new DirectoryInfo((string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"Accessori\Redist2005");

                if (!diMfcDir.Exists)
                {
                    diMfcDir.Create();
                }
                File.Copy(@".\vcredist_x86\Visual Studio 2005\vcredist_x86.exe", (string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"Accessori\Redist2005\vcredist_x86.exe", true);
                               //MFC 2008
                DirectoryInfo diMfcDir2 = new DirectoryInfo((string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"Accessori\Redist2008");
                
                if (!diMfcDir2.Exists)
                {
                    diMfcDir2.Create();
                }
                File.Copy(@".\vcredist_x86\Visual Studio 2008\vcredist_x86.exe", (string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"Accessori\Redist2008\vcredist_x86.exe", true);

                File.Copy(@".\PacchettiAggiuntivi\K-Lite_Codec_Pack_700_Full.exe", (string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"Accessori\K-Lite_Codec_Pack_700_Full.exe", true);
            }
            catch (Exception e)
            {
                m_form.Invoke(m_form.m_DelegateListBoxAddString, "Error: Could copy the file: " + e.Message);
            }

            try
            {
                File.Copy(@"ExPlayer.exe", (string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"ExPlayer.exe", true);
            }
            catch (Exception e)
            {
                m_form.Invoke(m_form.m_DelegateListBoxAddString, "Error: Could copy the file: " + e.Message);
            }

            try
            {
                File.Copy(@"RemotePlayer.exe", (string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"RemotePlayer.exe", true);
            }
            catch (Exception e)
            {
                m_form.Invoke(m_form.m_DelegateListBoxAddString, "Error: Could copy the file: " + e.Message);
            }

            try
            {
                File.Copy(@"Jalvirel.skf", (string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"Jalvirel.skf", true);
            }
            catch (Exception e)
            {
                m_form.Invoke(m_form.m_DelegateListBoxAddString, "Error: Could copy the file: " + e.Message);
            }

            try
            {
                // When bDornevikDVR is 0, RTSPservice.exe is copied; any other value copies
                // PBSEservice.exe instead.
                if (m_form.bDornevikDVR == 0)
                {
                    File.Copy(@"RTSPservice.exe", (string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"RTSPservice.exe", true);
                }
                else
                {
                    File.Copy(@"PBSEservice.exe", (string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"PBSEservice.exe", true);
                }
            }
            catch (Exception e)
            {
                m_form.Invoke(m_form.m_DelegateListBoxAddString, "Error: Could copy the file: " + e.Message);
            }

            try
            {
                File.Copy(@"AviWatermark.exe", (string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"AviWatermark.exe", true);
            }
            catch (Exception e)
            {
                m_form.Invoke(m_form.m_DelegateListBoxAddString, "Error: Could copy the file: " + e.Message);
            }

            try
            {
                File.Copy(@"Jukebox.exe", (string)m_form.Invoke(m_form.m_DelegateGetTextBox1) + @"Jukebox.exe", true);
            }
            catch (Exception e)
            {
                m_form.Invoke(m_form.m_DelegateListBoxAddString, "Error: Could copy the file: " + e.Message);
            }
        
            // Shown from the worker thread, so Run waits here until the box is closed before
            // resetting the progress bar and label.
            MessageBox.Show(iFileCount.ToString() + " MP4 Streams Copiati.\n" + startTime.ToString() + "\n" + endTime.ToString());
            
            m_form.Invoke(m_form.m_DelegateIncrementProgBar, 0);
            m_form.Invoke(m_form.m_DelegateSetLabel5, " ");
            m_form.Invoke(m_form.m_DelegateThreadFinished, null);
            m_form.Invoke(m_form.m_DelegateEnableLAbel2,1);
        }

        /// <summary>
        /// The first 8 characters of the name are read as hex seconds since 1970-01-01 UTC; e.g.
        /// "0000003C" is 60 seconds, one minute past the epoch, which is then converted to local
        /// time.
        /// </summary>
        DateTime GetFileTimeFromName(string filename)
        {
            long longval;
            // Names shorter than 8 characters or with non-hex leading characters return
            // DateTime.MinValue.
            if (filename.Length < 8 || !long.TryParse(filename.Substring(0, 8), System.Globalization.NumberStyles.AllowHexSpecifier, null, out longval))
                return DateTime.MinValue;
            // Ten million ticks make one second.
            TimeSpan ts = TimeSpan.FromTicks(longval * 10000000);
            DateTime newtime = new DateTime(1970, 1, 1).Add(ts);
            return TimeZone.CurrentTimeZone.ToLocalTime(newtime);
        }
    }
}
