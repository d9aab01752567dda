/*
 * Carries one received control element to handlers: parsed body, message key and raw body string.
 */

namespace MobileControl.Model
{
    internal class FunctionContext
    {
        public string Key { get; set; }

        public MobileControlDataInfo Data { get; set; }

        public string DataStr { get; set; }
    }
}
