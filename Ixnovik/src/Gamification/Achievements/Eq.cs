/*
 * Predicate function "eq": two arguments are equal when CompareObjects returns 0, so 5 and 5.0
 * count as equal.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Gamification.Achievements {
    class Eq : ComparisonExpression {
        internal const string FunctionName = "eq";

        public Eq(JArray children) : base(children) {
            // The count is checked after the base constructor has parsed the children.
            if (Children.Count != 2) throw new InvalidPredicateException("Eq expects exactly two arguments.");
        }

        protected override object Evaluate(object v1, object v2) {
            try {
                return CompareObjects(v1, v2) == 0;

            }
            catch (Exception e) {
                // A comparison failure is rethrown as EvaluationError naming both runtime types.
                throw new EvaluationError($"Could not compute Eq function with types {v1?.GetType()} and {v2?.GetType()}", e);
            }
        }
    }
}
