namespace RENRAFEN.Modules.Billing.Internal
{
	/// <summary>
	/// Bei den abgeleiteten Typen kann der interne Tab zum manuellen Speichern des Datasets verwendet werden
	/// </summary>
	public interface ISaveable
	{
		/// <summary>
		/// Mittels dieser Methode soll das Speichern und Dispose der manuellen Tabs ausgeschaltet werden.
		/// </summary>
		void DisableInternalStorageUI();

		/// <summary>
		/// Gibt an, ob ein manuelles Speichern möglich ist bzw. ob Änderungen bestehen
		/// </summary>
		/// <returns>True, wenn das Speichern möglich ist (manueller Tab), sonst false</returns>
		bool CanIBeSaved();

		/// <summary>
		/// Speichert das DataSet
		/// </summary>
		void Save();
	}
}
