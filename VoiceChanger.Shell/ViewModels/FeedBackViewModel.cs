/*
 * Backs the feedback dialog: the view pushes typed text into Suggest and Contact, AddPic picks an
 * optional image, and the Sure command validates, uploads the image and posts the complaint.
 * Validation stops at the first failing field with a localized error. An uploaded image's link is
 * appended to the reasons text sent, after Suggest, and only a reply whose succ is true closes
 * ThisWindow.
 */
using VoiceChanger.Common;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Primitives;
using VoiceChanger.Infrastructure.Utils;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Newtonsoft.Json;
using RestSharp;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using VoiceChanger.Shell.Tools;
using VoiceChanger.Shell.Help;

namespace VoiceChanger.Shell.ViewModels
{
    public partial class FeedBackViewModel : NavigationViewModel
    {   
        public Window ThisWindow { get; set; }
        [ObservableProperty]
        private string _suggest;
        [ObservableProperty]
        private string _contact;
        [ObservableProperty]
        private string _imagePath;
        [ObservableProperty]
        private bool _isHide= true;
        /// <summary>
        /// Timeout is in milliseconds, so a reply slower than 5000 ms sends OnSure into its non-OK
        /// branch.
        /// </summary>
        protected RestClient restClient = new RestClient("https://winapi.service-host.example") { Timeout = 5000 };

        public FeedBackViewModel()
		{
            AnalysisReport.AnalysisReportHelper.SendPageEvent("FeedBackPage", "visit", "", "");
        }

		/// <summary>
		/// The toolkit exposes this as SureCommand; every check below returns before any upload or
		/// request is made.
		/// </summary>
		[RelayCommand]
        private async void OnSure()
        {
            if (string.IsNullOrEmpty(Suggest) || Suggest == "")
            {
                MsgHelper.ShowError(LanguageHelper.GetValue("feedback_error1"));
                return;
            }
            if(string.IsNullOrEmpty(Contact))
            {
                MsgHelper.ShowError(LanguageHelper.GetValue("feedback_error2"));
                return;
            }
            if (!IsValidEmail(Contact))
            {
                MsgHelper.ShowError(LanguageHelper.GetValue("feedback_email_error"));
                return;
            }
            // IsHide stays false from here until one of the exits below sets it back, spanning
            // both the upload and the post.
            IsHide = false;
            string imageLink = "";
            if (!string.IsNullOrEmpty(ImagePath))
            {
                if (!File.Exists(ImagePath))
                {
                    IsHide = true;
                    MsgHelper.ShowError(LanguageHelper.GetValue("feedback_error3"));
                    return;
                }
                var result = await VoiceOssHelp.UpLoadPicToOss(ImagePath); 
                if (result.Success)
                {
                    // The link is joined to the message with '#', so the service gets text and
                    // picture address in the single reasons field; a failed upload sends the text
                    // alone. Suggest itself is left as typed, so a retry adds no second link.
                    imageLink = "#https://wallpaper.image-host.example/" + result.ObjectName;
                }
            }
            var body = new FeedBackModel();
            body.appName = AppInfo.Current.GAName;
            body.systemType = "win";
            body.reasons = Suggest + imageLink;
            body.phoneNo = Contact;
            LantanexRequestBaseModel requestBase = new LantanexRequestBaseModel();
            FeedBackModel lantanexRequest = requestBase.InitRequestModel(body);
            RestRequest request = new RestRequest("/win/api/complaints/saveComplaints", Method.POST, RestSharp.DataFormat.Json);
            request.AddJsonBody(lantanexRequest);
            var response = await restClient.ExecutePostAsync<LantanexWrapPrivilegeJsonModel>(request);
            if (UserAccountHelper.IsResultOK<LantanexWrapPrivilegeJsonModel>(response))
            {
                var ret = response.Data;
                // IsResultOK judges the transport result and succ the service's verdict; only when
                // both hold is the window closed, and ThisWindow must be assigned by then because
                // Close is called without a null check.
                if (ret.succ)
                {
                    IsHide = true;
                    MsgHelper.ShowInfo(LanguageHelper.GetValue("feedback_succ"));
                    ThisWindow.Close();
                }
                else
                {
                    IsHide = true;
                }
            }
            else
            {
                IsHide = true;
            }
        }
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            string pattern = @"^[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,}$";
            return Regex.IsMatch(email, pattern);
        }

        [RelayCommand]
        private void OnClose()
        {
            ThisWindow?.Close();
        }
        [RelayCommand]
        private void AddPic()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = false;
            // With formats '.png' and '.jpg' this builds 'All Files|*.png;*.jpg'; the leading '*'
            // covers the first entry.
            openFileDialog.Filter = $"All Files|*{string.Join(";*", OssContentTypeHelper.SupportImageFormat)}";
            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                FileInfo fileInfo=new FileInfo(openFileDialog.FileName);
                // 52428800 is 50 × 1024 × 1024 bytes; a file of exactly that size is still
                // accepted because the test is strictly greater.
                long searchImageFilterSize = 52428800;
                if (fileInfo.Length > searchImageFilterSize)
                {
                    MsgHelper.ShowInfo(LanguageHelper.GetValue("feedback_pic_error"));
                    return;
                }
                ImagePath = openFileDialog.FileName;
            }
        }
        [RelayCommand]
		private void DeletMusic()
		{
            // An empty path makes OnSure skip the image step entirely.
            ImagePath = "";
        }
        /// <summary>
        /// Called by the view with the current text so Contact, and below Suggest, stay in step
        /// with the input boxes.
        /// </summary>
        public void OnSearchTextChanged(string text)
        {
            Contact = text;
        }
        public void OnSearchSuggestTextChanged(string text)
        {
            Suggest = text;
        }
    }
}
