using System.Collections.Generic;
using System.IO;

namespace QUADATIA.Data
{
    /// <summary>
    /// An in-memory list of records kept in one file: the folder, the file name and the full
    /// path, with the load, save and append that a collection of a record type writes.
    /// </summary>
    public abstract class BaseCollection<T>
    {
        private readonly List<T> mList = new List<T>();
        private string mBackupFilePath;
        protected string mFilePath;
        protected string mFileName;
        protected string mFileFullPath;
        protected int mVersion;

        public BaseCollection(string fileId, string fileName, short version)
        {
            mFileName = fileName;
            mVersion = version;
        }

        /// <summary>Sets the folder; the full path is the folder and the file name.</summary>
        protected void setFilePath(string filePath)
        {
            mFilePath = filePath;
            mFileFullPath = Path.Combine(filePath, mFileName);
        }

        protected void setBackupFilePath(string filePath)
        {
            mBackupFilePath = filePath;
        }

        protected void setFileName(string fileName)
        {
            mFileName = fileName;
            if (mFilePath != null)
                mFileFullPath = Path.Combine(mFilePath, fileName);
        }

        public void clear() { mList.Clear(); }
        public int size() { return mList.Count; }
        public T get(int index) { return mList[index]; }
        public void addAll(List<T> items) { mList.AddRange(items); }

        public virtual bool add(T o)
        {
            mList.Add(o);
            return true;
        }

        public virtual void add(int index, T o)
        {
            mList.Insert(index, o);
        }

        public abstract bool saveFile();
        public abstract bool saveFile(string path);
        public abstract bool loadFile();
        public abstract bool loadFile(string path);
        public abstract bool appendFile(T item);
    }
}
