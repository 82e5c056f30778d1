/*
 * Holds one guide step: its localized title and text, its ID, a selection flag and a pack URI for
 * its picture; GuideContentViewModel matches steps by ID and toggles IsSelected.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Prism.Regions;
using VoiceChanger.Core.Primitives;
using VoiceChanger.Common.Help;

namespace VoiceChanger.Shell.ViewModels
{
    /// <summary>
    /// 教程步骤类
    /// </summary>
    public partial class StepModel : ViewModelBase
    {
        [ObservableProperty]
        private string _title;
        /// <summary>
        /// A plain field, so changing it raises no property notification.
        /// </summary>
        public int ID;
        [ObservableProperty]
        private string _description;
        /// <summary>
        /// 图片
        /// </summary>
        [ObservableProperty]
        private string _imageSource;
        [ObservableProperty]
        private bool _isSelected;

        public StepModel(string title, string description,int IDS, string img = "",bool isSele = false)
        {
            this.Title = title;
            this.Description = description;
            this.IsSelected = isSele;
            this.ID = IDS;
            // For img "steam_01", LangCode "zh" gives .../Images/guide/steam_01.png, and any other
            // code gives steam_01_en.png.
            if (LanguageHelper.LangCode.Equals("zh"))
            {
                this.ImageSource = "pack://application:,,,/VoiceChanger.Shell;component/Images/guide/"+img+".png";
            }
            else
            {
                this.ImageSource = "pack://application:,,,/VoiceChanger.Shell;component/Images/guide/" + img + "_en.png";
            }
        }
    }
}
