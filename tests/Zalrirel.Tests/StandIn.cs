using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalrirel.Tests
{
    /// <summary>
    /// The Box stand-in (stubs/BoxDevice) run as its own process; its stdout lines are kept.
    /// </summary>
    sealed class StandIn : IDisposable
    {
        private readonly Process _Process;
        private readonly List<string> _Lines = new List<string>();

        public StandIn(params string[] args)
        {
            _Process = Run("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BoxDevice.exe") + " " + string.Join(" ", args));
            // Async output lines arrive off the test thread, so _Lines is locked here and in
            // Lines. A null Data marks the end of the stream and is dropped.
            _Process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_Lines) _Lines.Add(e.Data); };
            _Process.BeginOutputReadLine();
            Assert.True(WaitFor(l => l.StartsWith("listening")), "the stand-in did not start");
        }

        public static Process Run(string file, string arguments)
        {
            return Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
        }

        public string[] Lines { get { lock (_Lines) return _Lines.ToArray(); } }

        public bool WaitFor(Func<string, bool> line, int milliseconds = 5000)
        {
            return Until(() => Lines.Any(line), milliseconds);
        }

        public static bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            // Checks, then sleeps 50 ms. With the default 5000 it gives up once waited reaches
            // 5050, after about 5 s of sleeping; a condition true at the first check returns at
            // once.
            for (int waited = 0; !condition(); waited += 50)
            {
                if (waited > milliseconds)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public void Dispose()
        {
            // Only a running process is killed; WaitForExit then waits for it to end either way.
            if (!_Process.HasExited)
                _Process.Kill();
            _Process.WaitForExit();
        }
    }

    /// <summary>
    /// Two linked pseudo-terminals made by socat: the program opens A, the stand-in B.
    /// </summary>
    sealed class PtyPair : IDisposable
    {
        private readonly Process _Socat;
        public string A { get; }
        public string B { get; }

        public PtyPair()
        {
            // A fresh directory named by a GUID keeps the links of different pairs apart.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zalrirel-pty-" + Guid.NewGuid().ToString("N"))).FullName;
            A = Path.Combine(dir, "A");
            B = Path.Combine(dir, "B");
            // raw,echo=0 passes bytes through unchanged and sends nothing back to the writer.
            _Socat = StandIn.Run("socat", "pty,raw,echo=0,link=" + A + " pty,raw,echo=0,link=" + B);
            // Waiting for both link files keeps the ports from being opened before socat has made
            // them.
            Assert.True(StandIn.Until(() => File.Exists(A) && File.Exists(B)), "socat made no pty pair");
        }

        public void Dispose()
        {
            _Socat.Kill();
            _Socat.WaitForExit();
        }
    }
}
