/*
 * Drives the NVRbackup form against a plain folder of channel recordings and checks what it copies
 * under RecStrm. xUnit makes a new instance per test, so each test has its own nvr, dest and kit
 * folders. Open seeds the folders, starts the program through its entry point, and sets the paths,
 * one ticked channel and the range on the UI thread. Copy presses Start and returns once the
 * closing message box is dismissed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NVRbackup;
using Xunit;

public class NVRbackupTests
{
    static readonly DateTime Start = new DateTime(2023, 11, 14, 22, 23, 0);
    static readonly string InRange = FormHelper.Recording(Start.AddSeconds(60), ".mp4"), Lead = FormHelper.Recording(Start.AddSeconds(-60), ".mp4");
    readonly string nvr = FormHelper.NewFolder(), dest = FormHelper.NewFolder(), kit = FormHelper.NewFolder();

    // the NVR's channel folders, each with recordings before, in and after the range
    Form1 Open(string[] args, int channel)
    {
        // Each file's text is its folder name, so a copy's content shows its source; the .avi,
        // Thumbs.db and the -600 and 1200 files are expected to be left out.
        foreach (string folder in new[] { "0", "1", "2" })
        {
            Directory.CreateDirectory(nvr + folder);
            foreach (int seconds in new[] { -600, -60, 60, 1200 })
                File.WriteAllText(nvr + folder + "/" + FormHelper.Recording(Start.AddSeconds(seconds), ".mp4"), folder);
            File.WriteAllText(nvr + folder + "/" + FormHelper.Recording(Start.AddSeconds(120), ".avi"), folder);
            File.WriteAllText(nvr + folder + "/Thumbs.db", folder);
        }
        Environment.CurrentDirectory = kit;
        Form1 form = FormHelper.Open<Form1>(() => typeof(Form1).Assembly.EntryPoint.Invoke(null, new object[] { args }));
        FormHelper.OnUi(form, () =>
        {
            FormHelper.Control<TextBox>(form, "textBox1").Text = dest;
            FormHelper.Control<TextBox>(form, "textBox2").Text = nvr;
            FormHelper.Control<CheckedListBox>(form, "checkedListBox1").SetItemChecked(channel, true);
            FormHelper.Control<DateTimePicker>(form, "dateTimePicker1").Value = Start;
            // Start plus 17 minutes gives a 1020-second range, so 60 seconds falls inside and 1200
            // does not.
            return FormHelper.Control<DateTimePicker>(form, "dateTimePicker2").Value = Start.AddMinutes(17);
        });
        return form;
    }

    // Start, then the text of the message box that ends the copy
    static string Copy(Form1 form)
    {
        FormHelper.Click(form, "button1");
        Form box = null;
        // The copy ends in a message box, found as any open form other than the main one.
        FormHelper.Until(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form)) != null);
        string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        // Close runs through Invoke because WinForms controls must be used on the thread that
        // created them.
        box.Invoke((MethodInvoker)box.Close);
        // Waiting for button1 to come back means the copy has finished before files are read.
        FormHelper.Until(() => (bool)FormHelper.OnUi(form, () => FormHelper.Control<Button>(form, "button1").Enabled));
        return text;
    }

    [Fact]
    public void CopiesTickedChannelsInRangeAndThePlayerKit()
    {
        File.WriteAllText(kit + "ExPlayer.exe", "player");
        Form1 form = Open(new[] { "4" }, 2);
        // channel 3 has no folder on the NVR
        FormHelper.OnUi(form, () => { FormHelper.Control<CheckedListBox>(form, "checkedListBox1").SetItemChecked(3, true); return null; });
        string text = Copy(form);
        string[] messages = FormHelper.Messages(form);
        FormHelper.Close(form);

        Assert.Equal(new[] { Lead, InRange }, FormHelper.Files(dest + "RecStrm/2"));
        // Channel 0 is unticked, so no folder is made for it; channel 3 has no source, so its
        // folder holds nothing.
        Assert.False(Directory.Exists(dest + "RecStrm/0"));
        Assert.Empty(FormHelper.Files(dest + "RecStrm/3"));
        Assert.Equal("2", File.ReadAllText(dest + "RecStrm/2/" + InRange));
        Assert.True(File.Exists(dest + "ExPlayer.exe"));
        Assert.Contains(messages, m => m.StartsWith("Error: Could copy the file") && m.Contains("RTSPservice.exe"));
        Assert.StartsWith("2 MP4 Streams Copiati.\n" + Start, text);
    }

    [Fact]
    public void BaseCamera1NumbersFoldersFromOneAndCopiesPBSEservice()
    {
        File.WriteAllText(kit + "PBSEservice.exe", "service");
        // A second argument of 1 is expected to number items from 1, so ticking index 0 copies NVR
        // folder 1 into RecStrm/1, as the content "1" shows.
        Form1 form = Open(new[] { "2", "1" }, 0);
        Assert.Equal("Cam 1", FormHelper.OnUi(form, () => FormHelper.Control<CheckedListBox>(form, "checkedListBox1").Items[0]));
        Copy(form);
        FormHelper.Close(form);

        Assert.Equal("1", File.ReadAllText(dest + "RecStrm/1/" + InRange));
        Assert.False(Directory.Exists(dest + "RecStrm/0"));
        Assert.True(File.Exists(dest + "PBSEservice.exe"));
    }

    [Fact]
    public void StopEndsTheCopyAndEnablesTheExitControl()
    {
        Form1 form = Open(new[] { "2" }, 1);
        // These 50 plus the lead and in-range files put 52 recordings in range, so at most 50
        // copied proves the stop cut the copy short.
        for (int i = 0; i < 50; i++)
            File.WriteAllText(nvr + "1/" + FormHelper.Recording(Start.AddSeconds(i), ".mp4"), "1");
        FormHelper.Click(form, "button1");
        FormHelper.Until(() => FormHelper.Files(dest + "RecStrm/1").Length > 0);
        Assert.False((bool)FormHelper.OnUi(form, () => FormHelper.Control<Label>(form, "label2").Enabled));
        FormHelper.Click(form, "button2");

        Assert.True((bool)FormHelper.OnUi(form, () => FormHelper.Control<Label>(form, "label2").Enabled));
        Assert.InRange(FormHelper.Files(dest + "RecStrm/1").Length, 1, 50);
        Assert.Empty(FormHelper.Files(dest));
        FormHelper.Close(form);
    }
}
