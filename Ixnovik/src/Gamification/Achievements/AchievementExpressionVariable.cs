/*
 * Predicate leaf that reads a named value from the evaluation context.
 */
using Newtonsoft.Json.Linq;

namespace Ixnovik.Gamification.Achievements {
    class AchievementExpressionVariable : IAchievementExpressionNode {

        readonly string Name;

        public AchievementExpressionVariable(string name) {
            // Drops the leading "@", so "@value" looks up "value".
            Name = name.Substring(1);
        }

        public object Evaluate(JObject evaluationContext) {
            // A name missing from the context makes the cast yield null, and reading Value then
            // throws.
            return ((JValue)evaluationContext[Name]).Value;
        }
    }
}
