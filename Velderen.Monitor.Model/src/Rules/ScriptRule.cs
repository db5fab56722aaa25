using Velderen.Monitor.Model.ScriptProviders;

namespace Velderen.Monitor.Model.Rules
{
    /// <summary>
    /// A Python expression over the event data, given to it as the variable EventData, e.g.
    /// EventData['status'] != 'OK'.
    /// </summary>
    public class ScriptRule : Rule
    {
        private string expression;

        public string Expression
        {
            get { return expression; }
            set { expression = value; }
        }

        public override bool Apply(object obj)
        {
            return ScriptHelper.Evaluate<bool>("EventData", obj, Expression);
        }
    }
}
