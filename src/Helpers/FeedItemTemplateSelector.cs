/*
 * Chooses PictureTemplate for feed items of type ProfilePhoto or PhotoWithText and TextTemplate
 * for every other FeedDto type. Objects that are not FeedDto get null. A new photo-bearing type
 * must be added to the condition below to be shown as a picture.
 */
using MivoVan.Models.Api.Feed;
using Xamarin.Forms;

namespace MivoVan.Helpers
{
    public class FeedItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PictureTemplate { get; set; }
        public DataTemplate TextTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is FeedDto feedItem)
            {
                if (feedItem.FeedItemType == FeedItemType.ProfilePhoto ||
                    feedItem.FeedItemType == FeedItemType.PhotoWithText)
                {
                    return PictureTemplate;
                }
                else
                {
                    return TextTemplate;
                }
            }

            return null;
        }
    }
}
