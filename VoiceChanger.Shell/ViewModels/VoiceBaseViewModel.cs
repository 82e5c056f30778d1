/*
 * Shared base view model for the voice screens. It decides whether a voice item can be used at
 * once or must first be fetched or unpacked, and it runs the downloads in one of three ways: the
 * in-process OSS download queue, a direct awaited OSS download, or the external VoiceChanger.Down
 * helper process. All model paths end the same way: copy the finished zip into
 * OnnxTempCopyDownloadPath, then call the virtual hooks DownLoadOverToSelectItem or OnlyDownOnnx
 * for derived screens. It also runs the per-item hotkey text boxes, turning
 * ShortManageHelp.IsCanShort off while a box is being edited and back on once a combination is
 * saved or focus leaves. Free-trial rules decide which items are marked active.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torlavex.AppBase;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Contexts;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using VoiceChanger.Common;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Enums;
using VoiceChanger.Core.Models;
using VoiceChanger.Core.Primitives;
using VoiceChanger.Core.Shortcut;
using VoiceChanger.Infrastructure.Utils;
using VoiceChanger.Shell.Help;
using VoiceChanger.Shell.Manage;
using VoiceChanger.Shell.Tools;
using VoiceChanger.Zip.SevenZipWarpper;
using Application = System.Windows.Application;

namespace VoiceChanger.Shell.ViewModels
{
    /// <summary>
    /// UI相关基类
    /// </summary>
    public partial class VoiceBaseViewModel : NavigationViewModel
    {
        /// <summary>
        /// The three services are set once in the constructor and never replaced; _hookService is
        /// handed to every item passed through the Bind methods.
        /// </summary>
        protected readonly IAppConfigProvider _appConfigProvider;
        protected readonly IEventAggregator _eventAggregator;
        protected readonly GlobalKeyboardHookService _hookService;
        /// <summary>
        /// Caret brush a hotkey box had before HideCaretAndLoseFocus made it transparent. It is
        /// captured only while still null, so the transparent brush is never saved over it;
        /// RestoreCaretOnFocus and PreviewMouseDown put it back.
        /// </summary>
        protected Brush _originalCaretBrush;
        /// <summary>
        /// Not assigned in this class. The Bind methods copy whatever it holds at call time into
        /// each item, so it must be set before binding; items bound earlier keep the old value.
        /// </summary>
        protected Func<VoiceItem, Task> _selectItemHandler;
        /// <summary>
        /// Case-insensitive set used to test each '+'-separated part of a combination string, so
        /// "ctrl+SHIFT" counts as modifiers only. "Win" and "Windows" are listed even though
        /// GetActualCharacter never produces them.
        /// </summary>
        private static readonly HashSet<string> ModifierKeyNames = new(StringComparer.OrdinalIgnoreCase)
        {
            "Ctrl", "Shift", "Alt", "Win", "Windows"
        };

        public VoiceItem LastRecentlyItem { get; set; }

        /// <summary>
        /// Always false; no other platform value is returned here.
        /// </summary>
        public bool IsSteamPlatform { get { return false; } }

        /// <summary>
        /// The helper-process progress listener in OpenExeToDown looks items up here by Id. An item
        /// missing from this list gets no progress updates from that path, even while it is
        /// downloading.
        /// </summary>
        public List<VoiceItem> TotalContentList = new List<VoiceItem>();
        public bool IsInitiative = true;
        public bool IsFirstEnter = true;
        public bool HasSetLastRecentlySele = false;

        public bool IsCanHandle { get; set; } = true;

        public bool IsNoPlayCurrentMusice { get;  set; } = false;

        public ObservableCollection<VoiceItem> ResultItemList = new ObservableCollection<VoiceItem>();
        /// <summary>
        /// 当前显示的Item集合
        /// </summary>
        public ObservableCollection<VoiceItem> UIItemList = new ObservableCollection<VoiceItem>();

        // 添加分页相关属性
        public int _pageSize = 22; // 每次加载的数量（可根据视窗高度动态计算）
        public int _currentPage = 1;
        public int _totalPages = 1;
        public bool IsLoading { get; set; } = false;
        public bool _hasMoreData = true;
        /// <summary>
        /// The toolkit generates an observable IsLoadingMore property from this field.
        /// </summary>
        [ObservableProperty]
        private bool _isLoadingMore = false;
        /// <summary>
        /// The generated SelectCategoryMenus property is what CategorySelected walks to keep
        /// exactly one group selected.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<SortGroup> _selectCategoryMenus = new ObservableCollection<SortGroup>();
        /// <summary>
        /// Starts as an empty VoiceItem rather than null.
        /// </summary>
        public VoiceItem CurrentSeleItem = new VoiceItem();

        /// <summary>
        /// 标记是否下载取消
        /// </summary>
        private bool _isDownloadCancelled = false;
        /// <summary>
        /// CancelDownload acts on this source only when it has been set and has not yet been
        /// cancelled.
        /// </summary>
        private CancellationTokenSource _downloadCts;

        //获取下载文件路径和下载链接
        private string _getDownlaodDataUrl = "https://downloads.example/pull/record/getAliDownloadInfo";


        #region 构造方法

        /// <summary>
        /// Public, so App's hotkey handler can resolve it from the container; it just stores the
        /// injected services.
        /// </summary>
        public VoiceBaseViewModel(IEventAggregator eventAggregator, GlobalKeyboardHookService hookService, IAppConfigProvider appConfigProvider)
        {
            _eventAggregator = eventAggregator;
            _hookService = hookService;
            _appConfigProvider = appConfigProvider;
        }
        /// <summary>
        /// Backs the generated CategorySelectedCommand. Groups are compared by Id, so the group
        /// whose Id matches becomes the only selected one; a null argument leaves every flag as it
        /// was.
        /// </summary>
        [RelayCommand]
        private void CategorySelected(SortGroup selectedGroup)
        {
            if (selectedGroup != null)
            {
                foreach (var s in SelectCategoryMenus)
                {
                    if (s.Id.Equals(selectedGroup.Id))
                    {
                        s.IsSelected = true;
                    }
                    else
                        s.IsSelected = false;
                }
            }
        }
        #endregion

        #region 处理数字热键
        /// <summary>
        /// Wires each item's select handler and hook service. It must run again for items added
        /// later, and again after _selectItemHandler changes, because the values are copied in at
        /// this moment.
        /// </summary>
        public void BindVoiceItemCommands(ObservableCollection<VoiceItem> totalItemMenus)
        {
            foreach (var item in totalItemMenus)
            {
                item.ExecuteSelectCommand = _selectItemHandler;
                item.InjectHookService(_hookService);
            }
        }

        /// <summary>
        /// Same wiring as BindVoiceItemCommands, for a plain List of the user's own items.
        /// </summary>
        public void BindMineVoiceItemCommands(List<VoiceItem> MineList)
        {
            foreach (var item in MineList)
            {
                item.ExecuteSelectCommand = _selectItemHandler;
                item.InjectHookService(_hookService);
            }
        }
        /// <summary>
        /// Voices whose model archive is downloaded and unpacked into the model folder: the
        /// real-time models and the models of the recording and file pages.
        /// </summary>
        private static bool IsModelVoice(VoiceItem voiceItem) =>
            voiceItem.VoiceType is VoiceType.ModelChange or VoiceType.AIModel or VoiceType.AIHelloWorld;

        /// <summary>
        /// Returns true only when the item can be used now. A model needs its extracted model file;
        /// an audio effect needs its VideoPath file; every other type is always usable. When false
        /// is returned, a download or extraction has been started and selection happens later
        /// through DownLoadOverToSelectItem.
        /// </summary>
        public bool IsCanSele(VoiceItem voiceItem)
        {
            if (IsModelVoice(voiceItem))
            {
                // Going by how the results are tested, an empty string from these lookups means
                // that file is not on disk; a non-empty one is its path.
                string ExistFileName = PathUtils.IsNeedToDown(voiceItem.RealFileName);
                string TempPath = PathUtils.IsNeedToDownZip(voiceItem.FileName);
                if (string.IsNullOrEmpty(ExistFileName) && string.IsNullOrEmpty(TempPath))
                {
                    // Neither the model nor its zip exists, so the fetch is handed to the helper
                    // process; the caller must not select the item yet.
                    OpenExeToDown(voiceItem);
                    return false;
                }
                else
                {
                    // The zip is downloaded but not unpacked yet. It is extracted asynchronously
                    // into the model folder and the method returns false straight away; the item
                    // is selected from the completion callback.
                    if (!string.IsNullOrEmpty(TempPath) && string.IsNullOrEmpty(ExistFileName))
                    {
                        bool isContinue = true;
                        string extractPath = PathUtils.CreateFileDirectoryIfNeed(ConsTrans.VoiceOnnxDirctName);
                        var archiveFile = new ArchiveFile
                        {
                            FilePath = TempPath,
                        };
                        SevenZip.TryDecompress(archiveFile, extractPath, (info) =>
                        {

                        }, (error) =>
                        {

                        }, () =>
                        {
                            return isContinue;
                        }, (issuccecc) =>
                        {
                            if (issuccecc)
                            {
                                try
                                {
                                    // The archive entry is named after RecordFileName, not
                                    // RealFileName. For example, RecordFileName "voice1.wav" means
                                    // "voice1.onnx" is looked for and then renamed to
                                    // RealFileName. If that entry is missing, nothing is renamed,
                                    // the zip is kept and the item is not selected.
                                    string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(voiceItem.RecordFileName);
                                    string sourcePath = Path.Combine(extractPath, fileNameWithoutExtension + ".onnx");
                                    if (File.Exists(sourcePath))
                                    {
                                        string Newtarget = Path.Combine(extractPath, voiceItem.RealFileName);
                                        // File.Move throws if the target already exists. The catch
                                        // below then swallows it, so the zip is not deleted and
                                        // the item is not selected.
                                        File.Move(sourcePath, Newtarget);
                                        File.Delete(TempPath);
                                        // A second copy of the zip, named RealFileName plus
                                        // ".zip", may sit in the temp folder; it is removed as
                                        // well once the model is in place.
                                        string tempZipPath = Path.Combine(PathUtils.CreateFileDirectoryIfNeed(ConsTrans.VoiceOnnxTempDirctName), voiceItem.RealFileName + ".zip");
                                        if (File.Exists(tempZipPath))
                                        {
                                            File.Delete(tempZipPath);
                                        }
                                        DownLoadOverToSelectItem(voiceItem);
                                    }
                                }
                                catch (Exception ex)
                                {

                                }
                            }
                        });
                        return false;
                    }
                    // The model file exists, whether or not a zip is also present, so the item can
                    // be selected now.
                    return true;
                }

            }
            else if (voiceItem.VoiceType == VoiceType.AudioEffect)
            {
                // For audio effects, the file that must exist is the one named by VideoPath.
                string effVideoPath = PathUtils.IsNeedToDown(voiceItem.VideoPath);
                if (string.IsNullOrEmpty(effVideoPath))
                {
                    DownLoadResource(voiceItem);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Extracts a model zip that is already downloaded without selecting the item afterwards,
        /// and reports begin, success and failure analytics events. It does nothing unless the item
        /// is a model whose zip exists and whose model file does not.
        /// </summary>
        public void UnCompassZipFile(VoiceItem voiceItem)
        {
            AnalysisReport.AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Compass_event, voiceItem.VoiceType.ToString(), ConsTrans.event_state_begin, voiceItem.Id);
            if (IsModelVoice(voiceItem))
            {
              
                string ExistFileName = PathUtils.IsNeedToDown(voiceItem.RealFileName);
                string TempPath = PathUtils.IsNeedToDownZip(voiceItem.FileName);
               
                if (!string.IsNullOrEmpty(TempPath) && string.IsNullOrEmpty(ExistFileName))
                {
                    bool isContinue = true;
                    string extractPath = PathUtils.CreateFileDirectoryIfNeed(ConsTrans.VoiceOnnxDirctName);
                    var archiveFile = new ArchiveFile
                    {
                        FilePath = TempPath,
                    };
                    SevenZip.TryDecompress(archiveFile, extractPath, (info) =>
                    {

                    }, (error) =>
                    {

                    }, () =>
                    {
                        return isContinue;
                    }, (issuccecc) =>
                    {
                        if (issuccecc)
                        {
                            try
                            {
                                // The success event is sent as soon as extraction reports success,
                                // before the rename. If the rename then throws, a failure event
                                // follows, so one extraction can report both.
                                AnalysisReport.AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Compass_event, voiceItem.VoiceType.ToString(), ConsTrans.event_state_succ, voiceItem.Id);
                                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(voiceItem.RecordFileName);
                                string sourcePath = Path.Combine(extractPath, fileNameWithoutExtension + ".onnx");
                                if (File.Exists(sourcePath))
                                {
                                    string Newtarget = Path.Combine(extractPath, voiceItem.RealFileName);
                                    File.Move(sourcePath, Newtarget);
                                    File.Delete(TempPath);
                                    string tempZipPath = Path.Combine(PathUtils.CreateFileDirectoryIfNeed(ConsTrans.VoiceOnnxTempDirctName), voiceItem.RealFileName + ".zip");
                                    if (File.Exists(tempZipPath))
                                    {
                                        File.Delete(tempZipPath);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                AnalysisReport.AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Compass_event, voiceItem.VoiceType.ToString(), ConsTrans.event_state_fail, voiceItem.Id);
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Same decisions as IsCanSele but with no return value. A missing model is fetched through
        /// the in-process queue (NewDownLoadResource) instead of the helper process; an existing
        /// zip is extracted and the item selected afterwards.
        /// </summary>
        public void RealModelDown(VoiceItem voiceItem)
        {
            if (IsModelVoice(voiceItem))
            {
                string ExistFileName = PathUtils.IsNeedToDown(voiceItem.RealFileName);
                string TempPath = PathUtils.IsNeedToDownZip(voiceItem.FileName);
                if (string.IsNullOrEmpty(ExistFileName) && string.IsNullOrEmpty(TempPath))
                {
                    NewDownLoadResource(voiceItem);
                }
                else
                {
                    if (!string.IsNullOrEmpty(TempPath) && string.IsNullOrEmpty(ExistFileName))
                    {
                        bool isContinue = true;
                        string extractPath = PathUtils.CreateFileDirectoryIfNeed(ConsTrans.VoiceOnnxDirctName);
                        var archiveFile = new ArchiveFile
                        {
                            FilePath = TempPath,
                        };
                        SevenZip.TryDecompress(archiveFile, extractPath, (info) =>
                        {

                        }, (error) =>
                        {

                        }, () =>
                        {
                            return isContinue;
                        }, (issuccecc) =>
                        {
                            if (issuccecc)
                            {
                                try
                                {
                                    string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(voiceItem.RecordFileName);
                                    string sourcePath = Path.Combine(extractPath, fileNameWithoutExtension + ".onnx");
                                    if (File.Exists(sourcePath))
                                    {
                                        string Newtarget = Path.Combine(extractPath, voiceItem.RealFileName);
                                        File.Move(sourcePath, Newtarget);
                                        File.Delete(TempPath);
                                        string tempZipPath = Path.Combine(PathUtils.CreateFileDirectoryIfNeed(ConsTrans.VoiceOnnxTempDirctName), voiceItem.RealFileName + ".zip");
                                        if (File.Exists(tempZipPath))
                                        {
                                            File.Delete(tempZipPath);
                                        }
                                        DownLoadOverToSelectItem(voiceItem);
                                    }
                                }
                                catch (Exception ex)
                                {

                                }
                            }
                        });
                    }
                }
            }
            else if (voiceItem.VoiceType == VoiceType.AudioEffect)
            {
                string effVideoPath = PathUtils.IsNeedToDown(voiceItem.VideoPath);
                if (string.IsNullOrEmpty(effVideoPath))
                {
                    DownLoadResource(voiceItem);
                }
            }
        }



        /// <summary>
        /// Queues a model download on the shared OSS download manager. Only model voices are
        /// handled: for any other type the method returns without doing anything, and the type
        /// parameter is not read. The DownStatue check stops a second download of an item that is
        /// already preparing or downloading.
        /// </summary>
        public void NewDownLoadResource(VoiceItem selectedItem, VoiceType type = VoiceType.AudioEffect, bool OnlyDown = false)
        {
            //正在下载
          
            if (selectedItem.DownStatue != DownStatue.Normal)
                return;
            try
            {
                if (IsModelVoice(selectedItem))
                {
                    selectedItem.DownStatue = DownStatue.Presening;
                    //下载过的文件路径
                    string tempZip = Path.Combine(VoiceOssHelp.OnnxTempDownloadPath, selectedItem.FileName);
                    if (File.Exists(tempZip))
                    {
                        File.Delete(tempZip);
                    }
                    AnalysisReport.AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Download_event, selectedItem.VoiceType.ToString(), ConsTrans.event_state_begin, selectedItem.Id);

                    string osskey = selectedItem.FileName;
                    // Key derivation example: FileName "Temp/abc.zip" gives the OSS key
                    // "Onnx/Temp/abc.zip" and the local name "Onnx/abc.zip". Replace removes every
                    // "Temp/" in the key, not only the first.
                    string ossKey_result = "Onnx/" + osskey;
                    string ossKey_name = ossKey_result.Replace("Temp/", "");
                    string localFilePath = Path.Combine(VoiceOssHelp.OnnxTempDownloadPath, ossKey_name);
                    string modelDirName = string.Empty;
                    if (ossKey_name.ToLower().Contains(".zip"))
                    {
                        string extension = Path.GetExtension(ossKey_name.ToLower());
                        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(ossKey_name.ToLower());
                        string obfuscatedFileName = AlphaNumericObfuscator.Obfuscate(fileNameWithoutExtension);
                        localFilePath = Path.Combine(VoiceOssHelp.OnnxTempDownloadPath, obfuscatedFileName + extension);
                    }
                    modelDirName = localFilePath + ".tmp";


                    //确保文件夹存在
                    var filePath = Path.GetDirectoryName(localFilePath);
                    // The manager writes to localFilePath, so its folder must exist before the
                    // download is queued.
                    if (!Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                    }
                    // Captured by the progress closure and shared by every callback of this one
                    // download; it only grows.
                    int counts = 0;
                    Down.OssExeDownloadManager.Instance.EnqueueDownload(ossKey_result, localFilePath, Down.ExeDownloadPriority.Normal, (progress) =>
                    {
                        selectedItem.DownStatue = DownStatue.Downloading;
                        var CurrentPro = progress.Progress;
                        // Repeats of the same whole percent are skipped, so the display logic
                        // below runs at most once per percent step.
                        if (selectedItem.DownloadProgress == CurrentPro)
                            return;
                        // A progress of zero or less puts the status back to Normal. This also
                        // reopens the guard at the top, so the item can be queued again.
                        if (CurrentPro <= 0)
                        {
                            selectedItem.DownStatue = DownStatue.Normal;
                        }
                        else
                        {
                            selectedItem.DownloadProgress = CurrentPro;
                            // Display curve: ShowProgress runs three times faster for the first
                            // 10%. For example, 5% shows 15 and 10% shows 30. From 11% to 29% it
                            // creeps up from 30 by 0.001 per update, and from 30% on it follows
                            // the real percent once that reaches the shown value. DownloadProgress
                            // always holds the real percent.
                            var ShowPro = CurrentPro * 3;

                            if (CurrentPro < 30)
                            {
                                if (ShowPro <= 30)
                                {
                                    selectedItem.ShowProgress = ShowPro;
                                }
                                else
                                {
                                    selectedItem.ShowProgress = ShowPro;
                                    counts = counts + 1;
                                    var count = 30 + counts * 0.001;
                                    if (count < 50)
                                    {
                                        selectedItem.ShowProgress = count;
                                    }                                 
                                }
                            }
                            else
                            {
                                if (CurrentPro >= selectedItem.ShowProgress)
                                {
                                    selectedItem.ShowProgress = CurrentPro;
                                }                                
                            }
                            

                            // At 100%, the zip is found again by its mapped name and copied into
                            // OnnxTempCopyDownloadPath. FileName and VideoPath are then pointed at
                            // the copy before the hook runs, so later code reading FileName gets
                            // that full path rather than the OSS-relative name.
                            if (selectedItem.DownloadProgress >= 100)
                            {
                                selectedItem.DownStatue = DownStatue.Normal;
                                AnalysisReport.AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Download_event, selectedItem.VoiceType.ToString(), ConsTrans.event_state_succ, selectedItem.Id);
                                string extension = Path.GetExtension(selectedItem.FileName.ToLower());
                                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(selectedItem.FileName.ToLower());
                                string result = AlphaNumericObfuscator.Obfuscate(fileNameWithoutExtension);
                                string videoPathResult = PathUtils.IsNeedToDownZip(result + extension);
                                string filePath = PathUtils.CopyToTempFolder(videoPathResult, VoiceOssHelp.OnnxTempCopyDownloadPath);
                                selectedItem.FileName = filePath;
                                selectedItem.VideoPath = filePath;
                                // OnlyDown picks the hook: OnlyDownOnnx stores the model without
                                // selecting it, DownLoadOverToSelectItem selects it.
                                if (OnlyDown)
                                {
                                    OnlyDownOnnx(selectedItem);
                                }
                                else
                                {
                                    DownLoadOverToSelectItem(selectedItem);
                                }
                            }
                        }
                    }, true);
                }
            }
            catch (Exception ex)
            {
                // Any failure while preparing or queueing resets the status so the guard at the
                // top allows another try.
                selectedItem.DownStatue = DownStatue.Normal;
            }
        }

        /// <summary>
        /// 下载资源文件
        /// </summary>
        public void DownLoadResource(VoiceItem selectedItem, VoiceType type = VoiceType.AudioEffect, bool OnlyDown = false)
        {
            if (selectedItem.DownStatue != DownStatue.Normal)
                return;
            Task.Run(async () =>
            {

                try
                {
                    if (IsModelVoice(selectedItem))
                    {
                        selectedItem.DownStatue = DownStatue.Presening;
                        //下载过的文件路径
                        string tempZip = Path.Combine(VoiceOssHelp.OnnxTempDownloadPath, selectedItem.FileName);
                        if (File.Exists(tempZip))
                        {
                            File.Delete(tempZip);
                        }
                        string osskey = selectedItem.FileName;
                        AnalysisReport.AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Download_event, selectedItem.VoiceType.ToString(), ConsTrans.event_state_begin, selectedItem.Id);
                        int counts = 0;
                        int lastPro = 0;
                        await VoiceOssHelp.DownloadOnnxFileWithProgressAsync("Onnx/" + osskey, (progress) =>
                        {
                            selectedItem.DownStatue = DownStatue.Downloading;
                            // Duplicate percents are dropped before anything is queued to the
                            // dispatcher, which keeps UI work to one call per percent step.
                            int CurrentPro = progress.PercentDone;
                            lastPro = CurrentPro;
                            if (selectedItem.DownloadProgress == CurrentPro)
                                return;
                            // The progress callback may arrive on a worker thread, so the bound
                            // item properties are updated on the UI thread.
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (CurrentPro <= 0)
                                {
                                    selectedItem.DownStatue = DownStatue.Normal;
                                }
                                else
                                {
                                    selectedItem.DownloadProgress = CurrentPro;
                                    var ShowPro = CurrentPro * 3;

                                    // Same display curve as in NewDownLoadResource: three times
                                    // real speed up to 10%, a slow creep above 30 until real
                                    // progress reaches 30%, then the real percent.
                                    if (CurrentPro < 30)
                                    {
                                        if (ShowPro <= 30)
                                        {
                                            selectedItem.ShowProgress = ShowPro;
                                        }
                                        else
                                        {
                                            selectedItem.ShowProgress = ShowPro;
                                            counts = counts + 1;
                                            var count = 30 + counts * 0.001;
                                            if(count < 50)
                                            {
                                                selectedItem.ShowProgress = count;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (CurrentPro >= selectedItem.ShowProgress)
                                        {
                                            selectedItem.ShowProgress = CurrentPro;
                                        }
                                        
                                    }
                                }
                            }));
                        });

                        // Completion is checked once, after the awaited download returns, using
                        // the last percent the download reported, which the dispatched updates
                        // may not have written yet. Copying to the temp-copy folder and calling
                        // the hook then happen on this worker thread.
                        if (lastPro >= 100)
                        {
                            selectedItem.DownStatue = DownStatue.Normal;
                            AnalysisReport.AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Download_event, selectedItem.VoiceType.ToString(), ConsTrans.event_state_succ, selectedItem.Id);

                            string extension = Path.GetExtension(selectedItem.FileName.ToLower());
                            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(selectedItem.FileName.ToLower());
                            string result = AlphaNumericObfuscator.Obfuscate(fileNameWithoutExtension);
                            string videoPathResult = PathUtils.IsNeedToDownZip(result + extension);
                            string filePath = PathUtils.CopyToTempFolder(videoPathResult, VoiceOssHelp.OnnxTempCopyDownloadPath);
                            selectedItem.FileName = filePath;
                            selectedItem.VideoPath = filePath;
                            if (OnlyDown)
                            {
                                OnlyDownOnnx(selectedItem);
                            }
                            else
                            {
                                DownLoadOverToSelectItem(selectedItem);
                            }
                        }

                    }
                    else if (selectedItem.VoiceType == VoiceType.AudioEffect)
                    {
                        // For effects, the status stays Normal throughout, so only
                        // DownloadProgress shows activity and the guard above does not block a
                        // second call.
                        selectedItem.DownStatue = DownStatue.Normal;
                        AnalysisReport.AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Download_event, selectedItem.VoiceType.ToString(), ConsTrans.event_state_begin, selectedItem.Id);
                        string osskey = "SoundEffect/" + selectedItem.FileName;
                        await VoiceOssHelp.DownloadFileWithProgressAsync(osskey, (key, downloaded, total, isFail) =>
                        {
                            // A total of zero, for example before the size is known, is skipped to
                            // avoid dividing by zero. For example, 512 of 2048 bytes gives 25.
                            if (total > 0)
                            {
                                var progress = (double)downloaded / total * 100;
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    selectedItem.DownloadProgress = progress;
                                    if (selectedItem.DownloadProgress >= 100)
                                    {
                                        selectedItem.DownStatue = DownStatue.Normal;
                                        AnalysisReport.AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Download_event, selectedItem.VoiceType.ToString(), ConsTrans.event_state_succ, selectedItem.Id);
                                        DownLoadOverToSelectItem(selectedItem);
                                    }
                                }));
                            }
                        });

                    }
                }
                catch (Exception ex)
                {
                    selectedItem.DownStatue = DownStatue.Normal;
                }

            });

        }



        //取消下载
        public void CancelDownload()
        {
            // Sets the cancelled flag before signalling, so anything that sees the token cancelled
            // also finds the flag set.
            if (_downloadCts != null && !_downloadCts.IsCancellationRequested)
            {
                _isDownloadCancelled = true;
                _downloadCts.Cancel();
            }
        }
        /// <summary>
        /// Extension points run by the download and extraction completion code in this class: the
        /// first when the item should be selected, the second when the model was only to be stored.
        /// The base versions do nothing.
        /// </summary>
        protected virtual void DownLoadOverToSelectItem(VoiceItem voiceItem)
        {
        }
        protected virtual void OnlyDownOnnx(VoiceItem voiceItem)
        {
        }
        /// <summary>
        /// Polls every 100 ms by opening the file for exclusive read/write and returns true on the
        /// first success. The number of tries is timeoutMs / 100, so the default 5000 gives 50
        /// tries, and any value below 100 returns false at once. A missing file raises an
        /// IOException subtype, so it is retried until the timeout; non-IO exceptions escape.
        /// </summary>
        public static bool WaitForFileRelease(string filePath, int timeoutMs = 5000)
        {
            const int checkInterval = 100; // 每100ms检查一次
            int attempts = timeoutMs / checkInterval;

            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                        return true;
                    }
                }
                catch (IOException)
                {
                    Thread.Sleep(checkInterval);
                }
            }

            return false;
        }

        VoiceItem _lastVoiceItem = null;
        /// <summary>
        /// Plays a three-second progress animation on one item. The item shown before has its value
        /// reset so only one item animates at a time. StartCountdown drops the handlers of the
        /// previous countdown, so only the pair added here is attached; each still checks
        /// CurrentTarget and reacts only while its own item is the target.
        /// </summary>
        public void ItemChangeAnimation(VoiceItem voiceItem)
        {
            if (_lastVoiceItem != null && _lastVoiceItem != voiceItem)
            {
                _lastVoiceItem.IsItemChanaging = 0;
            }
            _lastVoiceItem = voiceItem;
            CountdownHelper.StartCountdown(3, voiceItem);

            CountdownHelper.CountdownUpdated += (remainingTime) =>
            {
                //更新目标的倒计时显示
                if (CountdownHelper.CurrentTarget == voiceItem)
                {
                    if (remainingTime.TotalSeconds <= 0)
                    {
                        CountdownHelper.StopCountdown();
                        return;
                    }
                    // Fraction of the countdown that has passed; for example, 1.5 s left of 3 s
                    // gives 0.5.
                    double progressDouble = 1 - (remainingTime.TotalSeconds / CountdownHelper.TotalTime.TotalSeconds);
                    voiceItem.IsItemChanaging = progressDouble;
                }
            };
            CountdownHelper.CountdownCompleted += () =>
            {
                if (CountdownHelper.CurrentTarget == voiceItem)
                {
                    voiceItem.IsItemChanaging = 0;
                    _lastVoiceItem = null;
                }
            };
        }

        [RelayCommand]
        protected virtual void AddKeyDelet(DeleteHotkeyArgs args)
        {
            if (args == null)
                return;
            AnalysisReport.AnalysisReportHelper.ReportPageCustomEvent("AddKeyWord", "delet", "", "");
            VoiceItem item = args.VoiceItem;
            item.AddKeyWord = "";
            VoiceAddKeyItem voiceUserItem = new VoiceAddKeyItem()
            {
                AddKeyWord = "",
                Id = item.Id,
            };
            FavourtyHelp.SetAddKeyData(voiceUserItem, FavourtyHelp.AddKeyPath);
            var textBox = args.FocusDummy as TextBox;

            if (textBox != null && textBox.Name == "PART_TextBox_temp")
            {
                textBox.Text = "";
            }
            ConstainHelp.IsClickDeletToInput = true;
        }

        [RelayCommand]
        protected virtual void RestoreCaretOnFocus(RoutedEventArgs e)
        {
            // Brings back the caret hidden by HideCaretAndLoseFocus. Nothing changes until a
            // hotkey has been saved once and _originalCaretBrush is set.
            if (e.Source is TextBox textBox && _originalCaretBrush != null)
            {
                textBox.CaretBrush = _originalCaretBrush;
                textBox.Focusable = true; // 获得焦点后可编辑
            }
        }

        /// <summary>
        /// Marks typed text as handled so characters never reach the hotkey box; its content
        /// changes only through code or bindings.
        /// </summary>
        [RelayCommand]
        protected virtual void DisableManualInput(TextCompositionEventArgs e)
        {
            e.Handled = true;
        }


        [RelayCommand]
        protected virtual void DisableInput(TextCompositionEventArgs e)
        {
            e.Handled = true;
        }


        /// <summary>
        /// Cancels the paste command itself as well as marking it handled, so drag-and-drop or menu
        /// pastes add nothing either.
        /// </summary>
        [RelayCommand]
        protected virtual void BlockPaste(DataObjectPastingEventArgs e)
        {
            e.CancelCommand();
            e.Handled = true;
        }

        /// <summary>
        /// Space and Backspace are always swallowed, as are Ctrl+C and Ctrl+V; every other key
        /// reaches the box and its key-up handler.
        /// </summary>
        [RelayCommand]
        protected virtual void DisableSpaceKey(KeyEventArgs e)
        {
            if (e.Key == Key.Space || e.Key == Key.Back)
            {
                e.Handled = true;
            }
            else
            {
                // 禁用Ctrl+C
                var isCtrlC = IsCombination(e.Key, ModifierKeys.Control, Key.C);
                if (isCtrlC) e.Handled = true;

                // 禁用Ctrl+V
                var isCtrlV = IsCombination(e.Key, ModifierKeys.Control, Key.V);
                if (isCtrlV) e.Handled = true;
            }
        }

        /// <summary>
        /// Takes the VoiceItem from the source element's DataContext; returns false when the source
        /// is not a FrameworkElement or its DataContext is not a VoiceItem.
        /// </summary>
        protected virtual bool TryGetVoiceItem(object source, out VoiceItem voiceItem)
        {
            voiceItem = null;
            if (source is FrameworkElement element)
            {
                voiceItem = element.DataContext as VoiceItem;
            }
            return voiceItem != null;
        }


        /// <summary>
        /// Needs at least the given modifiers and allows extra ones, so Ctrl+Shift+C still counts
        /// as Ctrl+C.
        /// </summary>
        protected virtual bool IsCombination(Key key, ModifierKeys modifiers, Key targetKey)
        {
            return key == targetKey && (Keyboard.Modifiers & modifiers) == modifiers;
        }

        [RelayCommand]
        protected virtual void BlockRightClick(MouseButtonEventArgs e) => e.Handled = true;


        [RelayCommand]
        protected virtual void BlockContextMenu(ContextMenuEventArgs eventArgs) => eventArgs.Handled = true;


        [RelayCommand]
        protected virtual void BlockRightClickUp(MouseButtonEventArgs e) => e.Handled = true;

        /// <summary>
        /// Left and right Ctrl, Shift and Alt plus both Windows keys count as modifiers.
        /// </summary>
        private bool IsModifierKey(Key key)
        {
            return key == Key.LeftCtrl || key == Key.RightCtrl ||
                   key == Key.LeftShift || key == Key.RightShift ||
                   key == Key.LeftAlt || key == Key.RightAlt ||
                   key == Key.LWin || key == Key.RWin;
        }

        /// <summary>
        /// Saves a hotkey when a key is released in an item's box. The combination text is built
        /// from the key and the modifiers held, for example "Ctrl+5". Nothing is saved if the box
        /// already shows a combination containing it, if the text is only modifiers, or if another
        /// item already uses it. Otherwise the item and the store are updated, the box becomes
        /// read-only with a hidden caret, and global shortcuts are turned back on.
        /// </summary>
        [RelayCommand]
        protected virtual void AddKeyInputKeyUp(KeyEventArgs e)
        {
          

            var keycode = e.Key;
            // 获取用户实际录入的字符
            var keyText = GetActualCharacter(keycode);

            if (e.Source is FrameworkElement element &&
                element.DataContext is VoiceItem item)
            {
                if (element is TextBox textBox)
                {
                    string totalStr = textBox.Text;
                    // Skips a key-up that would add nothing new. For example, the box holds
                    // "Ctrl+A" and the key released while Ctrl is held gives "Ctrl+A" again.
                    if (IsContainModifierKeys(totalStr, keyText))
                    {
                        return;
                    }
                }
                var OldkeyText = ShortManageHelp.IsCanShort;

                bool isOnlyModifiers = IsOnlyModifierCombination(keyText);
          
                if (isOnlyModifiers)
                {
                    return;
                }
      
                // A combination used by another item is refused with a localized message and
                // leaves this item's hotkey as it was.
                bool hasSameKeyWord = JudgeSameKeyWord.HasSameInputKeyWord(keyText, item);

                if (hasSameKeyWord)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                       VoiceChanger.Infrastructure.Utils.MsgHelper.ShowInfo(LanguageHelper.GetValue("AddKeySame"), true)
                    );
                }
                else
                {
                    item.AddKeyWord = keyText;
                    VoiceAddKeyItem voiceUserItem = new VoiceAddKeyItem()
                    {
                        AddKeyWord = keyText,
                        Id = item.Id,
                    };
                    FavourtyHelp.SetAddKeyData(voiceUserItem, FavourtyHelp.AddKeyPath);
                    if (element is TextBox _textBox)
                    {
                        // 保存原始画刷
                        if (_originalCaretBrush == null)
                        {
                            _originalCaretBrush = _textBox.CaretBrush;
                        }
                        _textBox.IsReadOnly = true;
                      
                        HideCaretAndLoseFocus(_textBox);
                        ShortManageHelp.IsCanShort = true;

                    }
                }
                
            }
        }

        /// <summary>
        /// 判断是否为纯修饰键组合（如 Ctrl+Alt, Ctrl+Shift 等）
        /// </summary>
        private bool IsOnlyModifierCombination(string keyword)
        {
            if (string.IsNullOrWhiteSpace(keyword))
                return false;

            var parts = keyword.Split('+').Select(k => k.Trim()).ToList();
            // 判断是否全部是修饰键
            return parts.All(k => ModifierKeyNames.Contains(k)) && parts.Count >= 2;
        }

        /// <summary>
        /// Both branches reduce to "two or more modifiers held", so the key does not change the
        /// result; for example, Ctrl+Shift+A is true and Ctrl+A is false.
        /// </summary>
        private bool IsOnlyModifierCombination(Key key, ModifierKeys modifiers)
        {
            // 检查是否只有修饰键按下
            bool isModifierKey = IsModifierKey(key);
            bool hasModifiers = modifiers != ModifierKeys.None;

            // 计算按下的修饰键数量
            int modifierCount = 0;
            if (modifiers.HasFlag(ModifierKeys.Control)) modifierCount++;
            if (modifiers.HasFlag(ModifierKeys.Shift)) modifierCount++;
            if (modifiers.HasFlag(ModifierKeys.Alt)) modifierCount++;
            if (modifiers.HasFlag(ModifierKeys.Windows)) modifierCount++;

            // 如果按下的是修饰键，并且至少有两个修饰键，或者非修饰键配合至少两个修饰键，也阻止输入框添加快捷键
            if (isModifierKey && modifierCount >= 2)
            {
                return true;
            } 
            else if (!isModifierKey && modifierCount >= 2)
            {
                return true;
            }
            return false;
        }

        [RelayCommand]
        private void TextBoxLoseFocus(TextBox textBox)
        {
            // Runs on the UI thread and acts only if the box still has focus. It turns global
            // shortcuts back on and clears keyboard focus so the box stops taking keys.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (textBox != null && textBox.IsFocused)
                {
                    ShortManageHelp.IsCanShort = true;
                    Keyboard.ClearFocus();
                }
            });
        }



        [RelayCommand]
        protected virtual void AddKeyInputKeyDown(KeyEventArgs e)
        {
            // Shortcuts are turned off for every key-down in the box so the global hook does not
            // fire a voice while a combination is being typed.
            ConstainHelp.IsClickDeletToInput = false;
            ShortManageHelp.IsCanShort = false;
            var originalSource = e.Source as TextBox;
            if (originalSource != null)
            {
                originalSource.CaretBrush = System.Windows.Media.Brushes.White;
            }
                // Ctrl+V is swallowed and shortcuts are turned back on straight away, so this
                // key-down never leaves them off.
                if ((e.Key == Key.V && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                ShortManageHelp.IsCanShort = true;
                e.Handled = true;
            }
        }




        [RelayCommand]
        private void PreviewMouseDown(MouseButtonEventArgs e)
        {
            // Clicking the box enters edit mode: shortcuts are off, the caret and editing are
            // restored, and all text is selected so the next combination replaces the old one.
            AnalysisReport.AnalysisReportHelper.ReportPageCustomEvent("AddKeyWord", "edit", "", "");
            ShortManageHelp.IsCanShort = false;
            var originalSource = e.Source as TextBox;
            if (originalSource != null)
            {
                originalSource.CaretBrush = _originalCaretBrush;
                originalSource.IsReadOnly = false; // 确保可编辑
                originalSource.Focus();
                originalSource.SelectAll();
            }
        }

        /// <summary>
        /// Ends editing without a visible caret. Focus moves to the nearest UIElement ancestor, or
        /// to the main window if there is none; with neither, the box itself is made unfocusable.
        /// The redraw is queued on the dispatcher so it runs after the focus change has been
        /// processed.
        /// </summary>
        protected virtual void HideCaretAndLoseFocus(TextBox inputTextBox)
        {
            inputTextBox.CaretBrush = System.Windows.Media.Brushes.Transparent;
            var parent = FindVisualParent<UIElement>(inputTextBox);

            if (parent != null)
            {
                parent.Focus();
            }
            else
            {
                if (Application.Current.MainWindow != null)
                    Application.Current.MainWindow.Focus(); // Fallback：主窗体焦点
                else
                {
                    inputTextBox.Focusable = false;
                    inputTextBox.UpdateLayout();
                }
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                inputTextBox.InvalidateVisual(); // 标准WPF方法
            }));
        }


        /// <summary>
        /// Walks up the visual tree and returns the nearest ancestor of type T, or null once the
        /// root is passed. The starting element itself is never returned.
        /// </summary>
        protected virtual T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(child);

            if (parent == null) return null;

            if (parent is T targetParent) return targetParent;
            return FindVisualParent<T>(parent);
        }

        /// <summary>
        /// Turns a key plus the held modifiers into text, with modifiers added in the order Ctrl,
        /// Shift, Alt. For example, Ctrl with D5 gives "Ctrl+5", NumPad3 alone gives "3" and
        /// Ctrl+Shift+A gives "Ctrl+Shift+A". The Windows keys are never added. Keys outside the
        /// mapped set, such as Space, give an empty string even when modifiers are held.
        /// </summary>
        public virtual string GetActualCharacter(Key key)
        {
            var modifierList = new List<string>();
            // 先添加修饰符（必须先判断修饰符，确保组合键正确）
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) modifierList.Add("Ctrl");
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) modifierList.Add("Shift");
            if ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt) modifierList.Add("Alt");

            // 主键映射
            string keyValue;

            if (key >= Key.D0 && key <= Key.D9)
            {
                keyValue = (key - Key.D0).ToString();
            }
            else if (key >= Key.NumPad0 && key <= Key.NumPad9)
            {
                keyValue = (key - Key.NumPad0).ToString();
            }
            else if (key >= Key.A && key <= Key.Z)
            {
                keyValue = key.ToString();
            }
            else if (key >= Key.F1 && key <= Key.F12)
            {
                keyValue = key.ToString();
            }
            else
            {
                keyValue = key switch
                {
                    Key.Capital => "CapsLock",
                    Key.LeftShift or Key.RightShift => "Shift",
                    Key.Return => "Enter",
                    Key.LeftCtrl or Key.RightCtrl => "Ctrl",
                    Key.LeftAlt or Key.System or Key.RightAlt => "Alt",
                    _ => string.Empty
                };
            }

            if (modifierList.Count > 0 && !string.IsNullOrEmpty(keyValue))
            {
                // A set drops a main key that repeats a modifier; for example, pressing LeftCtrl
                // while Ctrl is held gives "Ctrl", not "Ctrl+Ctrl".
                var uniqueModifiers = new HashSet<string>(modifierList);

                // 如果快捷键本身就和修饰符冲突（比如按 CTRL + CTRL），避免重复
                if (!uniqueModifiers.Contains(keyValue))
                {
                    uniqueModifiers.Add(keyValue);
                }

                return string.Join("+", uniqueModifiers);
            }
            else
            {
                return keyValue;
            }
        }

        /// <summary>
        /// True only when the current text contains a modifier name and also contains the new key
        /// text. For example, "Ctrl+A" with "Ctrl+A" gives true, and "A" with "A" gives false
        /// because no modifier is present. An empty key never matches.
        /// </summary>
        public virtual bool IsContainModifierKeys(string totalStr, string inputKey)
        {
            if (totalStr.Contains("Ctrl") || totalStr.Contains("Shift") || totalStr.Contains("Alt"))
            {
                if (!string.IsNullOrEmpty(inputKey))
                {
                    if (totalStr.Contains(inputKey))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region 保存 遍历选择item

        /// <summary>
        /// Marks only the item whose Id matches as selected; every other item is deselected and its
        /// playing progress reset to 0.
        /// </summary>
        public void ChanageSeleItem(ObservableCollection<VoiceItem> ItemMenus, VoiceItem selectedItem)
        {
            foreach (var item in ItemMenus)
            {
                if (item.Id == selectedItem.Id)
                {
                    item.IsSelected = true;
                }
                else
                {
                    item.IsSelected = false;
                    item.PlayingProgress = 0;
                }
            }
        }

        /// <summary>
        /// 初始化设置Icon
        /// </summary>
        public List<VoiceItem> ChanageSeleItemObject(List<VoiceItem> ItemMenus, VoiceItem selectedItem,bool isReal = true)
        {
            if (isReal == true)
            {
                if (!AccountOrDeviceManage.Instance.IsAccountOrDeviceVip())
                {
                    if (ConfigDownHelp.LimitActiveList != null)
                    {
                        HashSet<string> set = new HashSet<string>(ConfigDownHelp.LimitActiveList.Select(c => c.Id));

                        // On the Microsoft Store build, whether the trial is running comes from
                        // UserAccountHelper.IsMicrosoftTrialInActivePeriod rather than from
                        // elapsed time.
                        if (Torlavex.AppBase.AppManager.Current.AppInfo.Platform == Torlavex.Models.App.PublishPlatform.MicrosoftStore)
                        {
                            var CloseTrial = UserAccountHelper.IsMicrosoftTrialInActivePeriod();
                            // 更新选中状态和激活状态
                            foreach (var item in ItemMenus)
                            {
                                if (item.Id == "Original_00")
                                    item.IsFreeActive = true;
                                else
                                    item.IsFreeActive = CloseTrial && set.Contains(item.Id);
                            }
                        }
                        else
                        {
                            var FreeDateTime = UserAccountHelper.GetFreeActiveDateTime();
                            var LocalTime = DateTime.Now;
                            // Elsewhere the trial counts in minutes from the stored
                            // free-activation time. For example, an activation 10 minutes ago is
                            // still inside a limit of more than 10 minutes, so listed items stay
                            // active.
                            double diffMinutes = (LocalTime - FreeDateTime).TotalMinutes;
                            if (diffMinutes < ActiveHelpSet.FreeActiveMinutes)
                            {
                                foreach (var item in ItemMenus)
                                {
                                    if (item.Id == "Original_00")
                                        item.IsFreeActive = true;
                                    else
                                        item.IsFreeActive = set.Contains(item.Id);
                                }
                           
                            }
                            else
                            {
                                foreach (var item in ItemMenus)
                                {
                                    if (item.Id == "Original_00")
                                        item.IsFreeActive = true;
                                    else
                                        item.IsFreeActive = false;
                                }
                            }
                        }

                    }
                }
            }

            // A null selectedItem leaves all selection flags untouched.
            if (selectedItem != null)
            {
                foreach (var item in ItemMenus)
                {
                    if (item.Id == selectedItem.Id)
                    {
                        item.IsSelected = true;
                    }
                    else
                    {
                        item.IsSelected = false;
                        item.PlayingProgress = 0;
                    }
                }
            }
            return ItemMenus;
        }

        /// <summary>
        /// Marks the entry with this item's Id as the only selected one in the shared
        /// LimitActiveList; it does nothing while that list is not loaded.
        /// </summary>
        public void SetActiveSeleStatue(VoiceItem voiceIconItem)
        {
            if (ConfigDownHelp.LimitActiveList != null)
            {
                foreach (var item in ConfigDownHelp.LimitActiveList)
                {
                    if (item.Id == voiceIconItem.Id)
                    {
                        item.IsSelected = true;
                    }
                    else
                        item.IsSelected = false;
                } 
            }
        }
        /// <summary>
        /// 根据下载到的回调查找出当前itm
        /// </summary>
        public VoiceItem FindCurrentItem(ObservableCollection<VoiceItem> ItemMenus, VoiceItem handleItem)
        {
            foreach (var item in ItemMenus)
            {
                if (item.Id.Equals(handleItem.Id))
                {
                    return item;
                }
            }
            return null;
        }


        //调用另外的进程运行
        public void OpenExeToDown(VoiceItem selectedItem, bool OnlyDown = false)
        {
            try
            {
                string applicationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VoiceChanger.Down.exe");
                if (File.Exists(applicationPath))
                {
                    if (selectedItem.DownStatue != DownStatue.Normal)
                        return;
                    if (IsModelVoice(selectedItem))
                    {
                        selectedItem.DownStatue = DownStatue.Presening;
                        //下载过的文件路径
                        string tempZip = Path.Combine(VoiceOssHelp.OnnxTempDownloadPath, selectedItem.FileName);
                        if (File.Exists(tempZip))
                        {
                            File.Delete(tempZip);
                        }


                        AnalysisReport.AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Download_event, selectedItem.VoiceType.ToString(), ConsTrans.event_state_begin, selectedItem.Id);

                        string osskey = selectedItem.FileName;
                        string ossKey_result = "Onnx/" + osskey;
                        string ossKey_name = ossKey_result.Replace("Temp/", "");
                        // Slashes are turned into backslashes before path building; for example,
                        // "Onnx/abc.zip" becomes "Onnx\abc.zip".
                        ossKey_name = ossKey_name.Replace("/", "\\");
                        string localFilePath = Path.Combine(VoiceOssHelp.OnnxTempDownloadPath, ossKey_name);
                        string modelDirName = string.Empty;
                        if (ossKey_name.ToLower().Contains(".zip"))
                        {
                            string extension = Path.GetExtension(ossKey_name.ToLower());
                            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(ossKey_name.ToLower());
                            string obfuscatedFileName = AlphaNumericObfuscator.Obfuscate(fileNameWithoutExtension);
                            localFilePath = Path.Combine(VoiceOssHelp.OnnxTempDownloadPath, obfuscatedFileName + extension);

                        }
                        modelDirName = localFilePath + ".tmp";


                        //确保文件夹存在
                        var filePath = Path.GetDirectoryName(localFilePath);
                        if (!Directory.Exists(filePath))
                        {
                            Directory.CreateDirectory(filePath);
                        }
                        // Starts the bar at 1 so the item shows as started before the helper sends
                        // any progress.
                        var progress = GetProgress();
                        selectedItem.DownloadProgress = progress;
                        selectedItem.ShowProgress = progress;
                        Task.Run(() =>
                        {
                            int counts = 0;
                            var downloader = new VoiceChanger.Shell.Tools.DownloaderExeClient();
                            // The local target path and OSS key are stored on the item before it
                            // is passed to SendTask.
                            selectedItem.DownExeLocalPath = localFilePath;
                            selectedItem.OssKey = ossKey_result;
                            // The listener is registered for the item's Id before SendTask sends
                            // the item to the helper, so its progress comes back to this page.
                            downloader.ListenProgress(selectedItem.Id, (progress) =>
                            {
                                // The message is matched by Id against TotalContentList, so updates
                                // go to that list's instance, which may differ from selectedItem.
                                var items = TotalContentList.FirstOrDefault(item => !string.IsNullOrEmpty(item.Id) && item.Id == progress.Id);
                                if (items == null)
                                    return;

                                items.DownStatue = DownStatue.Downloading;
                                var CurrentPro = progress.Progress;
                                if (items.DownloadProgress == CurrentPro)
                                    return;
                                if (CurrentPro <= 0)
                                {
                                    items.DownStatue = DownStatue.Normal;
                                }
                                else
                                {
                                    items.DownloadProgress = CurrentPro;
                                    var ShowPro = CurrentPro * 3;

                                    if (CurrentPro < 30)
                                    {
                                        if (ShowPro <= 30)
                                        {
                                            items.ShowProgress = ShowPro;
                                        }
                                        else
                                        {
                                            items.ShowProgress = ShowPro;
                                            counts = counts + 1;
                                            var count = 30 + counts * 0.001;
                                            if (count < 50)
                                            {
                                                items.ShowProgress = count;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (CurrentPro >= items.ShowProgress)
                                        {
                                            items.ShowProgress = CurrentPro;
                                        }
                                    }


                                    if (items.DownloadProgress >= 100)
                                    {
                                        items.DownStatue = DownStatue.Normal;
                                        AnalysisReport.AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Download_event, items.VoiceType.ToString(), ConsTrans.event_state_succ, items.Id);
                                        string extension = Path.GetExtension(items.FileName.ToLower());
                                        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(items.FileName.ToLower());
                                        string result = AlphaNumericObfuscator.Obfuscate(fileNameWithoutExtension);
                                        string videoPathResult = PathUtils.IsNeedToDownZip(result + extension);
                                        string filePath = PathUtils.CopyToTempFolder(videoPathResult, VoiceOssHelp.OnnxTempCopyDownloadPath);
                                        items.FileName = filePath;
                                        items.VideoPath = filePath;
                                        if (OnlyDown)
                                        {
                                            OnlyDownOnnx(items);
                                        }
                                        else
                                        {
                                            DownLoadOverToSelectItem(items);
                                        }
                                    }
                                }
                            });



                            downloader.SendTask(selectedItem);

                        });
                    }
                }
         
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Asks the download-info endpoint about a file and bucket, passing both as query
        /// parameters. Errors are logged and rethrown.
        /// </summary>
        public async Task GetDownloadFileInfoAsync(string fileName, string bucketName)
        {
            try
            {
                var parameters = new
                {
                    filePath = fileName,
                    bucketName = bucketName
                };
                var result = await HttpGetRequestAsync(_getDownlaodDataUrl, parameters);
            }
            catch (Exception ex)
            {
                Torlavex.Common.TorlavexDev.Logger.Error(ex, "GetDownloadFileInfoAsync");
                throw;
            }
        }

        private async Task<string> HttpGetRequestAsync(string url, object body)
        {
            try
            {
                // Builds the query from the object's public properties by reflection. For example,
                // filePath "a b.zip" and bucketName "x" give "filePath=a%20b.zip&bucketName=x". A
                // null property value throws here and is logged and rethrown.
                string queryString = string.Join("&", body.GetType().GetProperties()
                    .Select(prop => $"{prop.Name}={Uri.EscapeUriString(prop.GetValue(body).ToString())}"));
                // Trailing slashes on the base URL are trimmed so the query follows the path
                // directly.
                string requestUrl = $"{url.Trim().TrimEnd('/')}?{queryString}";
                HttpWebRequest request = WebRequest.CreateHttp(requestUrl);
                request.Method = "GET";
                using HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();
                // Error statuses make GetResponseAsync throw a WebException, which is logged and
                // rethrown; an empty string is returned only if the status test fails without an
                // exception.
                if (response.StatusCode.HasFlag(HttpStatusCode.OK))
                {
                    using var stream = response.GetResponseStream();
                    using var sr = new StreamReader(stream);
                    return sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Torlavex.Common.TorlavexDev.Logger.Error(ex, "HttpGetRequestAsync");
                throw;
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the whole response at a URL as a string. Unlike HttpGetRequestAsync, failures are
        /// only logged and an empty string is returned, so callers cannot tell a failed request
        /// from an empty body.
        /// </summary>
        public async Task<string> HttpDownloadFile(string url)
        {
            try
            {
                var request= WebRequest.CreateHttp(url);
                request.Method = "GET";
                using var ressponse =(HttpWebResponse)await request.GetResponseAsync();
                if (ressponse.StatusCode.HasFlag(HttpStatusCode.OK))
                {
                    using var stream = ressponse.GetResponseStream();
                    using var sr= new StreamReader(stream);
                   return await sr.ReadToEndAsync();
                }

            }
            catch (Exception ex)
            {
                Torlavex.Common.TorlavexDev.Logger.Error(ex, "HttpDownloadFile");
            }
            return string.Empty;
        }



        /// <summary>
        /// Starts the helper downloader with no window, but only if its executable exists and no
        /// process named VoiceChanger.Down is already running, so at most one copy is started from
        /// here.
        /// </summary>
        public void StartDownExe()
        {
            string applicationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VoiceChanger.Down.exe");
            if (!File.Exists(applicationPath))
                return;
            // 检查是否已经运行过
            bool isRunning = Process.GetProcessesByName("VoiceChanger.Down").Any();
            if (!isRunning)
            {

                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = applicationPath,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                Process.Start(startInfo);
            }


        }

        /// <summary>
        /// Always 1; OpenExeToDown uses it as the starting value for both the real and the shown
        /// progress.
        /// </summary>
        private int GetProgress()
        {
            return 1;
        }

        #endregion
    }
}
