using System;
using System.Diagnostics;
using System.Text;
using Debug = UnityEngine.Debug;

namespace Content.VITS.MoeGoe.Scritps
{
    /// <summary>
    /// A shell (cmd on Windows, bash elsewhere) with redirected streams. Write sends one input line;
    /// each output line is raised on the reader threads.
    /// </summary>
    public class CommandLine {
        public delegate void OutputEventHandler(CommandLine sender, string e);

        public event OutputEventHandler OutputHandler;
        public event OutputEventHandler OutputErrorHandler;

        private Process process;

        public CommandLine() {
            // Any platform other than Win32NT gets /bin/bash, so Start throws where that file is
            // missing.
            var windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            // No byte order mark, so the first line written to the shell does not begin with stray
            // preamble bytes.
            var utf8 = new UTF8Encoding(false);
            // On Windows /Q turns command echo off, so written commands do not come back as output
            // lines.
            process = new Process {
                StartInfo = new ProcessStartInfo {
                    FileName = windows ? "cmd.exe" : "/bin/bash",
                    Arguments = windows ? "/Q" : "",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardInputEncoding = utf8,
                    StandardOutputEncoding = utf8,
                    StandardErrorEncoding = utf8,
                },
                EnableRaisingEvents = true,
            };
            process.OutputDataReceived += (s, e) => {
                // Data is null once the stream closes; that end marker is not passed on as a line.
                if (e.Data != null) {
                    // Raised on a reader thread, not Unity's main thread, so handlers must not
                    // touch Unity objects directly.
                    OutputHandler?.Invoke(this, e.Data);
                }
            };
            process.ErrorDataReceived += (s, e) => {
                if (e.Data != null) {
                    OutputErrorHandler?.Invoke(this, e.Data);
                }
            };
            // Handlers are attached before Start, and reading begins only after it, since
            // BeginOutputReadLine throws on a process that has not started.
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public void Write(string line) {
            if (process == null || process.HasExited) {
                Debug.LogError("命令行已退出:" + line);
                return;
            }
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        /// <summary>
        /// Closes the input (the running program sees its end), then ends the shell and everything
        /// it started.
        /// </summary>
        public void Exit() {
            if (process == null) {
                return;
            }
            try {
                process.StandardInput.Close();
                // Gives the program half a second to end by itself after its input closes; after
                // that the whole process tree is killed.
                if (!process.WaitForExit(500)) {
                    process.Kill(true);
                }
            } catch (Exception e) {
                // A failure to close or kill is only logged; the process is still disposed and
                // nulled, so a second Exit does nothing.
                Debug.LogWarning(e.Message);
            }
            process.Dispose();
            process = null;
        }
    }
}
