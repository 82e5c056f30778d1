/*
 * Runs a survey with two multiple-choice questions and one free-text wish. The constructor builds
 * the localized option lists. OptionChanged recomputes whether submitting is allowed and which
 * free-text fields are shown. Submit packs the checked indices and texts into a custom analytics
 * event before closing. Opening the dialog also stores a hasFeedback flag locally, while Cancel
 * and Close close the dialog without sending anything.
 */
using System;
using AnalysisReport;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torlavex.Analysis.Models;
using Torlavex.AppBase;
using Prism.Services.Dialogs;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Primitives;


namespace VoiceChanger.Shell.ViewModels.Dialog
{
    public partial class QuestionnaireViewModel : ViewModelBase, IDialogAware
    {
        /// <summary>
        /// Each option carries an Index starting at 1, and that number is what gets reported, not
        /// the display text.
        /// </summary>
        [ObservableProperty] private ObservableCollection<QuestionOption> _oneOptions;
        [ObservableProperty] private ObservableCollection<QuestionOption> _twoOptions;

        /// <summary>
        /// Starts false even though the first answer of question one is pre-checked. It changes
        /// only when OptionChanged runs.
        /// </summary>
        [ObservableProperty] private bool _canSubmit;

        [ObservableProperty] private string _oneOtherContent = string.Empty;
        [ObservableProperty] private string _twoOtherContent = string.Empty;
        [ObservableProperty] private string _threeContent = string.Empty;

        public QuestionnaireViewModel()
        {
            // The first answer is pre-checked, so question one begins with a selection while
            // question two begins with none.
            OneOptions = new ObservableCollection<QuestionOption>()
            {
                new() {Index = 1,DisplayName = LanguageHelper.GetValue("Key_Questionnaire_OneAnswer1"),IsChecked = true},
                new() {Index = 2,DisplayName = LanguageHelper.GetValue("Key_Questionnaire_OneAnswer2")},
                new() {Index = 3,DisplayName = LanguageHelper.GetValue("Key_Questionnaire_OneAnswer3")},
                new() {Index = 4,DisplayName = LanguageHelper.GetValue("Key_Questionnaire_OneAnswer4")},
                new() {Index = 5,DisplayName = LanguageHelper.GetValue("Key_Questionnaire_OneAnswer5")},
                new() {Index = 6,DisplayName = LanguageHelper.GetValue("Key_Questionnaire_OneAnswer6")},
            };

            TwoOptions = new ObservableCollection<QuestionOption>()
            {
                new() {Index = 1,DisplayName = LanguageHelper.GetValue("Key_Questionnaire_TwoAnswer1")},
                new() {Index = 2,DisplayName = LanguageHelper.GetValue("Key_Questionnaire_TwoAnswer2")},
                new() {Index = 3,DisplayName = LanguageHelper.GetValue("Key_Questionnaire_TwoAnswer3")},
                new() {Index = 4,DisplayName = LanguageHelper.GetValue("Key_Questionnaire_TwoAnswer4")},
                new() {Index = 5,DisplayName = LanguageHelper.GetValue("Key_Questionnaire_TwoAnswer5")},
                new() {Index = 6,DisplayName = LanguageHelper.GetValue("Key_Questionnaire_TwoAnswer6")},
                new() {Index = 7,DisplayName = LanguageHelper.GetValue("Key_Questionnaire_TwoAnswer7")},
            };
        }

        [RelayCommand]
        private void OptionChanged()
        {
            // These flags are recomputed only here. Submitting needs at least one checked answer
            // in each question. The last option of each list decides whether its free-text field
            // is shown.
            CanSubmit = OneOptions.Any(x => x.IsChecked) && TwoOptions.Any(x => x.IsChecked);
            ShowOneOther = OneOptions.Last().IsChecked;
            ShowTwoOther = TwoOptions.Last().IsChecked;
        }
        [ObservableProperty] private bool _showOneOther;
        [ObservableProperty] private bool _showTwoOther;

        [RelayCommand]
        private void Submit()
        {
            // Any exception while building or sending the report is swallowed, so the dialog still
            // closes with OK whether or not the event went out.
            try
            {
                // Only the first checked answer of question one is reported. If several are
                // checked, the one earliest in the list wins.
                var optionOne = OneOptions.FirstOrDefault(x => x.IsChecked);
                var oneIndex = optionOne.Index;

                var twoOptions = TwoOptions.Where(x => x.IsChecked).Select(x => x.Index);
                // Checked answers of question two are joined in list order. For example, answers 2
                // and 5 checked give "2,5", and none checked gives an empty string.
                var twoIndex = string.Join(",", twoOptions);

                CustomEventParams customEventParams = new()
                {
                    ["purposeIndex"] = oneIndex,
                    ["purposeMsg"] = OneOtherContent,
                    ["problemIndex"] = twoIndex,
                    ["problemMsg"] = TwoOtherContent,
                    ["hope"] = ThreeContent
                };
                AnalysisReportHelper.SendCustomDic("Questionnaire", customEventParams);
            }
            catch
            {
                // ignored
            }

            RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
        }

        [RelayCommand]
        private void Cancel()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }

        [RelayCommand]
        private void Close()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.None));
        }

        public string Title => "Questionnaire";
        public event Action<IDialogResult> RequestClose;
        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // The flag is set as soon as the dialog opens, so it is stored even if the user
            // cancels or closes without submitting.
            AppManager.Current.DataManager.LocalStore.TrySet("hasFeedback", true);
        }
    }

    public class QuestionOption
    {
        public int Index { get; set; }
        public string DisplayName { get; set; }

        public bool IsChecked { get; set; }
    }

    public class Tag
    {
        public string Title { get; set; }
        public bool IsChecked { get; set; }
    }
}
