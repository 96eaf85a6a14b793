/*
 * Base of the expression tree. The constructor turns each element of a JSON array into a child
 * node through Factory.CreateNode. Evaluate then evaluates every child with the same key and hands
 * the results to Apply, which each operator subclass overrides. The constants are the operator
 * names. ParseSingle and ParseExpressions build nodes from raw tokens, the latter pairing each
 * node with a property name. AreEqual and ToObjectArray give subclasses a shared comparison and
 * list normalisation.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    public abstract class Expression : Node
    {
        public const string MATCH = "match";
        public const string GREATER_THAN = "gt";
        public const string LESS_THAN = "lt";
        public const string GREATER_THAN_EQUAL = "gte";
        public const string LESS_THAN_EQUAL = "lte";
        public const string EQUAL = "eq";
        public const string NOT_EQUAL = "!eq";
        public const string VAL = "val";
        public const string SWITCH = "switch";
        public const string COLLECT = "collect";
        public const string AND = "and";
        public const string OR = "or";
        public const string NOT = "not";
        public const string CALL = "call";
        public const string IN = "in";
        public const string LEN = "len";
        public const string FIRST = "first";
        public const string UNIQUE = "unique";
        public const string TUNIQUE = "tunique";
        public const string STARTS_WITH = "startswith";
        public const string PREPEND = "prepend";
        public const string APPEND = "append";
        public const string FETCH = "fetch";
        public const string LOOKUP = "lookup";
        public const string TFETCH = "tfetch";
        public const string TLOOKUP = "tlookup";
        public const string SUM = "sum";
        public const string SUB = "sub";
        public const string MUL = "mul";
        public const string DIV = "div";        
        public const string GROUP_SUM = "groupsum";

        /// <summary>
        /// Holds one node per element of the source array, in source order; only the constructor
        /// fills it.
        /// </summary>
        public List<Node> Children { get; private set; }

        /// <summary>
        /// JArray.Parse throws if the string is not a JSON array, so an object or scalar text fails
        /// here.
        /// </summary>
        public Expression(Context context, string expression)
            : this(context, JArray.Parse(expression))
        {
        }

        public Expression(Context context, JArray arguments)
            : base(context, arguments)
        {
            Children = new List<Node>();
            foreach (var item in arguments)
            {
                var node = Factory.CreateNode(context, item);
                Children.Add(node);
            }
        }

        public static Node ParseSingle(Context context, JToken source)
        {
            return Factory.CreateNode(context, source);
        } 

        /// <summary>
        /// Returns null for a null source rather than an empty list.
        /// </summary>
        public static List<KeyValuePair<string, Node>> ParseExpressions(Context context, JToken source)
        {
            if (source == null) return null;

            var result = new List<KeyValuePair<string, Node>>();
            foreach (var item in source)
            {
                var firstToken = item.First;
                // Two shapes are accepted. A property item, as in an object source, is keyed by
                // its own name and built from its value. An item whose first child is a property,
                // as in an array of single-property objects, is keyed by that child's name.
                var property = (firstToken as JProperty) ?? (item as JProperty);
                var node = Factory.CreateNode(context, firstToken);
                result.Add(new KeyValuePair<string, Node>(property.Name, node));
            }

            return result;
        }

        /// <summary>
        /// All children are evaluated eagerly and in order before Apply runs, so operators such as
        /// and or or still evaluate every child; nothing short-circuits here.
        /// </summary>
        public override object Evaluate(string key)
        {
            var arguments = new List<object>();
            foreach (var child in Children)
            {
                arguments.Add(child.Evaluate(key));
            }

            return Apply(key, arguments.ToArray());
        }

        /// <summary>
        /// Fails at evaluation time, not at construction, for a subclass that does not override it.
        /// </summary>
        public virtual object Apply(string key, params object[] arguments)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Equals, except that integers compare by value whatever their size: literals are Int32,
        /// while numbers read from JSON data are Int64.
        /// </summary>
        protected static bool AreEqual(object one, object two)
        {
            // Example: a boxed int 1 and a long 1 both become 1L and compare equal, where
            // int.Equals(long) would return false.
            if ((one is int || one is long) && (two is int || two is long))
            {
                return Convert.ToInt64(one) == Convert.ToInt64(two);
            }
            return one.Equals(two);
        }

        /// <summary>
        /// Normalises the three list shapes a value can take (JSON array, List&lt;object&gt;,
        /// object[]) into object[]. An existing object[] is returned as is, and anything else, null
        /// included, throws ArgumentException.
        /// </summary>
        protected object[] ToObjectArray(object token)
        {
            if (token is JArray jArray)
            {
                return jArray.ToObject<object[]>();
            }

            if (token is List<object> list)
            {
                return list.ToArray();
            }

            if (token is object[] array)
            {
                return array;
            }
            
            throw new ArgumentException($"Unexpected list type");            
        }
    }
}
