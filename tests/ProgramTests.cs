using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace ArmSequence.Tests
{
    /// <summary>
    /// Runs the built program as its users do, against the controller's stand-in that make test
    /// starts on 127.0.0.1, and checks the lines it prints for each job of its sequence.
    /// </summary>
    public class ProgramTests
    {
        // The run against the controller is made once and shared.
        static readonly Lazy<string[]> Controller = new Lazy<string[]>(() => Run("127.0.0.1"));

        static string[] Run(string address)
        {
            var start = new ProcessStartInfo("dotnet", "ArmSequence.dll " + address)
            {
                RedirectStandardOutput = true,
                WorkingDirectory = AppContext.BaseDirectory
            };
            using var process = Process.Start(start);
            // Reading all of stdout before WaitForExit keeps a full pipe from blocking the child
            // process.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Only trailing newlines are trimmed, so a final newline adds no empty element, while
            // blank lines inside the output stay, as the "" entries at 10 and 11 show.
            return output.TrimEnd('\n').Split('\n');
        }

        [Fact]
        public void ConnectPowerOnEnableAndSpeedRatioSucceed()
        {
            Assert.Equal(new[] { "True", "True", "True", "True" }, Controller.Value[..4]);
        }

        [Fact]
        public void InverseSolutionIsForToolOne()
        {
            double[] expected = { -56.6552, 31.6668, -73.6882, 129.7605, 87.0557, 92.3096 };
            for (int i = 0; i < 6; i++)
                Assert.Equal(expected[i], double.Parse(Controller.Value[4 + i], CultureInfo.InvariantCulture), 0.001);
        }

        [Fact]
        public async Task FailedInverseSolutionIsNotMovedTo()
        {
            // A controller on 127.0.0.3 that refuses every command, the inverse solution among them.
            var listener = new TcpListener(IPAddress.Parse("127.0.0.3"), 10001);
            listener.Start();
            var received = Task.Run(() =>
            {
                using var client = listener.AcceptTcpClient();
                using var reader = new StreamReader(client.GetStream());
                using var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                var lines = new List<string>();
                // A "0" reply follows every received line, and the loop ends when the program
                // closes its connection.
                for (string line; (line = reader.ReadLine()) != null; writer.WriteLine("0"))
                    lines.Add(line);
                return lines;
            });
            Run("127.0.0.3");
            listener.Stop();
            // Exactly one received line may start with "jointMove".
            Assert.Single(await received, line => line.StartsWith("jointMove"));
        }

        [Fact]
        public void TrajectoryFileChecksOut()
        {
            Assert.Equal("13 points ok", Controller.Value[10]);
        }

        [Fact]
        public void TrajectoryLoadsAndPlays()
        {
            // The range takes everything from index 11, so exactly two lines must follow the
            // trajectory check.
            Assert.Equal(new[] { "running", "Hello World!" }, Controller.Value[11..]);
        }

        [Fact]
        public void NoControllerGivesFalseAndLeavesResultsAsTheyWere()
        {
            string[] expected = { "False", "False", "False", "False", "1", "1", "1", "1", "1", "1", "", "", "Hello World!" };
            Assert.Equal(expected, Run("127.0.0.2"));
        }
    }
}
