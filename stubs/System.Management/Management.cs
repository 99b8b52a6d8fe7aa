// Stand-in for WMI and its Plug and Play device table, for this machine: Mono's System.Management throws
// NotImplementedException from ManagementObjectSearcher.Get(), and there is no WMI here. Mono loads this
// assembly from the application's folder before its GAC copy. It holds only the members the library calls.
// The device table is the UTF-8 text file named by the environment variable PNP_ENTITIES, one device a
// line, "Name<TAB>Status"; no variable, or no file, means no devices.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    // The searcher, the collection and the objects hold nothing to release here, so Dispose does nothing.
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _queryString;

        public ManagementObjectSearcher(string queryString)
        {
            _queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            var devices = new List<ManagementBaseObject>();
            var query = Regex.Match(_queryString, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            var path = Environment.GetEnvironmentVariable("PNP_ENTITIES");
            if (query.Success && string.Equals(query.Groups[1].Value, "Win32_PnPEntity", StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrEmpty(path) && File.Exists(path))
            {
                var lines = File.ReadAllLines(path, Encoding.UTF8);
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].Trim().Length > 0)
                        devices.Add(new ManagementObject(path, i, lines[i].Split('\t')));
                }
            }
            return new ManagementObjectCollection(devices);
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IDisposable
    {
        private readonly List<ManagementBaseObject> _objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            _objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(_objects.GetEnumerator());
        }

        public void Dispose() { }

        public class ManagementObjectEnumerator : IDisposable
        {
            private List<ManagementBaseObject>.Enumerator _enumerator;

            internal ManagementObjectEnumerator(List<ManagementBaseObject>.Enumerator enumerator)
            {
                _enumerator = enumerator;
            }

            public ManagementBaseObject Current => _enumerator.Current;

            public bool MoveNext() => _enumerator.MoveNext();

            public void Dispose() => _enumerator.Dispose();
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        protected readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

        public object this[string propertyName] => Properties[propertyName];

        public void Dispose() { }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private readonly string _tablePath;
        private readonly int _line;

        internal ManagementObject(string tablePath, int line, string[] fields)
        {
            _tablePath = tablePath;
            _line = line;
            Properties["Name"] = fields[0];
            Properties["Status"] = fields.Length > 1 ? fields[1] : "";
        }

        /// <summary>
        /// Win32_PnPEntity's Enable and Disable: sets the device's Status to "OK" or "Error" in the table.
        /// </summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName != "Enable" && methodName != "Disable")
                throw new ArgumentException("Win32_PnPEntity has no method " + methodName, nameof(methodName));
            Properties["Status"] = methodName == "Enable" ? "OK" : "Error";
            var lines = File.ReadAllLines(_tablePath, Encoding.UTF8);
            lines[_line] = Properties["Name"] + "\t" + Properties["Status"];
            File.WriteAllLines(_tablePath, lines, new UTF8Encoding(false));
            return 0u;
        }
    }
}
