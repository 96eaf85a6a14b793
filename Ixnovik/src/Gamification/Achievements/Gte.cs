/*
 * Predicate function "gte": true when the first argument is not below the second, e.g.
 * ["gte","@value",3] holds for 3 and 4.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Gamification.Achievements {
    class Gte : ComparisonExpression {
        internal const string FunctionName = "gte";

        public Gte(JArray children) : base(children) {
            if (Children.Count != 2) throw new InvalidPredicateException("Gte expects exactly two arguments.");
        }

        protected override object Evaluate(object v1, object v2) {
            try {
                return CompareObjects(v1, v2) >= 0;

            }
            catch (Exception e) {
                // A comparison failure is rethrown as EvaluationError naming both runtime types.
                throw new EvaluationError($"Could not compute Gte function with types {v1?.GetType()} and {v2?.GetType()}", e);
            }
        }
    }
}
