/*
 * Maps list items that implement ITemplate to UsersTemplate or AdTemplate by their Type, so one
 * list can mix both kinds. Any other object, or any other Type value, yields null.
 */
using System;
using MivoVan.Models;
using Xamarin.Forms;

namespace MivoVan.Helpers
{
    public class UsersDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate UsersTemplate { get; set; }
        public DataTemplate AdTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var templateItem = item as ITemplate;
            if (templateItem == null) return null;

            switch (templateItem.Type)
            {
                case TempletEnum.Users:
                    return UsersTemplate;
                case TempletEnum.Ad:
                    return AdTemplate;
            }

            return null;
        }
    }
}
