/*
 * Keeps a static, process-wide table of selection data keyed by SelectType. LoadData fills the
 * WWWL entry with the window profiles read from disk, and a second call throws because Add finds
 * the key already present.
 */
using System.Collections.Generic;
using System.Windows;
using DicomViewer.Common;
using DicomViewer.Data;

namespace DicomViewer.Infrastructure
{
    public class DicomDictionaryData
    {
        /// <summary>
        /// 加载数据.
        /// </summary>
        public static void LoadData()
        {
            var wwwl = ProfileManager.GetWindowProfiles();
            DicomSelectData.Add(SelectType.WWWL, wwwl);
        }

        public static Dictionary<SelectType, object> DicomSelectData = new Dictionary<SelectType, object>();
    }
}
