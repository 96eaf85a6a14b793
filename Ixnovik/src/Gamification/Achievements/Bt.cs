/*
 * Predicate function "bt": true when its three arguments are in strictly increasing order.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Gamification.Achievements {
    class Bt : ComparisonExpression {
        internal const string FunctionName = "bt";

        public Bt(JArray children) : base(children) {
            if (Children.Count != 3) throw new InvalidPredicateException("Bt expects exactly three arguments.");
        }

        public override object Evaluate(JObject evaluationContext) {
            var v0 = Children[0].Evaluate(evaluationContext);
            var v1 = Children[1].Evaluate(evaluationContext);
            var v2 = Children[2].Evaluate(evaluationContext);

            try {
                return CompareObjects(v0, v1) < 0 && CompareObjects(v1, v2) < 0;

            }
            catch (Exception e) {
                // A comparison failure is rethrown with the runtime types of all three values.
                throw new EvaluationError($"Could not compute Bt function with types {v0?.GetType()}, {v1?.GetType()} and {v2?.GetType()}", e);
            }
        }
    }
}
