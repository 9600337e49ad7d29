using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using WSdiscoveryMIX;
using Xunit;

public class DiscovererTests
{
    [Fact]
    public void FindsTheCamerasThatAnswerTheProbe()
    {
        // Port 0 lets the system pick a free loopback port; it is freed so the stub can bind it.
        UdpClient free = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        string endpoint = free.Client.LocalEndPoint.ToString();
        free.Close();
        Environment.SetEnvironmentVariable("WSD_PROBE_ENDPOINT", endpoint);
        // The Discoverer logs to myDebugLog.txt here, so the last assertion reads this run's log.
        Environment.CurrentDirectory = FormHelper.NewFolder();
        ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OnvifCameras.exe") + "\" Hall http://127.0.0.1:8081/onvif/device_service Gate http://127.0.0.1:8082/onvif/device_service");
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        using (Process cameras = Process.Start(psi))
        {
            // The stub prints its Listening line once bound, so the probe cannot go out before it.
            cameras.StandardOutput.ReadLine();
            Discoverer discoverer = new Discoverer();
            FormHelper.Until(discoverer.IsDiscoveryFinished);
            cameras.Kill();

            Assert.Equal(2, discoverer.GetOnvifAddrNum());
            Assert.Equal(new[] { "127.0.0.1:8081", "Hall", "http://127.0.0.1:8081/onvif/device_service" },
                new[] { discoverer.GetOnvifAddr(0), discoverer.GetOnvifName(0), discoverer.GetOnvifService(0) });
            Assert.Equal("Gate", discoverer.GetOnvifName(1));
            Assert.Equal(2, discoverer.GetOnvifServiceNum());
        }
        Assert.Contains("OnFindProgressChanged() +", File.ReadAllText("myDebugLog.txt"));
    }
}
