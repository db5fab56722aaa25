namespace Velderen.Monitor.Model.Rules
{
    /// <summary>
    /// Accepts when at least one of its rules accepts.
    /// </summary>
    public class OrRule : MultipleRulesRule
    {
        public override bool Apply(object obj)
        {
            foreach (Rule rule in Rules)
            {
                if (rule.Apply(obj))
                    return true;
            }
            return false;
        }
    }
}
