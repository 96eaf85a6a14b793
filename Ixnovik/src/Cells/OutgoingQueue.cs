/*
 * Cell for one pending sync-queue entry; its Delete command removes the entry through the
 * SyncQueueManager singleton.
 */
using Ixnovik.Databases.Models;
using Ixnovik.ViewModels;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Ixnovik.Services;
using Ixnovik.Validations.Attributes;

namespace Ixnovik.Cells
{
    public class OutgoingQueue : Model<Ixnovik.Databases.Models.OutgoingQueue> 
    {
        /// <summary>
        /// Hides the inherited BindingContext behind a SyncQueue-typed property; any other kind of
        /// context reads as null.
        /// </summary>
        public new SyncQueue BindingContext
        {
            get => base.BindingContext as SyncQueue;
            set => base.BindingContext = value;
        }

        public ICommand Delete { get; private set; }

        public OutgoingQueue(Ixnovik.Databases.Models.OutgoingQueue item) : base(item) =>
            Delete = new Command(DoDelete);

        private async void DoDelete()
        {
            await SyncQueueManager.Instance.Unregister(Item);
        }
    }
}
