/*
 * Closes the current batch on the card terminal. It sets up a TCP connection to the given address,
 * sends a BATCHCLOSE request with empty optional fields, and prints the terminal's batch response
 * as JSON through Program.msgOut.
 */
namespace pos
{
    class Batch
    {
        private POSLink.PosLink pg = new POSLink.PosLink();

        public void doBatch(string ip, string port, string timeOut)
        {

            initConfig(ip, port, timeOut);
            POSLink.BatchRequest batchRequest = new POSLink.BatchRequest();
            batchRequest.EDCType = batchRequest.ParseEDCType("");
            batchRequest.TransType = batchRequest.ParseTransType("BATCHCLOSE");
            batchRequest.Timestamp = "";
            batchRequest.SAFIndicator = "";
            batchRequest.ExtData = "";
            pg.BatchRequest = batchRequest;
            // The result of ProcessTrans is not checked. Whatever BatchResponse holds afterwards
            // is printed, and a null response comes out as the 9999 fallback from msgOut.
            pg.ProcessTrans();
            Program.msgOut(pg.BatchResponse);
        }
        //创建通讯对象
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

    }
}
