// Stand-in for the card-terminal maker's POSLink library, which no registry serves: sends the request
// that was set to the terminal over TCP as one line of JSON and reads back its status lines and answer.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace POSLink
{
    public enum ProcessTransResultCode
    {
        OK,
        TimeOut,
        Error
    }

    public class ProcessTransResult
    {
        public ProcessTransResultCode Code { get; set; }
        public string Msg { get; set; }
    }

    public class PosLink
    {
        private int reportedStatus = -1;

        public CommSetting CommSetting { get; set; }
        public PaymentRequest PaymentRequest { get; set; }
        public BatchRequest BatchRequest { get; set; }
        public ReportRequest ReportRequest { get; set; }
        public PaymentResponse PaymentResponse { get; set; }
        public BatchResponse BatchResponse { get; set; }
        public ReportResponse ReportResponse { get; set; }

        /// <summary>
        /// Blocks until the terminal answers. TimeOut is in milliseconds, "-1" waiting without limit;
        /// the serial settings are carried but only TCP is spoken.
        /// </summary>
        public ProcessTransResult ProcessTrans()
        {
            ProcessTransResult result = new ProcessTransResult();
            try
            {
                using (TcpClient client = new TcpClient(CommSetting.DestIP, int.Parse(CommSetting.DestPort)))
                {
                    StreamReader reader = new StreamReader(client.GetStream());
                    StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                    writer.WriteLine(JsonConvert.SerializeObject(new { PaymentRequest, BatchRequest, ReportRequest }));
                    while (true)
                    {
                        Task<string> line = reader.ReadLineAsync();
                        if (!line.Wait(int.Parse(CommSetting.TimeOut)))
                        {
                            result.Code = ProcessTransResultCode.TimeOut;
                            result.Msg = "No answer from the terminal within " + CommSetting.TimeOut + " ms.";
                            return result;
                        }
                        if (line.Result == null)
                        {
                            throw new IOException("The terminal closed the connection without an answer.");
                        }
                        JToken status = JObject.Parse(line.Result)["Status"];
                        if (status == null)
                        {
                            JsonConvert.PopulateObject(line.Result, this);
                            result.Code = ProcessTransResultCode.OK;
                            return result;
                        }
                        Interlocked.Exchange(ref reportedStatus, (int)status);
                    }
                }
            }
            catch (Exception e)
            {
                result.Code = ProcessTransResultCode.Error;
                result.Msg = e.GetBaseException().Message;
            }
            return result;
        }

        /// <summary>
        /// The newest status the terminal reported since the previous call, else -1.
        /// </summary>
        public int GetReportedStatus()
        {
            return Interlocked.Exchange(ref reportedStatus, -1);
        }
    }
}
