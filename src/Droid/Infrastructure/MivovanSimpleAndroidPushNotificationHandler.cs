/*
 * Implements the Firebase push notification plugin's handler interface with empty bodies, so
 * reported errors, opened notifications and received payloads are accepted and nothing is done
 * with them.
 */
using MivoVan.Services;
using System.Collections.Generic;

using Android.Content;
using MivoVan.Models.Api.PushNotification;
using MivoVan.Views;
using Plugin.FirebasePushNotification.Abstractions;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Forms;

namespace MivoVan.Droid.Infrastructure
{
    public class MivovanSimpleAndroidPushNotificationHandler : IPushNotificationHandler
    {
        public void OnError(string error)
        {
        }

        public void OnOpened(NotificationResponse response)
        {

        }

        public void OnReceived(IDictionary<string, object> parameters)
        {

        }
    }
}
