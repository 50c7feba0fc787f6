namespace Core.Pool
{
	/// <summary>
	/// A script on a pooled object that the pool tells when the object is handed out and when it comes back.
	/// </summary>
	public interface IPoolable
	{
		/// <summary>
		/// The object was taken from the pool.
		/// </summary>
		void OnGet();

		/// <summary>
		/// The object went back into the pool (it is inactive now).
		/// </summary>
		void OnFree();
	}
}
