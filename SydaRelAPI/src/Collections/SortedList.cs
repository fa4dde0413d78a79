/*
 * Keeps a dictionary sorted by a caller-supplied comparer, split into clusters of at most
 * maxClusterSize entries, each held in a framework SortedList. The clusters are themselves sorted
 * by their smallest key. Each cluster records StartN, the overall index of its first entry, so
 * both positional lookups and key lookups first pick a cluster and then work inside it. Adding to
 * a full cluster splits it in half, and a removal that empties a cluster drops it unless it is the
 * only one. Keys, Values and the enumerator are built lazily and cached until the next change.
 */
using System;
using System.Collections;
namespace SydaRel.API.Collections
{
	public class SortedList : IDictionary
	{
		readonly int maxClusterSize;
		readonly IComparer comparer;
		/// <summary>
		/// Orders clusters by their smallest key so the outer list stays in key order.
		/// </summary>
		private class ClusterComparer : IComparer
		{
			private readonly IComparer keyComparer;
			public ClusterComparer(IComparer keyComparer)
			{
				this.keyComparer = keyComparer;
			}
			public int Compare(Object x, Object y)
			{
				Cluster xCluster = x as Cluster;
				Cluster yCluster = y as Cluster;
				return keyComparer.Compare(xCluster.KeyMin, yCluster.KeyMin);
			}
		}
		class Cluster
		{
			public readonly System.Collections.SortedList Items;
			/// <summary>
			/// Overall index of this cluster's first entry; Add and the removals keep it equal to
			/// the sum of the counts of all earlier clusters.
			/// </summary>
			public int StartN;
			public object KeyMin
			{
				get
				{
					if(Items.Count==0) return null;
					return Items.GetKey(0);
				}
			}
			public object KeyMax
			{
				get 
				{
					if(Items.Count==0) return null;
					return Items.GetKey(Items.Count - 1);
				}
			}
			public Cluster(IComparer comparer, int startN)
			{
				this.StartN = startN;
				Items = new System.Collections.SortedList(comparer);
			}
		}
		/// <summary>
		/// Never empty: Clear leaves one empty cluster with StartN 0, which lets the code read
		/// clusters.GetKey(0) without a check.
		/// </summary>
		readonly System.Collections.SortedList clusters;
		ArrayList cacheKeys = null;
		ArrayList cacheValues = null;
		System.Collections.SortedList cacheDirectoryEntries = null;

		public SortedList(IComparer comparer) : this(comparer, 1024)
		{
		}
		public SortedList(IComparer comparer, int clusterSize)
		{
			this.maxClusterSize = clusterSize;
			this.comparer = comparer;

			this.clusters = new System.Collections.SortedList(new ClusterComparer(comparer));
			Clear();
		}
		/// <summary>
		/// Walks the clusters in order and picks the one whose key range holds the key, else the
		/// one just before the first cluster whose minimum is above it, else the last; n gets that
		/// cluster's position. With clusters [1..10] and [20..30], key 15 stops at the second
		/// cluster with n stepped back to 0 and returns the first; key 35 returns the second with n
		/// 1. An empty cluster is taken at once.
		/// </summary>
		Cluster GetTargetCluster(object key, out int n)
		{
			Cluster result = clusters.GetKey(0) as Cluster;
			n = -1;
			foreach(Cluster child_item in clusters.Keys)
			{
				n++;
				if(child_item.KeyMin==null) 
				{
					result = child_item;
					break;
				}
				if(comparer.Compare(key, child_item.KeyMin)<0) 
				{
					if(n>0) n--;
					break;
				}
				if(comparer.Compare(key, child_item.KeyMax)<=0) {result = child_item;break;}
				result = child_item;
			}
			return result;
		}
		void CacheInvalidate()
		{
			cacheKeys = null;
			cacheValues = null;
			cacheDirectoryEntries = null;
		}
		public int IndexOfKey(object key)
		{
			int i;
			Cluster targetCluster = GetTargetCluster(key, out i);

			int n = targetCluster.Items.IndexOfKey(key);
			if(n<0) return -1;
			return (n + targetCluster.StartN);
		}

		/// <summary>
		/// Picks the last cluster whose StartN is not above index; with StartN values 0 and 512,
		/// index 600 lands in the second cluster at local position 88.
		/// </summary>
		public object GetKey(int index)
		{
			if(index<0) throw new ArgumentException("index");

			Cluster targetCluster = clusters.GetKey(0) as Cluster;
			foreach(Cluster child_item in clusters.Keys)
			{
				if(child_item.StartN>index) break;
				targetCluster = child_item;
			}
			int ind = index - targetCluster.StartN;
			if(ind<0 || ind>=targetCluster.Items.Count)
			{
				throw new ApplicationException("Internal Error. ind: " + ind + ", ind0: " + index + ", count: " + targetCluster.Items.Count + "\r\n" + Describe());
			}
			return targetCluster.Items.GetKey(ind);
		}

		public void RemoveAt(int index)
		{
			if(index<0) throw new ArgumentException("index");
			CacheInvalidate();

			Cluster targetCluster = clusters.GetKey(0) as Cluster;
			int c=-1;
			foreach(Cluster child_item in clusters.Keys)
			{
				if(child_item.StartN>index) break;
				c++;
				targetCluster = child_item;
			}
			targetCluster.Items.RemoveAt(index - targetCluster.StartN);
			// An emptied cluster is dropped unless it is the only one; c steps back so the loop
			// below starts at the cluster that moved into its slot.
			if(targetCluster.Items.Count==0 && clusters.Count>1)
			{
				clusters.RemoveAt(c);
				c--;
			}

			for(int i=c+1;i<clusters.Count;i++)
			{
				Cluster cluster = clusters.GetKey(i) as Cluster;
				cluster.StartN--;
			}
		}
		public bool IsReadOnly 
		{ 
			get {return false;}
		}
		public bool IsFixedSize 
		{ 
			get {return false;}
		}

		public ICollection Values 
		{
			get
			{
				if(cacheValues==null)
				{
					cacheValues = new ArrayList();
					foreach(Cluster child_item in clusters.Keys)
					{
						cacheValues.AddRange(child_item.Items.Values);
					}
				}
				return cacheValues;
			}
		}
		public ICollection Keys 
		{
			get
			{
				if(cacheKeys==null)
				{
					cacheKeys = new ArrayList();
					foreach(Cluster child_item in clusters.Keys)
					{
						cacheKeys.AddRange(child_item.Items.Keys);
					}
				}
				return cacheKeys;
			}
		}

		public object this[object key]
		{
			get
			{
				int n;
				Cluster targetCluster = GetTargetCluster(key, out n);
				return targetCluster.Items[key];
			}
			set
			{
				int n;
				Cluster targetCluster = GetTargetCluster(key, out n);
				// A key already present gets the new value in place.
				if(targetCluster.Items.Contains(key))
				{
					CacheInvalidate();
					targetCluster.Items[key] = value;
					return;
				}
				Add(key, value);
			}
		}

		public IDictionaryEnumerator GetEnumerator()
		{
			if(cacheDirectoryEntries==null)
			{
				System.Collections.SortedList sl = new System.Collections.SortedList(comparer);
				foreach(Cluster cluster_item in clusters.Keys)
				{
					foreach(DictionaryEntry item in cluster_item.Items)
					{
						sl.Add(item.Key, item.Value);
					}
				}
				cacheDirectoryEntries = sl;
			}
			// Each call gets its own enumerator over the cached entries.
			return cacheDirectoryEntries.GetEnumerator();
		}

		public bool Contains(object key)
		{
			int n;
			Cluster targetCluster = GetTargetCluster(key, out n);
			return targetCluster.Items.Contains(key);
		}

		public void Clear()
		{
			clusters.Clear();
			clusters.Add(new Cluster(comparer, 0), null);
			CacheInvalidate();
		}
		public void Add(object key, object value)
		{
			CacheInvalidate();
			int n;
			Cluster targetCluster = GetTargetCluster(key, out n);

			// For a full cluster, its upper half moves to a new cluster (with size 4, entries 0
			// and 1 stay and 2 and 3 move), all StartN values are recomputed, and the insert is
			// retried against the new layout.
			if(targetCluster.Items.Count==this.maxClusterSize)
			{
				Cluster newCluster = new Cluster(comparer, 0);
				int count = targetCluster.Items.Count;
				int index0 = count / 2;
				for(int i=index0;i<count;i++)
				{
					newCluster.Items.Add(targetCluster.Items.GetKey(i), targetCluster.Items.GetByIndex(i));
				}
				for(int i=count-1;i>=index0;i--)
				{
					targetCluster.Items.RemoveAt(i);
				}
				clusters.Add(newCluster, null);
				
				int startN = 0;
				foreach(Cluster child_item in clusters.Keys)
				{
					child_item.StartN = startN;
					startN+=child_item.Items.Count;
				}
				Add(key, value);
				return;
			}
			targetCluster.Items.Add(key, value);
			// The first entry of every later cluster shifts one place right.
			for(int i=n+1;i<clusters.Count;i++)
			{
				Cluster cluster = clusters.GetKey(i) as Cluster;
				cluster.StartN++;
			}
		}
		public void Remove(object key)
		{
			CacheInvalidate();
			int n;
			Cluster targetCluster = GetTargetCluster(key, out n);
			if(!targetCluster.Items.Contains(key)) return;
			targetCluster.Items.Remove(key);
			if(targetCluster.Items.Count==0 && clusters.Count>1)
			{
				clusters.RemoveAt(n);
				n--;
			}
			for(int i=n+1;i<clusters.Count;i++)
			{
				Cluster cluster = clusters.GetKey(i) as Cluster;
				cluster.StartN--;
			}
		}
		public bool IsSynchronized 
		{
			get {return false;}
		}

		public object SyncRoot 
		{ 
			get
			{
				return null;
			}
		}

		/// <summary>
		/// The last cluster's StartN plus its own size gives the total.
		/// </summary>
		public int Count 
		{
			get 
			{
				Cluster lastCluster = clusters.GetKey(clusters.Count-1) as Cluster;
				return lastCluster.StartN + lastCluster.Items.Count;
			}
		}

		public void CopyTo(Array array, int index)
		{
			foreach(DictionaryEntry item in this)
			{
				array.SetValue(item, index++);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}


		/// <summary>
		/// Lists each cluster's start index, count and key range; GetKey adds this text to its
		/// internal error.
		/// </summary>
		public string Describe()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach(Cluster cluster in clusters.Keys)
			{
				sb.AppendFormat("Cluster ind {0}, cnt {3}, from {1} to {2}\r\n", cluster.StartN, cluster.KeyMin, cluster.KeyMax, cluster.Items.Count);
			}
			return sb.ToString();
		}
	}
}
