using Newtonsoft.Json.Linq;

namespace Ixnovik.Gamification.Achievements
{
    /// <summary>
    /// Defines a language specific expression node
    /// </summary>
    interface IAchievementExpressionNode
    {
        /// <summary>
        /// Evaluates the node against a JSON context and returns an untyped result.
        /// </summary>
        object Evaluate(JObject evaluationContext);
    }
}
