/*
 * Controls the fields of one modal inside a page. Its values live in an object stored under the
 * modal name within the page's data. Field changes are copied into that object and passed on
 * through OnModalChanged, and closing is announced through a single attached close handler.
 */
using System;
using CustomForms.Core.Events;
using CustomForms.Core.Fields;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core
{
    public partial class ModalController : BaseFieldController
    {
        public event EventHandler OnModalClosed;
        public event ValueChangedHandler OnModalChanged;

        public bool HasCloseEventAttached { get; set;  }
        public bool IsModalOpen { get; set; }
        public JObject ModalData { get; set; }
        public string ModalName { get; set; }
        public bool WasAltered { get; set; }

        public ModalController(Context context, string pageName, string modalName, JToken modalDefinition) : base(context, pageName)
        {
            FieldsJson = modalDefinition["fields"];
            PageName = pageName;
            ModalName = modalName;
            // The order matters: PageData must be loaded before the modal object can be read from
            // it, and that object must exist before CreateFields copies its values into the
            // fields.
            SetupData();
            InitializeModalData();
            CreateFields();
            HasCloseEventAttached = false;
        }

        public void AttachCloseEvent(EventHandler onModalClosed)
        {
            // Only the first handler is attached; later calls do nothing while
            // HasCloseEventAttached is true.
            if (!HasCloseEventAttached)
            {
                OnModalClosed += onModalClosed;
                HasCloseEventAttached = true;
            }
        }

        public void CloseModal()
        {
            OnModalClosed?.Invoke(this, EventArgs.Empty);
        }


        private void CreateFields()
        {
            foreach(var fieldDefinition in FieldsJson)
            {
                // A null result is skipped. Fields are built with the page name, not the modal
                // name.
                var field = CustomField.CreateField(Context, PageName, fieldDefinition);
                
                if(field != null)
                {
                    // Attached before the stored value is applied, so any change event that update
                    // raises already runs OnFieldChanged. With Actor.Automatic, that run does not
                    // set WasAltered.
                    field.ValueChanged += OnFieldChanged;

                    if(ModalData[field.Name] != null)
                    {
                        var value = ModalData[field.Name];
                        field.UpdateValue(value, Actor.Automatic);
                    }
                    Fields.Add(field);
                }
            }
        }

        public void InitializeFields()
        {
            foreach (var field in Fields)
            {
                // Unlike in PageController, fields are not initialized when created, so callers
                // run this step themselves.
                field.Initialize();
            }
        }
        
        private void InitializeModalData()
        {
            // A stored object is used as is, so changes land in the page data. A new object is not
            // added to PageData here.
            ModalData = PageData[ModalName] as JObject ?? new JObject();
        }

        private void SetupData()
        {
            PageData = Context.GetPageData(PageName);
        }

        /// <summary>
        /// Stores the field's value in the modal data and passes the change on to the modal field.
        /// </summary>
        private void OnFieldChanged(object sender, ValueChangedArgs args)
        {
            var field = (CustomField)sender;
            // Only the modal object changes; nothing is written to the Context here.
            ModalData[field.Name] = field.Value == null ? null : JToken.FromObject(field.Value);
            // Only a change made through the element counts as the user altering the modal.
            if (args.Actor == Actor.Element)
            {
                WasAltered = true;
            }
            OnModalChanged?.Invoke(this, args);
        }
    }
}
