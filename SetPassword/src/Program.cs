/*
 * Sets the administrator password hash in a YAML configuration file from the console. main picks
 * the file path from the command line, loads it into a ConfigurationFile, reads a password from
 * standard input and checks its length. On success it stores getPasswordHash(pwd) in
 * Server.AdminPasswordHash and saves the file. ConfigurationFile and its nested types mirror the
 * YAML layout and supply defaults for every key. Exit code 0 means the hash was saved; every other
 * path ends with 1.
 */
using System;
using System.IO;
using Microsoft.FSharp.Core;

public static partial class Program
{
    /// <summary>
    /// DebuggerBrowsable Never keeps this compile-time constant out of debugger variable windows;
    /// it has no effect at run time.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public const string sampleConfig = "C:\\Users\\jdoe\\Documents\\sturmovikservercontrol\\SetPassword..\\..\\SturmovikServerControl\\SampleConfig.yaml";

    /// <summary>
    /// Each exit path prints one line to standard output: a usage line, an error, or the result of
    /// the password step.
    /// </summary>
    [EntryPointAttribute]
    public static int main(string[] argv)
    {
        // Each branch below either assigns this path or ends the process, so it is always set
        // before Load is reached.
        string configFilePath;
        if (argv != null && argv.Length == 1)
        {
            // The comparison is exact and case-sensitive, so "-H" or "/h" is taken as a file path
            // rather than a help request.
            if (string.Equals(argv[0], "/?") || string.Equals(argv[0], "-h"))
            {
                PrintfModule.PrintFormatLineToTextWriter(Console.Out, new PrintfFormat<Unit, TextWriter, Unit, Unit>("Usage: SetPassword <path to config.yaml>"));
                Environment.Exit(1);
                // Environment.Exit does not return, so this throw is never reached; it lets the
                // branch end without assigning configFilePath.
                throw new Exception("Unreachable");
            }
            configFilePath = argv[0];
        }
        else if (argv != null && argv.Length == 0)
        {
            // With no arguments the relative name is resolved against the current working
            // directory.
            configFilePath = "config.yaml";
        }
        else
        {
            // Two or more arguments land here, for example "SetPassword a.yaml b.yaml".
            PrintfModule.PrintFormatLineToTextWriter(Console.Out, new PrintfFormat<Unit, TextWriter, Unit, Unit>("Bad command line"));
            Environment.Exit(1);
            throw new Exception("Unreachable");
        }

        ConfigurationFile configFile = new ConfigurationFile();
        // Path.Combine with a single argument returns it unchanged, so the path is passed to Load
        // as given.
        configFile.Load(Path.Combine(configFilePath));

        PrintfModule.PrintFormatLineToTextWriter(Console.Out, new PrintfFormat<Unit, TextWriter, Unit, Unit>("Enter password:"));
        // ReadLine returns null when input is closed, which the check below treats as too short.
        string pwd = Console.ReadLine();

        // The minimum is six characters as counted by string.Length, so "abcdef" is accepted and
        // "abcde" is rejected, as is a closed input. Nothing is written to the file when the check fails.
        if (pwd != null && pwd.Length >= 6)
        {
            string hash = getPasswordHash(pwd);
            configFile.Server.AdminPasswordHash = hash;
            // Save runs only after the new hash is assigned, so the other values loaded from the
            // file are written back with it.
            configFile.Save();
            PrintfModule.PrintFormatLineToTextWriter(Console.Out, new PrintfFormat<Unit, TextWriter, Unit, Unit>("Password saved."));
            return 0;
        }

        // Reached for any password shorter than six characters or for closed input, and returns 1
        // without touching the file.
        PrintfModule.PrintFormatLineToTextWriter(Console.Out, new PrintfFormat<Unit, TextWriter, Unit, Unit>("Password to short, must be at least 6 chars!"));
        return 1;
    }

    /// <summary>
    /// Typed model of the YAML document: the root exposes Server, which holds the controller URL
    /// list, the password hash and a list of per-instance settings.
    /// </summary>
    [Microsoft.FSharp.Core.CompilerServices.TypeProviderEditorHideMethodsAttribute]
    public sealed class ConfigurationFile : FSharp.Configuration.YamlConfigTypeProvider.Root
    {
        /// <summary>
        /// The root builds its Server section with the defaults from Server_Type, so values missing
        /// from the loaded file keep those defaults.
        /// </summary>
        public ConfigurationFile() : base(true)
        {
            this._Server = new ConfigurationFile.Server_Type();
        }

        private EventHandler _changed;

        /// <summary>
        /// The accessors combine handlers into the single _changed delegate and remove them from
        /// it; removing a handler that was never added leaves the field unchanged.
        /// </summary>
        public event EventHandler Changed
        {
            add => this._changed = (EventHandler)System.Delegate.Combine(this._changed, value);
            remove => this._changed = (EventHandler)System.Delegate.Remove(this._changed, value);
        }

        private ConfigurationFile.Server_Type _Server;

        /// <summary>
        /// There is no setter, so callers change the configuration by assigning members of this
        /// object, as main does with AdminPasswordHash.
        /// </summary>
        public ConfigurationFile.Server_Type Server => this._Server;

        [Microsoft.FSharp.Core.CompilerServices.TypeProviderEditorHideMethodsAttribute]
        public sealed class Server_Type
        {
            public Server_Type()
            {
                // The default Instances list holds exactly one item, built with the defaults of
                // Instances_Item_Type.
                this._Instances = FSharp.Configuration.YamlConfigTypeProvider.Helper.CreateResizeArray(new ConfigurationFile.Server_Type.Instances_Item_Type[]
                {
                    new ConfigurationFile.Server_Type.Instances_Item_Type()
                });

                // The hash starts empty until main assigns the value from getPasswordHash.
                this._AdminPasswordHash = "";

                // Two default controller URLs are set, each with port 8083.
                this._ControllerUrls = FSharp.Configuration.YamlConfigTypeProvider.Helper.CreateResizeArray(new Uri[]
                {
                    new Uri("http://localhost:8083/"),
                    new Uri("http://192.168.10.123:8083/")
                });
            }

            private System.Collections.Generic.List<Uri> _ControllerUrls;

            /// <summary>
            /// The setter passes the value through CreateResizeArray so the backing field keeps its
            /// concrete List type.
            /// </summary>
            public System.Collections.Generic.IList<Uri> ControllerUrls
            {
                get => this._ControllerUrls;
                set => this._ControllerUrls = FSharp.Configuration.YamlConfigTypeProvider.Helper.CreateResizeArray(value);
            }

            private string _AdminPasswordHash;

            public string AdminPasswordHash
            {
                get => this._AdminPasswordHash;
                set => this._AdminPasswordHash = value;
            }

            private System.Collections.Generic.List<ConfigurationFile.Server_Type.Instances_Item_Type> _Instances;

            /// <summary>
            /// As with ControllerUrls, assignment goes through CreateResizeArray and is not stored
            /// as given.
            /// </summary>
            public System.Collections.Generic.IList<ConfigurationFile.Server_Type.Instances_Item_Type> Instances
            {
                get => this._Instances;
                set => this._Instances = FSharp.Configuration.YamlConfigTypeProvider.Helper.CreateResizeArray(value);
            }

            private EventHandler _changed;

            public event EventHandler Changed
            {
                add => this._changed = (EventHandler)System.Delegate.Combine(this._changed, value);
                remove => this._changed = (EventHandler)System.Delegate.Remove(this._changed, value);
            }

            [Microsoft.FSharp.Core.CompilerServices.TypeProviderEditorHideMethodsAttribute]
            public sealed class Instances_Item_Type
            {
                /// <summary>
                /// Directory and campaign plugin settings default to empty strings. Name,
                /// Description, host, port, login, password, game directory and OffLoadServerInput
                /// get fixed non-empty values.
                /// </summary>
                public Instances_Item_Type()
                {
                    this._CampaignPluginConfig = "";
                    this._CampaignPluginType = "";
                    this._CampaignPluginAssembly = "";
                    this._ProcessedLogDirectory = "";
                    this._CompactedLogDirectory = "";
                    this._LogDirectory = "";
                    this._GameDirectory = "C:\\il2\\";
                    this._OffLoadServerInput = "ReqKill";
                    this._Password = "rconpassword";
                    this._Login = "rconlogin";
                    this._ServerPort = 8991;
                    this._ServerHostname = "localhost";
                    this._Description = "No description yet";
                    this._Name = "Primary";
                }

                private string _Name;

                public string Name
                {
                    get => this._Name;
                    set => this._Name = value;
                }

                private string _Description;

                public string Description
                {
                    get => this._Description;
                    set => this._Description = value;
                }

                private string _ServerHostname;

                public string ServerHostname
                {
                    get => this._ServerHostname;
                    set => this._ServerHostname = value;
                }

                /// <summary>
                /// The port is an int, so a non-numeric YAML value cannot be stored here.
                /// </summary>
                private int _ServerPort;

                public int ServerPort
                {
                    get => this._ServerPort;
                    set => this._ServerPort = value;
                }

                private string _Login;

                public string Login
                {
                    get => this._Login;
                    set => this._Login = value;
                }

                private string _Password;

                public string Password
                {
                    get => this._Password;
                    set => this._Password = value;
                }

                private string _OffLoadServerInput;

                public string OffLoadServerInput
                {
                    get => this._OffLoadServerInput;
                    set => this._OffLoadServerInput = value;
                }

                private string _GameDirectory;

                public string GameDirectory
                {
                    get => this._GameDirectory;
                    set => this._GameDirectory = value;
                }

                private string _LogDirectory;

                public string LogDirectory
                {
                    get => this._LogDirectory;
                    set => this._LogDirectory = value;
                }

                private string _CompactedLogDirectory;

                public string CompactedLogDirectory
                {
                    get => this._CompactedLogDirectory;
                    set => this._CompactedLogDirectory = value;
                }

                private string _ProcessedLogDirectory;

                public string ProcessedLogDirectory
                {
                    get => this._ProcessedLogDirectory;
                    set => this._ProcessedLogDirectory = value;
                }

                private string _CampaignPluginAssembly;

                public string CampaignPluginAssembly
                {
                    get => this._CampaignPluginAssembly;
                    set => this._CampaignPluginAssembly = value;
                }

                private string _CampaignPluginType;

                public string CampaignPluginType
                {
                    get => this._CampaignPluginType;
                    set => this._CampaignPluginType = value;
                }

                private string _CampaignPluginConfig;

                public string CampaignPluginConfig
                {
                    get => this._CampaignPluginConfig;
                    set => this._CampaignPluginConfig = value;
                }

                private EventHandler _changed;

                /// <summary>
                /// Same add and remove pattern as on the root and on Server_Type, with its own
                /// delegate field per instance item.
                /// </summary>
                public event EventHandler Changed
                {
                    add => this._changed = (EventHandler)System.Delegate.Combine(this._changed, value);
                    remove => this._changed = (EventHandler)System.Delegate.Remove(this._changed, value);
                }
            }
        }
    }
}
