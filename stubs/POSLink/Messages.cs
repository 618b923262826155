// Stand-in for the card-terminal maker's POSLink library, which no registry serves: the requests and
// responses that this program's src/ uses, as plain classes sent to and from stubs/Terminal as JSON.
using System;
using System.Collections.Generic;

namespace POSLink
{
    public class CommSetting
    {
        public string DestIP { get; set; }
        public string DestPort { get; set; }
        public string TimeOut { get; set; }
        public string CommType { get; set; }
        public string BaudRate { get; set; }
        public string SerialPort { get; set; }
    }

    // Each Parse turns a word into its index in the list of known words; an unknown word, "" or null
    // gives 0, the code for none.
    public class PaymentRequest
    {
        public static readonly string[] TenderTypes = { "", "CREDIT", "DEBIT", "CHECK", "EBT", "GIFT", "CASH" };
        public static readonly string[] TransTypes = { "", "SALE", "RETURN", "AUTH", "VOID" };

        public int TenderType { get; set; }
        public int TransType { get; set; }
        public string Amount { get; set; }
        public string OrigRefNum { get; set; }
        public string InvNum { get; set; }
        public string UserID { get; set; }
        public string PassWord { get; set; }
        public string ClerkID { get; set; }
        public string ServerID { get; set; }
        public string ECRRefNum { get; set; }
        public string PONum { get; set; }
        public string Street { get; set; }
        public string Street2 { get; set; }
        public string Zip { get; set; }
        public string CssPath { get; set; }
        public string ExtData { get; set; }
        public string AuthCode { get; set; }
        public string SigSavePath { get; set; }

        public int ParseTenderType(string tenderType)
        {
            return Math.Max(0, Array.IndexOf(TenderTypes, tenderType));
        }

        public int ParseTransType(string transType)
        {
            return Math.Max(0, Array.IndexOf(TransTypes, transType));
        }
    }

    public class BatchRequest
    {
        public static readonly string[] EDCTypes = { "", "ALL", "CREDIT", "DEBIT", "CHECK", "EBT", "GIFT", "CASH" };
        public static readonly string[] TransTypes = { "", "BATCHCLOSE" };

        public int EDCType { get; set; }
        public int TransType { get; set; }
        public string Timestamp { get; set; }
        public string SAFIndicator { get; set; }
        public string ExtData { get; set; }

        public int ParseEDCType(string edcType)
        {
            return Math.Max(0, Array.IndexOf(EDCTypes, edcType));
        }

        public int ParseTransType(string transType)
        {
            return Math.Max(0, Array.IndexOf(TransTypes, transType));
        }
    }

    public class ReportRequest
    {
        public static readonly string[] TransTypes = { "", "LOCALTOTALREPORT", "LOCALDETAILREPORT" };

        public int TransType { get; set; }
        public int EDCType { get; set; }
        public string RefNum { get; set; }
        public string ECRRefNum { get; set; }

        public int ParseTransType(string transType)
        {
            return Math.Max(0, Array.IndexOf(TransTypes, transType));
        }

        public int ParseEDCType(string edcType)
        {
            return Math.Max(0, Array.IndexOf(BatchRequest.EDCTypes, edcType));
        }
    }

    public class PaymentResponse
    {
        public string ResultCode { get; set; }
        public string ResultTxt { get; set; }
        public string RefNum { get; set; }
        public string ApprovedAmount { get; set; }
    }

    public class BatchResponse
    {
        public string ResultCode { get; set; }
        public string ResultTxt { get; set; }
        public int TotalCount { get; set; }
        public string TotalAmount { get; set; }
    }

    public class ReportResponse
    {
        public string ResultCode { get; set; }
        public string ResultTxt { get; set; }
        public int TotalCount { get; set; }
        public string TotalAmount { get; set; }
        public List<ReportDetail> Details { get; set; }
    }

    // One transaction as the terminal recorded it in its open batch.
    public class ReportDetail
    {
        public string TenderType { get; set; }
        public string TransType { get; set; }
        public string Amount { get; set; }
        public string RefNum { get; set; }
        public string ECRRefNum { get; set; }
        public bool Voided { get; set; }
    }
}
