/*
 * Runs WriteLatency.exe under mono against a throwaway device key under HKLM's Enum tree, then
 * checks that an existing LatencyTimer value becomes 1 and that an id with no key gets nothing
 * created. The key is made before both runs, and the whole tree is removed afterwards even when an
 * assertion fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class WriteLatencyTests
    {
        // The child inherits this process's environment, so both use the same file-backed HKLM
        // (MONO_REGISTRY_PATH when set, else Mono's default: /etc/mono/registry for root).
        static void Run(string id)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WriteLatency.exe");
            ProcessStartInfo si = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + id + "\"") { UseShellExecute = false };
            using (Process p = Process.Start(si))
            {
                // Only that the child ends within a minute is checked; its exit code is not.
                Assert.True(p.WaitForExit(60000));
            }
        }

        [Fact]
        public void SetsLatencyTimerToOneAndLeavesMissingKey()
        {
            string root = @"SYSTEM\CurrentControlSet\Enum\TEST_" + Guid.NewGuid().ToString("N");
            // The Enum prefix is 30 characters, so this leaves TEST_<guid>\0000, the path relative
            // to Enum.
            string id = root.Substring(30) + @"\0000";
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(root + @"\0000\Device Parameters"))
            {
                k.SetValue("LatencyTimer", 16);
            }
            try
            {
                Run(id);
                Run(id + "1");
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(root + @"\0000\Device Parameters"))
                {
                    Assert.Equal(1, k.GetValue("LatencyTimer"));
                }
                Assert.Null(Registry.LocalMachine.OpenSubKey(root + @"\00001"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(root);
            }
        }
    }
}
