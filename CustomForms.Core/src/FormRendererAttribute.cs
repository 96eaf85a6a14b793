/*
 * Assembly-level attribute, at most one per assembly, naming the type that renders a form.
 */
using System;

namespace CustomForms.Core
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public class FormRendererAttribute : System.Attribute
    {
        public System.Type Handler { get; private set; }

        public FormRendererAttribute(System.Type handler)
        {
            Handler = handler;
        }
    }
}
