/*
 * Hosts a modal. The definition's content names an entry in Context.Modals, and a ModalController
 * built from it and the field name raises OnModalChanged. That event's data becomes this field's
 * value, with the event's actor.
 */
using CustomForms.Core.Events;
using CustomForms.Core.Extensions;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Fields
{
    public class ModalField : CustomField
    {
        public ModalController Controller { get; private set; }

        public string ModalType { get; private set; }

        public ModalField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
            : base(context, pageName, fieldDefinition, parent, index)
        {
            // A missing content or name property gives a null token, and calling ToString on it
            // throws.
            var content = fieldDefinition["content"];
            ModalType = content.ToString();

            var name = fieldDefinition["name"].ToString();

            var config = Context.Modals[ModalType];
            Controller = new ModalController(Context, pageName, name, config);

            Controller.OnModalChanged += OnModalChanged;
        }

        private void OnModalChanged(object sender, ValueChangedArgs args)
        {
            // Events from any sender other than a ModalController are ignored.
            var modalController = sender as ModalController;
            if (modalController == null)
                return;

            Value = modalController.ModalData;
            UpdateValue(Value, args.Actor);
        }
    }
}
