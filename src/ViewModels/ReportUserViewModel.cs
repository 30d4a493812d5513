/*
 * Backs the form for reporting a user or a feed post. The constructor fills a fixed list of
 * reasons, each with a numeric code stored as a string. The report command requires a reason and a
 * confirmation, then sends the code and optional text. It files a feed report when FeedId is set
 * and a user report for UserGuid otherwise. On success it broadcasts a pop message to close the
 * page; on failure it shows the server's message.
 */
using MivoVan.Commands;
using MivoVan.Helpers;
using MivoVan.Models;
using MivoVan.Models.Api.Profile;
using MivoVan.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
    public class ReportUserViewModel : BaseViewModel
    {
        public ReportUserViewModel()
        {
            // Each Value is parsed with Convert.ToInt32 on submit, so it must stay an integer
            // string. List order is display order, not code order: "Other" is 60 but comes after
            // 100.
            ReportAttributs = new List<NameValue>
            {
                new NameValue { Name = "Image Violation", Value = "10" },
                new NameValue { Name = "Text Violation", Value = "20" },

                new NameValue { Name = "Offensive Profile", Value = "30" },
                new NameValue { Name = "Abusive Use", Value = "40" },

                new NameValue { Name = "Fake Identity", Value = "50" },
                new NameValue { Name = "Scammer", Value = "70" },

                new NameValue { Name = "Commercial Ad", Value = "80" },

                new NameValue { Name = "Solicitation", Value = "90" },
                new NameValue { Name = "Under Age", Value = "100" },
                new NameValue { Name = "Other", Value = "60" },

                new NameValue { Name = "This Is Me", Value = "110" }
            };
        }
        #region Params

        private Guid _userGuid;

        public Guid UserGuid
        {
            get => _userGuid;
            set
            {
                if (value == _userGuid) return;
                _userGuid = value;
                OnPropertyChanged();
            }
        }

        private string _userName;

        public string UserName
        {
            get => _userName;
            set
            {
                if (value == _userName) return;
                _userName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// When this has a value, the report goes to the feed service for that item and UserGuid is
        /// not sent.
        /// </summary>
        private long? _feedId;

        public long? FeedId
        {
            get => _feedId;
            set
            {
                if (value == _feedId) return;
                _feedId = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Optional free text; it is sent as-is, and may be null, alongside the reason code.
        /// </summary>
        private string _reportText;

        public string ReportText
        {
            get => _reportText;
            set
            {
                if (value == _reportText) return;
                _reportText = value;
                OnPropertyChanged();
            }
        }

        private NameValue _selectedReportReason;

        public NameValue SelectedReportReason
        {
            get => _selectedReportReason;
            set
            {
                if (value == _selectedReportReason) return;
                _selectedReportReason = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// A new AsyncCommand is built each time the property is read.
        /// </summary>
        public ICommand ReportCommand => new AsyncCommand(async _ => { await ExecReport(); });

        public async Task ExecReport()
        {
            CommandInvokedLog(nameof(ReportUserViewModel), nameof(ReportCommand));

            // A missing reason is caught before the confirmation dialog, so the user is never
            // asked to confirm an incomplete report.
            if (SelectedReportReason == null)
            {
                await ShowErrorMessageDialog("Please select reason!");
                return;
            }

            // Answering "No" returns without contacting either service.
            if (!await ShowQuestionDialog("Report", "Are you sure you want to report this user?", "Yes", "No")) return;

            // The request runs inside the busy indicator, so the form is shown as busy until the
            // server answers.
            await ShowBussyIndicatorAsync(async () =>
                {
                    // For example, choosing "Scammer" sends UserReportReason 70 and the typed
                    // text.
                    var model = new ReportUserDto
                    {
                        UserReportReason = Convert.ToInt32(SelectedReportReason.Value),
                        UserReportReasonText = ReportText
                    };


                    var isSuccess = false;

                    string message;

                    if (FeedId.HasValue)
                    {
                        var srv = new FeedService();
                        var response = await srv.ReportFeedAsync(FeedId.Value, model);
                        isSuccess = response.IsSuccess;
                        message = response.Message;
                    }
                    else
                    {
                        var srv = new ProfileService();
                        var response = await srv.ReportUser(UserGuid, model);
                        isSuccess = response.IsSuccess;
                        message = response.Message;
                    }


                    if (isSuccess)
                    {
                        // Success closes the page through the shared pop message instead of
                        // navigating directly.
                        MessagingCenter.Send<BaseViewModel>(this, "NavigationPopMessage");
                    }
                    else
                    {
                        await ShowErrorMessageDialog(message);
                    }
                }
            );
        }

        /// <summary>
        /// These are the picker's items; SelectedReportReason is expected to be one of them so that
        /// its Value parses.
        /// </summary>
        public List<NameValue> ReportAttributs { get; set; }

        #endregion
    }

}
