/*
 * Turns parsed JSON expression tokens into an evaluable node tree. CreateNode dispatches on token
 * type: booleans, integers, null and plain strings become literals, strings starting with a
 * variable prefix become Variable nodes, and arrays become either an operator expression or a
 * PlainArray. CreateExpression reads an array's first element as the operator name, removes it,
 * and hands the remaining operands to the matching Expression subclass.
 */
using System;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    public static class Factory
    {
        public static Node CreateNode(Context context, JToken token)
        {
            if (token.Type == JTokenType.Boolean)
                return new BooleanLiteral(context, token);

            if (token.Type == JTokenType.Array)
            {
                // CreateExpression removes the operator from the array it is given, so it works on
                // a clone; the PlainArray fallback then gets the original token with all its
                // elements. For example, [1, 2] finds no operator named 1 and becomes a PlainArray
                // of two IntegerLiterals.
                var array = token.DeepClone() as JArray;
                // Empty arrays skip CreateExpression, whose first step would fail on them, and
                // become an empty PlainArray.
                var expression = array.Count > 0 ? CreateExpression(context, array) : null;

                return (Node)expression ?? new PlainArray(context, token as JArray);
            }

            if (token.Type == JTokenType.String)
            {
                // A string such as $a.b is a field reference; text not starting with one of the
                // variable prefixes stays a literal.
                if (Node.IsVariable(token.ToString()))
                    return new Variable(context, token);

                return new StringLiteral(context, token);
            }

            if (token.Type == JTokenType.Integer)
                return new IntegerLiteral(context, token);

            // For a property, First is its value, so the node is built from the value and the name
            // is ignored.
            if (token.Type == JTokenType.Property)
                return CreateNode(context, token.First);

            if (token.Type == JTokenType.Null)
                return new NullLiteral(context, token);

            // Token types not handled above, such as floats and objects, are rejected.
            throw new Exception("Could not create node for " + token);
        }

        public static Expression CreateExpression(Context context, JArray expression)
        {
            // Precondition: the array is non-empty. The operator token is removed in place, so the
            // constructed expression sees only operands and the caller's array is changed.
            var arrayToken = expression[0];
            expression.RemoveAt(0);

            // Names are matched case-sensitively against the exact strings below; a first element
            // matching none, including a nested array or a number, returns null and CreateNode
            // falls back to PlainArray.
            switch (arrayToken.ToString())
            {
                #region Logical
                case "!eq":
                    return new NotEqual(context, expression);
                case "eq":
                    return new Equal(context, expression);
                case "and":
                    return new And(context, expression);
                case "or":
                    return new Or(context, expression);
                case "not":
                    return new Not(context, expression);
                case "in":
                    return new In(context, expression);
                case "gt":
                    return new GreaterThan(context, expression);
                case "gte":
                    return new GreaterThanEqual(context, expression);
                case "lt":
                    return new LessThan(context, expression);
                case "lte":
                    return new LessThanEqual(context, expression);
                #endregion Logical
                case "match":
                    return new Match(context, expression);
                case "switch":
                    return new Switch(context, expression);
                case "val":
                    return new Val(context, expression);

                #region Math functions
                case "sum":
                    return new MathFunctions.Sum(context, expression);
                case "sub":
                    return new MathFunctions.Sub(context, expression);
                case "mul":
                    return new MathFunctions.Mul(context, expression);
                case "div":
                    return new MathFunctions.Div(context, expression);
                case "groupsum":
                    return new MathFunctions.GroupSum(context, expression);
                #endregion

                #region Array functions
                case "unique":
                    return new ArrayFunctions.Unique(context, expression);
                case "tunique":
                    return new ArrayFunctions.TUnique(context, expression);
                case "first":
                    return new ArrayFunctions.First(context, expression);
                #endregion Array functions

                #region String functions
                case "startswith":
                    return new StringFunctions.StartsWith(context, expression);
                case "append":
                    return new StringFunctions.Append(context, expression);
                case "prepend":
                    return new StringFunctions.Prepend(context, expression);
                case "len":
                    return new Len(context, expression);
                #endregion String functions

                #region Data functions
                case "fetch":
                    return new DataFunctions.Fetch(context, expression);
                case "tfetch":
                    return new DataFunctions.TFetch(context, expression);
                case "lookup":
                    return new DataFunctions.Lookup(context, expression);
                case "tlookup":
                    return new DataFunctions.TLookup(context, expression);
                case "call":
                    return new Call(context, expression);
                case "collect":
                    return new Collect(context, expression);
                #endregion Data functions
                default:
                    return null;
            }
        }
    }
}
