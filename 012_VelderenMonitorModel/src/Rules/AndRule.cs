namespace Velderen.Monitor.Model.Rules
{
    /// <summary>
    /// Accepts when every one of its rules accepts.
    /// </summary>
    public class AndRule : MultipleRulesRule
    {
        public override bool Apply(object obj)
        {
            foreach (Rule rule in Rules)
            {
                if (!rule.Apply(obj))
                    return false;
            }
            return true;
        }
    }
}
