/*
 * Process-wide state for live ECG capture, reached through the lazily created Instance. The raw
 * byte queue, the accumulated raw byte list, the 5000-sample lead array and the cancellation
 * source are each created on first access, so after Clear or ClearRecordData the next read yields
 * a fresh, empty object. Clear resets the live-streaming buffers and the token source, while
 * ClearRecordData ends a recording and drops its collected bytes and EcgData; neither touches the
 * other's fields.
 */
using System.Collections.Generic;
using System.Threading;
using Java.Util.Concurrent;
using garderen.Domain;

namespace garderen.Droid.Helpers
{
    public class EcgRealTimeHelper
    {
        object _leadLockObject = new object();
        private CancellationTokenSource mCancellationTokenSource;
        private ArrayBlockingQueue mRawDataBytes;
        private List<byte> mFullRawDataBytes;
        private double[] mLeads;

        public volatile int LeadsIndex;

        public CancellationTokenSource CancellationTokenSource
        {
            get
            {
                if (mCancellationTokenSource == null)
                {
                    mCancellationTokenSource = new CancellationTokenSource();
                }
                return mCancellationTokenSource;
            }
        }

        public ArrayBlockingQueue RawDataBytes
        {
            get
            {
                if (mRawDataBytes == null)
                {
                    // Java bounded queue holding at most 100 entries; once it is full, put blocks
                    // and offer returns false.
                    mRawDataBytes = new ArrayBlockingQueue(100);
                }
                return mRawDataBytes;
            }
        }

        public List<byte> FullRawDataBytes
        {
            get
            {
                if (mFullRawDataBytes == null)
                {
                    mFullRawDataBytes = new List<byte>();
                }
                return mFullRawDataBytes;
            }
        }

        public EcgData EcgData { get; set; }

        public volatile bool StartRecording;

        public volatile bool PauseDraw;

        public double[] Leads
        {
            get
            {
                if (mLeads == null)
                {
                    mLeads = new double[5000];
                }
                return mLeads;
            }
        }

        /// <summary>
        /// Shared lock object for callers coordinating access to Leads and LeadsIndex; this class
        /// itself never locks on it.
        /// </summary>
        public object LeadLockObject => _leadLockObject;

        #region Singleton

        private EcgRealTimeHelper()
        {
        }

        private static EcgRealTimeHelper _instance;

        public static EcgRealTimeHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EcgRealTimeHelper();
                }
                return _instance;
            }
        }

        #endregion // Singleton

        public void Clear()
        {
            mRawDataBytes = null;
            mCancellationTokenSource = null;
            mLeads = null;
        }

        public void ClearRecordData()
        {
            StartRecording = false;
            mFullRawDataBytes = null;
            EcgData = null;
        }
    }
}
