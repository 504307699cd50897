/*
 * Defines work-item types and a static queue that carries file events from their producers to the
 * main loop. Each Push method builds a typed item and enqueues it while holding a lock on obj.
 * UpdateEvent, called repeatedly, dequeues at most one item per call and dispatches on
 * processType. It hands items to import controllers, UI pages, the PMX exporter, custom-language
 * settings or the pose-tracking player.
 */
using System.Collections;
using System.Collections.Generic;
using Keiwando.NFSO;
using Unity.Mathematics;
using UnityEngine;




namespace  Content.Scritps
{
  
    
    /// <summary>
    /// Carries a capture resource and a video flag; both are passed to the pose-tracking player.
    /// </summary>
    public class ProcessCaptureRes : NFSOProcessItem
    {
        public OpenedFile openedFile;
        public bool video;
        public override ProcessType processType => ProcessType.CaptureRes;
        
    }

    /// <summary>
    /// PushUnZipFiles fills every field, but UpdateEvent reads only itemType and resFullDir.
    /// </summary>
    public class ProcessUnZipFile : NFSOProcessItem
    {
        public List<string> unZipFiles;
        public bool success;
        public OpenedFile zip;
        public ItemType itemType;
        public string resFullDir; 
        public override ProcessType processType => ProcessType.UnZipFileSuccess;
    }
    
    public class ProcessWIFIUploadFile : NFSOProcessItem
    {
        public override ProcessType processType => NFSOProcessItem.ProcessType.WIFIUploadFiles;
        /// <summary>
        /// Created here so that PushWIFIUploadFileEvent can copy entries into it; later changes to
        /// the caller's dictionary do not reach the queued item.
        /// </summary>
        public Dictionary<string,string>  uploadFiles = new ();
    }
    
    public  class ProcessExportPMXFile : NFSOProcessItem
    {
        public string filePath;
        public override ProcessType processType => ProcessType.ExportPMX;
    }
    
    public class NFSOFileXProcess
    {
        /// <summary>
        /// First-in, first-out store shared by the Push methods and UpdateEvent; every access holds
        /// the lock on obj.
        /// </summary>
        public static  Queue<NFSOProcessItem> nfsoProcessItems = new Queue<NFSOProcessItem>();
        public static UnityEngine.Object obj = new UnityEngine.Object();

        public NFSOFileXProcess()
        {
        }
 
        /// <summary>
        /// Only logs the file and shows a tip for each one; nothing is queued.
        /// </summary>
        public static void Import(OpenedFile[] files)
        {
            foreach (var openedFile in files)
            {
          
                Debug.LogWarning("FilesWereOpened file:"+openedFile.Name);
                UIPageCtrl.Instance.ShowTips("FilesWereOpened file:"+openedFile.Name);
      
            }
        }


        /// <summary>
        /// Handles one item per call, so N queued items need N calls. An empty queue returns at
        /// once.
        /// </summary>
        public static void UpdateEvent()
        {
            NFSOProcessItem item = PopOpenedFile();
            if (item == null) return;
   
       
            switch (item.processType)
            {
                case NFSOProcessItem.ProcessType.ResItem:
                    // The as casts rely on each subclass reporting the matching processType; a
                    // mismatch leaves the variable null.
                    var processOpenedFile = item as ProcessOpenedFile;
                    DictDataManager.Instance.GetImportCtrl(processOpenedFile.itemType).PlayOpenedFile(processOpenedFile.openedFile);
                    break;
                case NFSOProcessItem.ProcessType.UnZipFileSuccess:
                    UIPageCtrl.Instance.HideLoading();
                    ProcessUnZipFile  processUnZipFile = item as ProcessUnZipFile;
                    // Scene archives are opened directly. Other types store the path relative to
                    // persistentDataPath, so <persistent>/zips/a is stored as zips/a, and then
                    // show the model-select and license pages.
                    if (processUnZipFile.itemType == ItemType.Scene)
                    {
                        DictDataManager.Instance.GetImportCtrl(processUnZipFile.itemType).PlayUnZipDir(processUnZipFile.resFullDir);
                    }
                    else
                    {
                        string relativeDir = System.IO.Path.GetRelativePath(Application.persistentDataPath, processUnZipFile.resFullDir);
                        DictDataManager.Instance.AddLastedOpenedZipDirs(relativeDir);
                        UIPageCtrl.Instance.ShowZipModelSelect(processUnZipFile.resFullDir,  processUnZipFile.itemType);
                        UIPageCtrl.Instance.ShowDirLicensePage(processUnZipFile.resFullDir);  
                    }
           
                    // Runs after either branch, so every unzip result is reported to
                    // GlobalInteraction.
                    GlobalInteraction.OnImportUnZipDir(processUnZipFile.resFullDir);
                    break;
                case NFSOProcessItem.ProcessType.WIFIUploadFiles:
                    ProcessWIFIUploadFile  processWIFIUploadFile = item as ProcessWIFIUploadFile;
                    GlobalInteraction.OnWifiUploadFiles(processWIFIUploadFile.uploadFiles);
                    break;
                case NFSOProcessItem.ProcessType.ExportPMX:
                    var processExportFile = item as ProcessExportPMXFile;
                    VRMInstanceCtrl.Instance.ExportPMX(processExportFile.filePath);
                    break;
                case NFSOProcessItem.ProcessType.CustomSettingLanguage:
                    var customKeySetting = item as ProcessCustomSettingLanguage;
                    TextManager.SetCustomLanguage(customKeySetting.openedFile);
                    break;
                case NFSOProcessItem.ProcessType.CaptureRes:
                    var captureRes = item as ProcessCaptureRes;
                    Content.Scritps.BodyTracingPage.PoseTrackingPlayerMono.Instance.PlayRes(captureRes.video,captureRes.openedFile);
                    break;
                // Items of any other type are dequeued and dropped.
                default:
                    break;
            }
        }

        /// <summary>
        /// TryDequeue leaves item null when the queue is empty, which UpdateEvent treats as no
        /// work.
        /// </summary>
        private static NFSOProcessItem PopOpenedFile()
        {
            NFSOProcessItem item=null;
            lock (obj)
                nfsoProcessItems.TryDequeue(out item);
            
            return item;
        }

        public static void PushOpenedFile(OpenedFile openedFile, ItemType itemType)
        {
            ProcessOpenedFile item = new ProcessOpenedFile();
            item.openedFile = openedFile;
            item.itemType = itemType;
            lock (obj)
                nfsoProcessItems.Enqueue(item);
        }
        
        public static void PushUnZipFiles(List<string> unZipFiles,bool success,OpenedFile file,ItemType  itemType,string targetDir)
        {
            ProcessUnZipFile item = new ProcessUnZipFile();
            item.resFullDir = targetDir;
            item.unZipFiles = unZipFiles;
            item.success = success;
            item.zip = file;
            item.itemType = itemType;
            
            lock (obj)
                nfsoProcessItems.Enqueue(item);
        }
        
        public static void PushWIFIUploadFileEvent(Dictionary<string,string>  uploadFiles)
        {
            ProcessWIFIUploadFile item = new ProcessWIFIUploadFile();
            foreach (var kv in uploadFiles)
            {
                // Copies each entry; the source dictionary cannot hold duplicate keys, so none are
                // overwritten.
                item.uploadFiles[kv.Key] = kv.Value;
            }
            lock (obj)
                nfsoProcessItems.Enqueue(item);
        }
        
        public static void PushExport(string file)
        {
            ProcessExportPMXFile item = new ProcessExportPMXFile();
            item.filePath = file;
            lock (obj)
                nfsoProcessItems.Enqueue(item);
        }

        public static void PushCustomLanagueOpenedFile(OpenedFile file)
        {
            ProcessCustomSettingLanguage item = new ProcessCustomSettingLanguage();
            item.openedFile = file;
            lock (obj)
                nfsoProcessItems.Enqueue(item);
        }

        public static void PushCaptureRes(bool video, OpenedFile file)
        {
            ProcessCaptureRes item = new ProcessCaptureRes();
            item.openedFile = file;
            item.video = video;
            lock (obj)
                nfsoProcessItems.Enqueue(item);
        }
    }

}
