// Stand-in for System.Management (WMI), which Mono leaves unimplemented: the members the tool
// calls, answering "SELECT <properties> FROM <class> [WHERE <property>='<value>']" from the
// instances in hostdata/wmi.json beside this assembly. Each property there is named
// "<Name>:<uint32|uint64>" for numbers, or "<Name>" for strings, booleans and string arrays.
using System.Collections;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementPath
    {
        public ManagementPath()
        {
        }

        public ManagementPath(string path)
        {
            // "\\server\root\default" names a server and a namespace; "root/CIMV2" only a namespace.
            Match match = Regex.Match(path ?? "", @"^\\\\([^\\]+)\\(.*)$");
            Server = match.Success ? match.Groups[1].Value : ".";
            NamespacePath = match.Success ? match.Groups[2].Value : path ?? "";
        }

        public string Server { get; set; } = ".";
        public string NamespacePath { get; set; } = "root/CIMV2";
    }

    public class ManagementScope
    {
        public ManagementScope()
        {
        }

        public ManagementScope(string path, ConnectionOptions options = null)
        {
            Path = new ManagementPath(path);
            Options = options ?? new ConnectionOptions();
        }

        public ManagementPath Path { get; set; } = new ManagementPath();
        public ConnectionOptions Options { get; set; } = new ConnectionOptions();

        public void Connect()
        {
            // Any server but the local machine fails here, whereas System.Management would connect
            // to the remote machine.
            if (Path.Server != "." && Path.Server != "localhost")
            {
                throw new ManagementException("The RPC server is unavailable: " + Path.Server);
            }
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; set; }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; set; }
    }

    public class PropertyDataCollection : IEnumerable
    {
        internal readonly Dictionary<string, PropertyData> items = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        public PropertyData this[string propertyName] => items.TryGetValue(propertyName, out PropertyData data)
            ? data : throw new ManagementException("Not found: " + propertyName);

        public IEnumerator GetEnumerator() => items.Values.GetEnumerator();
    }

    public class ManagementBaseObject
    {
        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();

        public object this[string propertyName]
        {
            get => Properties[propertyName].Value;
            set => SetPropertyValue(propertyName, value);
        }

        public void SetPropertyValue(string propertyName, object propertyValue)
        {
            Properties.items[propertyName] = new PropertyData(propertyName, propertyValue);
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class InvokeMethodOptions
    {
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(string path)
        {
            ClassName = path;
        }

        public string ClassName { get; }
        public ManagementScope Scope { get; set; } = new ManagementScope();

        /// <summary>
        /// Gives an empty object, whereas System.Management fills in the method's input parameters.
        /// </summary>
        public ManagementBaseObject GetMethodParameters(string methodName) => new ManagementBaseObject();

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            Scope.Connect();
            // Every method call throws after the scope check, whereas System.Management runs the
            // WMI method.
            throw new ManagementException("Method not available on this host: " + ClassName + "." + methodName);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public int Count => objects.Count;

        public IEnumerator GetEnumerator() => objects.GetEnumerator();
    }

    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher(string scope, string queryString) : this(new ManagementScope(scope), new ObjectQuery(queryString))
        {
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            Scope = scope;
            Query = query;
        }

        public ManagementScope Scope { get; set; }
        public ObjectQuery Query { get; set; }

        public ManagementObjectCollection Get()
        {
            Scope.Connect();
            Match query = Regex.Match(Query.QueryString,
                @"^\s*SELECT\s+(?<select>.+?)\s+FROM\s+(?<class>\w+)(\s+WHERE\s+(?<property>\w+)\s*=\s*'(?<value>[^']*)')?\s*$", RegexOptions.IgnoreCase);
            if (!query.Success)
            {
                throw new ManagementException("Invalid query: " + Query.QueryString);
            }
            string[] selected = query.Groups["select"].Value.Split(',').Select(s => s.Trim()).ToArray();
            var result = new List<ManagementObject>();
            foreach (JsonElement instance in Instances(Scope.Path.NamespacePath, query.Groups["class"].Value))
            {
                var managementObject = new ManagementObject();
                foreach (JsonProperty property in instance.EnumerateObject())
                {
                    string[] nameAndType = property.Name.Split(':');
                    if (selected[0] == "*" || selected.Contains(nameAndType[0], StringComparer.OrdinalIgnoreCase))
                    {
                        managementObject.SetPropertyValue(nameAndType[0], ToValue(property.Value, nameAndType.Length > 1 ? nameAndType[1] : ""));
                    }
                }
                // The WHERE property is looked up only among the selected properties, so an
                // instance is dropped when that property was not selected, unlike WQL, which can
                // filter on any property of the class.
                if (!query.Groups["property"].Success || string.Equals(
                    managementObject.Properties.items.TryGetValue(query.Groups["property"].Value, out PropertyData data) ? data.Value?.ToString() : null,
                    query.Groups["value"].Value, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(managementObject);
                }
            }
            return new ManagementObjectCollection(result);
        }

        private static IEnumerable<JsonElement> Instances(string namespacePath, string className)
        {
            string file = IO.Path.Combine(IO.Path.GetDirectoryName(typeof(ManagementObjectSearcher).Assembly.Location), "hostdata", "wmi.json");
            JsonElement root = JsonDocument.Parse(IO.File.ReadAllText(file)).RootElement;
            foreach (JsonProperty space in root.EnumerateObject())
            {
                if (string.Equals(space.Name.Replace('\\', '/'), namespacePath.Replace('\\', '/'), StringComparison.OrdinalIgnoreCase))
                {
                    foreach (JsonProperty wmiClass in space.Value.EnumerateObject())
                    {
                        if (string.Equals(wmiClass.Name, className, StringComparison.OrdinalIgnoreCase))
                        {
                            return wmiClass.Value.EnumerateArray().ToList();
                        }
                    }
                    // An unknown class gives an empty result here, whereas WMI fails with an
                    // invalid-class error.
                    return new List<JsonElement>();
                }
            }
            throw new ManagementException("Invalid namespace: " + namespacePath);
        }

        private static object ToValue(JsonElement value, string type)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.Null:
                    return null;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return value.GetBoolean();
                case JsonValueKind.Array:
                    return value.EnumerateArray().Select(item => item.GetString()).ToArray();
                case JsonValueKind.Number:
                    return type == "uint64" ? (object)value.GetUInt64() : type == "uint32" ? value.GetUInt32() : value.GetInt32();
                default:
                    return value.GetString();
            }
        }
    }
}
