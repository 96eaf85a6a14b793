using System;

namespace Ixnovik.Gamification.Achievements {
    /// <summary>
    /// Thrown while a predicate tree is built, when its JSON shape or function name is invalid.
    /// </summary>
    class InvalidPredicateException : Exception {

        internal InvalidPredicateException() : base() { }
        internal InvalidPredicateException(string message) : base(message) { }
    }
}
