/*
 * Runs a set of validation rules against one string value and reports the outcome through
 * callbacks. The fluent methods configure it: For sets where the value comes from, Add accumulates
 * rules, and OnFailure and OnSuccess each replace the previous callback. Run then reads the value
 * once and checks it against every rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calvanix.LANNORIA.Mobile.Helpers.Validation
{
    public class Validator
    {
        private readonly List<IValidationRule> rules = new List<IValidationRule>();

        Func<string> valueSelector;
        Action<List<IValidationRule>> failureAction;
        Action successAction;

        public Validator For(Func<string> func)
        {
            valueSelector = func;
            return this;
        }

        public Validator Add(IValidationRule rule)
        {
            rules.Add(rule);
            return this;
        }

        public Validator OnFailure(Action<List<IValidationRule>> action)
        {
            failureAction = action;
            return this;
        }

        public Validator OnSuccess(Action action)
        {
            successAction = action;
            return this;
        }

        public bool Run()
        {
            string value = valueSelector?.Invoke();

            // Every rule is checked, not just those up to the first failure, so the failure
            // callback gets all violated rules in the order they were added.
            List<IValidationRule> violatedRules = rules.Where(rule => !rule.IsTrueFor(value)).ToList();

            // With no rules nothing can fail, so the success callback runs and Run returns true.
            if (violatedRules.Any())
            {
                failureAction?.Invoke(violatedRules);
            }
            else
            {
                successAction?.Invoke();
            }

            return !violatedRules.Any();
        }
    }
}
