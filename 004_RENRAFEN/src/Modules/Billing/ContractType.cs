using RENRAFEN.tr4lDataTableAdapters;
using RENRAFEN.Modules.Data;
using System.Windows;
using RENRAFEN.Modules;

namespace RENRAFEN.Modules.Billing.Internal
{
    /// <summary>
    /// Represents a ContractType
    /// </summary>
    public class ContractType
    {
        #region Propertys

        /// <summary>
        /// Describes one kind of contract by whether it is bound to a client and to a project.
        /// </summary>
        public bool IsProjectEnabled { get; internal set; }
        public bool IsClientEnabled { get; internal set; }
        public string Caption { get; internal set; }

        /// <summary>
        /// Gets or sets the rating, to sort the list.
        /// </summary>
        public int Rating { get; internal set; }

        #endregion Properties

        /// <summary>
        /// Initializes a ContractType.
        /// </summary>
        /// <param name="_Caption">Current caption.</param>
        /// <param name="_IsClientEnabled">Is a client assigned?</param>
        /// <param name="_IsProjectEnabled">Is a project assigned?</param>
        /// <param name="_Rating">The rating, to sort a list.</param>
        public ContractType(string _Caption, bool _IsClientEnabled, bool _IsProjectEnabled, int _Rating)
        {
            Caption = _Caption;
            IsClientEnabled = _IsClientEnabled;
            IsProjectEnabled = _IsProjectEnabled;
            Rating = _Rating;
        }
    }
}
