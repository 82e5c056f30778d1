/*
 * Floating control panel. Its injected constructor builds a FloatingViewModel from the shared
 * event aggregator, voice changer view model, manager and region manager. Its slider pushes its
 * value to that view model on mouse release.
 */
using System;
using HandyControl.Controls;
using Prism.Events;
using Prism.Regions;
using System.Windows.Controls;
using System.Windows.Input;
using VoiceChanger.Shell.Manage;
using VoiceChanger.Shell.ViewModels;

namespace VoiceChanger.Shell.Views
{
    /// <summary>
    /// FloatingView.xaml 的交互逻辑
    /// </summary>
    public partial class FloatingView : UserControl
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly VoiceChangerViewModel _voiceChangerVm;
        private readonly VoiceChangerManager _voiceChanger;
        public readonly IRegionManager _regionManager;


        public FloatingView(IEventAggregator eventAggregator, VoiceChangerViewModel voiceChangerVm, VoiceChangerManager voiceChangerManager, IRegionManager RegionManager)
        {

            InitializeComponent();
            this._eventAggregator = eventAggregator;
            this._voiceChangerVm = voiceChangerVm;
            this._voiceChanger = voiceChangerManager;
            this._regionManager = RegionManager;
            this.DataContext = new FloatingViewModel(eventAggregator, voiceChangerVm, this._voiceChanger, this._regionManager);
            _voiceChangerVm=voiceChangerVm;
            this._voiceChanger=voiceChangerManager;



        }

        /// <summary>
        /// This constructor sets no DataContext, so the slider handler below does nothing unless
        /// one is assigned elsewhere.
        /// </summary>
        public FloatingView()
        {

            InitializeComponent();
        }

        private void inputVoiceSleider1_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is FloatingViewModel viewModel)
            {
                // Convert.ToInt32 rounds the slider's double half to even: 42.5 becomes 42 and
                // 43.5 becomes 44.
                viewModel.changeVoiceValuAsync(Convert.ToInt32(inputVoiceSleider1.Value));
            }
        }
    }
}
