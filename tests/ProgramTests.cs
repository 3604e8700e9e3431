using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ChromeHelper.Tests {
    /// <summary>
    /// Runs the built program, with the user32 stand-in beside it, against xlogo windows on the X
    /// display that DISPLAY names, and reads the focused window's title with xdotool.
    /// </summary>
    public class ProgramTests : IDisposable {

        const string DEFAULT_WINDOW = "data:, - Google Chrome";
        const string HTML_WINDOW = "Shipshape - New Test - Google Chrome";
        const string OTHER_WINDOW = "Other Window";

        /** Every process a test starts, ended when the test is done. */
        readonly List<Process> processes = new List<Process>();

        public void Dispose() {
            foreach (Process process in processes) {
                if (!process.HasExited) {
                    process.Kill();
                }
                process.WaitForExit();
                process.Dispose();
            }
        }

        Process Start(string file, params string[] args) {
            var info = new ProcessStartInfo(file) { RedirectStandardOutput = true };
            foreach (string arg in args) {
                info.ArgumentList.Add(arg);
            }
            Process process = Process.Start(info);
            processes.Add(process);
            return process;
        }

        /** Runs xdotool to its end and returns what it printed. */
        string XDoTool(params string[] args) {
            Process xdotool = Start("xdotool", args);
            string output = xdotool.StandardOutput.ReadToEnd();
            xdotool.WaitForExit();
            return output.Trim();
        }

        /** Opens a window with this title and waits until it is shown. */
        void OpenWindow(string title) {
            Start("xlogo", "-title", title);
            XDoTool("search", "--sync", "--onlyvisible", "--name", "^" + title + "$");
        }

        void Focus(string title) {
            XDoTool("search", "--name", "^" + title + "$", "windowfocus");
        }

        string FocusedTitle() {
            return XDoTool("getwindowfocus", "getwindowname");
        }

        /** Starts the program as its users do, from the build output beside these tests. */
        Process StartProgram() {
            return Start("dotnet", Path.Combine(AppContext.BaseDirectory, "ChromeHelper.dll"));
        }

        [Fact]
        public void ActivatesMatchingWindowThatExistsAtStart() {
            OpenWindow(DEFAULT_WINDOW);
            OpenWindow(OTHER_WINDOW);
            Focus(OTHER_WINDOW);
            Assert.Equal(OTHER_WINDOW, FocusedTitle());

            Process program = StartProgram();

            Assert.True(program.WaitForExit(5000));
            Assert.Equal(0, program.ExitCode);
            Assert.Equal(DEFAULT_WINDOW, FocusedTitle());
        }

        [Fact]
        public void ActivatesMatchingWindowThatOpensWhileRetrying() {
            OpenWindow(OTHER_WINDOW);
            Focus(OTHER_WINDOW);

            Process program = StartProgram();
            Thread.Sleep(1000);
            Assert.False(program.HasExited);
            OpenWindow(HTML_WINDOW);

            Assert.True(program.WaitForExit(5000));
            Assert.Equal(0, program.ExitCode);
            Assert.Equal(HTML_WINDOW, FocusedTitle());
        }

        [Fact]
        public void GivesUpAfterRetriesWhenNoTitleMatchesExactly() {
            OpenWindow("data:, - google chrome");
            OpenWindow("Shipshape - New Test");
            Focus("Shipshape - New Test");

            Stopwatch clock = Stopwatch.StartNew();
            Process program = StartProgram();

            Assert.True(program.WaitForExit(20000));
            Assert.InRange(clock.ElapsedMilliseconds, 9000, 20000);
            Assert.Equal(0, program.ExitCode);
            Assert.Equal("Shipshape - New Test", FocusedTitle());
        }
    }
}
