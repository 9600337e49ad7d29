/*
 * Drives the NETbackup form against the local FTP server run by DvrFtpServer and checks which
 * recordings land under RecStrm in a destination folder. DvrFtpServer is an xUnit class fixture,
 * so one server and one Root serve every test here. The class constructor runs before each test
 * and rewrites the same twelve recordings. Tests set the form up either through the program's
 * entry point with command-line arguments or by filling its fields. They then run a copy and read
 * the messages, copied files and labels.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using NETbackup;
using Xunit;

// The DVR: pyftpdlib serving <disk folder>/<camera>/<recording> on this machine.
public class DvrFtpServer : IDisposable
{
    public readonly string Root = FormHelper.NewFolder();
    public readonly string Address;
    readonly Process server;

    public DvrFtpServer()
    {
        // Port 0 lets the OS pick a free port; the listener stops at once so the FTP server can
        // bind that port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Address = "127.0.0.1:" + port;
        server = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + port + " -d " + Root) { UseShellExecute = false, RedirectStandardError = true });
        // Polls until a TCP connection succeeds, so no test connects before the server listens.
        FormHelper.Until(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });
    }

    public void Record(string camera, string name)
    {
        Directory.CreateDirectory(Root + "HD0/" + camera);
        File.WriteAllText(Root + "HD0/" + camera + "/" + name, "camera " + camera);
    }

    public void Dispose()
    {
        server.Kill();
    }
}

public class NETbackupTests : IClassFixture<DvrFtpServer>
{
    static readonly DateTime Start = new DateTime(2023, 11, 14, 22, 23, 0);
    readonly DvrFtpServer dvr;

    public NETbackupTests(DvrFtpServer dvr)
    {
        this.dvr = dvr;
        // Each camera's times shift by its number, so names never clash across cameras: camera 2's
        // 60-second file is named for Start plus 62 seconds. Against the 1020-second range, 60
        // falls inside and 1200 after the end; the tests expect -60 to be picked as lead and -580
        // to be skipped.
        foreach (string camera in new[] { "0", "1", "2" })
            foreach (int seconds in new[] { -580, -60, 60, 1200 })
                dvr.Record(camera, FormHelper.Recording(Start.AddSeconds(seconds + int.Parse(camera)), ".mp4"));
    }

    // the recordings of a DVR camera folder that the range picks: one in its lead, one inside it
    static string[] InRange(int camera)
    {
        return new[] { FormHelper.Recording(Start.AddSeconds(camera - 60), ".mp4"), FormHelper.Recording(Start.AddSeconds(camera + 60), ".mp4") };
    }

    static Form1 Open(string tlcMask, string dest, bool camerasFromOne)
    {
        Form1 form = FormHelper.Open<Form1>(() =>
        {
            // Application.Run blocks until the form closes, so the form keeps its own UI thread.
            Form1 f = new Form1("", "");
            f.sIPaddr = "";
            f.sNUMcam = "4";
            f.sBaseCam = "0";
            f.sDestinationPath = dest;
            f.sCreateLogFile = "";
            f.sTlcMask = tlcMask;
            f.sDataInizio = "14/11/2023";
            f.sOraInizio = "22:23:00";
            f.sDataFine = "14/11/2023";
            f.sOraFine = "22:40:00";
            Application.Run(f);
        });
        FormHelper.OnUi(form, () => FormHelper.Control<CheckBox>(form, "checkBox1").Checked = camerasFromOne);
        return form;
    }

    [Fact]
    public void BacksUpTickedCamerasInRangeAndThePlayerKit()
    {
        string dest = FormHelper.NewFolder(), kit = FormHelper.NewFolder();
        File.WriteAllText(kit + "ExPlayer.exe", "player");
        Environment.CurrentDirectory = kit;
        // a file with no time in its name and a 2 GB recording, both outside the range
        dvr.Record("0", "Thumbs.db");
        using (FileStream big = File.Create(dvr.Root + "HD0/0/" + FormHelper.Recording(Start.AddSeconds(-900), ".mp4")))
            big.SetLength(1L << 31);
        // Mask 101 over three cameras ticks cameras 0 and 2, each with two recordings picked,
        // hence the 4 streams expected at the end.
        string[] args = { dvr.Address, "3", "0", "p4", dest, "p6", "1", "101", "14/11/2023", "22:23:00", "14/11/2023", "22:40:00" };
        Form1 form = FormHelper.Open<Form1>(() => typeof(Form1).Assembly.EntryPoint.Invoke(null, new object[] { args }));
        Assert.Equal(dvr.Address, FormHelper.OnUi(form, () => FormHelper.Control<TextBox>(form, "textBox3").Text));
        Assert.Equal(Start, FormHelper.OnUi(form, () => FormHelper.Control<DateTimePicker>(form, "dateTimePicker1").Value));

        FormHelper.StartAndWait(form);
        string[] messages = FormHelper.Messages(form);
        FormHelper.Close(form);

        // Thumbs.db and the file 900 seconds before Start, both in camera 0's folder, must not be
        // copied.
        Assert.Equal(InRange(0), FormHelper.Files(dest + "RecStrm/0"));
        Assert.Empty(FormHelper.Files(dest + "RecStrm/1"));
        Assert.Equal(InRange(2), FormHelper.Files(dest + "RecStrm/2"));
        Assert.True(File.Exists(dest + "ExPlayer.exe"));
        Assert.Contains(messages, m => m.StartsWith("Error: Could copy the file") && m.Contains("RTSPservice.exe"));
        Assert.StartsWith("4 MP4 Streams copyed", messages.Last());
        // The log lands in the working directory, here kit, and must end with the same final
        // message.
        Assert.Equal(messages.Last(), File.ReadAllLines(kit + "NETbackup.log").Last());
    }

    [Fact]
    public void CheckBox1ReadsCameraFoldersFromOneAndSkipsAFolderTheDvrLacks()
    {
        string dest = FormHelper.NewFolder();
        // With checkBox1 ticked, mask 1001 is expected to fill destination folder 0 from DVR
        // folder 1, and folder 3 from a DVR folder that never exists, leaving folder 3 made but
        // empty; two streams in all.
        Form1 form = Open("1001", dest, true);
        FormHelper.OnUi(form, () => FormHelper.Control<TextBox>(form, "textBox3").Text = dvr.Address);
        FormHelper.StartAndWait(form);
        string[] messages = FormHelper.Messages(form);
        FormHelper.Close(form);

        Assert.Equal(InRange(1), FormHelper.Files(dest + "RecStrm/0"));
        Assert.True(Directory.Exists(dest + "RecStrm/3"));
        Assert.Empty(FormHelper.Files(dest + "RecStrm/3"));
        Assert.StartsWith("2 MP4 Streams copyed", messages.Last());
    }

    [Fact]
    public void StopEndsTheCopyAndEnablesTheExitControl()
    {
        // Two hundred recordings a second apart keep camera 3 busy long enough for button2 to stop
        // the copy midway.
        for (int i = 0; i < 200; i++)
            dvr.Record("3", FormHelper.Recording(Start.AddSeconds(i), ".mp4"));
        string dest = FormHelper.NewFolder();
        Form1 form = Open("0001", dest, false);
        FormHelper.OnUi(form, () => FormHelper.Control<TextBox>(form, "textBox3").Text = dvr.Address);
        FormHelper.Click(form, "button1");
        FormHelper.Until(() => FormHelper.Files(dest + "RecStrm/3").Length > 0);
        Assert.False((bool)FormHelper.OnUi(form, () => FormHelper.Control<Label>(form, "label2").Enabled));
        FormHelper.Click(form, "button2");

        Assert.True((bool)FormHelper.OnUi(form, () => FormHelper.Control<Label>(form, "label2").Enabled));
        Assert.Equal("Backup session Aborted", FormHelper.OnUi(form, () => FormHelper.Control<Label>(form, "label5").Text));
        // Between 1 and 199 files proves the copy stopped early; an empty destination root shows
        // the player kit was not copied after the abort.
        Assert.InRange(FormHelper.Files(dest + "RecStrm/3").Length, 1, 199);
        Assert.Empty(FormHelper.Files(dest));
        FormHelper.Close(form);
    }
}
