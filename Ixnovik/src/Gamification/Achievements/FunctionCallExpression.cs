/*
 * Base of the predicate function nodes. The constructor parses every array element after the
 * function name into Children. The default Evaluate evaluates the first two children and passes
 * them to the two-argument overload, which subclasses override. ComparisonExpression adds ordering
 * between values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Gamification.Achievements {
    class FunctionCallExpression : IAchievementExpressionNode {
        protected readonly List<IAchievementExpressionNode> Children;

        public FunctionCallExpression(JArray children) {
            Children = new List<IAchievementExpressionNode>();
            foreach (var child in children.Skip(1)) {
                Children.Add(AchievementExpressionParser.Parse(child));
            }
        }

        public virtual object Evaluate(JObject evaluationContext) {
            var v1 = Children[0].Evaluate(evaluationContext);
            var v2 = Children[1].Evaluate(evaluationContext);

            return Evaluate(v1, v2);
        }

        protected virtual object Evaluate(object v1, object v2) {
            // Reached only when a subclass overrides neither Evaluate.
            throw new InvalidOperationException("Base Expression does not implement Evaluation");
        }
    }

    class ComparisonExpression : FunctionCallExpression {

        public ComparisonExpression(JArray children) : base(children) {}

        protected int CompareObjects(object a, object b) {
            // Null operands are rejected before any comparison.
            if (a == null || b == null) throw new EvaluationError($"Cannot compare null value");

            // Values of the same runtime type use their own CompareTo, e.g. two TimeSpans. Mixed
            // types go through double, so long 5 and double 5.0 compare equal, while a TimeSpan
            // against a long throws InvalidCastException.
            if (a.GetType() == b.GetType() && a is IComparable comparableA) {
                return comparableA.CompareTo(b);
            }
            return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
        }
    }
}
