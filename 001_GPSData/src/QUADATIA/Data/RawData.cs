/*
 * Holds the common fields of one survey raw-data record, each behind a set method and, except the
 * removed flag, a get method. The name is also protected, so derived records can reach it
 * directly. Beyond storing these values the class has no logic of its own.
 */
using BaseObsData;

namespace QUADATIA.Data
{
    /// <summary>
    /// Base of a survey raw-data record: name, index, device, description, target height,
    /// average count, point id, removed flag and the observation.
    /// </summary>
    public abstract class RawData
    {
        /// <summary>Extension of a raw-data file.</summary>
        public static string RAWDATA_EXT = ".raw";

        /// <summary>
        /// Name and description start empty rather than null, so getName and getDescription return
        /// an empty string until they are set.
        /// </summary>
        protected string mName = "";
        private int mIndex;
        private Device mDevice;
        private string mDescription = "";
        private double mTargetHeight;
        /// <summary>
        /// A byte, so the average count ranges from 0 to 255.
        /// </summary>
        private byte mAveTimes;
        private int mPointId;
        private bool mIsRemove;
        private IObserveData mObs;

        public void setObs(IObserveData obs) { mObs = obs; }
        public IObserveData getObs() { return mObs; }
        public void setDevice(Device device) { mDevice = device; }
        public Device getDevice() { return mDevice; }
        public void setIndex(int index) { mIndex = index; }
        public int getIndex() { return mIndex; }
        public void setName(string name) { mName = name; }
        public string getName() { return mName; }
        public void setDescription(string description) { mDescription = description; }
        public string getDescription() { return mDescription; }
        public void setTargetHeight(double height) { mTargetHeight = height; }
        public double getTargetHeight() { return mTargetHeight; }
        public void setAveTimes(byte count) { mAveTimes = count; }
        public byte getAveTimes() { return mAveTimes; }
        public void setPointId(int id) { mPointId = id; }
        public int getPointId() { return mPointId; }
        public void setIsRemove(bool removed) { mIsRemove = removed; }
    }
}
