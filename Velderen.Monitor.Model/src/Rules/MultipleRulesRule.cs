/*
 * Base for rules made of other rules; Rules starts as an empty list, and the setter can replace
 * it.
 */
using System.Collections.Generic;

namespace Velderen.Monitor.Model.Rules
{
    public abstract class MultipleRulesRule : Rule
    {
        private List<Rule> _rules = new List<Rule>();
        public List<Rule> Rules
        {
            get {
                return _rules;
  }
            set { _rules = value; }
        }
    }
}
