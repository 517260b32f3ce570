/*
 * Extends a result row with one quality-control rule's outcome: the pass flag, color, result text,
 * icon and tooltip expression.
 */
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;

namespace Brimerel.MIP.UI.SessionModule.Result.Models
{
    public class QCResult : Result
    {
        public bool IsRulePassed { get; set; }
        public string RuleColor { get; set; }
        public string RuleResult { get; set; }
        public string RuleIcon { get; set; }
        public QcExpressionModel Tooltip { get; set; }
    }
}
