/*
 * Predicate function "lte": true when the first argument is not above the second, e.g.
 * ["lte","@value",3] holds for 2 and 3.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Gamification.Achievements {
    class Lte : ComparisonExpression {
        internal const string FunctionName = "lte";

        public Lte(JArray children) : base(children) {
            if (Children.Count != 2) throw new InvalidPredicateException("Lte expects exactly two arguments.");
        }

        protected override object Evaluate(object v1, object v2) {
            try {
                return CompareObjects(v1, v2) <= 0;

            }
            catch (Exception e) {
                // A comparison failure is rethrown as EvaluationError naming both runtime types.
                throw new EvaluationError($"Could not compute Lte function with types {v1?.GetType()} and {v2?.GetType()}", e);
            }
        }
    }
}
