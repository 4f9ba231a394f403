/*
 * Runs the built SceHelper.dll as a separate dotnet process, writes command lines to its named
 * pipe "SceHelper", and checks four things: the pipe answer, the stub's standard output, the exit
 * code and this run's part of SceHelper.log. Run handles all of it. It points SKYPE_FRIENDS at a
 * temporary copy of the users text and sends every line at once. It then reads the answer until
 * the helper closes the pipe. Only after that does it read standard output and the log lines
 * written since the start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using Xunit;

namespace SceHelper.Tests
{
    //Each test runs the helper as its own process and talks to it over the pipe SceHelper
    public class ProgramTests
    {
        /// <summary>
        /// Alice has no phone, bob only a mobile, carol only home and office numbers. So "Contact
        /// list numbers" yields just +100. A case-insensitive search for "O" hits bob and carol by
        /// handle, but not alice or Alice Smith.
        /// </summary>
        private const string Users =
            "Handle: alice\nFullName: Alice Smith\nCountry: Germany\n\n" +
            "Handle: bob\nFullName: Bob Jones\nCountry: United Kingdom\nPhoneMobile: +100\n\n" +
            "Handle: carol\nCountry: Canada\nPhoneHome: +200\nPhoneOffice: +300\n\n";

        /// <summary>
        /// Turns the test's output directory into the helper's by swapping the
        /// tests/SceHelper.Tests path part for SceHelper, so both projects must build to the same
        /// relative layout.
        /// </summary>
        private static readonly string Helper = Path.Combine(
            AppContext.BaseDirectory.Replace(Path.Combine("tests", "SceHelper.Tests"), "SceHelper"), "SceHelper.dll");

        private record Result(string Answer, string Output, int ExitCode, string Log);

        private static Result Run(string users, params string[] lines)
        {
            string log = Path.Combine(Path.GetDirectoryName(Helper), "SceHelper.log");
            // The log is appended to across runs, so its current length marks where this run's
            // lines start; 0 if it doesn't exist yet.
            long logStart = File.Exists(log) ? new FileInfo(log).Length : 0;

            var info = new ProcessStartInfo("dotnet", new[] { Helper }) { RedirectStandardOutput = true };
            // Drops any inherited value so that a null users argument really leaves the helper
            // without a users file.
            info.Environment.Remove("SKYPE_FRIENDS");
            if (users != null)
            {
                info.Environment["SKYPE_FRIENDS"] = Path.GetTempFileName();
                File.WriteAllText(info.Environment["SKYPE_FRIENDS"], users);
            }

            using Process process = Process.Start(info);
            string answer;
            using (var pipe = new NamedPipeClientStream(".", "SceHelper"))
            {
                // Waits up to 30 seconds for the helper to open the pipe; a TimeoutException fails
                // the test otherwise.
                pipe.Connect(30000);
                var sw = new StreamWriter(pipe);
                // Every line, including the last, ends with "\n"; all commands and their arguments
                // go out before any answer is read.
                sw.Write(string.Concat(lines.Select(line => line + "\n")));
                sw.Flush();
                // ReadToEnd returns only when the helper closes its end, so the answer is
                // everything it wrote for the whole session.
                answer = new StreamReader(pipe).ReadToEnd();
            }
            // Standard output is drained before WaitForExit so a full output buffer can't leave
            // the helper blocked.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (users != null)
                File.Delete(info.Environment["SKYPE_FRIENDS"]);

            // ReadWrite sharing lets the log be opened even if it is still held open for writing.
            using var logStream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            logStream.Seek(logStart, SeekOrigin.Begin);
            return new Result(answer, output, process.ExitCode, new StreamReader(logStream).ReadToEnd());
        }

        [Fact]
        public void Init()
        {
            Result result = Run(Users, "Init");
            Assert.Equal("OK\n", result.Answer);
            Assert.Equal(0, result.ExitCode);
            Assert.Contains("Program was started. Version: ", result.Log);
        }

        [Fact]
        public void ContactListUsers()
        {
            // A count line comes first, then one handle per user in file order, then OK.
            Assert.Equal("3\nalice\nbob\ncarol\nOK\n", Run(Users, "Contact list users").Answer);
        }

        [Fact]
        public void ContactListNumbersLeavesOutUsersWithNoMobile()
        {
            Assert.Equal("1\n+100\nOK\n", Run(Users, "Contact list numbers").Answer);
        }

        [Fact]
        public void SearchForUsersAnswersHandleAndCountryOfEachHit()
        {
            // Each hit gives two lines, handle then Country.
            Assert.Equal("2\nbob\nUnited Kingdom\ncarol\nCanada\nOK\n", Run(Users, "Search for users", "O").Answer);
        }

        [Theory]
        [InlineData("true")]
        [InlineData("false")]
        public void SendMessageAsChatOrDirect(string isChat)
        {
            Result result = Run(Users, "Send message", isChat, "bob", "Hello Bob");
            Assert.Equal("OK\n", result.Answer);
            // Either way the stub Chat prints the same line, so both paths must reach it.
            Assert.Equal("Message to bob: Hello Bob\n", result.Output);
        }

        [Fact]
        public void SendSMS()
        {
            Result result = Run(Users, "Send SMS", "+200", "Call me");
            Assert.Equal("OK\n", result.Answer);
            Assert.Equal("SMS to +200: Call me\n", result.Output);
        }

        [Fact]
        public void PlaceCallAnswersEachStatusUntilAnotherLine()
        {
            // The stub call advances on each read. The first Status answers Routing and the second
            // Ringing. "Hang up" ends the call, which the stub prints as "ended".
            Result result = Run(Users, "Place call", "bob", "Status", "Status", "Hang up");
            Assert.Equal("Routing\nRinging\nOK\n", result.Answer);
            Assert.Equal("Call to bob\nCall to bob ended\n", result.Output);
        }

        [Fact]
        public void SaveAllContactsWritesEachUsersFields()
        {
            string path = Path.GetTempFileName();
            Assert.Equal("OK\n", Run(Users, "Save all contacts", path).Answer);
            string saved = File.ReadAllText(path);
            // Every User property is written as "Key: value" in alphabetical order, with an empty
            // value where the users file has none.
            Assert.Contains("Country: Germany\nCountryCode: \nDisplayName: \nFullName: Alice Smith\nHandle: alice\n", saved);
            Assert.Contains("PhoneHome: \nPhoneMobile: +100\nPhoneOffice: \n", saved);
            Assert.Contains("PhoneHome: +200\nPhoneMobile: \nPhoneOffice: +300\n", saved);
        }

        [Theory]
        [InlineData("Save all contacts names only", "alice\nbob\ncarol\n")]
        [InlineData("Save all contacts phones only", "+100\n+200\n+300\n")]
        public void SaveAllContactsNamesOrPhonesOnly(string command, string expected)
        {
            string path = Path.GetTempFileName();
            Assert.Equal("OK\n", Run(Users, command, path).Answer);
            // Users with no phone add no line, and carol's two numbers appear one per line.
            Assert.Equal(expected, File.ReadAllText(path));
        }

        [Fact]
        public void UnknownCommandAnswersNothingAndLogsAWarning()
        {
            Result result = Run(Users, "Dance");
            Assert.Equal("", result.Answer);
            Assert.Equal(0, result.ExitCode);
            // An unknown command gets no answer on the pipe, yet the process still exits with 0.
            Assert.Contains("WARN  Unknown command: Dance", result.Log);
        }

        [Fact]
        public void SendMessageToAnUnknownHandleIsFatal()
        {
            // The stub returns no message for a handle outside the users file; the helper is
            // expected to treat that as fatal, exit with 255 and log the error.
            Result result = Run(Users, "Send message", "false", "nobody", "Hello");
            Assert.Equal("", result.Answer);
            Assert.Equal(255, result.ExitCode);
            Assert.Contains("FATAL SCE_helper fatal error.System.Exception: Send message error.", result.Log);
        }

        [Fact]
        public void InitWithNoUsersFileIsFatal()
        {
            // With no SKYPE_FRIENDS the stub Attach throws, which must end the helper with 255
            // before it answers.
            Result result = Run(null, "Init");
            Assert.Equal("", result.Answer);
            Assert.Equal(255, result.ExitCode);
        }
    }
}
