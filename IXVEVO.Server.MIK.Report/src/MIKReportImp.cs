/*
 * Base for reports that keep a collection name, a name and a last-update time and store themselves
 * by binary serialization as "<name>.hwreport" in the report folder. Subclasses supply the query
 * text, validity check, generation, result, loading and export.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.Report
{
    [Serializable]
    public abstract class MIKReportImp : IMIKReport
    {

        protected string collectionName;
        protected string name;
        protected DateTime lastUpdatedTime;

        public virtual string Name { get { return name; } }
        public virtual DateTime LastUpdatedTime { get { return lastUpdatedTime; } }

        public virtual string CollectionName { get { return collectionName; } set { this.collectionName = value; } }

        public abstract string QueryString { get; }
        public abstract bool IsValid { get; }
        public abstract object ResultObject { get; }

        public abstract Object Generate();

        /// <summary>
        /// Name and update time are set before writing, so they change even when the write fails.
        /// The runtime type is serialized, with every field not marked NonSerialized, and
        /// FileMode.Create overwrites an existing file; a subclass's Load must cast back to that
        /// same type.
        /// </summary>
        public virtual bool Save(string sReportName)
        {
            string ReportFolderPath = ReportIOUtils.GetReportFolderPath();

            string sFilePath = $"{ReportFolderPath}\\{sReportName}.hwreport";
            name = sReportName;
            lastUpdatedTime = DateTime.Now;

            try
            {
                // Creates the report folder when it does not yet exist, so the first save does not
                // fail on a missing directory.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(sFilePath));

                Stream stream = new FileStream(sFilePath, System.IO.FileMode.Create, FileAccess.Write);
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, this);
                stream.Dispose();

                return true;
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(ex);
                return false;
            }
        }

        public abstract bool Load(string sFilePath);

        public abstract bool Export(string sFilePath);

    }
}
