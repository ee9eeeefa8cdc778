/*
 * Sets a device's LatencyTimer registry value to 1, but only when that value already exists under
 * the device's Device Parameters key. The device is found in the local machine hive by the
 * instance ID given as the first argument. Any other arguments are ignored, and the program prints
 * nothing.
 */
using System;
using Microsoft.Win32;

namespace WriteLatency
{
    class Program
    {
        public static void Main(string[] args)
        {
            try
            {
                // With no arguments, nothing is read or written.
                if(args.Length > 0)
                {
                    string deviceInstanceId = args[0];
                    RegistryKey localMachine = Registry.LocalMachine;
                    if(localMachine != null)
                    {
                        RegistryKey deviceKey = localMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\" + deviceInstanceId);
                        if(deviceKey != null)
                        {
                            // Opened writable because SetValue below needs write access, while the
                            // parent key only needs to be read.
                            RegistryKey parametersKey = deviceKey.OpenSubKey("Device Parameters", true);
                            if(parametersKey != null)
                            {
                                object latencyValue = parametersKey.GetValue("LatencyTimer");
                                // A missing value is left missing rather than created.
                                if(latencyValue != null)
                                {
                                    // A value stored as anything other than a 32-bit integer
                                    // throws here, and the empty catch ends the run silently.
                                    int latency = (int) latencyValue;
                                    if(latency != 1)
                                    {
                                        latency = 1;
                                        // An int argument is stored as a DWORD, so a value of 5
                                        // becomes 1, and an existing 1 is never rewritten.
                                        parametersKey.SetValue("LatencyTimer", latency);
                                    }
                                }
                                parametersKey.Close();
                            }
                            deviceKey.Close();
                        }
                        localMachine.Close();
                    }
                }
            }
            catch
            {
            }
        }
    }
}
