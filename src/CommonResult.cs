/*
 * Fallback message with only return and result codes, printed by msgOut when its object serializes
 * to null.
 */
using System;

namespace pos
{
    class CommonResult
    {
        private String returnCode;
        private string resultCode;

        public string ReturnCode { get => returnCode; set => returnCode = value; }
        public string ResultCode { get => resultCode; set => resultCode = value; }

    }

  
}
