using Newtonsoft.Json.Linq;
using System;

namespace CustomForms.Core.Expressions
{
    /// <summary>
    /// Base of every rule node. The key passed to Evaluate is the path of the field being
    /// evaluated, which relative and value references resolve against.
    /// </summary>
    public abstract class Node
    {
        /// <summary>
        /// Form context
        /// </summary>
        protected readonly Context FormContext;

        /// <summary>
        /// Node token
        /// </summary>
        protected readonly JToken NodeContext;

        /// <summary>
        /// Node constructor
        /// </summary>
        /// <param name="formContext">Form context</param>
        /// <param name="nodeContext">Node token</param>
        public Node(Context formContext, JToken nodeContext)
        {
            FormContext = formContext;
            NodeContext = nodeContext;
        }

        /// <summary>
        /// Evaluates node function
        /// </summary>
        /// <param name="key">Field key</param>
        /// <returns>Evaluated object</returns>
        public virtual object Evaluate(string key)
        {
            // Subclasses that can be evaluated override this. The base version throws.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Retrieve a boolean value
        /// </summary>
        /// <param name="key">Field key</param>
        /// <returns>Node evaluation result</returns>
        public bool ToBoolean(string key)
        {
            // Convert.ToBoolean treats null as false, accepts "true" or "false" strings and
            // numbers, and throws for other strings.
            var value = Evaluate(key);
            return Convert.ToBoolean(value);
        }

        /// <summary>
        /// Helper function to quickly determine if content is a variable
        /// </summary>
        /// <param name="content">Content to evaluate</param>
        /// <returns>It is a variable or not</returns>
        public static bool IsVariable(string content)
        {
            if (string.IsNullOrEmpty(content))
                return false;

            // Only the first character decides whether the string is a variable. It must stay in
            // step with the prefix checks in the Variable constructor.
            var prefix = content.Substring(0, 1);
            return prefix == Variable.ValuePrefix ||
                prefix == Variable.FieldPrefix ||
                prefix == Variable.RelativeFieldPrefix ||
                prefix == Variable.PagePrefix ||
                prefix == Variable.ContextPrefix;
        }
    }
}
