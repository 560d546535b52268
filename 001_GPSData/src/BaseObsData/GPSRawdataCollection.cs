/*
 * Keeps a list of GPS raw records in memory and mirrors it in one binary file: a fixed header
 * followed by fixed-size record slots. setRawFile opens the file, reads the header and counts
 * slots from the file length. A file with an older version is loaded, adjusted and rewritten in
 * the current layout. A file with a foreign tag or an unsupported version makes it start a fresh
 * sibling file instead. appendFile adds one record at the end, the reWrite methods patch single
 * fields of one slot in place, and delete marks a slot removed, so mTotal counts slots while
 * mValidTotal counts live records. The reading and patching methods seek back to the end of the
 * stream when done, which is where appendFile writes, and the static IS_POSITIVE_SEQUENCE sets the
 * record order for both reading and writing.
 */
using BaseObsData;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.IO;
using QUADATIA.Data;
using BaseGPSData;
using AntennaAndReceiver;
using QUADATIA.BaseMath;

/**
 * GPS Rawdata可以用IS_POSITIVE_SEQUENCE变量控制正反序读写,IS_POSITIVE_SEQUENCE为true,则正序,否则反序
 */
namespace BaseObsData
{
    public class GPSRawdataCollection : BaseCollection<GPSRawData>
    {
        /// <summary>
        /// Shared by every instance. When true, list item 0 is file slot 0. When false, the list is
        /// written last to first and read back from the last slot, so a save and a load under the
        /// same setting keep the list order, while switching the setting between them reverses it.
        /// </summary>
        public static bool IS_POSITIVE_SEQUENCE = true;     //正反序读写
        /// <summary>
        /// Hours. In this class it is read only when upgrading files older than version 6: each
        /// start and record time is moved back by Timezone * 3600 * 1000 ms, so the default 8
        /// subtracts 28,800,000 ms.
        /// </summary>
        public static double Timezone = 8;     //时区

        /// <summary>
        /// Stream of the open data file. It is null until a file is opened and is set back to null
        /// by Close, after which the next save or append reopens it.
        /// </summary>
        private FileStream mRawFile;
        /// <summary>
        /// Only compared in saveFile(string), so that this stream is not closed there.
        /// </summary>
        private FileStream mRawBakFile;
        /// <summary>
        /// Number of whole record slots in the file, removed ones included, derived as (file length
        /// - header length) / record length.
        /// </summary>
        private int mTotal;
        /// <summary>
        /// Records not marked removed. The same count is stored in the header at
        /// HEAD_VALIDCOUNT_POSITION, which appendFile and delete patch alongside this field.
        /// </summary>
        private int mValidTotal;
        /// <summary>
        /// Stored as one header byte, 1 for true. openLib carries it over to the next file only
        /// when that file has no records yet.
        /// </summary>
        private bool mIsConvertOnLine;
        /// <summary>
        /// Set through setParamCalculater and consulted only while upgrading files older than
        /// version 5; when it is null, that step is skipped.
        /// </summary>
        private IParamCalculate mParamCalculater;
        /// <summary>
        /// Nine doubles written to the header in the order Sx, Sy, Sh, Tx, Ty, Th, Dx, Dy, Dh;
        /// setTrunkPt and setRawFile keep it non-null.
        /// </summary>
        private TruckPoint mTrunkPt = new TruckPoint();
        /// <summary>
        /// The header's last int. It stays -1 unless it is read from a version 6 or later header or
        /// set through setFileUploadId.
        /// </summary>
        private int mFileUploadId = -1;

        /// <summary>
        /// Fills the shared header constants. The header holds the tag "GPS" (3 UTF-8 bytes), the
        /// version (2), the convert flag (1), the valid count (4), nine truck-point doubles (72)
        /// and the upload id (4). That gives HEAD_Length 86, the flag at offset 5 and the valid
        /// count at offset 6. Because these fields are static, they stay null or 0 until the first
        /// instance is built.
        /// </summary>
        public GPSRawdataCollection() : base(GPS_RAWDATA_FILE_ID, GPS_RAWDATA_FILE_NAME, GPSRawData.VERSION)
        {
            mTrunkPt.IsUsing = true;
            GPS_VERSION = Encoding.UTF8.GetBytes("GPS");
            HEAD_Length = GPS_VERSION.Length + 2 + 1 + 4 + 72 + 4;//文件头
            HEAD_ISCONVERTONLINE_POSITION = GPS_VERSION.Length + 2;
            HEAD_VALIDCOUNT_POSITION = GPS_VERSION.Length + 2 + 1;
        }
        /// <summary>
        /// Always returns true, because failures inside setFilePath are swallowed.
        /// </summary>
        protected bool createFile(string filePath)
        {
            setFilePath(filePath);
            return true;
        }
        protected void setFilePath(string filePath)
        {
            // Any exception here, including one from opening or upgrading the file, is dropped, so
            // the caller gets no sign that no file was opened.
            try
            {
                // The argument is created as a directory, not a file; the file opened afterwards
                // is whatever mFileFullPath holds after base.setFilePath.
                Directory.CreateDirectory(filePath);
                base.setFilePath(filePath);
                setRawFile(mFileFullPath);
            }
            catch (Exception e)
            {
            }
        }
        private void setBackupFilePath(string filePath)
        {
            base.setBackupFilePath(filePath);
        }
        private bool isConvertOnLine()
        {
            return mIsConvertOnLine;
        }
        private void setIsConvertOnLine(bool isConvertOnLine)
        {
            // The flag is persisted at once by rewriting the header when a file is open. An
            // IOException is dropped, but the field already holds the new value.
            this.mIsConvertOnLine = isConvertOnLine;
            try
            {
                if (mRawFile != null)
                {
                    WriteHeadInfo();
                }
            }
            catch (IOException e)
            {
            }
        }
        /// <summary>
        /// Opens a file and reads its header. A file shorter than a version 1 header gets a fresh
        /// current header. A file with a foreign tag, or a version that is zero, negative or newer
        /// than this code supports, is left alone, and a new empty file named name_1, name_2, ...
        /// is created next to it. Older versions are loaded, upgraded in memory and saved in the current
        /// layout.
        /// </summary>
        private void setRawFile(string filePath)
        {
            // Drops the records of the previously open file. For a file already in the current
            // layout, the list stays empty until loadFile is called; only an upgrade loads records
            // here.
            clear();
            // Reset so that a header older than version 6 carries over no upload id from the
            // previous file.
            mFileUploadId = -1;
            // FileMode.OpenOrCreate creates a missing file, which then gets a fresh header below.
            mRawFile = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            mRawFile.Seek(0, SeekOrigin.Begin);
            // getHeadLength(1) is 5: the 3-byte tag plus the 2-byte version, the least needed to
            // identify the file.
            if (mRawFile.Length >= getHeadLength(1))
            {
                byte[] b = new byte[GPSRawdataCollection.GPS_VERSION.Length];
                mRawFile.Read(b, 0, b.Length);
                byte[] d = new byte[2];
                mRawFile.Read(d, 0, d.Length);
                int v = BitConverter.ToInt16(U.swap(d), 0);
                // A version of 0 or below would index DATA_LENGTH at -1 or less, and a newer
                // version has a layout this code does not know, so neither is read.
                if (!U.isEquals(b, GPS_VERSION) || v > BaseObsData.GPSRawData.VERSION || v <= 0)
                {
                    mRawFile.Close();
                    string name = Path.GetFileNameWithoutExtension(filePath);
                    // Tries name_1, name_2, ... in mFilePath with RawData.RAWDATA_EXT and takes
                    // the first name that does not exist; the rejected file is closed and left
                    // unchanged.
                    for (int i = 1; i < int.MaxValue; i++)
                    {
                        String path2 = mFilePath + "\\" + name + "_" + i + RawData.RAWDATA_EXT;
                        if (!File.Exists(path2))
                        {
                            mRawFile = new FileStream(path2, FileMode.Create);
                            // The new file starts empty and gets a current header, so both counts
                            // are 0.
                            mRawFile.SetLength(0);
                            mValidTotal = mTotal = 0;
                            mVersion = BaseObsData.GPSRawData.VERSION;
                            WriteHeadInfo();
                            return;
                        }
                    }
                }
                else
                {
                    // Fields that older headers lack are reset to defaults here, before the
                    // version-dependent reads.
                    long length = mRawFile.Length;
                    mTrunkPt = new TruckPoint();
                    mTrunkPt.IsUsing = true;
                    mIsConvertOnLine = false;
                    mValidTotal = 0;
                    int i_length = getHeadLength(v);//文件头长度
                    // Fields follow the tag and version in this order: convert byte from version
                    // 3, valid count from version 2, nine truck-point doubles from version 5,
                    // upload id from version 6. Each read advances the stream, so the order must
                    // match WriteHeadInfo.
                    if (v >= 2)
                    {
                        if (v >= 3)
                        {
                            byte[] x = new byte[1];
                            mRawFile.Read(x, 0, x.Length);
                            mIsConvertOnLine = (x[0] == 1);
                        }
                        byte[] iv = new byte[4];
                        mRawFile.Read(iv, 0, iv.Length);
                        mValidTotal = BitConverter.ToInt32(U.swap(iv), 0);
                        if (v >= 5)
                        {
                            iv = new byte[8];
                            mRawFile.Read(iv, 0, iv.Length);
                            mTrunkPt.Sx = BitConverter.ToDouble(U.swap(iv), 0);
                            mRawFile.Read(iv, 0, iv.Length);
                            mTrunkPt.Sy = BitConverter.ToDouble(U.swap(iv), 0);
                            mRawFile.Read(iv, 0, iv.Length);
                            mTrunkPt.Sh = BitConverter.ToDouble(U.swap(iv), 0);
                            mRawFile.Read(iv, 0, iv.Length);
                            mTrunkPt.Tx = BitConverter.ToDouble(U.swap(iv), 0);
                            mRawFile.Read(iv, 0, iv.Length);
                            mTrunkPt.Ty = BitConverter.ToDouble(U.swap(iv), 0);
                            mRawFile.Read(iv, 0, iv.Length);
                            mTrunkPt.Th = BitConverter.ToDouble(U.swap(iv), 0);
                            mRawFile.Read(iv, 0, iv.Length);
                            mTrunkPt.Dx = BitConverter.ToDouble(U.swap(iv), 0);
                            mRawFile.Read(iv, 0, iv.Length);
                            mTrunkPt.Dy = BitConverter.ToDouble(U.swap(iv), 0);
                            mRawFile.Read(iv, 0, iv.Length);
                            mTrunkPt.Dh = BitConverter.ToDouble(U.swap(iv), 0);
                        }
                        if (v >= 6)
                        {
                            iv = new byte[4];
                            mRawFile.Read(iv, 0, iv.Length);
                            mFileUploadId = BitConverter.ToInt32(U.swap(iv), 0);
                        }
                    }
                    // Integer division drops a trailing partial record. For example, a version 6
                    // file holding 86 bytes plus 2.5 records' worth of bytes gives mTotal 2.
                    mTotal = (int)((length - i_length) / GPSRawData.DATA_LENGTH[v - 1]);
                    // An older file is read with its own version's record size and offsets, then
                    // the data is fixed in memory and the file is rewritten in the current layout.
                    if (v < BaseObsData.GPSRawData.VERSION)
                    {//需要先转换
                        // mVersion sets the record size and header length used by the readers
                        // behind loadFile, so it must hold the old version while reading.
                        mVersion = v;
                        loadFile();
                        // mParamCalculater has to be set before the file is opened for this
                        // recalculation to run.
                        if (v < 5)
                        {//需要重新计算修正数，信息头起止点等等
                            if (mParamCalculater != null)
                            {
                                mParamCalculater.setUseSlopeCorrectAndTruckPoint(this);
                            }
                        }
                        // mVersion still equals v here. Example: with Timezone 8, a start time of
                        // 1,000,000,000 ms becomes 971,200,000 ms.
                        if (mVersion < 6)
                        {//时戳减去时区
                            for (int i = 0; i < size(); i++)
                            {
                                GPSRawData r = get(i);
                                long timestamp = (long)(r.getStartTime() - Timezone * 3600.0 * 1000.0);
                                r.setStartTime(timestamp);
                                timestamp = (long)(r.getRecTime() - Timezone * 3600.0 * 1000.0);
                                r.setRecTime(timestamp);
                            }
                        }
                        // Switching to the current version before saveFile makes it write the
                        // current header and record layout over the old file.
                        mVersion = BaseObsData.GPSRawData.VERSION;
                        saveFile();
                        // Read again because saveFile truncated and rewrote the file.
                        length = mRawFile.Length;
                    }
                    // Leaves the stream at the end so that the next appendFile writes after the
                    // last record.
                    mRawFile.Seek(length, SeekOrigin.Begin);
                }
            }
            else
            {
                // A file shorter than 5 bytes, including one just created, is treated as new, and
                // a current header is written from offset 0.
                mValidTotal = mTotal = 0;
                mVersion = BaseObsData.GPSRawData.VERSION;
                WriteHeadInfo();
            }
        }

        /// <summary>
        /// Writes the header in the current layout at offset 0, always with GPSRawData.VERSION
        /// whatever mVersion holds, then returns to the end of the stream. It overwrites the first
        /// HEAD_Length bytes, so it fits only a file already in the current layout, which
        /// setRawFile ensures.
        /// </summary>
        private void WriteHeadInfo()
        {
            mRawFile.Seek(0, SeekOrigin.Begin);

            byte[] b = GPSRawdataCollection.GPS_VERSION;
            mRawFile.Write(b, 0, b.Length);
            // The readers take 2 bytes here, so this matches them only while VERSION is a 16-bit
            // type.
            b = BitConverter.GetBytes(BaseObsData.GPSRawData.VERSION);
            b = U.swap(b);
            mRawFile.Write(b, 0, b.Length);

            if (mIsConvertOnLine)
            {//当前转换方式
                mRawFile.WriteByte(1);
            }
            else
            {
                mRawFile.WriteByte(0);
            }
            // appendFile and delete later patch just these 4 bytes at offset 6 rather than
            // rewriting the whole header.
            b = BitConverter.GetBytes(mValidTotal);
            mRawFile.Write(U.swap(b), 0, b.Length);
            b = BitConverter.GetBytes(mTrunkPt.Sx);
            mRawFile.Write(U.swap(b), 0, b.Length);
            b = BitConverter.GetBytes(mTrunkPt.Sy);
            mRawFile.Write(U.swap(b), 0, b.Length);
            b = BitConverter.GetBytes(mTrunkPt.Sh);
            mRawFile.Write(U.swap(b), 0, b.Length);
            b = BitConverter.GetBytes(mTrunkPt.Tx);
            mRawFile.Write(U.swap(b), 0, b.Length);
            b = BitConverter.GetBytes(mTrunkPt.Ty);
            mRawFile.Write(U.swap(b), 0, b.Length);
            b = BitConverter.GetBytes(mTrunkPt.Th);
            mRawFile.Write(U.swap(b), 0, b.Length);
            b = BitConverter.GetBytes(mTrunkPt.Dx);
            mRawFile.Write(U.swap(b), 0, b.Length);
            b = BitConverter.GetBytes(mTrunkPt.Dy);
            mRawFile.Write(U.swap(b), 0, b.Length);
            b = BitConverter.GetBytes(mTrunkPt.Dh);
            mRawFile.Write(U.swap(b), 0, b.Length);
            b = BitConverter.GetBytes(mFileUploadId);
            mRawFile.Write(U.swap(b), 0, b.Length);

            mRawFile.Seek(mRawFile.Length, SeekOrigin.Begin);
        }

        public int getTotal()
        {//读取有效条数，包括禁用的
            return mTotal;
        }
        public int getValidTotal()
        {//读取有效条数，不包括禁用的
            return mValidTotal;
        }
        /// <summary>
        /// Reads up to Length parseable records starting at file slot start, using the record size
        /// of mVersion. Slots that tryParse rejects are skipped without being counted, and reading
        /// stops at mTotal, so the list can be shorter. Example: start 0, Length 3, mTotal 5, slot
        /// 1 rejected: slots 0 to 3 are read and 0, 2 and 3 are returned.
        /// </summary>
        List<GPSRawData> positiveRead(int start, int Length)
        {//正序
            List<GPSRawData> data = new List<GPSRawData>();
            if (Length > 0 && start >= 0)
            {
                // Clamp example: start 3, Length 10, mTotal 5 reads at most 2 slots. A start at or
                // past mTotal gives a zero or negative Length and an empty list.
                if ((start + Length) > mTotal)
                {
                    Length = (mTotal - start);
                }
                int headLength = getHeadLength(mVersion);
                // The slot offset is start * record length + header length, both taken from
                // mVersion so that old files can be read before they are upgraded.
                mRawFile.Seek(start * GPSRawData.DATA_LENGTH[mVersion - 1] + headLength, SeekOrigin.Begin);
                long len = mRawFile.Length;
                byte[] iy = new byte[GPSRawData.DATA_LENGTH[mVersion - 1]];
                int count = 0;
                for (int i = 0; i < Length; i++)
                {
                    if (start + count >= mTotal)
                    {
                        break;
                    }
                    mRawFile.Read(iy, 0, iy.Length);
                    GPSRawData raw = GPSRawData.tryParse(iy, start + count, mVersion);
                    if (raw != null)
                    {
                        data.Add(raw);
                    }
                    else
                    {
                        // Undoes the loop step so that a rejected slot does not use up the
                        // requested count, while count still moves on to the next slot.
                        i--;
                    }
                    count++;
                }
                mRawFile.Seek(mRawFile.Length, SeekOrigin.Begin);
            }
            return data;
        }

        /// <summary>
        /// Same contract as positiveRead, but start counts back from the last slot. With mTotal 5,
        /// start 0 reads slot 4 first and start 1 begins at slot 3. Each slot is sought on its own
        /// because reading runs backwards.
        /// </summary>
        List<GPSRawData> reverseRead(int start, int Length)
        {//反序
            List<GPSRawData> data = new List<GPSRawData>();
            if (Length > 0 && start >= 0)
            {
                if ((start + Length) > mTotal)
                {
                    Length = (mTotal - start);
                }
                int iy_Length = GPSRawData.DATA_LENGTH[mVersion - 1];
                byte[] iy = new byte[iy_Length];
                long len = mRawFile.Length;
                GPSRawData raw = null;
                int count = 0;
                for (int i = 0; i < Length; i++)
                {
                    if (start + count >= mTotal)
                    {
                        break;
                    }
                    int index = mTotal - start - count- 1;

                    // Offsets are measured from the header, so a trailing partial record is ignored.
                    mRawFile.Seek(getHeadLength(mVersion) + (long)index * iy_Length, SeekOrigin.Begin);
                    mRawFile.Read(iy, 0, iy.Length);
                    raw = GPSRawData.tryParse(iy, index, mVersion);
                    if (raw != null)
                    {
                        data.Add(raw);
                    }
                    else
                    {
                        i--;
                    }
                    count++;
                }
                mRawFile.Seek(mRawFile.Length, SeekOrigin.Begin);
            }
            return data;
        }

        /// <summary>
        /// Patches the name field of one slot in the file only; the in-memory record is not
        /// touched. An empty name leaves the field as it is, and name must not be null.
        /// </summary>
        void reWriteName(int position, string name)
        {
            if (position < 0 || position >= mTotal)
            {
                return;
            }
            if (!name.Equals(""))
            {
                if (name.Length > BaseObsData.GPSRawData.PTNAME_MAXLENGTH)
                {//最多只取 PTNAME_MAXLENGTH 位字符
                    name = name.Substring(0, BaseObsData.GPSRawData.PTNAME_MAXLENGTH);
                }
                // Characters that encode to several bytes can still overflow the field, so the
                // last character is dropped until the Encoding.Default byte count fits.
                while (System.Text.Encoding.Default.GetByteCount(name) > BaseObsData.GPSRawData.PTNAME_MAXLENGTH)
                {
                    name = name.Substring(0, name.Length - 1);
                }
                // The rest of the slot is cleared, so no bytes of a longer old value remain.
                byte[] nameBytes = System.Text.Encoding.Default.GetBytes(name);//Other Chinese language
                // The offset uses the current record size and HEAD_Length, not mVersion. Every
                // reWrite method and delete therefore assumes a file in the current layout.
                mRawFile.Seek(position * BaseObsData.GPSRawData.DATA_LENGTH[GPSRawData.VERSION - 1] + BaseObsData.GPSRawData.PTNAME_START_POS + HEAD_Length, SeekOrigin.Begin);
                mRawFile.Write(nameBytes, 0, nameBytes.Length);
                mRawFile.Write(new byte[BaseObsData.GPSRawData.PTNAME_MAXLENGTH - nameBytes.Length], 0, BaseObsData.GPSRawData.PTNAME_MAXLENGTH - nameBytes.Length);
                mRawFile.Seek(mRawFile.Length, SeekOrigin.Begin);
            }
        }
        /// <summary>
        /// Unlike reWriteName, this always writes: the field gets the trimmed text followed by zero
        /// padding up to DESCRIPT_MAXLENGTH bytes.
        /// </summary>
        void reWriteDescription(int position, string description)
        {
            if (position < 0 || position >= mTotal)
            {
                return;
            }
            // A null description clears the stored text.
            if (description == null)
            {
                description = "";
            }
            else if (description.Length > BaseObsData.GPSRawData.DESCRIPT_MAXLENGTH)
            {//最多只取 DESCRIPT_MAXLENGTH 位字符
                description = description.Substring(0, BaseObsData.GPSRawData.DESCRIPT_MAXLENGTH);
            }
            // Same byte-count trim as for the name.
            while (System.Text.Encoding.Default.GetByteCount(description) > BaseObsData.GPSRawData.DESCRIPT_MAXLENGTH)
            {
                description = description.Substring(0, description.Length - 1);
            }
            byte[] nameBytes = System.Text.Encoding.Default.GetBytes(description);//Other Chinese language
            mRawFile.Seek(position * BaseObsData.GPSRawData.DATA_LENGTH[GPSRawData.VERSION - 1] + BaseObsData.GPSRawData.DESCRIPT_START_POS + HEAD_Length, SeekOrigin.Begin);
            mRawFile.Write(nameBytes, 0, nameBytes.Length);
            mRawFile.Write(new byte[BaseObsData.GPSRawData.DESCRIPT_MAXLENGTH - nameBytes.Length], 0, BaseObsData.GPSRawData.DESCRIPT_MAXLENGTH - nameBytes.Length);
            mRawFile.Seek(mRawFile.Length, SeekOrigin.Begin);
        }
        void reWriteTargetHeight(int position, double height)
        {
            if (position < 0 || position >= mTotal)
            {
                return;
            }
            // The 8 bytes of the double pass through U.swap like the header values and land at
            // TARGETH_START_POS within the slot.
            byte[] temp = BitConverter.GetBytes(height);
            mRawFile.Seek(position * BaseObsData.GPSRawData.DATA_LENGTH[GPSRawData.VERSION - 1] + BaseObsData.GPSRawData.TARGETH_START_POS + HEAD_Length, SeekOrigin.Begin);
            mRawFile.Write(U.swap(temp), 0, temp.Length);
            mRawFile.Seek(mRawFile.Length, SeekOrigin.Begin);
        }
        void reWriteTargetHType(int position, AntHeightType type)
        {
            if (position < 0 || position >= mTotal)
            {
                return;
            }
            mRawFile.Seek(position * BaseObsData.GPSRawData.DATA_LENGTH[GPSRawData.VERSION - 1] + BaseObsData.GPSRawData.ANTHTYPE_START_POS + HEAD_Length, SeekOrigin.Begin);
            // The cast keeps only the low 8 bits of the enum value.
            mRawFile.WriteByte((byte)type);
            mRawFile.Seek(mRawFile.Length, SeekOrigin.Begin);
        }
        void reWriteStation(int position, double station)
        {
            if (position < 0 || position >= mTotal)
            {
                return;
            }
            // Same 8-byte pattern as the target height, at STATION_START_POS.
            byte[] temp = BitConverter.GetBytes(station);
            mRawFile.Seek(position * BaseObsData.GPSRawData.DATA_LENGTH[GPSRawData.VERSION - 1] + BaseObsData.GPSRawData.STATION_START_POS + HEAD_Length, SeekOrigin.Begin);
            mRawFile.Write(U.swap(temp), 0, temp.Length);
            mRawFile.Seek(mRawFile.Length, SeekOrigin.Begin);
        }
        void reWriteUseSlopeCorrection(int position, bool useSlopeCorrection)
        {
            if (position < 0 || position >= mTotal)
            {
                return;
            }
            // One byte: 1 for true, 0 for false.
            byte[] sc = new byte[] { (byte)(useSlopeCorrection ? 1 : 0) };
            mRawFile.Seek(position * BaseObsData.GPSRawData.DATA_LENGTH[GPSRawData.VERSION - 1] + BaseObsData.GPSRawData.USE_SLOPE_CORRECTION_POS + HEAD_Length, SeekOrigin.Begin);
            mRawFile.Write(sc, 0, sc.Length);
            mRawFile.Seek(mRawFile.Length, SeekOrigin.Begin);
        }
        void reWriteAntenna(int position, Antenna antenna)
        {
            if (position < 0 || position >= mTotal)
            {
                return;
            }
            // Joins maker and model with ':'. The text is cut by characters only, and no zero
            // padding follows, so bytes of a longer earlier value past the new text remain.
            string antstr = antenna.getManiFator() + ":" + antenna.getModel();
            if (!antstr.Equals(""))
            {
                if (antstr.Length > BaseObsData.GPSRawData.ANT_MAXLENGTH)
                {//最多只取 ANT_MAXLENGTH 位字符
                    antstr = antstr.Substring(0, BaseObsData.GPSRawData.ANT_MAXLENGTH);
                }
                byte[] antbyte = System.Text.Encoding.Default.GetBytes(antstr);//Other Chinese language
                mRawFile.Seek(position * BaseObsData.GPSRawData.DATA_LENGTH[GPSRawData.VERSION - 1] + BaseObsData.GPSRawData.ANT_START_POS + HEAD_Length, SeekOrigin.Begin);
                mRawFile.Write(antbyte, 0, antbyte.Length);
                mRawFile.Seek(mRawFile.Length, SeekOrigin.Begin);
            }
        }

        public void reWriteNEZ(int position, NEZ nez)
        {
            if (position < 0 || position >= mTotal)
            {
                return;
            }
            // N, E and Z are written as three consecutive doubles, 24 bytes from NEZ_START_POS.
            mRawFile.Seek(position * BaseObsData.GPSRawData.DATA_LENGTH[GPSRawData.VERSION - 1] + BaseObsData.GPSRawData.NEZ_START_POS + HEAD_Length, SeekOrigin.Begin);
            byte[] n = BitConverter.GetBytes(nez.N);
            byte[] e = BitConverter.GetBytes(nez.E);
            byte[] z = BitConverter.GetBytes(nez.Z);
            mRawFile.Write(U.swap(n), 0, n.Length);
            mRawFile.Write(U.swap(e), 0, e.Length);
            mRawFile.Write(U.swap(z), 0, z.Length);
            mRawFile.Seek(mRawFile.Length, SeekOrigin.Begin);
        }
        void reWriteRegulatePt(int position, BLH regulatePt)
        {
            if (position < 0 || position >= mTotal)
            {
                return;
            }
            // B, L and H are written as three consecutive doubles from REGULATEPT_START_POS.
            mRawFile.Seek(position * BaseObsData.GPSRawData.DATA_LENGTH[GPSRawData.VERSION - 1] + BaseObsData.GPSRawData.REGULATEPT_START_POS + HEAD_Length, SeekOrigin.Begin);
            byte[] b = BitConverter.GetBytes(regulatePt.B);
            byte[] l = BitConverter.GetBytes(regulatePt.L);
            byte[] h = BitConverter.GetBytes(regulatePt.H);
            mRawFile.Write(U.swap(b), 0, b.Length);
            mRawFile.Write(U.swap(l), 0, l.Length);
            mRawFile.Write(U.swap(h), 0, h.Length);
            mRawFile.Seek(mRawFile.Length, SeekOrigin.Begin);
        }

        void reWritePointId(int position, int id)
        {
            if (position < 0 || position >= mTotal)
            {
                return;
            }
            byte[] temp = BitConverter.GetBytes(id);
            // The 4-byte id goes to POINT_ID_POS.
            mRawFile.Seek(position * BaseObsData.GPSRawData.DATA_LENGTH[GPSRawData.VERSION - 1] + BaseObsData.GPSRawData.POINT_ID_POS + HEAD_Length, SeekOrigin.Begin);
            mRawFile.Write(U.swap(temp), 0, temp.Length);
            mRawFile.Seek(mRawFile.Length, SeekOrigin.Begin);
        }

        /// <summary>
        /// Marks a slot removed by overwriting its leading bytes with HEAD_REMOVED. The slot stays
        /// in the file, so mTotal is unchanged and only the valid count drops; the in-memory list
        /// is not changed.
        /// </summary>
        void delete(int index)
        {
            if (index < 0 || index >= mTotal)
            {
                return;
            }
            mRawFile.Seek(index * BaseObsData.GPSRawData.DATA_LENGTH[GPSRawData.VERSION - 1] + HEAD_Length, SeekOrigin.Begin);
            byte[] temp = U.swap(BaseObsData.GPSRawData.HEAD_REMOVED);
            mRawFile.Write(temp, 0, temp.Length);
            // The header's valid count at offset 6 is patched to mValidTotal - 1 before the field
            // itself is decremented.
            mRawFile.Seek(HEAD_VALIDCOUNT_POSITION, SeekOrigin.Begin);
            byte[] vn = BitConverter.GetBytes((mValidTotal - 1));
            mRawFile.Write(U.swap(vn), 0, vn.Length);
            mRawFile.Seek(mRawFile.Length, SeekOrigin.Begin);

            if (mValidTotal > 0)
            {
                mValidTotal--;
            }
        }

        /// <summary>
        /// Switches to fileName inside mFilePath and returns true at once if that file is already
        /// open. The previous convert mode is kept only when the new file has no records. A file
        /// with records and a different mode returns false but stays open with its own mode.
        /// </summary>
        private bool openLib(string fileName)
        {
            if (fileName.Equals(""))
            {
                return false;
            }
            if (fileName.Equals(mFileName) && mRawFile != null)
            {
                return true;
            }
            String file = mFilePath + "\\" + fileName;
            if (!File.Exists(file))
            {
                return false;
            }
            try
            {
                // Read before setRawFile, which may replace mIsConvertOnLine with the flag stored
                // in the new file.
                bool isConvert = isConvertOnLine();
                setFileName(fileName);
                setRawFile(file);
                if (isConvert != isConvertOnLine())
                {// 不同的
                    if (mTotal > 0)
                    {// 已经记录的文件
                        return false;
                    }
                    setIsConvertOnLine(isConvert);
                    // 还没写入数据和仅加解流的执行拼改写文件头
                    WriteHeadInfo();
                }
                return true;
            }
            catch (Exception e)
            {
            }
            return false;
        }
        /// <summary>
        /// Rewrites the open file from memory: it truncates it, writes a fresh header, then writes
        /// only records whose device is TYPE_GPS, in the configured order. The header's valid count
        /// is mValidTotal as it was before the write, not the number of records written. mTotal is
        /// then set to the number of records written.
        /// </summary>
        public override bool saveFile()
        {
            bool flag;
            try
            {
                if (mRawFile == null)
                {
                    // This is the reopen path after Close. FileMode.Open throws for a missing
                    // file, and the catch turns that into false.
                    Directory.CreateDirectory(mFilePath);
                    base.setFilePath(mFilePath);
                    mRawFile = new FileStream(mFileFullPath, FileMode.Open, FileAccess.ReadWrite);
                }
                // Truncation comes before any write, so an exception midway leaves a partial file.
                mRawFile.SetLength(0);//清空
                WriteHeadInfo();
                // Null entries and devices other than TYPE_GPS are skipped, so the file can hold
                // fewer records than the list.
                if (GPSRawdataCollection.IS_POSITIVE_SEQUENCE)
                {//正序读取
                    for (int i = 0; i < size(); i++)
                    {
                        GPSRawData raw = get(i);
                        if (raw == null)
                        {
                            continue;
                        }
                        Device device = raw.getDevice();
                        if (device == Device.TYPE_GPS)
                        {
                            byte[] iy = raw.toBytes();
                            mRawFile.Write(iy, 0, iy.Length);
                        }
                    }
                }
                else
                {//反序读取
                    // Written last to first so that reverseRead, which starts from the final slot,
                    // restores the list order.
                    for (int i = size() - 1; i >= 0; i--)
                    {
                        GPSRawData raw = get(i);
                        if (raw == null)
                        {
                            continue;
                        }
                        Device device = raw.getDevice();
                        if (device == Device.TYPE_GPS)
                        {
                            byte[] iy = raw.toBytes();
                            mRawFile.Write(iy, 0, iy.Length);
                        }
                    }
                }
                mTotal = (int)((mRawFile.Length - HEAD_Length) / GPSRawData.DATA_LENGTH[GPSRawData.VERSION - 1]);
                flag = true;
            }
            catch (Exception e)
            {
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// Reads all mTotal slots of the open file into the cleared list in the configured order.
        /// Returns false when no file is open or reading throws.
        /// </summary>
        public override bool loadFile()
        {
            if (mRawFile == null)
            {
                return false;
            }
            clear();
            // Reset first, so a failed read leaves it at 0; on success it becomes the number of
            // records tryParse accepted.
            mValidTotal = 0;
            try
            {
                if (GPSRawdataCollection.IS_POSITIVE_SEQUENCE)
                {//正序读取
                    addAll(positiveRead(0, mTotal));
                }
                else
                {//反序读取
                    addAll(reverseRead(0, mTotal));
                }
                mValidTotal = size();
                return true;
            }
            catch (Exception e)
            {
            }
            return false;
        }
        /// <summary>
        /// Writes one TYPE_GPS item at the end of the file and updates the counts and the header;
        /// other devices and null return false. The item is not added to the in-memory list here,
        /// but its index is set to its slot number.
        /// </summary>
        public override bool appendFile(GPSRawData item)
        {
            try
            {
                if (item != null)
                {
                    Device device = item.getDevice();
                    if (device == Device.TYPE_GPS)
                    {
                        byte[] b = item.toBytes();
                        if (mRawFile == null)
                        {
                            try
                            {
                                // Opens the file lazily after Close or before any file was opened;
                                // an exception here returns false.
                                setRawFile(mFileFullPath);
                            }
                            catch (Exception e)
                            {
                                return false;
                            }
                        }
                        // For the first record, the header is rewritten in the current layout
                        // before the record follows it.
                        if (mTotal == 0)
                        {
                            mVersion = BaseObsData.GPSRawData.VERSION;
                            WriteHeadInfo();
                        }
                        else
                        {
                            int headLength = GPSRawdataCollection.HEAD_Length;//文件头
                            int raw_length = GPSRawData.DATA_LENGTH[GPSRawData.VERSION - 1];
                            // If the bytes after the header do not form a whole number of records,
                            // zeros fill the last slot first. Example: with a remainder of 10 and
                            // record length L, L - 10 zero bytes are written so the new record
                            // starts on a slot boundary.
                            int remainder = (int)((mRawFile.Length - headLength) % raw_length);
                            if (remainder > 0)
                            {
                                int skip = raw_length - remainder;
                                byte[] skipnull = new byte[skip];
                                mRawFile.Seek(mRawFile.Length, SeekOrigin.Begin);
                                mRawFile.Write(skipnull, 0, skipnull.Length);
                            }
                        }

                        // Written at the current position, which the steps above leave at the end
                        // of the stream.
                        mRawFile.Write(b, 0, b.Length);
                        // The header count gets mValidTotal + 1 before the field is incremented,
                        // keeping file and memory equal.
                        mRawFile.Seek(HEAD_VALIDCOUNT_POSITION, SeekOrigin.Begin);
                        byte[] vn = BitConverter.GetBytes((mValidTotal + 1));
                        mRawFile.Write(U.swap(vn), 0, vn.Length);
                        mRawFile.Seek(mRawFile.Length, SeekOrigin.Begin);

                        item.setIndex(mTotal);
                        mTotal++;
                        mValidTotal++;
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
            }
            return false;
        }
        /// <summary>
        /// Writes the header and the TYPE_GPS records to path in the current layout without
        /// changing which file is open. The header bytes repeat WriteHeadInfo field for field, so a
        /// layout change must be made in both places. mTotal and mValidTotal are not updated.
        /// </summary>
        public override bool saveFile(string path)
        {//保存
            bool flag = false;
            FileStream raw_fw = null;
            try
            {// 同一文件不关流
                // Reuses the open stream for the current file; a second FileStream with write
                // access to the same file would fail with a sharing violation.
                if (path.Equals(mFileFullPath) && mRawFile != null)
                {
                    raw_fw = mRawFile;
                }
                else
                {
                     raw_fw = new FileStream(path, FileMode.OpenOrCreate  , FileAccess.ReadWrite);
                }
                // OpenOrCreate keeps the old content, so SetLength(0) is what discards it.
                raw_fw.SetLength(0);
                raw_fw.Seek(0, SeekOrigin.Begin);

                byte[] b = GPSRawdataCollection.GPS_VERSION;
                raw_fw.Write(b, 0, b.Length);
                b = BitConverter.GetBytes(BaseObsData.GPSRawData.VERSION);
                b = U.swap(b);
                raw_fw.Write(b, 0, b.Length);

                if (mIsConvertOnLine)
                {//当前转换方式
                    raw_fw.WriteByte(1);
                }
                else
                {
                    raw_fw.WriteByte(0);
                }
                b = BitConverter.GetBytes(mValidTotal);
                raw_fw.Write(U.swap(b), 0, b.Length);
                b = BitConverter.GetBytes(mTrunkPt.Sx);
                raw_fw.Write(U.swap(b), 0, b.Length);
                b = BitConverter.GetBytes(mTrunkPt.Sy);
                raw_fw.Write(U.swap(b), 0, b.Length);
                b = BitConverter.GetBytes(mTrunkPt.Sh);
                raw_fw.Write(U.swap(b), 0, b.Length);
                b = BitConverter.GetBytes(mTrunkPt.Tx);
                raw_fw.Write(U.swap(b), 0, b.Length);
                b = BitConverter.GetBytes(mTrunkPt.Ty);
                raw_fw.Write(U.swap(b), 0, b.Length);
                b = BitConverter.GetBytes(mTrunkPt.Th);
                raw_fw.Write(U.swap(b), 0, b.Length);
                b = BitConverter.GetBytes(mTrunkPt.Dx);
                raw_fw.Write(U.swap(b), 0, b.Length);
                b = BitConverter.GetBytes(mTrunkPt.Dy);
                raw_fw.Write(U.swap(b), 0, b.Length);
                b = BitConverter.GetBytes(mTrunkPt.Dh);
                raw_fw.Write(U.swap(b), 0, b.Length);
                b = BitConverter.GetBytes(mFileUploadId);
                raw_fw.Write(U.swap(b), 0, b.Length);

                raw_fw.Seek(raw_fw.Length, SeekOrigin.Begin);
                if (GPSRawdataCollection.IS_POSITIVE_SEQUENCE)
                {//正序读取
                    for (int i = 0; i < size(); i++)
                    {
                        GPSRawData raw = get(i);
                        if (raw == null)
                        {
                            continue;
                        }
                        Device device = raw.getDevice();
                        if (device == Device.TYPE_GPS)
                        {
                            byte[] iy = raw.toBytes();
                            raw_fw.Write(iy, 0, iy.Length);
                        }
                    }
                }
                else
                {
                    //反序读取
                    for (int i = size() - 1; i >= 0; i--)
                    {
                        GPSRawData raw = get(i);
                        if (raw == null)
                        {
                            continue;
                        }
                        Device device = raw.getDevice();
                        if (device == Device.TYPE_GPS)
                        {
                            byte[] iy = raw.toBytes();
                            raw_fw.Write(iy, 0, iy.Length);
                        }
                    }
                }
                flag = true;
            }
            catch (Exception e)
            {
                flag = false;
            }
            if (raw_fw != null)
            {
                // Closes only a stream opened here; mRawFile and mRawBakFile stay open.
                if (raw_fw != mRawFile && raw_fw != mRawBakFile)
                {
                    try
                    {
                        raw_fw.Close();
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            return flag;
        }
        /// <summary>
        /// Loads every record from path using that file's own version layout, then marks the
        /// collection as current-version in memory. Unlike setRawFile it does not shift timestamps
        /// or rebuild the truck point. The finally block closes a stream for another path and
        /// clears mRawFile; the stream of the current file stays open.
        /// </summary>
        public override bool loadFile(string path)
        {//加载
            if (path.Equals(""))
            {
                return false;
            }
            if (!File.Exists(path))
            {
                return false;
            }
            bool flag = false;
            try
            {
                if (!path.Equals(mFileFullPath) || mRawFile == null)
                {
                    mRawFile = new FileStream(path, FileMode.Open, FileAccess.ReadWrite);
                }
                else
                {// 加载已打开的流
                    mRawFile.Seek(0, SeekOrigin.Begin);
                }
                byte[] b = new byte[GPS_VERSION.Length];
                mRawFile.Read(b, 0, b.Length);
                // A foreign tag throws, which the catch turns into Close() and false.
                if (!U.isEquals(b, GPS_VERSION))
                {
                    throw new Exception("it is not a raw file");
                }
                b = new byte[2];
                mRawFile.Read(b, 0, b.Length);
                int version = BitConverter.ToInt16(U.swap(b), 0);
                // A version of 0 or less makes the DATA_LENGTH lookup below throw, so the load
                // fails.
                int i_length = getHeadLength(version);//文件头长度
                // Only the convert flag is taken from the header. The valid count, truck point and
                // upload id are not read, and mTotal is recomputed from the file length.
                if (version >= 3)
                {
                    byte[] conv = new byte[1];
                    mRawFile.Read(conv, 0, conv.Length);
                    mIsConvertOnLine = (conv[0] == 1);
                }
                else
                {
                    mIsConvertOnLine = false;
                }

                mTotal = (int)((mRawFile.Length - i_length) / GPSRawData.DATA_LENGTH[version - 1]);
                clear();
                mVersion = version;
                // Set to the file's version before parsing, together with mVersion, which the
                // readers use.
                GPSRawData.tempVersion = (short)version;
                if (GPSRawdataCollection.IS_POSITIVE_SEQUENCE)
                {//正序读取
                    addAll(positiveRead(0, mTotal));
                }
                else
                {//反序读取
                    addAll(reverseRead(0, mTotal));
                }
                mVersion = BaseObsData.GPSRawData.VERSION;
                // Both counts become the parsed count, so removed or unreadable slots are no
                // longer included in mTotal.
                mTotal = mValidTotal = size();
                flag = true;
            }
            catch (FileNotFoundException e)
            {
                // Close() also nulls mRawFile, so an error drops even the stream of the current
                // file.
                Close();
                flag = false;
            }
            catch (Exception e)
            {
                Close();
                flag = false;
            }
            finally { 
                if (mRawFile != null && !path.Equals(mFileFullPath))
                {
                    try
                    {
                        mRawFile.Close();
                    }
                    catch (IOException e)
                    {
                    }
                    mRawFile = null;
                }
            }
            return flag;
        }
        /// <summary>
        /// Returns the version stored in the header, or 0 for an empty path, a missing file or a
        /// foreign tag. A stream it opens is closed and cleared on success, while the stream already
        /// held for the current file stays open. On error mRawFile is closed.
        /// </summary>
        public int readVersion(string path)
        {//返回版本号 无效返回0
            if (path.Equals(""))
            {
                return 0;
            }
            if (!File.Exists( path))
            {
                return 0;
            }
            try
            {
                // Taken before mRawFile is replaced, so the end of the method knows whether the
                // stream was opened here.
                bool isOpen = path.Equals(mFileFullPath) && mRawFile != null;
                if (!path.Equals(mFileFullPath) || mRawFile == null)
                {
                    mRawFile = new FileStream(path, FileMode.Open, FileAccess.ReadWrite);
                }
                else
                {// 加载已打开的流
                    mRawFile.Seek(0, SeekOrigin.Begin);
                }
                byte[] iy = new byte[GPS_VERSION.Length];
                mRawFile.Read(iy, 0, iy.Length);
                if (!U.isEquals(iy, GPS_VERSION))
                {
                    throw new Exception("it is not a raw file");
                }
                iy = new byte[2];
                mRawFile.Read(iy, 0, iy.Length);
                int version = BitConverter.ToInt16(U.swap(iy), 0);
                // 关闭流
                if (isOpen)
                {
                    mRawFile.Seek(mRawFile.Length, SeekOrigin.Begin);
                }
                else
                {
                    mRawFile.Close();
                    mRawFile = null;
                }
                return version;
            }
            catch
            {
                // 关闭流
                if (mRawFile != null)
                {
                    mRawFile.Close();
                }
                return 0;
            }
        }
        /// <summary>
        /// Always returns true. Afterwards appendFile reopens the file through setRawFile, and
        /// saveFile() through FileMode.Open.
        /// </summary>
        public bool Close()
        {
            if (mRawFile != null)
            {
                try
                {
                    mRawFile.Close();
                }
                catch (Exception e)
                {
                }
                // 避免重复close
                mRawFile = null;
            }
            return true;
        }
        /// <summary>
        /// Header size by version: 5 for version 1 (tag and version), 9 for 2 (plus valid count),
        /// 10 for 3 and 4 (plus convert flag), 82 for 5 (plus nine doubles). Version 6 and any
        /// other value, including 0 and negatives, get HEAD_Length, 86.
        /// </summary>
        private int getHeadLength(int version)
        {//获取文件头长度
            int position = 0;
            switch (version)
            {
                case 1:
                    position = 4 + 1;
                    break;
                case 2:
                    position = 4 + 1 + 4;
                    break;
                case 3:
                    position = 4 + 1 + 4 + 1;
                    break;
                case 4:
                    position = 4 + 1 + 4 + 1;
                    break;
                case 5:
                    position = GPS_VERSION.Length + 2 + 1 + 4 + 8 * 9;//文件头
                    break;
                case 6:
                    position = HEAD_Length;
                    break;
                default:
                    position = HEAD_Length;
                    break;
            }
            return position;
        }
        private TruckPoint getTrunkPt()
        {
            return mTrunkPt;
        }
        private void setTrunkPt(TruckPoint trunkPt)
        {
            // A null or unused point is replaced by a new one marked in use, so mTrunkPt is never
            // null and the header always gets nine doubles. The header is rewritten at once when a
            // file is open.
            if (trunkPt != null && trunkPt.IsUsing)
            {
                mTrunkPt = trunkPt;
            }
            else
            {
                mTrunkPt = new TruckPoint();
                mTrunkPt.IsUsing = true;
            }
            try
            {
                if (mRawFile != null)
                {
                    WriteHeadInfo();
                }
            }
            catch (Exception e)
            {
            }
        }

        private int getFileUploadId()
        {
            return mFileUploadId;
        }
        private void setFileUploadId(int id)
        {
            // The header is rewritten only when the id actually changes; an IOException is dropped
            // after the field is updated.
            if (mFileUploadId != id)
            {
                mFileUploadId = id;
                try
                {
                    if (mRawFile != null)
                    {
                        WriteHeadInfo();
                    }
                }
                catch (IOException e)
                {
                }
            }
        }

        public override bool add(GPSRawData o)
        {
            // Only non-null items count as valid. A null item still enters the list, and saveFile
            // skips it.
            if (o != null)
            {
                mValidTotal++;
            }
            return base.add(o);
        }

        public override void add(int index, GPSRawData o)
        {
            // Same counting rule for insertion at an index.
            if (o != null)
            {
                mValidTotal++;
            }
            base.add(index, o);
        }

        /**
         * 设置参数计算器
         * @param paramCalculater
         */
        void setParamCalculater(IParamCalculate paramCalculater)
        {
            mParamCalculater = paramCalculater;
        }

        /**
         * 此接口用于<br>
         * 1、为了兼容以前文件没有修正数、起止点、水准面上的时间等，迁移到了数据管理中，需要借助GPSController进行计算。<br>
         * 2、低版本GPS RAWDATA转换时需要进行解算<br>
         */
           private interface IParamCalculate
        {
            /// <summary>
            /// Called with this collection from setRawFile after an older file's records are
            /// loaded, while mVersion still holds the old version.
            /// </summary>
            void setUseSlopeCorrectAndTruckPoint(GPSRawdataCollection collection);
        }

        /// <summary>
        /// Tag bytes at offset 0 of every header; the field is static and is assigned in the
        /// constructor.
        /// </summary>
        private static byte[] GPS_VERSION = null;
        //文件头
        public static int HEAD_Length = 0;
        //文件头中转换方式标示的位置
        public static int HEAD_ISCONVERTONLINE_POSITION = 0;

        //文件头中有效条数的位置
        public static int HEAD_VALIDCOUNT_POSITION = 0;
        public static string GPS_RAWDATA_FILE_ID = "GPS raw";
        public static string GPS_RAWDATA_FILE_NAME = "GPS.raw";

    }

}
