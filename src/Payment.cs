/*
 * Runs one card payment on the terminal and reports its progress as JSON. initPayment sets up the
 * TCP connection, prints a ReturnCode 1 notice, builds a PaymentRequest from ReqPayment and calls
 * doPayment. doPayment starts a background thread that prints the terminal's reported status with
 * ReturnCode 9 while the calling thread blocks in ProcessTrans. Afterwards one final message with
 * code 0, 101, 102 or 103 is printed and the polling thread is stopped.
 */
using System;
using System.Threading;

namespace pos
{
    class Payment
    {

        private POSLink.PosLink pg = new POSLink.PosLink();
        private POSLink.ProcessTransResult result = new POSLink.ProcessTransResult();
        private POSLink.PaymentRequest paymentRequest;
        private ReqPayment req;
        //创建线程，该线程内判断pg中的状态字。
        private Thread process;
        /// <summary>
        /// Loops until the thread is aborted. Status codes 0 to 4 each map to one fixed
        /// description, and any other code prints nothing for that poll. Each poll builds a new
        /// RespPayment, so no description carries over.
        /// </summary>
        private void Run()
        {
            int stateCode;
            while (true)
            {
                stateCode = pg.GetReportedStatus();
                RespPayment respPayment = new RespPayment();
                respPayment.ReturnCode = "9";

                if (stateCode == 0)
                {

                    respPayment.ResultDesc = "Ready for swipe card/input account.";
                    Program.msgOut(respPayment);

                }
                else if (stateCode == 1)
                {

                    respPayment.ResultDesc = "Ready for PIN entry.";
                    Program.msgOut(respPayment);
                }
                else if (stateCode == 2)
                {

                    respPayment.ResultDesc = "Ready for Signature.";
                    Program.msgOut(respPayment);
                }
                else if (stateCode == 3)
                {

                    respPayment.ResultDesc = "Ready for Online Processing.";
                    Program.msgOut(respPayment);

                }
                else if (stateCode == 4)
                {

                    respPayment.ResultDesc = "Ready for second card input.";
                    Program.msgOut(respPayment);
                }
                // The pause keeps polling at about ten per second, and a status that does not
                // change is printed again on every poll.
                Thread.Sleep(100);
            }
        }
        private void initConfig(string ip, string port, string timeOut)
        {
            //创建POSLink通讯对象，并初始化通讯参数
            POSLink.CommSetting commSetting = new POSLink.CommSetting();
            commSetting.DestPort = port;//刷卡机的端口号
            commSetting.DestIP = ip;//刷卡机的IP
            commSetting.TimeOut = "-1";
            commSetting.CommType = "TCP";
            commSetting.BaudRate = "9600";
            commSetting.SerialPort = "COM1";
            //传入POSLink通讯参数
            pg.CommSetting = commSetting;
        }
        public void initPayment(ReqPayment req)
        {
            initConfig(req.Ip, req.Port, req.TimeOut);
            this.req = req;

            Program.msgOut(new RespPayment()
            {
                ReturnCode = "1",
                ResultDesc = "POSLink Is Processing, Please Wait"

            });
            paymentRequest = new POSLink.PaymentRequest();
            paymentRequest.TenderType = paymentRequest.ParseTenderType(req.TenderType);
            paymentRequest.TransType = paymentRequest.ParseTransType(req.TransType);
            // An empty amount is passed unchanged; anything else goes through a double, so "12.50"
            // becomes "12.5". A null amount (Main maps "0" to null) becomes "0", and text that is
            // not a number throws FormatException here.
            paymentRequest.Amount = req.Amount == "" ? "" : Convert.ToString(Convert.ToDouble(req.Amount));
            paymentRequest.OrigRefNum = req.OrderNo;
            paymentRequest.InvNum = "";
            paymentRequest.UserID = "";
            paymentRequest.PassWord = "";
            paymentRequest.ClerkID = "";
            paymentRequest.ServerID = "";
            //传入唯一的交易流水号，以便定位该交易
            paymentRequest.ECRRefNum = req.RefNum;
            paymentRequest.PONum = "";
            paymentRequest.Street = "";
            paymentRequest.Street2 = "";
            paymentRequest.Zip = "";
            paymentRequest.CssPath = "";
            paymentRequest.ExtData = "";
            paymentRequest.AuthCode = "";
            // The literal is the receiver, so a null flag compares false instead of throwing, and
            // only the exact string "1" turns the option on.
            if ("1".Equals(req.NeedSignature))
            {
                paymentRequest.ExtData = "<SignatureCapture>1</SignatureCapture>";
            }

            if ("1".Equals(req.NeedTip))
            {
                // Appends rather than replaces, so with both flags set ExtData becomes
                // "<SignatureCapture>1</SignatureCapture><TipRequest>1</TipRequest>".
                paymentRequest.ExtData = paymentRequest.ExtData + "<TipRequest>1</TipRequest>";
            }
            paymentRequest.SigSavePath = "";
            doPayment();
        }
        private void doPayment()
        {
            pg.PaymentRequest = paymentRequest;
            //开启线程轮询刷卡机状态
            process = new Thread(Run);
            process.IsBackground = true;
            process.Start();
            //等待交易完毕


            result = pg.ProcessTrans();

            if (result.Code == POSLink.ProcessTransResultCode.OK)
            {
                POSLink.PaymentResponse posResp = pg.PaymentResponse;
                // An OK code alone is not taken as success. Both the response and its ResultCode
                // must be present before code 0 is sent with the full PaymentResponse.
                if (posResp != null && posResp.ResultCode != null)
                {
                    Program.msgOut(new RespPayment()
                    {
                        ReturnCode = "0",
                        ResultDesc = "success",
                        PayResp = posResp
                    });
                }
                else
                {
                    Program.msgOut(new RespPayment()
                    {
                        ReturnCode = "101",
                        ResultDesc = "Unknown error: pg.PaymentResponse is null."
                    });
                }
            }
            else if (result.Code == POSLink.ProcessTransResultCode.TimeOut)
            {
                Program.msgOut(new RespPayment()
                { ReturnCode = "102", ResultDesc = "Action Timeout." });
            }
            else
            {
                Program.msgOut(new RespPayment()
                { ReturnCode = "103", ResultDesc = "Error Processing Payment:" + result.Msg });
            }
            process.Abort();
        }
    }
}
