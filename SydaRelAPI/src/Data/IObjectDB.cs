namespace SydaRel.API.Data
{
	/// <summary>
	/// Inteface from base database
	/// </summary>
	
	public interface IObjectDB
	{
		void Clear();

		/// <summary>
		/// Set stores the object under the key; Update reports through its result whether the entry
		/// was changed.
		/// </summary>
		void Set(object key, object obj);
		bool Update(object key, object obj);
		object Get(object key);
		void Remove(object key);

		bool Contains(object key);
	}
}
