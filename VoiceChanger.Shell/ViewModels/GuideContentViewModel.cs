/*
 * Builds a paged, step-by-step guide from the navigation parameter "DataKey". OnNavigatedTo
 * converts the key to a GuideTypeEnum, fills Steps with a fixed list of localized StepModel
 * entries for that guide, and selects the first one. SelectStep is the one place that keeps
 * selection consistent: it sets IsSelected on the matching step only and copies that step into
 * CurrentStep and SeleNum. The left and right commands find the given step by ID and pass its
 * neighbour to SelectStep, and the picture command opens an ImageBrowerControl for a step's image.
 */
using Prism.Regions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Navigation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VoiceChanger.Core.Primitives;
using VoiceChanger.GuiResources.Enum;
using VoiceChanger.Common.Help;
using VoiceChanger.Shell.Converters;
using VoiceChanger.Shell.Views.Dialog;
using Prism.DryIoc;
using System.Windows;

namespace VoiceChanger.Shell.ViewModels
{
	public partial class GuideContentViewModel : NavigationViewModel, INavigationAware
	{
		public readonly IRegionManager _regionManager;

		[ObservableProperty]
		private string _currentDataKey;

		[ObservableProperty]
		private ObservableCollection<StepModel> _steps;

		[ObservableProperty]
		private StepModel _currentStep;

		/// <summary>
		/// Zero-based position of the selected step in Steps, kept in step with CurrentStep by
		/// SelectStep.
		/// </summary>
		[ObservableProperty]
		private int _seleNum = 0;

		public GuideContentViewModel(IRegionManager regionManager)
		{
			this._regionManager = regionManager;
		}

		/// <summary>
		/// Returning true makes Prism reuse this instance for every navigation to the view, so
		/// OnNavigatedTo must reset the guide each time.
		/// </summary>
		public bool IsNavigationTarget(NavigationContext navigationContext)
		{
			return true;
		}

		public void OnNavigatedFrom(NavigationContext navigationContext)
		{
		}

		public void OnNavigatedTo(NavigationContext navigationContext)
		{
			if (navigationContext.Parameters.TryGetValue<string>("DataKey", out string dataKey))
			{
				this.CurrentDataKey = dataKey;
				this.SeleNum = 0;
				if (GuideTypeConverter.TryConvertFromString(dataKey, out GuideTypeEnum guideType))
				{
					// Guides without a step list below show no steps rather than the last guide's.
					this.Steps = new ObservableCollection<StepModel>();
					switch (guideType)
					{
						case GuideTypeEnum.Select:
							break;
						case GuideTypeEnum.Discord:

							// Each entry takes a title, text, ID and picture name, and only the
							// first is built with isSele true.
							this.Steps = new ObservableCollection<StepModel>()
							{
								new StepModel(LanguageHelper.GetValue("key_step1"),LanguageHelper.GetValue("key_Discord_content1"), 0,"discord_0",true),
								new StepModel(LanguageHelper.GetValue("key_step2"),LanguageHelper.GetValue("key_Discord_content2"), 1,"discord_1"),
								new StepModel(LanguageHelper.GetValue("key_step3"),LanguageHelper.GetValue("key_Discord_content3"), 2,"discord_2"),
								new StepModel(LanguageHelper.GetValue("key_step4"),LanguageHelper.GetValue("key_Real_content4"), 63,"real_04"),

							};
							break;
						case GuideTypeEnum.FNF:

							break;
						case GuideTypeEnum.Steamworks:
							this.Steps = new ObservableCollection<StepModel>()
							{
								new StepModel(LanguageHelper.GetValue("key_step1"),LanguageHelper.GetValue("key_Steam_content1"), 20,"steam_01",true),
								new StepModel(LanguageHelper.GetValue("key_step2"),LanguageHelper.GetValue("key_Steam_content2"), 21,"steam_02"),
								new StepModel(LanguageHelper.GetValue("key_step3"),LanguageHelper.GetValue("key_Steam_content3"), 22,"steam_03"),
								new StepModel(LanguageHelper.GetValue("key_step4"),LanguageHelper.GetValue("key_Real_content4"), 23,"real_04"),
							};
							break;
						case GuideTypeEnum.Google:
							this.Steps = new ObservableCollection<StepModel>()
							{
								new StepModel(LanguageHelper.GetValue("key_step1"),LanguageHelper.GetValue("key_Google_content1"),30,"google_01",true),
								new StepModel(LanguageHelper.GetValue("key_step2"),LanguageHelper.GetValue("key_Google_content2"), 31,"google_02"),
								new StepModel(LanguageHelper.GetValue("key_step3"),LanguageHelper.GetValue("key_Real_content4"), 32,"real_04"),
							};

							break;
						case GuideTypeEnum.Windows:
							this.Steps = new ObservableCollection<StepModel>()
							{
								new StepModel(LanguageHelper.GetValue("key_step1"),LanguageHelper.GetValue("key_Windows_content1"), 40,"window_01",true),
								new StepModel(LanguageHelper.GetValue("key_step2"),LanguageHelper.GetValue("key_Windows_content2"), 41,"window_02"),
								new StepModel(LanguageHelper.GetValue("key_step3"),LanguageHelper.GetValue("key_Windows_content3"), 42,"window_03"),
								new StepModel(LanguageHelper.GetValue("key_step4"),LanguageHelper.GetValue("key_Real_content4"), 43,"real_04"),
							};
							break;
						case GuideTypeEnum.TeamSpeak:
							break;
						case GuideTypeEnum.Real:
							this.Steps = new ObservableCollection<StepModel>()
							{
								new StepModel(LanguageHelper.GetValue("key_step1"),LanguageHelper.GetValue("key_Real_content1"), 60,"real_01",true),
								new StepModel(LanguageHelper.GetValue("key_step2"),LanguageHelper.GetValue("key_Real_content2"), 61,"real_02"),
								new StepModel(LanguageHelper.GetValue("key_step3"),LanguageHelper.GetValue("key_Real_content3"), 62,"real_03"),
							};
							break;
						default:
							break;
					}
                    // The first step is passed through SelectStep so that the IsSelected flags,
                    // CurrentStep and SeleNum all agree with it.
                    CurrentStep = this.Steps.FirstOrDefault();
					if (CurrentStep != null)
						SelectStep(this.CurrentStep);
				}
			}
		}

		/// <summary>
		/// Matches by ID rather than by reference, so IDs must be unique within a list; with
		/// duplicate IDs the last match would decide CurrentStep and SeleNum. Example: in the
		/// Steamworks list, passing the entry with ID 22 leaves only index 2 selected and sets
		/// SeleNum to 2.
		/// </summary>
		[RelayCommand]
		private void SelectStep(StepModel stepModel)
		{
			stepModel.IsSelected = true;
			for (int i = 0; i < Steps.Count; i++)
			{
				var step = Steps[i];
				if(step.ID == stepModel.ID)
				{
					step.IsSelected = true;
					CurrentStep = step;
					SeleNum = i;
                }
				else
				{
					step.IsSelected = false;
				}
            }
		}

		/// <summary>
		/// Each call opens a new ImageBrowerControl and loads the step's pack URI, built in
		/// StepModel, into it.
		/// </summary>
		[RelayCommand]
		private async void browerImageAsync(StepModel stepModel)
		{
			var image = new ImageBrowerControl();
			image.LoadImage(stepModel.ImageSource);
			image.Show();
		}
        [RelayCommand]
        private void rightBrower(StepModel stepModel)
        {
			// If the ID is not found, index stays 0 and the move is made as if from the first step.
			// Example: with four steps and the given step at index 2, 4 > 3 holds and index 3 is
			// selected; at index 3, 4 > 4 fails and nothing changes.
			int index = 0;
            for (int i = 0; i < Steps.Count; i++)
            {
                var step = Steps[i];
                if (step.ID == stepModel.ID)
                {
					index = i;
					break;
                }
            }

            if (Steps.Count() > index+1)
            {
				SelectStep(Steps[index + 1]);
				SeleNum = (index + 1);
			}
        }
        [RelayCommand]
        private void leftBrower(StepModel stepModel)
        {
            int index = 0;
            for (int i = 0; i < Steps.Count; i++)
            {
                var step = Steps[i];
                if (step.ID == stepModel.ID)
                {
                    index = i;
                    break;
                }
            }

            // Index 0 has no previous step, so the first step, or a step whose ID is not found,
            // stays where it is; from index 2 this selects index 1.
            if (0 != index)
            {
                SelectStep(Steps[index - 1]);
                SeleNum = ( index - 1);
            }
        }
	}
}
