/*
 * Runs price.exe end to end under Mono against two Python servers listening on ports 1433 and
 * 8080, which are started once for the test class and killed when it ends. Each test writes a
 * symbol into soft/watchlist.txt in a new temporary folder and launches the program there. It then
 * polls for info.txt and saf.txt and compares their comma-separated fields with expected values.
 */
namespace calnorex.tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net.Sockets;
    using System.Threading;
    using Xunit;

    // Starts the two stand-ins of stubs/ for the tests, and ends them afterwards.
    public class StandIns : IDisposable
    {
        /// <summary>
        /// Four levels up from the test binaries' folder, the directory that holds stubs/ and src/.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        private readonly Process[] processes;

        public StandIns()
        {
            this.processes = new[] { start("sqlserver.py", 1433), start("tsepublic.py", 8080) };
        }

        private static Process start(string script, int port)
        {
            Process process = Process.Start(new ProcessStartInfo("python3", Path.Combine(Root, "stubs", script)) { UseShellExecute = false });
            // Polls the port up to 100 times, 100 ms apart, so each script gets about 10 s to
            // start listening before the tests use it.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            return process;
        }

        public void Dispose()
        {
            foreach (Process process in this.processes)
            {
                process.Kill();
            }
        }
    }

    public class PriceTests : IClassFixture<StandIns>
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own GUID folder and no
        /// output files carry over from another test.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        // Starts price.exe as the README does, in a folder of its own whose watchlist names the symbol,
        // under the given locale.
        private Process start(string symbol, string locale = "C.UTF-8")
        {
            this.watch(symbol);
            ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(StandIns.Root, "src", "bin", "Debug", "net48", "price.exe")) { WorkingDirectory = this.folder, UseShellExecute = false };
            // MONO_IOMAP=all lets Mono resolve paths regardless of letter case and backslashes;
            // LC_ALL fixes the culture the program formats and parses with.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["LC_ALL"] = locale;
            return Process.Start(info);
        }

        private void watch(string symbol)
        {
            Directory.CreateDirectory(Path.Combine(this.folder, "soft"));
            File.WriteAllText(Path.Combine(this.folder, "soft", "watchlist.txt"), symbol);
        }

        // Waits up to 20 s for info.txt of that symbol and saf.txt, each written whole; returns their fields.
        private string[][] files(string symbol)
        {
            for (int i = 0; i < 200; i++)
            {
                try
                {
                    string info = File.ReadAllText(Path.Combine(this.folder, "info.txt"));
                    string saf = File.ReadAllText(Path.Combine(this.folder, "saf.txt"));
                    // The content must begin with this symbol and both files must end in a
                    // newline, so a partly written file or one left from the previous symbol is
                    // retried.
                    if (info.StartsWith(symbol + ",") && info.EndsWith("\n") && saf.EndsWith("\n"))
                    {
                        // TrimEnd drops the newline before splitting; saf.txt ends in a comma, so
                        // its last field is empty, as the expected arrays show.
                        return new[] { info.TrimEnd().Split(','), saf.TrimEnd().Split(',') };
                    }
                }
                catch (IOException)
                {
                }
                // Missing files, or ones still locked by the writer, throw IOException, which is
                // ignored; the loop then waits 100 ms, and 200 passes give 20 s.
                Thread.Sleep(100);
            }
            throw new TimeoutException("no info.txt for " + symbol);
        }

        // en_GB reads a short date day before month; the trade date must not depend on it.
        [Theory]
        [InlineData("C.UTF-8")]
        [InlineData("en_GB.UTF-8")]
        public void WritesTheInstrumentAndItsBestLimits(string locale)
        {
            Process process = this.start("فولاد", locale);
            try
            {
                string[][] files = this.files("فولاد");
                Assert.Equal(new[] { "فولاد", "5433", "12500000", "5400", "5450", "1402/12/25   12:29:59", "12500000", "3500000", "2000000", "9000000", "10500000", "2000000", "5300", "5500", "0.93", "0.61" }, files[0]);
                Assert.Equal(new[] { "12", "150000", "5450", "3", "10000", "5455", "7", "40000", "5440", "5", "25000", "5460", "2", "5000", "5430", "9", "60000", "5470", "" }, files[1]);
            }
            finally
            {
                // Killed in finally so that a failed assertion or a timeout does not leave
                // price.exe running.
                process.Kill();
            }
        }

        [Fact]
        public void FollowsTheWatchlistToAnInstrumentWithFiveDigitTimeAndNoBuySellRow()
        {
            Process process = this.start("فولاد");
            try
            {
                this.files("فولاد");
                // Rewrites the watchlist while the program runs; files then waits until info.txt
                // names the new symbol.
                this.watch("خودرو");
                string[][] files = this.files("خودرو");
                Assert.Equal(new[] { "خودرو", "2391", "80000000", "2400", "2380", "1402/8/30   9:15:00", "80000000", "0", "0", "0", "0", "5000000", "2350", "2420", "-0.83", "-0.38" }, files[0]);
                Assert.Equal(new[] { "30", "900000", "2380", "4", "20000", "2385", "" }, files[1]);
            }
            finally
            {
                process.Kill();
            }
        }

        [Fact]
        public void WritesNothingForASymbolTheDatabaseDoesNotHold()
        {
            Process process = this.start("ناموجود");
            try
            {
                // After six seconds of waiting, the program must still be running yet have written
                // neither file.
                Thread.Sleep(6000);
                Assert.False(process.HasExited);
                Assert.False(File.Exists(Path.Combine(this.folder, "info.txt")));
                Assert.False(File.Exists(Path.Combine(this.folder, "saf.txt")));
            }
            finally
            {
                process.Kill();
            }
        }
    }
}
