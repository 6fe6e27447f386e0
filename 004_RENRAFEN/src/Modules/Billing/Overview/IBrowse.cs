namespace RENRAFEN.Modules.Billing.Overview
{
	/// <summary>
	/// Stellt Methoden zum Navigieren zwischen den einzelen Ansichten zur Verfügung
	/// </summary>
	public interface IBrowse
	{
		/// <summary>
		/// Navigiert zu der Ansicht mit dem angegebenen Uri
		/// </summary>
		/// <param name="Uri">Die Ziel-Uri</param>
		void Navigate(string Uri);

		/// <summary>
		/// Navigiert zu der Ansicht mit dem angegebenen Uri
		/// </summary>
		/// <param name="Uri">Die Ziel-Uri als System.Uri</param>
		void Navigate(System.Uri Uri);
	}
}
