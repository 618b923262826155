/*
 * Each test gets a fresh JobTests instance under xUnit, so each starts its own Terminal.exe on its
 * own port and begins with an empty open batch, which it shares only with the pos.exe runs inside
 * that test. The constructor waits for the terminal to come up, and Dispose stops it. Pos runs one
 * pos.exe per transaction and returns the parsed objects in printed order. A payment test checks
 * the last object, while batch and report tests expect exactly one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs pos.exe under mono as the point-of-sale program does, against its own stubs/Terminal on a
    /// free loopback port, and reads the JSON objects it prints between [[[ and ]]].
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so the port is already chosen when
        /// the terminal is started with it.
        /// </summary>
        private readonly string port = FreePort();
        private readonly Process terminal;

        public JobTests()
        {
            terminal = Start("Terminal.exe", port);
            // The terminal prints its listening line only after its listener has started, so
            // blocking on that line keeps every pos.exe run from connecting too early.
            terminal.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // The terminal loops forever accepting connections, so it only ends when killed.
            terminal.Kill();
        }

        [Fact]
        public void SaleReportsStatusThenApprovesNormalisedAmount()
        {
            List<JObject> lines = Pos(port, "CREDIT", "SALE", "12.50", "0", "A1", "1");
            JObject result = lines.Last();
            // Every object but the first and the last must carry ReturnCode 9, and one of them
            // must read Ready for Signature; only the last holds the payment response.
            Assert.Equal("1", (string)lines[0]["ReturnCode"]);
            Assert.All(lines.Skip(1).Take(lines.Count - 2), l => Assert.Equal("9", (string)l["ReturnCode"]));
            Assert.Contains(lines, l => (string)l["ResultDesc"] == "Ready for Signature.");
            Assert.Equal("0", (string)result["ReturnCode"]);
            Assert.Equal("000000", (string)result["PayResp"]["ResultCode"]);
            Assert.Equal("12.5", (string)result["PayResp"]["ApprovedAmount"]);
        }

        [Fact]
        public void VoidApprovesKnownRefNumOnlyAndLeavesItOutOfTotals()
        {
            string refNum = (string)Pos(port, "CREDIT", "SALE", "5", "0", "A1").Last()["PayResp"]["RefNum"];
            // Voiding by the RefNum the sale returned is approved, but RefNum 999 matches nothing
            // and is declined.
            Assert.Equal("000000", (string)Pos(port, "CREDIT", "VOID", "0", refNum, "0").Last()["PayResp"]["ResultCode"]);
            Assert.NotEqual("000000", (string)Pos(port, "CREDIT", "VOID", "0", "999", "0").Last()["PayResp"]["ResultCode"]);
            // The voided 5 is the only sale in this batch, so the report counts 0.
            Assert.Equal(0, (int)Pos(port, "REPORTALL", "0", "0", "0", "0")[0]["TotalCount"]);
        }

        [Fact]
        public void ReportAllCountsAndTotalsSales()
        {
            TwoSales();
            JObject report = Pos(port, "REPORTALL", "0", "0", "0", "0").Single();
            Assert.Equal(2, (int)report["TotalCount"]);
            // 12.50 + 7.25 = 19.75, over the two sales of this test's batch.
            Assert.Equal("19.75", (string)report["TotalAmount"]);
        }

        [Fact]
        public void ReportDetailFindsTheSaleOfTheRefNumGiven()
        {
            TwoSales();
            // The last argument, A2, is the ECR reference given to the second sale, so only that
            // sale should come back.
            JArray details = (JArray)Pos(port, "REPORTDETAIL", "0", "0", "0", "A2").Single()["Details"];
            Assert.Equal("A2", (string)details.Single()["ECRRefNum"]);
            Assert.Equal("7.25", (string)details.Single()["Amount"]);
        }

        [Fact]
        public void BatchClosesTheOpenBatchTakingReturnsOff()
        {
            Pos(port, "CREDIT", "SALE", "10", "0", "A1");
            Pos(port, "CREDIT", "RETURN", "2.5", "0", "A2");
            JObject batch = Pos(port, "BATCH", "0", "0", "0", "0").Single();
            Assert.Equal(2, (int)batch["TotalCount"]);
            // The return counts as a transaction but is subtracted: 10 − 2.5 = 7.5.
            Assert.Equal("7.5", (string)batch["TotalAmount"]);
            // Closing empties the batch, so a report right after counts nothing.
            Assert.Equal(0, (int)Pos(port, "REPORTALL", "0", "0", "0", "0").Single()["TotalCount"]);
        }

        [Fact]
        public void ErrorsPrintTheirReturnCodes()
        {
            // The listener behind this port is already stopped, so connecting to it is refused.
            string closed = FreePort();
            // Two arguments are too few, and a single input error object is expected.
            Assert.Equal("input error", (string)Pos(port, "CREDIT", "SALE").Single()["ResultDesc"]);
            JObject payment = Pos(closed, "CREDIT", "SALE", "1", "0", "0").Last();
            Assert.Equal("103", (string)payment["ReturnCode"]);
            Assert.Contains("refused", (string)payment["ResultDesc"]);
            // A failed batch is expected to print ReturnCode 9999, where a failed payment prints
            // 103.
            Assert.Equal("9999", (string)Pos(closed, "BATCH", "0", "0", "0", "0").Single()["ReturnCode"]);
        }

        private void TwoSales()
        {
            Pos(port, "CREDIT", "SALE", "12.50", "0", "A1");
            Pos(port, "DEBIT", "SALE", "7.25", "0", "A2");
        }

        private static string FreePort()
        {
            // Port 0 lets the system pick an unused port; stopping the listener frees it again for
            // the terminal.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            return port;
        }

        private static Process Start(string exe, params string[] args)
        {
            // Output can only be redirected with UseShellExecute off, and the base directory lets
            // the bare exe names resolve beside the test assembly.
            return Process.Start(new ProcessStartInfo("mono", exe + " " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
        }

        private static List<JObject> Pos(string port, params string[] args)
        {
            Process pos = Start("pos.exe", new[] { "127.0.0.1", port }.Concat(args).ToArray());
            // Reading all output before waiting keeps pos.exe from blocking on a full output pipe.
            string output = pos.StandardOutput.ReadToEnd();
            pos.WaitForExit();
            // The dot does not match line breaks, so each object has to start and end its brackets
            // on one line.
            return Regex.Matches(output, @"\[\[\[(.*)\]\]\]").Cast<Match>().Select(m => JObject.Parse(m.Groups[1].Value)).ToList();
        }
    }
}
