// Stand-in for Windows' WMI (System.Management), which Mono does not implement. Only the members
// ZendaTia calls. Win32_SerialPort and Win32_PnPEntity are answered from the registry's
// SYSTEM\CurrentControlSet\Enum\<bus>\<device>\<instance> keys, as Windows lists them:
// PNPDeviceID is that path in upper case (Mono's registry keeps key names in lower case), DeviceID its
// Device Parameters\PortName. Win32_SerialPort holds the instances that have a PortName; any other class
// answers an empty collection.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public ManagementObject(string pnpDeviceId, string portName)
        {
            properties["PNPDeviceID"] = pnpDeviceId;
            properties["DeviceID"] = portName;
        }

        public object GetPropertyValue(string name)
        {
            object value;
            // An unknown property name gives null in this stub, unlike System.Management, which
            // throws a ManagementException for a property it does not find.
            return properties.TryGetValue(name, out value) ? value : null;
        }

        public object this[string name] { get { return GetPropertyValue(name); } }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> items;
        public ManagementObjectCollection(List<ManagementObject> items) { this.items = items; }
        public int Count { get { return items.Count; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private const string EnumPath = @"SYSTEM\CurrentControlSet\Enum";
        private readonly string query;

        public ManagementObjectSearcher(string query) { this.query = query; }
        /// <summary>
        /// The scope is ignored in this stub, while System.Management runs the query in the
        /// namespace that the scope names.
        /// </summary>
        public ManagementObjectSearcher(string scope, string query) { this.query = query; }

        public ManagementObjectCollection Get()
        {
            List<ManagementObject> found = new List<ManagementObject>();
            // Only the class name is matched, anywhere in the query text. A WHERE condition or a
            // select list is not applied, unlike WMI, which filters the instances and properties
            // by them.
            string q = query.ToUpperInvariant();
            bool serial = q.Contains("WIN32_SERIALPORT");
            if (serial || q.Contains("WIN32_PNPENTITY"))
            {
                using (RegistryKey root = Registry.LocalMachine.OpenSubKey(EnumPath))
                {
                    if (root != null)
                    {
                        foreach (string bus in root.GetSubKeyNames())
                            using (RegistryKey busKey = root.OpenSubKey(bus))
                                foreach (string device in busKey.GetSubKeyNames())
                                    using (RegistryKey deviceKey = busKey.OpenSubKey(device))
                                        foreach (string instance in deviceKey.GetSubKeyNames())
                                        {
                                            string portName = null;
                                            using (RegistryKey parameters = deviceKey.OpenSubKey(instance + @"\Device Parameters"))
                                            {
                                                if (parameters != null) { portName = parameters.GetValue("PortName") as string; }
                                            }
                                            if (!serial || portName != null)
                                            {
                                                found.Add(new ManagementObject((bus + "\\" + device + "\\" + instance).ToUpperInvariant(), portName));
                                            }
                                        }
                    }
                }
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose() { }
    }
}
