/*
 * Plain string holder for one command-line request. Main fills it, and Payment reads it whole,
 * while Batch and Report receive its values as separate arguments.
 */
using System;

namespace pos
{
    class ReqPayment
    {
        //刷卡机的IP
        private String ip;
        //刷卡机的端口号
        private String port;
        //连接超时时间
        private String timeOut;
        //支付方式，参考POSLink中的TenderType
        private String tenderType;
        //交易类型，参考POSLink中的TransType
        private String transType;
        //交易金额
        private String amount;
        //原交易引用号，在VOID等交易中使用
        private String orderNo;
        //收银机流水号，用以定位该交易
        private String refNum;
        //是否需要小费
        private String needTip;
        //是否需要签名
        private String needSignature;

        public string Ip { get => ip; set => ip = value; }
        public string Port { get => port; set => port = value; }
        public string TimeOut { get => timeOut; set => timeOut = value; }
        public string TenderType { get => tenderType; set => tenderType = value; }
        public string TransType { get => transType; set => transType = value; }
        public string Amount { get => amount; set => amount = value; }
        public string OrderNo { get => orderNo; set => orderNo = value; }
        public string RefNum { get => refNum; set => refNum = value; }
        /// <summary>
        /// NeedTip and NeedSignature count as set only when they are exactly "1". Main fills
        /// NeedSignature from the optional eighth argument and never sets NeedTip, so NeedTip stays
        /// null.
        /// </summary>
        public string NeedTip { get => needTip; set => needTip = value; }
        public string NeedSignature { get => needSignature; set => needSignature = value; }
    }
}
