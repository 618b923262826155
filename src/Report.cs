/*
 * Requests local reports from the terminal over TCP and prints each response as JSON through
 * Program.msgOut. getReportAll asks for a LOCALTOTALREPORT and getReportDetail for a
 * LOCALDETAILREPORT, both across all EDC types. The detail call also narrows the report by
 * reference numbers.
 */
namespace pos
{
    class Report
    {
        private POSLink.PosLink pg = new POSLink.PosLink();
        public void getReportAll(string ip, string port, string timeOut)
        {

            /**
             *  * @param TransType 报表类型，参考{@link ReportRequest}获取本地报表可以使用 LOCALTOTALREPORT
             *@param EDCType 批次类型，参考{@link ReportRequest} 本地报表使用 ALL
             */

            initConfig(ip, port, timeOut);
            POSLink.ReportRequest report = new POSLink.ReportRequest();
            report.TransType = report.ParseTransType("LOCALTOTALREPORT");
            report.EDCType = report.ParseEDCType("ALL");

            pg.ReportRequest = report;
            // The ProcessTrans result is ignored, so on failure or timeout whatever ReportResponse
            // holds is printed, and a null response yields the 9999 fallback.
            pg.ProcessTrans();
            Program.msgOut(pg.ReportResponse);
        }

        public void getReportDetail(string ip, string port, string timeOut,
                                          string orderNo, string refNum)
        {

            /**
             *  * @param TransType 报表类型，参考{@link ReportRequest}获取本地报表明细可以使用 LOCALDETAILREPORT
             *@param EDCType 批次类型，参考{@link ReportRequest} 本地报表使用 ALL
             *@param RefNum 流水号，每笔交易的唯一标识
             *@param ECRRefNum
             */

            initConfig(ip, port, timeOut);
            POSLink.ReportRequest report = new POSLink.ReportRequest();
            report.TransType = report.ParseTransType("LOCALDETAILREPORT");
            report.EDCType = report.ParseEDCType("ALL");
            // orderNo goes to RefNum and refNum to ECRRefNum. Either may be null when Main
            // received "0" for it.
            report.RefNum = orderNo;
            report.ECRRefNum = refNum;
            pg.ReportRequest = report;
            pg.ProcessTrans();
            Program.msgOut(pg.ReportResponse);
        }

        private void initConfig(string ip, string port, string timeOut)
        {
            //创建POSLink通讯对象，并初始化通讯参数
            POSLink.CommSetting commSetting = new POSLink.CommSetting();
            commSetting.DestPort = port;//刷卡机的端口号
            commSetting.DestIP = ip;//刷卡机的IP
            // Here the timeout comes from the caller, and Main always passes "100020".
            commSetting.TimeOut = timeOut;
            commSetting.CommType = "TCP";
            commSetting.BaudRate = "9600";
            commSetting.SerialPort = "COM1";
            //传入POSLink通讯参数
            pg.CommSetting = commSetting;
        }
    }
}
