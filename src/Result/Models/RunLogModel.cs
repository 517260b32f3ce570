/*
 * One run log entry holding timestamp text, severity, event text and message, all filled in by the
 * caller.
 */
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.Models
{
    public class RunLogModel
    {
        public string TimeStamp { get; set; }
        
        public Severity ErrorType { get; set; }

        public string EventStr { get; set; }

        public string Message { get; set; }
    }
}
