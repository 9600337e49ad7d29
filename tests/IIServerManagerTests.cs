/*
 * Runs the IIServerManagerTest.exe program under mono in a fresh temporary folder seeded with an
 * applicationHost.config. It then checks the program's console output, the services.txt beside the
 * config and the rewritten config. NewFolder makes the folder and Run uses it as the working
 * directory, so each test's files stay apart. One test starts with no service state and one stray
 * site; the other seeds a running service and a matching default document, and expects both to be
 * left alone.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Xunit;

public class IIServerManagerTests
{
    /// <summary>
    /// The {0} slot sits inside the default document list after index.htm, so a test can inject
    /// more entries; the lone site with id 7 shows whether old sites are removed.
    /// </summary>
    const string OldConfig = "<configuration><system.applicationHost><sites><site name='Old' id='7' /></sites></system.applicationHost>"
        + "<system.webServer><defaultDocument enabled='true'><files><add value='index.htm' />{0}</files></defaultDocument></system.webServer></configuration>";

    static string Run(string dir)
    {
        ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IIServerManagerTest.exe") + "\"");
        psi.WorkingDirectory = dir;
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        using (Process p = Process.Start(psi))
        {
            // Reading all output before WaitForExit keeps the child from stalling on a full pipe.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }
    }

    static string NewFolder(string config)
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "applicationHost.config"), config);
        return dir;
    }

    [Fact]
    public void SetsUpServiceFtpAndWwwSites()
    {
        string dir = NewFolder(string.Format(OldConfig, ""));
        string output = Run(dir);
        Assert.Contains("StartService(W3SVC) : NOW IS RUNNING", output);
        Assert.Contains("Sites Collection Cleared.", output);
        Assert.Contains("FTP created.", output);
        Assert.Equal("W3SVC Running Automatic", File.ReadAllText(Path.Combine(dir, "services.txt")).Trim());

        XmlDocument doc = new XmlDocument();
        doc.Load(Path.Combine(dir, "applicationHost.config"));
        XmlNodeList sites = doc.SelectNodes("/configuration/system.applicationHost/sites/site");
        // Two sites means the seeded one was dropped; the FTP site must come first with id 1 and
        // the web site second with id 2.
        Assert.Equal(2, sites.Count);
        XmlElement ftp = (XmlElement)sites[0], www = (XmlElement)sites[1];
        Assert.Equal("DorneVik_ftp|1|true", ftp.GetAttribute("name") + "|" + ftp.GetAttribute("id") + "|" + ftp.GetAttribute("serverAutoStart"));
        Assert.Equal(@"C:\inetpub\ftproot", ftp.SelectSingleNode("application[@path='/']/virtualDirectory[@path='/']/@physicalPath").Value);
        Assert.Equal("*:21:", ftp.SelectSingleNode("bindings/binding[@protocol='ftp']/@bindingInformation").Value);
        Assert.Equal("SslAllow", ftp.SelectSingleNode("ftpServer/security/ssl/@dataChannelPolicy").Value);
        Assert.Equal("true", ftp.SelectSingleNode("ftpServer/security/authentication/anonymousAuthentication/@enabled").Value);
        Assert.Equal("Read", doc.SelectSingleNode("//location[@path='DorneVik_ftp']/system.ftpServer/security/authorization/add[@users='*' and @accessType='Allow']/@permissions").Value);
        Assert.Equal("DorneVik_www|2", www.GetAttribute("name") + "|" + www.GetAttribute("id"));
        Assert.Equal(@"C:\Inetpub\wwwroot", www.SelectSingleNode("application/virtualDirectory/@physicalPath").Value);
        Assert.Equal("*:80:", www.SelectSingleNode("bindings/binding[@protocol='http']/@bindingInformation").Value);
        // add[2] is the entry after the seeded index.htm, so the new document must be appended
        // behind it.
        Assert.Equal("Default.shtm", doc.SelectSingleNode("//defaultDocument/files/add[2]/@value").Value);
        Assert.Equal("true", doc.SelectSingleNode("//isapiCgiRestriction/@notListedCgisAllowed").Value);
        Assert.Equal("Read, Script, Execute", doc.SelectSingleNode("//handlers/@AccessPolicy").Value);
        Assert.Equal("true", doc.SelectSingleNode("//location[@path='DorneVik_www']/system.webServer/cgi/@createCGIWithNewConsole").Value);
    }

    [Fact]
    public void RunningServiceAndExistingDefaultDocumentAreLeftAsTheyAre()
    {
        string dir = NewFolder(string.Format(OldConfig, "<add value='default.SHTM' />"));
        // The seeded line marks the service as already running with manual start, which the
        // program must keep.
        File.WriteAllText(Path.Combine(dir, "services.txt"), "W3SVC Running Manual\n");
        string output = Run(dir);
        Assert.Contains("StartService(W3SVC) : IS ALREADY RUNNING", output);
        Assert.Equal("W3SVC Running Manual", File.ReadAllText(Path.Combine(dir, "services.txt")).Trim());
        XmlDocument doc = new XmlDocument();
        doc.Load(Path.Combine(dir, "applicationHost.config"));
        // Two entries means index.htm plus the seeded default.SHTM: the program must treat that
        // entry as its own despite the case difference, and add none.
        Assert.Equal(2, doc.SelectNodes("//defaultDocument/files/add").Count);
    }
}
