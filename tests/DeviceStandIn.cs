using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the device stand-in (stubs/Device) on a pseudo-terminal linked in the test's working
    /// folder, where ZendaTia opens its COM ports. Its FTDI entry gets LatencyTimer 1 first unless
    /// the test wants the latency prompt.
    /// </summary>
    public sealed class DeviceStandIn : IDisposable
    {
        public readonly Process Process;
        public readonly string Line;

        public DeviceStandIn(string args = "", string sn = "12345", bool latencySet = true)
        {
            if (latencySet)
                using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\FTDIBUS\VID_0403+PID_6001+DV" + sn + @"A\0000\Device Parameters"))
                    k.SetValue("LatencyTimer", 1, RegistryValueKind.DWord);
            string exe = Path.GetFullPath(Path.Combine(App.Bin, "../../../../stubs/Device/bin/Device.exe"));
            ProcessStartInfo si = new ProcessStartInfo("mono", "\"" + exe + "\" --sn " + sn + " " + args)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
                WorkingDirectory = Environment.CurrentDirectory
            };
            Process = Process.Start(si);
            Line = Process.StandardOutput.ReadLine();
            Assert.True(Line != null && Line.Contains("registered"), "device did not start: " + Line);
        }

        /// <summary>A console command of the stand-in (e.g. "quit").</summary>
        public void Command(string command) { Process.StandardInput.WriteLine(command); Process.StandardInput.Flush(); }

        public void Dispose()
        {
            if (!Process.HasExited)
            {
                Command("quit");
                if (!Process.WaitForExit(10000)) Process.Kill();
            }
        }
    }
}
