namespace RENRAFEN.Modules.Billing.Internal
{
	/// <summary>
	/// Bei den abgeleiteten Typen muss ein Abbruchzustand existieren
	/// </summary>
    public interface IWasCancelled
    {
		/// <summary>
		/// Gibt zurück, ob der "InternalStorageUI"-Tab abgebrochen wurde
		/// </summary>
		/// <returns>true, wenn der Vorgang abgebrochen wurde</returns>
		bool GetWasCancelled();
    }
}
