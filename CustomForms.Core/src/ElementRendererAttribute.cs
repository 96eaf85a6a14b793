/*
 * Assembly-level attribute that can be repeated; each instance pairs a handler type with the
 * target type it renders.
 */
using System;

namespace CustomForms.Core
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ElementRendererAttribute : System.Attribute
    {
        public System.Type HandlerType { get; private set; }
        public System.Type TargetType { get; private set; }

        public ElementRendererAttribute(System.Type handler, System.Type target)
        {
            TargetType = target;
            HandlerType = handler;
        }
    }
}
