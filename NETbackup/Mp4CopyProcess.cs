/*
 * Downloads the recorded video files of each checked camera from one or more FTP folders into a
 * local backup folder, then copies a set of runtime libraries and helper programs next to them.
 * Run works through the checked cameras and, for each, through every enabled remote folder,
 * keeping the files whose timestamps fall in the chosen window. A single status flag collects the
 * outcome: it decides between a summary line in the form's list and a warning box. All reads and
 * updates of the form go through its delegates with Invoke, which runs each one on the form's UI
 * thread and waits for the result. A stop event is polled between files; when it is seen, the
 * other event is set and the method returns at once.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Management;
using System.IO;

namespace NETbackup
{
    public class Mp4CopyProcess
    {
        /// <summary>
        /// Upper bound of the camera index scan: indexes 0 to 63 of the form's checked list are
        /// tested, one Invoke each.
        /// </summary>
        private const int NUMERO_TELECAMERE_MAX = 64;
		private const string sMp4 = ".mp4";
        /// <summary>
        /// Stop is only polled, never waited on; stopped is set only on the abort path, not on
        /// normal completion.
        /// </summary>
        private ManualResetEvent m_EventStop, m_EventStopped;
        private Form1 m_form;

        /// <summary>
        /// Stores the two events and the owning form; nothing runs until Run is called.
        /// </summary>
        public Mp4CopyProcess(ManualResetEvent eventStop, ManualResetEvent eventStopped,Form1 form)             
        {
            m_EventStop = eventStop;
            m_EventStopped = eventStopped;
            m_form = form;
        }

        /// <summary>
        /// Sequence: disable the exit control, download the files of each camera, copy the support
        /// files if every download succeeded, then reset the progress bar and label, signal
        /// completion and re-enable the exit control.
        /// </summary>
        public void Run()
        {
          
            DateTime tStartTime = System.DateTime.Now;

            //Disabilito il botto di Esci 
            m_form.Invoke(m_form.m_DelegateEnableLAbel2, new object[] { 0 });

            // iDown is 0 while unknown, -1 after any failed download or exception, and 1 once at
            // least one camera finished with none. Once it is -1 it stays -1, because it is only
            // raised to 1 from 0. With no camera checked it stays 0, so the warning branch is
            // taken. iCopyFile counts files across all cameras.
            int iDown = 0, iCopyFile = 0;
            int iCam, i;
            // The time window is read once, so changing the form's fields during the run has no
            // effect.
            DateTime startDateTime = (DateTime)m_form.Invoke(m_form.m_DelegateGetStartTime);
            DateTime endDateTime = (DateTime)m_form.Invoke(m_form.m_DelegateGetEndTime);
            int iCamBase = 0;
            System.IO.DirectoryInfo dirinfo;
            int iFileCount;
          
            // A base value of "1" makes local folders 1-based: camera index 0 is stored in
            // RecStrm\1. Any other value leaves them 0-based.
            if (m_form.sBaseCam == "1")
            {
                iCamBase = 1;

            }
            for (iCam = 0; iCam < NUMERO_TELECAMERE_MAX; iCam++)
            {
                if ((bool)m_form.Invoke(m_form.m_DelegateIsItemChecked, iCam))
                {
                    // The local path is the destination text plus RecStrm\ plus the camera number.
                    // The text is concatenated as is, so it must end with a separator. Create is
                    // skipped when the folder already exists.
                    dirinfo = new System.IO.DirectoryInfo(m_form.Invoke(m_form.m_DelegateGetTextBox1) + "RecStrm\\" + (iCamBase + iCam));
                    if (!dirinfo.Exists)
                    {
                        dirinfo.Create();
                    }
                    m_form.Invoke(m_form.m_DelegateSetLabel5, new object[] { "Creazione " + (iCamBase + iCam) + " Directory." });

                    m_form.Invoke(m_form.m_DelegateSetLabel5, new object[] { "Inizio Copia Files..." });
                    
                    // The try wraps one camera only, so an exception marks the run as failed but
                    // the loop still moves on to the next camera.
                    try
                    {
                        RemoteFilesList[] aNameFiles;

                        // Only remote folders whose flag in iNumRemoteDirs is 1 are visited;
                        // GetMaxRemoteDirs is called directly rather than through Invoke.
                        for (i = 0; i < m_form.GetMaxRemoteDirs(); i++)
                        {

                            if (m_form.iNumRemoteDirs[i] == 1)
                            {
                                m_form.Invoke(m_form.m_DelegateSetLabel5, new object[] { "Downloading Remote dir " + i });
                             
                                // The array is sized from the count first and then handed to the
                                // copy delegate; the loop below reads its entries.
                                iFileCount = (int)m_form.Invoke(m_form.m_DelegateGetFilelistCount, iCam, i);
                                aNameFiles = new RemoteFilesList[iFileCount];

                                m_form.Invoke(m_form.m_DelegateFilelistCopy, iCam, i, aNameFiles);

                               int iPlusSize=0;
			                   // With the checkbox checked, the remote folder number is shifted up
			                   // by one. For example, camera index 2 reads remote folder 3 while
			                   // the local folder stays 2 (or 3 when the base is 1).
			                   if( CheckState.Checked ==  (CheckState) m_form.Invoke(m_form.m_DelegateGetCheckStateCheckBox1))
				                    iPlusSize=1;
			
			                                          foreach (RemoteFilesList elem in aNameFiles)
                                {

                                    TimeSpan tDif;
     
                                    // tDif is positive when the file is older than the start time.
                                    // A file is taken if it lies between start and end inclusive,
                                    // or up to 512 seconds before start. With start 10:00:00, a
                                    // file stamped 09:52:00 gives 480 s and is copied; 09:51:00
                                    // gives 540 s and is skipped.
                                    tDif = startDateTime.Subtract(elem.GetFiletime());
                                    if (((System.DateTime.Compare(elem.GetFiletime(), startDateTime) >= 0) && (System.DateTime.Compare(elem.GetFiletime(), endDateTime) <= 0))
                                     || (tDif.TotalSeconds > 0 && (tDif.TotalSeconds < 512)))
                                    {
                                         iCopyFile++;
                                       
                                        m_form.Invoke(m_form.m_DelegateSetLabel5, new object[] { "Downloading (" + iCopyFile + ") ..." });
                                        // The progress bar receives the running total across all
                                        // cameras, not a per-folder position.
                                        m_form.Invoke(m_form.m_DelegateIncrementProgBar, new object[] { iCopyFile});
                                        m_form.Invoke(m_form.m_DelegateSetLabel5, new object[] { "Copia file " + iCopyFile + " : " + elem.GetName()});
                                 
                                        string sDownloadRet;
                                        sDownloadRet=Form1.Download("ftp://"+(string)m_form.Invoke(m_form.m_DelegateGetTextBox3)+m_form.sRemoteDirs[i] +(iCam + iPlusSize)+"/"+elem.GetName(), m_form.Invoke(m_form.m_DelegateGetTextBox1) + "RecStrm\\" + (iCamBase + iCam) + "\\");
                                        // Any return text other than the exact success string is
                                        // logged and marks the run as failed; the loop still
                                        // continues with the next file.
                                        if (sDownloadRet != "Download complete.")
                                        {
                                            m_form.Invoke(m_form.m_DelegateListBoxAddString, new object[] { sDownloadRet });
                                            iDown = -1;
                                        }
                                        m_form.Invoke(m_form.m_DelegateSetLabel5, new object[] { "File " + (iCamBase + iCam)  + @"\" + elem.GetName() + " : Copia OK" });
                                        System.Threading.Thread.Sleep(1);

                                     }
                                    // WaitOne with timeout 0 is a non-blocking poll, checked after
                                    // every listed file whether or not it matched the window. On a
                                    // stop request the method returns before the progress reset
                                    // and the finished delegate run.
                                    if (m_EventStop.WaitOne(0, true))
                                    {
                                        //Ricevuto segnale di fine
                                        m_form.Invoke(m_form.m_DelegateSetLabel5, new object[] { "Backup session Aborted" });   
                                        
                                        //Riabilito il botto di Esci 
                                        m_form.Invoke(m_form.m_DelegateEnableLAbel2, new object[] { 1 });
                                        m_EventStopped.Set();
                                        return;
                                    }



                                }

                            }
                        }
                        // Raised to success only if nothing failed so far, so an earlier camera's
                        // failure is never overwritten.
                        if (iDown == 0)
                            iDown = 1;

                    
                    }
                    catch (Exception ex)
                    {
                     // The message box and the -1 status cover any exception for this camera,
                     // including folder creation failures inside the try.
                     System.Windows.Forms.MessageBox.Show("Exception in downloading process : " + ex.Message);
                     iDown = -1;


                    }

                }

            }

            // Support files are copied only when every checked camera succeeded. Each group has
            // its own try, so a failed group is logged and the next group is still attempted.
            if (iDown == 1)
            {

                bool bCopyDLL = true;

                //Devo copiare dlls che visualizzo sono perchè me ne danno in fornitura!

                try
                {
                    // The three libraries are first taken from the working directory. If any copy
                    // throws, all three are copied again from the DLL100 subfolder. Overwrite is
                    // true, so files already at the destination are replaced.
                    System.IO.File.Copy("mfc100.dll", m_form.Invoke(m_form.m_DelegateGetTextBox1)+"mfc100.dll", true);
                    System.IO.File.Copy("msvcp100.dll", m_form.Invoke(m_form.m_DelegateGetTextBox1) + "msvcp100.dll", true);
                    System.IO.File.Copy("msvcr100.dll", m_form.Invoke(m_form.m_DelegateGetTextBox1) + "msvcr100.dll", true);
                }
                catch (Exception ex)
                {
                    m_form.Invoke(m_form.m_DelegateListBoxAddString, new object[] { "Error: Could copy the file: " + ex.Message });
                    bCopyDLL = false;
                }
                if (!bCopyDLL)
                {
                    try
                    {
                        System.IO.File.Copy(@".\DLL100\mfc100.dll", m_form.Invoke(m_form.m_DelegateGetTextBox1) + "mfc100.dll", true);
                        System.IO.File.Copy(@".\DLL100\msvcp100.dll", m_form.Invoke(m_form.m_DelegateGetTextBox1) + "msvcp100.dll", true);
                        System.IO.File.Copy(@".\DLL100\msvcr100.dll", m_form.Invoke(m_form.m_DelegateGetTextBox1) + "msvcr100.dll", true);

                    }
                    catch (Exception ex)
                    {
                        m_form.Invoke(m_form.m_DelegateListBoxAddString, new object[] { "Error: Could copy the file: " + ex.Message });
                    }

                }


                try
                {
                    System.IO.File.Copy("SkinCrafter3_vs2005.dll", m_form.Invoke(m_form.m_DelegateGetTextBox1) + "SkinCrafter3_vs2005.dll", true);
                    System.IO.File.Copy("SkinCrafter3_vs2008.dll", m_form.Invoke(m_form.m_DelegateGetTextBox1) + "SkinCrafter3_vs2008.dll", true);
                }
                catch (Exception ex)
                {
                    m_form.Invoke(m_form.m_DelegateListBoxAddString, new object[] { "Error: Could copy the file: " + ex.Message });
                }

                // Within this group a failure stops the remaining copies of the group, for example
                // a missing first installer skips the second one and the codec package.
                try
                {
                    // Vado a creare accessori in caso non esistessero
                    System.IO.DirectoryInfo dir = new DirectoryInfo(m_form.Invoke(m_form.m_DelegateGetTextBox1) + "Accessori\\Redist2005");
                    if (!dir.Exists)
                    {
                        dir.Create();
                    }

                    // Copio redist
                    System.IO.File.Copy(@".\vcredist_x86\Visual Studio 2005\vcredist_x86.exe", m_form.Invoke(m_form.m_DelegateGetTextBox1) + "Accessori\\Redist2005\\vcredist_x86.exe", true);

                    DirectoryInfo dir8 = new DirectoryInfo(m_form.Invoke(m_form.m_DelegateGetTextBox1) + "Accessori\\Redist2008");
                    if (!dir8.Exists)
                    {
                        dir8.Create();
                    }

                    // Copio redist
                    System.IO.File.Copy(@".\vcredist_x86\Visual Studio 2008\vcredist_x86.exe", m_form.Invoke(m_form.m_DelegateGetTextBox1) + "Accessori\\Redist2008\\vcredist_x86.exe", true);

                    System.IO.File.Copy(@".\PacchettiAggiuntivi\K-Lite_Codec_Pack_700_Full.exe", m_form.Invoke(m_form.m_DelegateGetTextBox1) + "Accessori\\K-Lite_Codec_Pack_700_Full.exe", true);

                   }
                catch (Exception ex)
                {
                    m_form.Invoke(m_form.m_DelegateListBoxAddString, new object[] { "Error: Could copy the file: " + ex.Message });
                }

                try
                {
                    System.IO.File.Copy("ExPlayer.exe", m_form.Invoke(m_form.m_DelegateGetTextBox1) + "ExPlayer.exe", true);
                }
                catch (Exception ex)
                {
                    m_form.Invoke(m_form.m_DelegateListBoxAddString, new object[] { "Error: Could copy the file: " + ex.Message });
                }

                try
                {
                    System.IO.File.Copy("RemotePlayer.exe", m_form.Invoke(m_form.m_DelegateGetTextBox1) +"RemotePlayer.exe", true);
                }
                catch (Exception ex)
                {
                    m_form.Invoke(m_form.m_DelegateListBoxAddString, new object[] { "Error: Could copy the file: " + ex.Message });
                }

                try
                {
                    System.IO.File.Copy("Jalvirel.skf", m_form.Invoke(m_form.m_DelegateGetTextBox1) + "Jalvirel.skf", true);
                }
                catch (Exception ex)
                {
                    m_form.Invoke(m_form.m_DelegateListBoxAddString, new object[] { "Error: Could copy the file: " + ex.Message });
                }

                // The base setting chooses which service program is copied: "0" gets
                // RTSPservice.exe, and every other value, including "1", gets PBSEservice.exe.
                if (m_form.sBaseCam == "0")
                {
                    try
                    {
                        System.IO.File.Copy("RTSPservice.exe", m_form.Invoke(m_form.m_DelegateGetTextBox1) + "RTSPservice.exe", true);
                    }
                    catch (Exception ex)
                    {
                        m_form.Invoke(m_form.m_DelegateListBoxAddString, new object[] { "Error: Could copy the file: " + ex.Message });
                    }
                }
                else
                {
                    try
                    {
                        System.IO.File.Copy(@".\PBSEservice.exe", m_form.Invoke(m_form.m_DelegateGetTextBox1) + "PBSEservice.exe", true);
                    }
                    catch (Exception ex)
                    {
                        m_form.Invoke(m_form.m_DelegateListBoxAddString, new object[] { "Error: Could copy the file: " + ex.Message });

                    }
                }
                try
                {
                    System.IO.File.Copy("AviWatermark.exe", m_form.Invoke(m_form.m_DelegateGetTextBox1) + "AviWatermark.exe", true);
                }
                catch (Exception ex)
                {
                    m_form.Invoke(m_form.m_DelegateListBoxAddString, new object[] { "Error: Could copy the file: " + ex.Message });

                }
                try
                {
                    System.IO.File.Copy("Jukebox.exe", m_form.Invoke(m_form.m_DelegateGetTextBox1) + "Jukebox.exe", true);
                }
                catch (Exception ex)
                {
                    m_form.Invoke(m_form.m_DelegateListBoxAddString, new object[] { "Error: Could copy the file: " + ex.Message });

                }
                try
                {
                    System.IO.File.Copy("CheckService.exe", m_form.Invoke(m_form.m_DelegateGetTextBox1) + "CheckService.exe", true);
                }
                catch (Exception ex)
                {
                    m_form.Invoke(m_form.m_DelegateListBoxAddString, new object[] { "Error: Could copy the file: " + ex.Message });

                }
                // The duration covers the whole run, including disabling the UI and the support
                // file copies. The cast truncates, so 125.9 s is reported as 125.
                DateTime tStopTime = System.DateTime.Now;
                long iDuration;

                iDuration = (long)(tStopTime - tStartTime).TotalSeconds;
                m_form.Invoke(m_form.m_DelegateListBoxAddString, new object[] { iCopyFile + " MP4 Streams copyed, from " + startDateTime + " to " + endDateTime + ". Process Time " + iDuration + " s." });

            }
            else
            {
                // Reached when any download or camera failed, and also when no camera was checked
                // and the status stayed 0.
                System.Windows.Forms.MessageBox.Show("WARNING : NOT all files has been copyed correctly !");

            }
            // Cleanup runs on both the success and the warning paths: the progress bar is set back
            // to 0, the label is blanked, and the form is told the worker has finished before the
            // exit control is re-enabled.
            m_form.Invoke(m_form.m_DelegateIncrementProgBar, new object[] { 0});
            m_form.Invoke(m_form.m_DelegateSetLabel5, new object[] { " " });
			m_form.Invoke(m_form.m_DelegateThreadFinished, null);
            //Riabilito il botto di Esci 
            m_form.Invoke(m_form.m_DelegateEnableLAbel2, new object[] { 1 });

        }
 


        
    }
}
