/*
 * Constant leaf of an achievement predicate; its value ignores the evaluation context.
 */
using System.Text.RegularExpressions;
using System;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Gamification.Achievements {
    class AchievementExpressionLiteral : IAchievementExpressionNode {

        readonly object Literal;
        readonly static Regex TimeRgx = new Regex(@"^(\d+\.)?\d{2}:\d{2}$");

        public AchievementExpressionLiteral(JValue literal) {
            if (literal.Type == JTokenType.String) {
                var typedLiteral = (literal.Value as string);
                // Strings such as "08:15" or "1.02:30" (with an optional day count) become
                // TimeSpan so they compare with TimeSpan values. Anything else keeps its JSON
                // value, e.g. a long or a double.
                if (TimeRgx.IsMatch(typedLiteral)) {
                    Literal = TimeSpan.Parse(typedLiteral);
                    return;
                }
            }
            Literal = literal.Value;
        }

        public object Evaluate(JObject evaluationContext) {
            return Literal;
        }
    }
}
