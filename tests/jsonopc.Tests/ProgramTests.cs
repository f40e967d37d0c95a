/*
 * These tests drive the program's console loop by feeding it command lines on standard input and
 * checking the printed text. The constructor writes Sim.json into a temp folder and points
 * OPCDA_SIM_DIR at it, so "connect ... -s Sim" finds that file as the server and reads item values
 * from it. Run swaps Console input and output, then invokes the entry point.
 */
using System;
using System.IO;
using Xunit;

namespace jsonopc.Tests
{
    public class ProgramTests
    {
        const string Connect = "connect -h opc-host -s Sim";
        /// <summary>
        /// "No.Such" is not a key in Sim.json, so Read yields null for it, which shows up as
        /// "gone":null in Values.
        /// </summary>
        const string Query = "-r {\"get\":{\"tank\":{\"level\":\"Tank.Level\",\"name\":\"Tank.Name\"},\"pump\":{\"on\":\"Pump.On\",\"level\":\"Pump-Level\",\"gone\":\"No.Such\"}}}";
        const string Values = "{\"pump\":{\"gone\":null,\"level\":2.5,\"on\":true},\"tank\":{\"level\":42,\"name\":\"north\"}}";

        public ProgramTests()
        {
            var dir = Path.Combine(Path.GetTempPath(), "jsonopc.Tests");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Sim.json"), "{\"Tank.Level\":42,\"Tank.Name\":\"north\",\"Pump.On\":true,\"Pump-Level\":2.5}");
            // The variable is process-wide and is read when a Server is built, so it must be set
            // before any connect command runs.
            Environment.SetEnvironmentVariable("OPCDA_SIM_DIR", dir);
        }

        static string Run(params string[] lines)
        {
            Console.SetIn(new StringReader(string.Join("\n", lines)));
            var output = new StringWriter();
            Console.SetOut(output);
            // The entry point gets an empty argument array, so all commands come from the
            // redirected input.
            typeof(json).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            return output.ToString();
        }

        [Fact]
        public void HelpShowsUsage() => Assert.Contains("Usage: jsonopc <command>", Run("help"));

        [Fact]
        public void ConnectFindsServer() => Assert.Contains("Connected to Sim on opc-host", Run(Connect));

        [Fact]
        public void GetPrintsGroupedValues() => Assert.Contains("> " + Values + "\n", Run(Connect, "get " + Query));

        [Fact]
        public void ReadPrintsWhatGetPrints() => Assert.Contains("> " + Values + "\n", Run(Connect, "read " + Query));

        [Fact]
        public void DisconnectEndsReads() =>
            Assert.Contains("Server disconnected.\n> Not connected", Run(Connect, "disconnect", "get " + Query));

        [Fact]
        public void QuitDisconnects() => Assert.EndsWith("> Server disconnected.\n", Run(Connect, "quit"));

        /// <summary>
        /// "Other" fails because no Other.json exists in the folder, so Connect throws with that
        /// message.
        /// </summary>
        [Theory]
        [InlineData("connect -h localhost", "Missing params.")]
        [InlineData("connect -h localhost -s Other", "OPC server Other not found.")]
        [InlineData("get", "Invalid params.")]
        [InlineData("get -r {\"get\":{}}", "Not connected to OPC server.")]
        [InlineData("get -r nojson", "Invalid JSON")]
        [InlineData("fetch", "Invalid command.")]
        public void ErrorsAreReported(string line, string message) => Assert.Contains("> " + message, Run(line));
    }
}
