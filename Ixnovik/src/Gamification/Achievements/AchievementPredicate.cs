/*
 * Parses a predicate string once into an expression tree and evaluates that tree against a context
 * on each call.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Gamification.Achievements {
    class AchievementPredicate {

        JArray JsonExpression;

        IAchievementExpressionNode Expression;

        internal AchievementPredicate(string predicate) {
            try {
                // Only a JSON array is accepted, and a parse failure is rethrown as
                // ArgumentException with the original as the inner exception.
                JsonExpression = JArray.Parse(predicate);
            }
            catch (Exception exception) {
                throw new ArgumentException("Could not parse predicate as JArray", exception);
            }

            Expression = AchievementExpressionParser.Parse(JsonExpression);
        }

        internal bool Evaluate(JObject evaluationContext) {
            // The root result is cast to bool, which works because every function the parser
            // builds returns bool.
            return (bool)Expression.Evaluate(evaluationContext);
        }

    }
}
