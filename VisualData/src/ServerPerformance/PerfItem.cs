namespace VisualData.ServerPerformance
{
	using System;

    public class PerfItem
    {
        /// <summary>
        /// Matches the bytes Read consumes: one 4-byte int, two 8-byte longs and 26 four-byte
        /// floats, so 4 + 16 + 104 = 124.
        /// </summary>
        public static int SizeOf=124;
        public long RecordID;
        public DateTime DateTime;
        public float CPUUsageUser;
        public float CPUUsageKernel;
        /// <summary>
        /// Read writes indices 0 to 3 of each four-element array directly, so these lengths must
        /// stay in step with Read.
        /// </summary>
        public float[] DiskQueueMax=new float[4];

        public float[] DiskReadTime=new float[4];
        public float[] DiskWriteTime=new float[4];
        public float[] DiskReadRate=new float[4];
        public float[] DiskWriteRate=new float[4];

        /// <summary>
        /// Two entries each, filled as index 0 then 1.
        /// </summary>
        public float[] NetBytesSent=new float[2];
        public float[] NetBytesReceived=new float[2];
        /// <summary>
        /// Reads one record in a fixed field order; each array is filled element by element before
        /// the next array starts.
        /// </summary>
        public bool Read(System.IO.BinaryReader r)
        {
            try
            {
                // The leading 4-byte int is read and discarded so the later fields line up.
                r.ReadInt32();
                RecordID=r.ReadInt64();
                // Interprets the value as a Windows file time and converts it to local time.
                DateTime=System.DateTime.FromFileTime(r.ReadInt64());
                CPUUsageUser=r.ReadSingle();
                CPUUsageKernel=r.ReadSingle();
                DiskQueueMax[0]=r.ReadSingle();
                DiskQueueMax[1]=r.ReadSingle();
                DiskQueueMax[2]=r.ReadSingle();
                DiskQueueMax[3]=r.ReadSingle();
                DiskReadTime[0]=r.ReadSingle();
                DiskReadTime[1]=r.ReadSingle();
                DiskReadTime[2]=r.ReadSingle();
                DiskReadTime[3]=r.ReadSingle();
                DiskWriteTime[0]=r.ReadSingle();
                DiskWriteTime[1]=r.ReadSingle();
                DiskWriteTime[2]=r.ReadSingle();
                DiskWriteTime[3]=r.ReadSingle();
                DiskReadRate[0]=r.ReadSingle();
                DiskReadRate[1]=r.ReadSingle();
                DiskReadRate[2]=r.ReadSingle();
                DiskReadRate[3]=r.ReadSingle();
                DiskWriteRate[0]=r.ReadSingle();
                DiskWriteRate[1]=r.ReadSingle();
                DiskWriteRate[2]=r.ReadSingle();
                DiskWriteRate[3]=r.ReadSingle();
                NetBytesSent[0]=r.ReadSingle();
                NetBytesSent[1]=r.ReadSingle();
                NetBytesReceived[0]=r.ReadSingle();
                NetBytesReceived[1]=r.ReadSingle();
                return true;
            } 
            catch(System.IO.EndOfStreamException)
            {
                // Fields assigned before the stream ran out keep their new values, so false leaves
                // a partly updated item.
                return false;
            }
        }
    }
}
