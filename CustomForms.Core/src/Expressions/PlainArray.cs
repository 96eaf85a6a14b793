/*
 * Node for a JSON array evaluated element by element. Each element becomes a child node through
 * Factory.CreateNode once, at construction; evaluation returns the children's results as an
 * object[] in the same order, nulls included.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    public class PlainArray : Node
    {
        public List<Node> Children { get; private set; }

        public PlainArray(Context context, JToken arguments) : base(context, arguments)
        {
            Children = new List<Node>();
            foreach (var arg in arguments)
            {
                var node = Factory.CreateNode(context, arg);
                Children.Add(node);
            }
        }

        public override object Evaluate(string key)
        {
            var list = new List<object>();
            foreach (var child in Children)
            {
                var val = child.Evaluate(key);
                list.Add(val);
            }

            return list.ToArray();
        }
    }
}
