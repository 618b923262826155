/*
 * JSON message shape for payment output. ReturnCode is 9 for status, 1 for processing, 0 for
 * success (only then is PayResp filled), 10x for errors, and 9999 for bad input.
 */
using System;


namespace pos
{
    class RespPayment
    {
        private String returnCode;
        private String resultDesc;

        private POSLink.PaymentResponse payResp;

        public string ReturnCode { get => returnCode; set => returnCode = value; }
        public string ResultDesc { get => resultDesc; set => resultDesc = value; }
        public POSLink.PaymentResponse PayResp { get => payResp; set => payResp = value; }
    }
}
