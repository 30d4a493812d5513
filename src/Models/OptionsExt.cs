/*
 * Maps each OptionsResult value to the label text shown for it, as an extension method so that
 * callers can write option.GetDescription().
 */
using System;

namespace MivoVan.Models
{
    public static class OptionsExt
    {
        public static string GetDescription(this OptionsResult option)
        {
            switch (option)
            {
                case OptionsResult.Cancel:
                    return "Close";
                case OptionsResult.MakeProfilePhoto:
                    return "Make profile photo";
                case OptionsResult.DeletePhoto:
                    return "Delete photo";
                case OptionsResult.CopyText:
                    return "Copy";
                case OptionsResult.OpenInMaps:
                    return "Open in maps";
                case OptionsResult.CopyLocation:
                    return "Copy location";
                case OptionsResult.BlockUser:
                    return "Block user";
                case OptionsResult.ReportUser:
                    return "Report user";
                case OptionsResult.DeleteConversation:
                    return "Delete conversation";
                // Any value without a case here, including a newly added member or an integer cast
                // to the enum, throws NotImplementedException, so each new OptionsResult member
                // needs its own case.
                default:
                    throw new NotImplementedException("You didn't implement this case!");
            }   
        }
    }
}
