/*
 * Predicate function "lt": true when the first argument orders strictly before the second, e.g.
 * ["lt","@value",3] holds for 2 but not for 3.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Gamification.Achievements {
    class Lt : ComparisonExpression {
        internal const string FunctionName = "lt";

        public Lt(JArray children) : base(children) {
            if (Children.Count != 2) throw new InvalidPredicateException("Lt expects exactly two arguments.");
        }

        protected override object Evaluate(object v1, object v2) {
            try {
                return CompareObjects(v1, v2) < 0;

            }
            catch (Exception e) {
                // A comparison failure is rethrown as EvaluationError naming both runtime types.
                throw new EvaluationError($"Could not compute Lt function with types {v1?.GetType()} and {v2?.GetType()}", e);
            }
        }
    }
}
