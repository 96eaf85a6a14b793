using System;

namespace Ixnovik.Gamification.Achievements {
    /// <summary>
    /// Thrown while evaluating a rule when its values cannot be compared.
    /// </summary>
    class EvaluationError : Exception {

        internal EvaluationError(string message) : base(message) { }
        internal EvaluationError(string message, Exception inner) : base(message, inner) { }
    }
}
