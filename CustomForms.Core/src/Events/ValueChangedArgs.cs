/*
 * Tells value change handlers whether a change was Automatic or made by an Element.
 */
using System;

namespace CustomForms.Core.Events
{
    public class ValueChangedArgs : EventArgs
    {
        public Actor Actor { get; private set; }

        public ValueChangedArgs(Actor actor)
        {
            Actor = actor;
        }
    }

	public enum Actor
	{
		Automatic,
        Element
	}
}
