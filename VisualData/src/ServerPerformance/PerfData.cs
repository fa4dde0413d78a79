/*
 * Loads performance records from a binary file, fetches newer ones over HTTP and turns each record
 * into byte values for up to twelve graph sequences plus a timestamp baseline. The constructor
 * reads the file, or only its tail, into Data. AssignGraph binds the sequences and baseline to a
 * Graph, shares SyncRoot as the graph's draw lock and maps Data into them. AddNewReadings builds a
 * request from LastID, downloads a block, parses it and appends the raw bytes to an in-memory
 * cache that Flush appends to the file. It then maps the new records into the sequences under
 * SyncRoot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using VisualData.GraphData;
using System.Drawing;
using System.Threading;
using System.Net;

namespace VisualData.ServerPerformance {
    public class PerfData {
        private string fileName;
        /// <summary>
        /// Once the pending cache grows past 512 * 1024 = 524288 bytes, AddReadingsToDB writes it
        /// out through Flush.
        /// </summary>
        private const int bufferSizeKB = 512;
        // raw data
        List<PerfItem> Data = new List<PerfItem>();
        // public properties which could be accessed
        public readonly object SyncRoot = new object();
        /// <summary>
        /// -1 means no record is known yet; it is replaced by the ID of the last record read from
        /// the file or received.
        /// </summary>
        long LastID = -1;
        private Graph assignedGraph;
        /// <summary>
        /// Raw bytes received but not yet written to the file; null when there is no file name, so
        /// nothing received is persisted.
        /// </summary>
        private MemoryStream newDataCache;
        /// <summary>
        /// When false, Data is cleared once AssignGraph has mapped it, and received records are not
        /// kept in Data.
        /// </summary>
        public readonly bool CacheData;
        /// <summary>
        /// Set to make the next AddNewReadings request a full batch instead of only records after
        /// LastID; it is cleared when that request is built.
        /// </summary>
        public bool ForceResync = false;
        // baseline and respective data definitions
        private BaseLine baseLine = new BaseLine();
        Sequence sCPU = new Sequence(0), sCPUKernel = new Sequence(0),
                        sDisk1 = new Sequence(0), sDisk2 = new Sequence(0), sDisk3 = new Sequence(0), sDisk4 = new Sequence(0),
                        sNet1In = new Sequence(0), sNet1Out = new Sequence(0), sNet2In = new Sequence(0), sNet2Out = new Sequence(0),
                        sMem = new Sequence(0), sDiskFree = new Sequence(0);
        /// <summary>
        /// Static locks shared by every instance: one serialises file loading, the other guards the
        /// pending cache and the file append.
        /// </summary>
        private static object perfDataReaderSync = new object(), perfDataWriteCacheSync = new object();

        public PerfData(string fileName, bool cacheRawData, int onlyLastKB) {
            this.fileName = fileName;
            CacheData = cacheRawData;
            if (fileName != null && File.Exists(fileName)) {
                newDataCache = new MemoryStream();
                // A 4 MB read buffer over the file; the BinaryReader below closes it in the
                // finally block.
                Stream fileReader = new BufferedStream(File.OpenRead(fileName), 4 * 1048576);
                // onlyLastKB cannot be combined with cacheRawData; the combination throws before
                // anything is read.
                if (onlyLastKB > 0) { // load only last few bytes
                    if (cacheRawData) {
                        fileReader.Close();
                        throw new ApplicationException("CacheRawData can only be used if you load full data.");
                    }
                    // Rounds down to whole records, so the seek from the end lands on a record
                    // boundary when the file holds whole records; with 64 KB and a 100-byte record
                    // this gives 655 records and skipBytes -65500.
                    int numRecordsToSkip = onlyLastKB * 1024 / PerfItem.SizeOf;
                    long skipBytes = -numRecordsToSkip * PerfItem.SizeOf;
                    // If the file is no longer than the requested tail, nothing is skipped and the
                    // whole file is read.
                    if (fileReader.Length > -skipBytes)
                        fileReader.Seek(skipBytes, SeekOrigin.End);
                }
                BinaryReader reader = new BinaryReader(fileReader);
                try {
                    lock (perfDataReaderSync) {
                        // Reads records until PerfItem.Read reports no more; LastID ends as the ID
                        // of the last record loaded.
                        while (true) {
                            PerfItem item = new PerfItem();
                            if (!item.Read(reader))
                                break;
                            Data.Add(item);
                            LastID = item.RecordID;
                        }
                    }
                } finally {
                    reader.Close();
                }
            } else if (fileName != null) newDataCache = new MemoryStream();
            else newDataCache = null;
        }

        /// <summary>
        /// Parses a downloaded block into records, queues the raw bytes for the file, keeps the
        /// records in Data when CacheData is set, and maps them into the sequences. Returns the
        /// number of records parsed, which is 0 for an empty block.
        /// </summary>
        private int AddReadingsToDB(byte[] dataBlock) {
            List<PerfItem> newItems = new List<PerfItem>();
            MemoryStream stream = new MemoryStream(dataBlock);
            BinaryReader reader = new BinaryReader(stream);
            try {
                while (true) {
                    PerfItem item = new PerfItem();
                    if (!item.Read(reader))
                        break;
                    newItems.Add(item);
                }
            } finally {
                reader.Close();
            }
            // The raw block is queued even when it parsed to no records, so the file receives
            // exactly what the server sent.
            if (fileName != null)
                lock (perfDataWriteCacheSync) {
                    newDataCache.Seek(0, SeekOrigin.End);
                    newDataCache.Write(dataBlock, 0, dataBlock.Length);
                    // Flush takes perfDataWriteCacheSync again on this thread, which Monitor
                    // allows.
                    if (newDataCache.Length > bufferSizeKB * 1024)
                        Flush();
                }
            if (CacheData)
                Data.AddRange(newItems);
            // LastID moves only when records arrived, so an empty reply leaves the next request's
            // lastKnownID unchanged.
            if (newItems.Count > 0) {
                AddReadings(newItems);
                LastID = newItems[newItems.Count - 1].RecordID;
            }
            return newItems.Count;
        }

        /// <summary>
        /// Builds the query for the server and returns the count of new records. The base URL gets
        /// '?' if it has no query yet, otherwise '&amp;'. additionalGetParams is appended as is, so
        /// it needs its own leading '&amp;'.
        /// </summary>
        public int AddNewReadings(string baseUrl, string additionalGetParams) {
            string url;
            string divider = baseUrl.IndexOf('?') >= 0 ? "&" : "?";
            // && binds tighter than ||, so a full batch of up to 4000 is asked for when there is
            // no file and nothing has been loaded, or when ForceResync is set; otherwise up to
            // 1000 records after LastID are requested.
            if (fileName == null && LastID == -1 || ForceResync) {
                url = baseUrl + divider + "q=get&maxN=4000" + additionalGetParams;
                ForceResync = false;
            }
            else 
            url = baseUrl + divider + "q=get&maxN=1000&lastKnownID=" + LastID.ToString() + additionalGetParams;

            return AddNewReadingsInternal(url);
        }

        /// <summary>
        /// Downloads the whole reply into memory in 1 KB chunks with 10-second timeouts, records
        /// whether an access-denied text arrived and feeds the data to AddReadingsToDB.
        /// </summary>
        private int AddNewReadingsInternal(string url) {
            HttpWebRequest httpReq = WebRequest.Create(url) as HttpWebRequest;
            httpReq.ReadWriteTimeout = 10000;
            httpReq.Timeout = 10000;
            WebResponse resp = httpReq.GetResponse();
            Stream reader = resp.GetResponseStream();
            MemoryStream outStream = new MemoryStream();
            int bufferLength = 1024;
            // since we cannot intercept access denied message, we preview it here when data flow is already started
            Byte[] buffer = new byte[bufferLength];
            bool readAccessDenied = false;
            // closed also when reading fails, so the connection is given back
            try {
                while (true) {
                    int readBytes = reader.Read(buffer, 0, buffer.Length);
                    if (readBytes <= 0) break;
                    // preview
                    try {
                        // A chunk whose text starts with "Access Denied." sets the flag and is
                        // left out of the output; any other chunk is kept as binary data.
                        string strBuffer = Encoding.ASCII.GetString(buffer, 0, bufferLength); // do not translate only header
                        if (strBuffer.StartsWith("Access Denied.")) { readAccessDenied = true; continue; }
                    } catch { } // we dont know what we received, maybe it is binary legal data
                    outStream.Write(buffer, 0, readBytes);
                }
            } finally {
                reader.Close();
                resp.Close();
            }
            // Overwrites the graph's flag on every fetch, so a later successful fetch restores
            // normal drawing.
            if (assignedGraph != null) assignedGraph.AccessDeniedReading = readAccessDenied;
            return AddReadingsToDB(outStream.ToArray());
        }

        /// <summary>
        /// Maps records to byte values, each scaled to 0..255 and clamped, and appends one value
        /// per record to every bound sequence. Baseline and sequence appends happen together under
        /// SyncRoot, so a Graph drawing under the same lock never sees them out of step.
        /// </summary>
        void AddReadings(ICollection items) {
            int itemCount = items.Count;
            byte[] sCPUVals = new byte[itemCount],
                        sCPUKernelVals = new byte[itemCount], sDisk1Vals = new byte[itemCount],
                        sDisk2Vals = new byte[itemCount], sDisk3Vals = new byte[itemCount], sDisk4Vals = new byte[itemCount],
                        sNet1InVals = new byte[itemCount], sNet1OutVals = new byte[itemCount], sNet2InVals = new byte[itemCount],
                        sNet2OutVals = new byte[itemCount], sMemVals = new byte[itemCount], sDiskFreeVals = new byte[itemCount];

            lock (SyncRoot) {
                int index = 0;
                foreach (PerfItem i in items) {
                    baseLine.BaseObjects.Add(i.DateTime);
                    int v;
                    // map
                    v = (int)(255 * (i.CPUUsageUser + i.CPUUsageKernel));
                    if (v > 255) v = 255;
                    if (v < 0) v = 0;
                    sCPUVals[index] = (byte)v;

                    // sCPUKernel
                    v = (int)(255 * (i.CPUUsageKernel));
                    if (v > 255) v = 255;
                    if (v < 0) v = 0;
                    sCPUKernelVals[index] = (byte)v;

                    // sDisk1
                    v = (int)(255 * Math.Max(i.DiskReadTime[0], i.DiskWriteTime[0]));
                    if (v > 255) v = 255;
                    if (v < 0) v = 0;
                    sDisk1Vals[index] = (byte)v;

                    // sDisk2
                    v = (int)(255 * Math.Max(i.DiskReadTime[1], i.DiskWriteTime[1]));
                    if (v > 255) v = 255;
                    if (v < 0) v = 0;
                    sDisk2Vals[index] = (byte)v;

                    // sDisk3
                    v = (int)(255 * Math.Max(i.DiskReadTime[2], i.DiskWriteTime[2]));
                    if (v > 255) v = 255;
                    if (v < 0) v = 0;
                    sDisk3Vals[index] = (byte)v;
                    // sDisk4
                    v = (int)(255 * Math.Max(i.DiskReadTime[3], i.DiskWriteTime[3]));
                    if (v > 255) v = 255;
                    if (v < 0) v = 0;
                    sDisk4Vals[index] = (byte)v;
                    // sNet1In
                    v = (int)(255 * (i.NetBytesReceived[0] + i.NetBytesReceived[1]) / (Config.NetMaxMb * 1024 * 1024));
                    if (v > 255) v = 255;
                    if (v < 0) v = 0;
                    sNet1InVals[index] = (byte)v;
                    // sNet1Out
                    v = (int)(255 * (i.NetBytesSent[0] + i.NetBytesSent[1]) / (Config.NetMaxMb * 1024 * 1024));
                    if (v > 255) v = 255;
                    if (v < 0) v = 0;
                    sNet1OutVals[index] = (byte)v;
                    // sNet2In
                    v = (int)(255 * i.NetBytesReceived[1] / (Config.NetMaxMb * 1024 * 1024));
                    if (v > 255) v = 255;
                    if (v < 0) v = 0;
                    sNet2InVals[index] = (byte)v;
                    // sNet2Out
                    v = (int)(255 * i.NetBytesSent[1] / (Config.NetMaxMb * 1024 * 1024));
                    if (v > 255) v = 255;
                    if (v < 0) v = 0;
                    sNet2OutVals[index] = (byte)v;
                    // With altMappings, DiskQueueMax is read differently. Index 3 becomes a 0..100
                    // figure shown inverted: 40 gives 255 * 60 / 100 = 153. Indexes 0..2 become
                    // free megabytes.
                    if (Config.altMappings) {
                        // sMem
                        v = (int)(255 * (100 - i.DiskQueueMax[3]) / 100);
                        if (v > 255) v = 255;
                        if (v < 0) v = 0;
                        sMemVals[index] = (byte)v;
                        // sDiskFree
                        float freeMb = Single.MaxValue;
                        if (i.DiskQueueMax[2] > 0 && i.DiskQueueMax[2] < freeMb) freeMb = i.DiskQueueMax[2];
                        if (i.DiskQueueMax[1] > 0 && i.DiskQueueMax[1] < freeMb) freeMb = i.DiskQueueMax[1];
                        if (i.DiskQueueMax[0] > 0 && i.DiskQueueMax[0] < freeMb) freeMb = i.DiskQueueMax[0];
                        v = (int)(255 * freeMb / 2048);
                        if (v > 255) v = 255;
                        if (v < 0) v = 0;
                        v = 255 - v; // swap meaning
                        sDiskFreeVals[index] = (byte)v;
                    }
                    index++;
                }
                // add map sequences to buffer
                sCPU.AddValues(sCPUVals);
                sCPUKernel.AddValues(sCPUKernelVals);
                sDisk1.AddValues(sDisk1Vals);
                sDisk2.AddValues(sDisk2Vals);
                sDisk3.AddValues(sDisk3Vals);
                sDisk4.AddValues(sDisk4Vals);
                sNet1In.AddValues(sNet1InVals);
                sNet1Out.AddValues(sNet1OutVals);
                sNet2In.AddValues(sNet2InVals);
                sNet2Out.AddValues(sNet2OutVals);
                if (Config.altMappings) {
                    sMem.AddValues(sMemVals);
                    sDiskFree.AddValues(sDiskFreeVals);
                }
            }
        }

        /// <summary>
        /// Binds this data to a graph: the shared lock, the baseline and the sequences with their
        /// colours. The graph draws sequences from last to first, so sCPU, added first, ends on
        /// top. Already loaded records are then mapped in.
        /// </summary>
        public void AssignGraph(Graph r) {
            // bound sequences to graph
            assignedGraph = r;
            r.DrawSyncRoot = SyncRoot;
            r.BaseLine = baseLine;
            sCPU.ItemColor = Color.Red;
            sCPUKernel.ItemColor = Color.Orange;
            // Yellow darkened by 20 in red and green, giving (235, 235, 0), to tell the first disk
            // from the second.
            sDisk1.ItemColor = Color.FromArgb(Color.Yellow.R - 20, Color.Yellow.G - 20, 0);
            sDisk2.ItemColor = Color.Yellow;
            sDisk3.ItemColor = Color.DodgerBlue;
            sDisk4.ItemColor = Color.Fuchsia;
            sNet1In.ItemColor = Color.Blue;
            sNet1Out.ItemColor = Color.Green;
            sNet2In.ItemColor = Color.Blue;
            sNet2Out.ItemColor = Color.Green;
            if (Config.altMappings) {
                sMem.ItemColor = Color.Black;
                sDiskFree.ItemColor = Color.White;
            }
            r.Sequences.Add(sCPU);
            r.Sequences.Add(sCPUKernel);
            r.Sequences.Add(sDisk1);
            r.Sequences.Add(sDisk2);
            r.Sequences.Add(sDisk3);
            r.Sequences.Add(sDisk4);
            r.Sequences.Add(sNet1In);
            r.Sequences.Add(sNet1Out);
            r.Sequences.Add(sNet2In);
            r.Sequences.Add(sNet2Out);
            if (Config.altMappings) {
                r.Sequences.Add(sMem);
                r.Sequences.Add(sDiskFree);
            }
            // Maps the records loaded by the constructor; without CacheData they are dropped
            // afterwards, since the sequences now hold the mapped values.
            AddReadings(Data);
            if (!CacheData)
                Data.Clear();
        }

        /// <summary>
        /// Must follow AssignGraph, since assignedGraph is dereferenced; the sequences and baseline
        /// stay in the graph's lists.
        /// </summary>
        public void UnassignGraph() {
            assignedGraph.DrawSyncRoot = null;
            assignedGraph = null;
        }

        // flush all cached messages to the main database
        public int Flush() {
            // Returns the number of bytes appended, or -1 when there is no file name or no cache;
            // the cache is emptied after each write.
            if (fileName != null && newDataCache != null) { // flush updated data to database
                Stream fileWriter = File.OpenWrite(fileName);
                try {
                    lock (perfDataWriteCacheSync) {
                        byte[] buffer = newDataCache.ToArray();
                        // OpenWrite starts at offset 0 without truncating, so seeking to the end
                        // makes this an append rather than an overwrite.
                        fileWriter.Seek(0, SeekOrigin.End);
                        fileWriter.Write(buffer, 0, buffer.Length);
                        newDataCache.SetLength(0);
                        return buffer.Length;
                    }
                } finally {
                    fileWriter.Close();
                }
            }
            return -1;
        }

        /// <summary>
        /// Writes out any still-pending cached data when the object is finalised.
        /// </summary>
        ~PerfData() {
            Flush();
        }
    }
}
