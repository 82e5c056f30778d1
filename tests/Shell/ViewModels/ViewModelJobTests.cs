/*
 * Drives shell view models through their commands and navigation hooks without a window: guide
 * steps, install readiness, the questionnaire, device presets, the GPU switch and workshop
 * subscription. DialogRecorder answers every dialog at once and records it, and WorkshopStub
 * returns fixed workshop results along with a settable item state. WithTempSettings uses
 * reflection to redirect the AppSettings singleton's file and to snapshot device values and change
 * handlers. It puts all of them back after each test, so tests can share the singleton in any
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using Steamworks.Ugc;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Enums;
using VoiceChanger.Core.Models;
using VoiceChanger.Infrastructure;
using VoiceChanger.Shell.ViewModels;
using VoiceChanger.Shell.ViewModels.Dialog;
using Xunit;

namespace VoiceChanger.Tests.Shell.ViewModels
{
    public class ViewModelJobTests
    {
        /// <summary>Records the dialogs a view model asks for; answers each with the given result.</summary>
        private sealed class DialogRecorder : IDialogService
        {
            /// <summary>
            /// Entries are kept in call order, so a test can assert both the dialog's name and the
            /// message key it was given.
            /// </summary>
            public readonly List<(string Name, IDialogParameters Parameters)> Shown = new List<(string, IDialogParameters)>();
            /// <summary>
            /// Every dialog gets this answer; the default is Cancel.
            /// </summary>
            public ButtonResult Answer = ButtonResult.Cancel;
            public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback) => ShowDialog(name, parameters, callback);
            public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
            {
                Shown.Add((name, parameters));
                // The callback runs before ShowDialog returns, so the view model's reaction
                // finishes inside the command that opened the dialog.
                callback?.Invoke(new DialogResult(Answer));
            }
        }

        /// <summary>A workshop whose calls succeed; a pack's state is read back as State holds it.</summary>
        private sealed class WorkshopStub : ISteamWorkshopService
        {
            /// <summary>
            /// GetItemStateAsync returns this field as it is, including null, which a test uses to
            /// model a reload that finds nothing.
            /// </summary>
            public WorkshopVoicePack State;
            public Task<WorkshopQueryResult> QueryItemsAsync(uint page = 1, Query? query = null) => Task.FromResult(new WorkshopQueryResult());
            public Task<bool> SubscribeItemAsync(ulong itemId) => Task.FromResult(true);
            public Task<bool> UnsubscribeItemAsync(ulong itemId) => Task.FromResult(true);
            public Task<bool> DownloadAsync(ulong itemId, Action<float> progress = null, int milisecondsUpdateDelay = 60, CancellationToken ct = default) => Task.FromResult(true);
            public Task<WorkshopVoicePack> GetItemStateAsync(ulong itemId) => Task.FromResult(State);
            public Task<ulong> PublishItemAsync(VoicePackSubmission submission, ulong itemIdToUpdate = 0, IProgress<float> progress = null) => Task.FromResult(0UL);
        }

        // The shared settings are pointed at a temp file, so no test writes the user's settings;
        // handlers a view model adds to DeviceSettings.SettingChanged are dropped afterwards.
        private static void WithTempSettings(Action<AppSettings> test)
        {
            // Both private members are found by name. If either is renamed, GetField returns null
            // and the GetValue calls below throw NullReferenceException.
            var field = typeof(AppSettings).GetField("_settingsFile", BindingFlags.NonPublic | BindingFlags.Instance);
            // SettingChanged is read through the event's backing delegate field, so the whole
            // handler list can be saved and written back.
            var changed = typeof(DeviceSettings).GetField("SettingChanged", BindingFlags.NonPublic | BindingFlags.Instance);
            var settings = AppSettings.Instance;
            var original = field.GetValue(settings);
            var file = Path.GetTempFileName();
            field.SetValue(settings, file);
            var device = settings.DeviceSettings;
            // Delegates are immutable, so handlers added later form a new delegate and this
            // snapshot stays as it was.
            var handlers = changed.GetValue(device);
            // All four device values are saved because tests change them both through view models
            // and by direct assignment.
            var (input, output, noise, infer) = (device.InputDevice, device.OutputDevice, device.EnableNoise, device.AiInferType);
            try { test(settings); }
            finally
            {
                // Writing the saved delegate back drops any handler the test's view models
                // subscribed.
                changed.SetValue(device, handlers);
                (device.InputDevice, device.OutputDevice, device.EnableNoise, device.AiInferType) = (input, output, noise, infer);
                field.SetValue(settings, original);
                // Path.GetTempFileName has already created the file, so it is removed here whether
                // or not the test wrote to it.
                File.Delete(file);
            }
        }

        [Fact]
        public void EachGuideMenuOpensItsSteps()
        {
            var guide = new UserGuideViewModel(null);
            // An empty menu list would let the loop pass without checking anything.
            Assert.NotEmpty(guide.ToolbarMenus);
            foreach (var menu in guide.ToolbarMenus)
            {
                // The parameter UserGuideViewModel.Navigate hands to the guide region.
                var parameters = new NavigationParameters { { "DataKey", menu.GuideType.ToString() } };
                var content = new GuideContentViewModel(null);
                // The navigation context is built by hand from the menu's CommandParameter as a
                // relative URI, carrying the same DataKey the guide view model would send.
                content.OnNavigatedTo(new NavigationContext(null, new Uri(menu.CommandParameter, UriKind.Relative), parameters));

                Assert.NotEmpty(content.Steps);
                // After navigation the first step is the current one.
                Assert.Same(content.Steps[0], content.CurrentStep);
                content.SelectStepCommand.Execute(content.Steps.Last());
                // SeleNum is the zero-based index of the selected step, and selecting one clears
                // every other step's selection.
                Assert.Equal(content.Steps.Count - 1, content.SeleNum);
                Assert.Single(content.Steps, s => s.IsSelected);

                // A guide with no step list (FNF) shows none, not the steps of the one before.
                content.OnNavigatedTo(new NavigationContext(null, new Uri(menu.CommandParameter, UriKind.Relative), new NavigationParameters { { "DataKey", "FNF" } }));
                Assert.Empty(content.Steps);
                // CurrentStep is cleared along with the step list.
                Assert.Null(content.CurrentStep);
            }
        }

        [Fact]
        public void InstallDialogIsReadyWhenTheUnpackSucceedsAfterAFailedOne()
        {
            var vm = new InstallCoreViewModel();
            // The private progress handler takes a percentage and a success flag; it is invoked
            // directly to act out two reports.
            var report = typeof(InstallCoreViewModel).GetMethod("ConfigDownHelp_BaseOnnxProgressAction", BindingFlags.NonPublic | BindingFlags.Instance);
            var ready = typeof(InstallCoreViewModel).GetField("_vecDownloadReady", BindingFlags.NonPublic | BindingFlags.Instance);
            report.Invoke(vm, new object[] { 100, false });
            // A failed report at 100 percent leaves the download not ready.
            Assert.False((bool)ready.GetValue(vm));
            report.Invoke(vm, new object[] { 100, true });
            // A later successful report at 100 sets it ready, so the earlier failure is not
            // latched.
            Assert.True((bool)ready.GetValue(vm));
        }

        [Fact]
        public void QuestionnaireNeedsAnAnswerToBothQuestions()
        {
            var vm = new QuestionnaireViewModel();
            IDialogResult closed = null;
            vm.RequestClose += r => closed = r;

            vm.OptionChangedCommand.Execute(null);
            // With no option checked, submitting stays disabled.
            Assert.False(vm.CanSubmit);

            vm.TwoOptions.Last().IsChecked = true;
            vm.OptionChangedCommand.Execute(null);
            Assert.True(vm.CanSubmit);
            // Checking the last option of the second question also turns on ShowTwoOther.
            Assert.True(vm.ShowTwoOther);

            vm.SubmitCommand.Execute(null);
            // Submitting closes the dialog through RequestClose with OK.
            Assert.Equal(ButtonResult.OK, closed.Result);
        }

        [Fact]
        public void DevicePresetSavesTheChosenDevices()
        {
            WithTempSettings(settings =>
            {
                var vm = new DevicePresetViewModel(null, new EventAggregator());
                IDialogResult closed = null;
                vm.RequestClose += r => closed = r;

                // Going back to the first page needs both devices chosen.
                vm.GotoSecondPageCommand.Execute(null);
                vm.GotoFirstPageCommand.Execute(null);
                // No devices have been chosen, so FirstPage stays false.
                Assert.False(vm.FirstPage);

                vm.InputDevice = new AudioDeviceInfo { Name = "Mic", MMDeviceID = "{mic}" };
                vm.OutputDevice = new AudioDeviceInfo { Name = "Speaker", MMDeviceID = "{spk}" };
                vm.EnableNoise = true;
                // Saving copies the chosen devices and the noise flag into the shared
                // DeviceSettings and closes the dialog.
                vm.SaveCommand.Execute(null);

                // Devices are compared by MMDeviceID, the value stored for each device.
                Assert.Equal("{mic}", settings.DeviceSettings.InputDevice.MMDeviceID);
                Assert.Equal("{spk}", settings.DeviceSettings.OutputDevice.MMDeviceID);
                Assert.True(settings.DeviceSettings.EnableNoise);
                Assert.Equal(ButtonResult.OK, closed.Result);
            });
        }

        [Fact]
        public void GpuInferenceNeedsTheOwnedCudaAddOn()
        {
            WithTempSettings(settings =>
            {
                var dialogs = new DialogRecorder();
                var vm = new SettingsViewModel(new EventAggregator(), null, dialogs, null, new SteamPlatformService(null));
                // The test starts from CPU inference so that a refused switch can be seen to leave
                // it unchanged.
                settings.DeviceSettings.AiInferType = AiInferType.Cpu;

                // The Steam stand-in owns no add-on, so switching GPU on is refused with the tips dialog.
                vm.EnableGpu = true;
                vm.ToggleGpuSwitchCommand.Execute(null);
                // The refusal resets EnableGpu to false and shows one dialog, which DialogRecorder
                // answers with Cancel.
                Assert.False(vm.EnableGpu);
                Assert.Equal(AiInferType.Cpu, settings.DeviceSettings.AiInferType);
                Assert.Equal("MessageTipsView", dialogs.Shown.Single().Name);
                Assert.Equal("Key_HasGpuNoDlcTips", dialogs.Shown.Single().Parameters.GetValue<string>("Key_Message"));

                settings.DeviceSettings.AiInferType = AiInferType.CUDA;
                vm.EnableGpu = false;
                vm.ToggleGpuSwitchCommand.Execute(null);
                // Switching off from CUDA returns inference to CPU, with no ownership check
                // standing in the way.
                Assert.Equal(AiInferType.Cpu, settings.DeviceSettings.AiInferType);
            });
        }

        [Fact]
        public async Task WorkshopButtonFollowsTheSubscription()
        {
            var steam = new WorkshopStub();
            var item = new WorkshopItemViewModel(new WorkshopVoicePack { Id = 7 }, steam);
            var raised = new List<string>();
            // Property names are collected to prove that the button text is announced, not only
            // changed.
            item.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // A reload finds the pack subscribed, e.g. from the Steam client: the button is told.
            steam.State = new WorkshopVoicePack { Id = 7, IsSubscribed = true };
            await item.LoadDetailsAsync();
            Assert.Contains(nameof(item.SubscriptionButtonText), raised);
            // This is the button text for a subscribed pack.
            Assert.Equal("取消订阅", item.SubscriptionButtonText);

            // The unsubscribe succeeds but the reload brings nothing back.
            steam.State = null;
            // The pack is subscribed, so the toggle unsubscribes. The stub reports success, and
            // the following reload returns null.
            await item.ToggleSubscriptionCommand.ExecuteAsync(null);
            // A reload that returns nothing still leaves the button showing the unsubscribed text
            // rather than the old state.
            Assert.Equal("订阅", item.SubscriptionButtonText);
        }
    }
}
