/*
 * Keeps the timestamp of each reading in arrival order, index-aligned with the graph's sequence
 * values.
 */
using System;
using System.Collections.Generic;

namespace VisualData.GraphData {
    public class BaseLine {
        public List<DateTime> BaseObjects = new List<DateTime>();

        public void AddObject(DateTime o) {
            BaseObjects.Add(o);
        }
    }
}
