/*
 * Wraps a stored feed entry and passes its time, rendered text and privacy flag straight through
 * without change notifications. The record-taking constructor picks the user picture: the embedded
 * system picture when none is set, otherwise an image loaded from the picture URI.
 */
using System;
using Xamarin.Forms;

namespace Ixnovik.Cells
{
    public class Feed : Model<Ixnovik.Databases.Models.Feed>
    {
        public DateTime FeedTime
        {
            get => Item.FeedTime;
            set => Item.FeedTime = value;
        }

        public String Rendered
        {
            get => Item.Rendered;
            set => Item.Rendered = value;
        }

        public ImageSource UserPictureSource { get; set; }

        public bool IsPrivate
        {
            get => Item.IsPrivate;
            set => Item.IsPrivate = value;
        }

        public Feed() : base(new Databases.Models.Feed())
        {
        }

        public Feed(Databases.Models.Feed feed) : base(feed)
        {
            if (String.IsNullOrEmpty(feed.UserPicture))
            {
                UserPictureSource = ImageSource.FromResource("Ixnovik.Resources.system_picture.png", typeof(Feed));
                return;
            }
            // new Uri throws UriFormatException when the stored value is not a valid absolute URI.
            UserPictureSource = ImageSource.FromUri(new Uri(feed.UserPicture));
        }
    }
}
