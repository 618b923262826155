// Stand-in for the card terminal, which these machines lack: listens on 127.0.0.1 at the port given
// as its one argument and answers what stubs/POSLink sends, from the requests and the open batch it
// keeps in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using POSLink;

namespace Terminal
{
    class Program
    {
        private const string Declined = "100001";
        private static List<ReportDetail> batch = new List<ReportDetail>();
        private static int lastRefNum;

        static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Terminal listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        StreamReader reader = new StreamReader(client.GetStream());
                        StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                        PosLink trans = JsonConvert.DeserializeObject<PosLink>(reader.ReadLine() ?? "{}");
                        if (trans.PaymentRequest != null)
                        {
                            trans.PaymentResponse = Pay(trans.PaymentRequest, writer);
                        }
                        else if (trans.BatchRequest != null)
                        {
                            trans.BatchResponse = CloseBatch(trans.BatchRequest);
                        }
                        else if (trans.ReportRequest != null)
                        {
                            trans.ReportResponse = Report(trans.ReportRequest);
                        }
                        writer.WriteLine(JsonConvert.SerializeObject(
                            new { trans.PaymentResponse, trans.BatchResponse, trans.ReportResponse }));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Terminal: " + e.Message);
                    }
                }
            }
        }

        // Reports card, signature when asked for, then online processing, 300 ms apart, and answers
        // 300 ms after the last.
        private static PaymentResponse Pay(PaymentRequest req, StreamWriter writer)
        {
            bool signature = req.ExtData != null && req.ExtData.Contains("<SignatureCapture>1</SignatureCapture>");
            foreach (int status in signature ? new[] { 0, 2, 3 } : new[] { 0, 3 })
            {
                writer.WriteLine("{\"Status\":" + status + "}");
                Thread.Sleep(300);
            }
            string type = PaymentRequest.TransTypes[req.TransType];
            decimal amount;
            bool positive = decimal.TryParse(req.Amount, NumberStyles.Number, CultureInfo.InvariantCulture, out amount)
                && amount > 0;
            ReportDetail orig = batch.Find(t => t.RefNum == req.OrigRefNum && !t.Voided);
            string error = req.TenderType == 0 ? "Unknown or missing tender type."
                : req.TransType == 0 ? "Unknown or missing trans type."
                : type == "VOID" ? (orig == null ? "No transaction to void with RefNum " + req.OrigRefNum + "." : null)
                : !positive ? "The amount must be positive." : null;
            if (error != null)
            {
                return new PaymentResponse { ResultCode = Declined, ResultTxt = error };
            }
            string refNum = (++lastRefNum).ToString(CultureInfo.InvariantCulture);
            if (type == "VOID")
            {
                orig.Voided = true;
                return new PaymentResponse { ResultCode = "000000", ResultTxt = "OK", RefNum = refNum, ApprovedAmount = orig.Amount };
            }
            batch.Add(new ReportDetail
            {
                TenderType = PaymentRequest.TenderTypes[req.TenderType],
                TransType = type,
                Amount = amount.ToString(CultureInfo.InvariantCulture),
                RefNum = refNum,
                ECRRefNum = req.ECRRefNum
            });
            return new PaymentResponse { ResultCode = "000000", ResultTxt = "OK", RefNum = refNum, ApprovedAmount = batch.Last().Amount };
        }

        private static BatchResponse CloseBatch(BatchRequest req)
        {
            if (BatchRequest.TransTypes[req.TransType] != "BATCHCLOSE")
            {
                return new BatchResponse { ResultCode = Declined, ResultTxt = "Unknown or missing trans type." };
            }
            ReportResponse totals = Totals(batch);
            batch.Clear();
            return new BatchResponse { ResultCode = "000000", ResultTxt = "OK", TotalCount = totals.TotalCount, TotalAmount = totals.TotalAmount };
        }

        private static ReportResponse Report(ReportRequest req)
        {
            string type = ReportRequest.TransTypes[req.TransType];
            if (type == "LOCALTOTALREPORT")
            {
                return Totals(batch);
            }
            List<ReportDetail> found = batch.FindAll(t => (req.RefNum == null || t.RefNum == req.RefNum)
                && (req.ECRRefNum == null || t.ECRRefNum == req.ECRRefNum));
            if (type != "LOCALDETAILREPORT" || found.Count == 0)
            {
                return new ReportResponse { ResultCode = Declined, ResultTxt = type == "" ? "Unknown or missing trans type." : "No transaction found." };
            }
            ReportResponse report = Totals(found);
            report.Details = found;
            return report;
        }

        // Count and total of the transactions not voided; a RETURN is taken off the total.
        private static ReportResponse Totals(List<ReportDetail> transactions)
        {
            List<ReportDetail> live = transactions.FindAll(t => !t.Voided);
            decimal total = live.Sum(t => decimal.Parse(t.Amount, CultureInfo.InvariantCulture) * (t.TransType == "RETURN" ? -1 : 1));
            return new ReportResponse
            {
                ResultCode = "000000",
                ResultTxt = "OK",
                TotalCount = live.Count,
                TotalAmount = total.ToString(CultureInfo.InvariantCulture)
            };
        }
    }
}
