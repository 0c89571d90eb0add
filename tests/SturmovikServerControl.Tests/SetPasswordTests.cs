/*
 * Tests the password-setting mode by running Program.main on a temporary YAML config while the
 * console input is replaced with a typed password. The test then reloads the file and checks it. A
 * valid password is stored as its hash, and every other value survives or falls back to its
 * default. A password that is too short returns 1 and leaves the file byte-for-byte unchanged.
 * Parallel test runs are turned off because RunMain swaps the process-wide Console streams.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SetPasswordTests
{
    /// <summary>
    /// Second omits ServerHostname and LogDirectory, and the hash starts empty, so loading
    /// exercises the defaults.
    /// </summary>
    private const string Config = @"Server:
  ControllerUrls:
    - http://127.0.0.1:9001/
  AdminPasswordHash: """"
  Instances:
    - Name: First
      ServerHostname: 127.0.0.1
      ServerPort: 9100
      Login: one
      Password: pw1
    - Name: Second
      ServerPort: 9200
      CampaignPluginAssembly: plugin.dll
";

    private static (int, string) RunMain(string path, string typed)
    {
        var output = new StringWriter();
        var (oldIn, oldOut) = (Console.In, Console.Out);
        // The trailing newline ends the typed line for line-based console reading.
        Console.SetIn(new StringReader(typed + "\n"));
        Console.SetOut(output);
        try
        {
            return (Program.main(new[] { path }), output.ToString());
        }
        finally
        {
            // Restoring happens in finally so later tests get the real console even if main
            // throws.
            Console.SetIn(oldIn);
            Console.SetOut(oldOut);
        }
    }

    [Fact]
    public void StoresTheHashAndKeepsEveryOtherValue()
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, Config);

        var (code, output) = RunMain(path, "secret1");

        Assert.Equal(0, code);
        Assert.Contains("Password saved.", output);
        var config = new Program.ConfigurationFile();
        config.Load(path);
        Assert.Equal(Program.getPasswordHash("secret1"), config.Server.AdminPasswordHash);
        // A fixed expected value catches any change to the hashing itself, which the
        // self-consistency check above would miss.
        Assert.Equal("5b1d9d6a65bf51cfc5d39ab5f657c3f1ce7d285e69d61d65355dd8b9c017e26d", config.Server.AdminPasswordHash);
        Assert.Equal(new[] { new Uri("http://127.0.0.1:9001/") }, config.Server.ControllerUrls);
        Assert.Equal(2, config.Server.Instances.Count);
        var (first, second) = (config.Server.Instances[0], config.Server.Instances[1]);
        Assert.Equal(("First", "127.0.0.1", 9100, "one", "pw1"), (first.Name, first.ServerHostname, first.ServerPort, first.Login, first.Password));
        // The defaults show here: "localhost" for the missing host and an empty LogDirectory.
        Assert.Equal(("Second", "localhost", 9200, "plugin.dll", ""), (second.Name, second.ServerHostname, second.ServerPort, second.CampaignPluginAssembly, second.LogDirectory));
    }

    [Fact]
    public void ShortPasswordFailsAndLeavesTheFile()
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, Config);

        var (code, output) = RunMain(path, "abcde");

        Assert.Equal(1, code);
        Assert.Contains("at least 6 chars", output);
        // Comparing the exact text proves the file was not rewritten at all.
        Assert.Equal(Config, File.ReadAllText(path));
    }
}
