/*
 * Defines work items that are tagged by a ProcessType, so a handler can switch on processType and
 * cast. Both items shown carry an OpenedFile.
 */
using Keiwando.NFSO;

namespace Content.Scritps
{
    public abstract class NFSOProcessItem
    {
        public enum ProcessType
        {
            ResItem,
            UnZipFileSuccess,
            WIFIUploadFiles,
            ExportPMX,
            CustomSettingLanguage,
            CaptureRes
        }

        public abstract ProcessType processType { get; }
    }

    public class ProcessOpenedFile : NFSOProcessItem
    {
        public OpenedFile openedFile;


        /// <summary>
        /// Opened files report ResItem, and itemType tells which kind of item to treat the file as.
        /// </summary>
        public override ProcessType processType => ProcessType.ResItem;
        public ItemType itemType;
    }

    public class ProcessCustomSettingLanguage : NFSOProcessItem
    {
        public OpenedFile openedFile;

        public override ProcessType processType => ProcessType.CustomSettingLanguage;
    }
}
