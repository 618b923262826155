/*
 * Entry point of a command-line tool that drives the card terminal and prints every result as
 * JSON. Main reads seven positional arguments plus an optional signature flag, builds a
 * ReqPayment, and passes the request to Batch, Report or Payment according to TenderType. msgOut
 * is the single output path they all share.
 */
using System;
using Newtonsoft.Json;
using System.IO;

namespace pos
{
    class Program
    {

        //以JSON格式输出结果到控制台，并追加到日志文件
        public static void msgOut(Object o)
        {
            string s = JsonConvert.SerializeObject(o);

            // JsonConvert gives "null" for a null object, for example a terminal response that was
            // never filled, so a 9999 CommonResult is printed in its place.
            if (s == null || s == "null")
            {
                s = JsonConvert.SerializeObject(new CommonResult()
                {
                    ReturnCode = "9999",
                    ResultCode = "9999"
                });
            }
            string path = @"d:\pax.log";
            // Logging errors are swallowed, so a missing drive or a locked file never stops the
            // console output below.
            try
            {
                using (StreamWriter sw = new StreamWriter(path, true))
                {
                    sw.WriteLine(DateTime.Now.ToString()+s);
                }
            }
            catch (Exception)
            {

            }
            // The triple brackets mark the start and end of each JSON message in the console
            // stream.
            Console.WriteLine("[[[" + s + "]]]");
        }

        //形参：String[] ip port TenderType TransType Amount OrderNo RefNum 用以创建初始化ReqPayment对象
        static void Main(string[] args)
        {
            // With fewer than seven arguments, one 9999 "input error" message is printed and
            // nothing is sent to the terminal.
            if (args.Length < 7)
            {
                msgOut(new RespPayment()
                {
                    ReturnCode = "9999",
                    ResultDesc = "input error"
                });
                return;
            }
            string ip = args[0];
            string port = args[1];
            string TenderType = args[2];
            string TransType = args[3];
            string Amount = args[4];
            string OrderNo = args[5];
            string RefNum = args[6];
            string NeedSignature = "0";
            if (args.Length > 7)
            {
                NeedSignature = args[7];
            }
            // A literal "0" stands for an absent value in these four arguments and becomes null.
            // TenderType and NeedSignature are never mapped this way.
            if (TransType == "0")
            {
                TransType = null;
            }

            if (Amount == "0")
            {
                Amount = null;
            }

            if (OrderNo == "0")
            {
                OrderNo = null;
            }

            if (RefNum == "0")
            {
                RefNum = null;
            }

            ReqPayment req = new ReqPayment();
            req.Ip = ip;
            req.Port = port;
            req.TenderType = TenderType;
            req.TransType = TransType;
            req.OrderNo = OrderNo;
            req.Amount = Amount;
            req.RefNum = RefNum;
            req.TimeOut = "100020";
            req.NeedSignature = NeedSignature;
            //当交易类型为交班对账时
            if (req.TenderType.Equals("BATCH"))
            {
                Batch batch = new Batch();
                batch.doBatch(req.Ip, req.Port, req.TimeOut);
                return;
            }
            else if (req.TenderType.Equals("REPORTALL"))
            {
                Report rep = new Report();
                rep.getReportAll(req.Ip, req.Port, req.TimeOut);
                return;
            }
            else if (req.TenderType.Equals("REPORTDETAIL"))
            {
                Report rep = new Report();
                rep.getReportDetail(req.Ip, req.Port, req.TimeOut, OrderNo, RefNum);
                return;
            }

            // Any TenderType other than BATCH, REPORTALL or REPORTDETAIL is treated as a payment
            // tender, and the comparison is case-sensitive.
            Payment pay = new Payment();

            pay.initPayment(req);
        }

    }
}
