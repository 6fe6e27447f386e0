namespace RENRAFEN.Modules.Billing.Internal
{
	/// <summary>
	/// Die verschiedenen Ebenen im Projekt-Modul
	/// </summary>
	public enum ContractNodeType
	{
		/// <summary>
		/// Unbekannte Ebene
		/// </summary>
		Unknown,

		/// <summary>
		/// Basisvertrag
		/// </summary>
		BaseContract,

		/// <summary>
		/// Kundentypvertrag
		/// </summary>
		ClientContract,

		/// <summary>
		/// Projektvertrag
		/// </summary>
		ProjectContract,

		/// <summary>
		/// Benutzerinformationstab
		/// </summary>
		UserExtension,

		/// <summary>
		/// Produktinformationstab
		/// </summary>
		ProductExtension
	}
}
