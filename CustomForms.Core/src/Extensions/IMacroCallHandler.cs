using System.Collections.Generic;
using System.Threading.Tasks;

namespace CustomForms.Core.Extensions
{
    /// <summary>
    /// An app action that a form runs through the "call" expression. It is registered only when
    /// the form has an "app_triggers" entry for its TriggerType, and its Arguments become "%" variables.
    /// </summary>
    public interface IMacroCallHandler
    {
        string TriggerType { get; }

        IDictionary<string, string> Arguments { get; }

        Task Handle(object[] arguments);
    }
}
