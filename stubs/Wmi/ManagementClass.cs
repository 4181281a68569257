// Stand-in for WMI (System.Management) off Windows, where WMI does not exist and Mono's
// System.Management throws NotImplementedException. It serves a class's instances from a plain
// text file that a user writes: <folder>/<ClassName>.txt (the name matched ignoring case), the
// folder named by the environment variable WMI_DATA_DIR (the current folder when unset). Each
// instance is a block of "Name = Value" lines; a blank line ends the block. Only what
// WinSATSummary calls is here.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementClass : IDisposable
    {
        private readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            string folder = Environment.GetEnvironmentVariable("WMI_DATA_DIR") ?? ".";
            string file = Directory.GetFiles(folder, "*.txt").FirstOrDefault(f =>
                string.Equals(Path.GetFileNameWithoutExtension(f), className, StringComparison.OrdinalIgnoreCase));
            if (file == null)
                throw new FileNotFoundException("No instance file for WMI class " + className, Path.Combine(folder, className + ".txt"));

            var instances = new ManagementObjectCollection();
            ManagementBaseObject current = null;
            foreach (string line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (eq < 0)
                {
                    current = null;
                    continue;
                }
                if (current == null)
                {
                    current = new ManagementBaseObject();
                    instances.Add(current);
                }
                current.Properties.Add(new PropertyData(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim()));
            }
            return instances;
        }

        // The file is read whole in GetInstances: nothing stays open.
        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : List<ManagementBaseObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ManagementBaseObject
    {
        public List<PropertyData> Properties { get; } = new List<PropertyData>();

        // WMI's property names are case-insensitive.
        public object this[string propertyName]
        {
            get { return Properties.First(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase)).Value; }
        }
    }

    public class PropertyData
    {
        public PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }
}
