using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs a program's form on a UI thread of its own and works its controls through Invoke.
static class FormHelper
{
    /// <summary>
    /// body must run a form of type T; the wait ends once its handle exists, since Invoke needs
    /// one.
    /// </summary>
    public static T Open<T>(ThreadStart body) where T : Form
    {
        Thread ui = new Thread(body);
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        T form = null;
        Until(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault()) != null && form.IsHandleCreated);
        return form;
    }

    public static void Until(Func<bool> condition)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            // Polls every 50 ms and fails the test after 60 s.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "timed out");
            Thread.Sleep(50);
        }
    }

    public static object OnUi(Form form, Func<object> function)
    {
        return form.Invoke(function);
    }

    public static T Control<T>(Form form, string name)
    {
        // Reads a private field by its designer name, so renaming a control breaks these helpers.
        return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    public static void Click(Form form, string button)
    {
        OnUi(form, () => { Control<Button>(form, button).PerformClick(); return null; });
    }

    // clicks Start and waits until the copy is over
    public static void StartAndWait(Form form)
    {
        Click(form, "button1");
        Until(() => (bool)OnUi(form, () => Control<Button>(form, "button1").Enabled));
    }

    public static string[] Messages(Form form)
    {
        return (string[])OnUi(form, () => Control<ListBox>(form, "listBox1").Items.Cast<string>().ToArray());
    }

    public static void Close(Form form)
    {
        OnUi(form, () => { form.Close(); return null; });
    }

    public static string NewFolder()
    {
        // Ends in "/" so callers append names by plain concatenation.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + "/";
        Directory.CreateDirectory(dir);
        return dir;
    }

    // a recording's name: the time in hex seconds since 1970, then the extension
    public static string Recording(DateTime localTime, string extension)
    {
        // X8 pads to eight upper-case hex digits: 1700000580 s gives 6553F344, then the extension.
        return ((long)(localTime.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds).ToString("X8") + extension;
    }

    public static string[] Files(string dir)
    {
        // A missing folder gives an empty array; sorting by name sorts these hex names by time.
        return Directory.Exists(dir) ? Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];
    }
}
