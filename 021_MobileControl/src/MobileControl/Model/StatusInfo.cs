/*
 * Optional status body for SendMessage replies: a numeric code and a success-or-error type.
 */
using MobileControl.Enum;

namespace MobileControl.Model
{
    internal class StatusInfo
    {
        public int Status { get; set; }

        public StatusType Type { get; set; }

        public string Message { get; set; }
    }
}
