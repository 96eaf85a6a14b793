/*
 * Turns JSON predicate tokens into an expression tree. A JSON array becomes a function call named
 * by its first element, and the FunctionCallExpression constructor parses the remaining elements
 * recursively through Parse. A string starting with "@" becomes a variable, any other scalar a
 * literal, and JSON objects are rejected. E.g. ["gte","@value",10] yields Gte over a variable and
 * a literal.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Gamification.Achievements {
    class AchievementExpressionParser {

        internal static IAchievementExpressionNode Parse(JToken token) {
            if (token.Type == JTokenType.Array) {
                return ParseExpression((JArray)token);
            }
            if (token.Type == JTokenType.Object) {
                throw new InvalidPredicateException("Json Object not expected");
            }

            // The ordinal comparison means only a literal "@" first character qualifies.
            if (token.Type == JTokenType.String && token.Value<string>().StartsWith("@", StringComparison.Ordinal)) {
                return new AchievementExpressionVariable(token.Value<string>());
            }

            if (token is JValue value) {
                return new AchievementExpressionLiteral(value);
            }

            throw new InvalidPredicateException("");
        }

        static FunctionCallExpression ParseExpression(JArray jsonExpression) {
            if (jsonExpression == null) {
                throw new ArgumentException("jsonExpression");
            }
            // Rejects [] and arrays whose first element isn't a string, e.g. [1,2].
            if (jsonExpression.Count == 0 || jsonExpression[0].Type != JTokenType.String) {
                throw new InvalidPredicateException("Expression not valid");
            }

            return CreateExpression(jsonExpression);
        }

        static FunctionCallExpression CreateExpression(JArray jsonExpression) {
            var operator_ = jsonExpression[0].Value<string>();
            if (string.IsNullOrEmpty(operator_)) {
                throw new InvalidPredicateException("Function name is null or empty");
            }

            // Names match case-sensitively, and any name not listed throws
            // InvalidPredicateException.
            switch (operator_) {
                case Eq.FunctionName: return new Eq(jsonExpression);
                case Lt.FunctionName: return new Lt(jsonExpression);
                case Lte.FunctionName: return new Lte(jsonExpression);
                case Gt.FunctionName: return new Gt(jsonExpression);
                case Gte.FunctionName: return new Gte(jsonExpression);
                case Bt.FunctionName: return new Bt(jsonExpression);
                default: throw new InvalidPredicateException($"Function name `{operator_}` not defined");
            }
        }
    }
}
